/*
 * Shows one SetupVar as a row with its name and register id, an editable value, its unit and its
 * limits. Typing a number writes it into setupVar.Value and picks a communication state by
 * comparing the value with its old and default values. SetCommunicationState lets outside code set
 * that state directly. Both paths end in UpdateColors, which paints the row background from the
 * state and marks the min or max label red when the value is out of range.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using WPF_fjernkontrol.Code;

namespace WPF_fjernkontrol
{
    /// <summary>
    ///     Interaction logic for RegisterLine.xaml
    /// </summary>
    public partial class RegisterLine : UserControl
    {
        /// <summary>
        /// Drives the row background through ToBrush and holds the enum's default value until the
        /// text is edited or SetCommunicationState is called.
        /// </summary>
        private RegisterLineCommunicationState communicationState { get; set; }

        // Horrible code but necessary to get the Help button to work as intended
        public Visibility IsHelpVisible
        {
            // Uses Hidden rather than Collapsed, so an element bound to this still takes up its
            // space when there is no help text.
            get => string.IsNullOrEmpty(setupVar.HelpText) ? Visibility.Hidden : Visibility.Visible;
        }

        public RegisterLine(SetupVar setupVar, bool selected) : this(setupVar)
        {
            // Runs after the chained constructor has set the box to true, so the argument wins.
            Selected.IsChecked = selected;
        }

        public SetupVar setupVar { get; set; } = new SetupVar();

        public RegisterLine(SetupVar setupVar)
        {
            InitializeComponent();
            // Must be assigned before UpdateValue and UpdateColors, which both read it.
            this.setupVar = setupVar;

            VarName.Content = $"{setupVar.Name} ({setupVar.RegisterId})";
            UpdateValue();
            Unit.Content = setupVar.Unit;
            Min.Content = setupVar.MinValue;
            Max.Content = setupVar.MaxValue;

            UpdateColors();
            // Rows start checked unless the two-argument constructor says otherwise.
            Selected.IsChecked = true;

            // Make the address box readonly
            if (setupVar.SpecialCase == SpecialSetupVarType.Adress)
            {
                Value.IsEnabled = false;
            }
        }

        // Parameterless constructor needed by Xaml
        public RegisterLine()
        {
            InitializeComponent();
            UpdateColors();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var rand = new System.Random();
            // Next(1024) gives a value from 0 to 1023.
            Value.Text = rand.Next(1024).ToString();
        }

        #region Register color change

        public void UpdateColors()
        {
            BackgroundGrid.Background = communicationState.ToBrush();

            // For some reason these are sometimes null, even though they're checked in the xaml and C#
            if (Min == null || Max == null) return;

            if (setupVar.Value > setupVar.MaxValue)
            {
                // Red marks a value above the maximum, and null restores the label's default look.
                Max.Background = new SolidColorBrush(Color.FromRgb(220, 53, 69));
            }
            else Max.Background = null;

            if (setupVar.Value < setupVar.MinValue)
            {
                Min.Background = new SolidColorBrush(Color.FromRgb(220, 53, 69));
            }
            else Min.Background = null;
        }

        #endregion Register color change

        private void Value_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that is not a whole number leaves Value unchanged, but the state is still
            // worked out again below.
            if (int.TryParse(Value.Text, out var val))
            {
                setupVar.Value = val;
            }

            // Handle the different states this register can be in (including not changed)
            if (setupVar.SpecialCase == SpecialSetupVarType.Adress) communicationState = RegisterLineCommunicationState.None;
            else if (setupVar.Value != setupVar.OldValue) communicationState = RegisterLineCommunicationState.Waiting;
            else if (setupVar.Value != setupVar.DefaultValue) communicationState = RegisterLineCommunicationState.Changed;
            else communicationState = RegisterLineCommunicationState.None;

            // Example with default 10: old 12 and typed 15 gives Waiting, old 12 and typed 12
            // gives Changed, old 10 and typed 10 gives None.
            UpdateColors();
        }

        internal void SetCommunicationState(RegisterLineCommunicationState state)
        {
            communicationState = state;
            UpdateColors();
        }

        internal void UpdateValue()
        {
            Value.Text = setupVar.Value.ToString();
            UpdateColors();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Shown without an owner window, and only when help text exists.
            if (!string.IsNullOrEmpty(setupVar.HelpText)) MessageBox.Show(setupVar.HelpText);
        }
    }
}
