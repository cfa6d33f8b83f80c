/*
 * Maps each register line communication state to a fixed WPF brush for colouring its display, from
 * transparent for None to red for Error; the switch has no default arm, so a value outside the six
 * listed ones makes the switch expression throw.
 */
using System.Windows.Media;

namespace WPF_fjernkontrol.Code;

public static class CommunicationStateExtensions {
  public static Brush ToBrush(this RegisterLineCommunicationState state) {
    return state switch {
      RegisterLineCommunicationState.None       => Brushes.Transparent,
      RegisterLineCommunicationState.Changed    => Brushes.Beige,
      RegisterLineCommunicationState.Waiting    => Brushes.Wheat,
      RegisterLineCommunicationState.InProgress => Brushes.Yellow,
      RegisterLineCommunicationState.Success    => Brushes.LightGreen,
      RegisterLineCommunicationState.Error      => Brushes.Red
    };
  }
}
