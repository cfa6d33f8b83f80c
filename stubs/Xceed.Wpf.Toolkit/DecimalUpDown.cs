// Stand-in for the DecimalUpDown control of the Extended WPF Toolkit, which the package registry
// does not serve: a numeric text box with only the members that DeviceEdit uses.
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class DecimalUpDown : TextBox
    {
        private decimal? value;

        public decimal? Minimum { get; set; }
        public decimal? Increment { get; set; }
        public string FormatString { get; set; } = "";

        /// <summary>
        /// Read back from the typed text; text that is not a number gives the last value. Never
        /// below Minimum.
        /// </summary>
        public decimal? Value
        {
            get
            {
                if (decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out var typed))
                    value = typed < Minimum ? Minimum : typed;
                return value;
            }
            set
            {
                this.value = value < Minimum ? Minimum : value;
                Text = this.value?.ToString(FormatString, CultureInfo.CurrentCulture) ?? "";
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                var step = Increment ?? 1;
                Value = (Value ?? 0) + (e.Key == Key.Up ? step : -step);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
