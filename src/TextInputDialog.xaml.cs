/*
 * Shows a modal text prompt aligned to the owner's top-right corner and returns the text that was
 * there when OK was pressed. Cancel or closing the window returns an empty string.
 */
using System.Windows;
using System.Windows.Controls;
using WPF_fjernkontrol.Code;

namespace WPF_fjernkontrol {
  /// <summary>
  /// Interaction logic for TextInputDialog.xaml
  /// </summary>
  public partial class TextInputDialog : Window {
    string returnvalue = string.Empty;
    public TextInputDialog() {
      InitializeComponent();
    }

    public static string GetInput(Window owner, string initialText) {
      TextInputDialog dialog = new TextInputDialog();
      // The left edge is the owner's right edge minus the dialog width, converted to screen
      // coordinates. For example, an owner 800 wide and a dialog 300 wide give owner x 500.
      dialog.Left = owner.PointToScreen(new Point(owner.ActualWidth - dialog.Width, 0)).X;
      dialog.Top = owner.PointToScreen(new Point(0, 0)).Y;
      dialog.InputBox.Text = initialText;
      dialog.ShowDialog();
      return dialog.returnvalue;
    }

    /// <summary>
    /// Same placement as the other overload, but the input box starts with whatever text the layout
    /// gives it.
    /// </summary>
    public static string GetInput(UserControl owner) {
      TextInputDialog dialog = new TextInputDialog();
      dialog.Left = owner.PointToScreen(new Point(owner.ActualWidth - dialog.Width, 0)).X;
      dialog.Top = owner.PointToScreen(new Point(0, 0)).Y;
      dialog.ShowDialog();
      return dialog.returnvalue;
    }

    private void OK_Click(object sender, RoutedEventArgs e) {
      returnvalue = InputBox.Text;
      this.Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) {
      this.Close();
    }
  }
}
