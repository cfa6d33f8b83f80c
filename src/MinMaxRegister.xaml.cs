/*
 * Shows one setup variable in an editable text box and moves its value to and from a shared data
 * array as two entries, low byte first.
 */
using System.Windows;
using System.Windows.Controls;
using WPF_fjernkontrol.Code;

namespace WPF_fjernkontrol
{
    /// <summary>
    /// Interaction logic for MinMaxRegister.xaml
    /// </summary>
    public partial class MinMaxRegister : UserControl
    {
        BaseSetupVar SetupVar
        {
            get;
            set;
        }

        public MinMaxRegister(BaseSetupVar setupVar)
        {
            InitializeComponent();
            SetupVar = setupVar;
            NameTxt.Content = SetupVar.Name;
            SetValue(setupVar.Value);
        }
        
        public int GetAdress()
        {
            // Each register takes two units, e.g. RegisterId 5 gives 10.
            return SetupVar.RegisterId * 2;
        }

        /// <summary>
        /// Sets the value in the register to the prefered value.
        /// </summary>
        public void SetValue(int value)
        {
            // The cast keeps the low 16 bits, e.g. 70000 becomes 4464.
            SetupVar.Value = (short)value;
            ValueTxt.Text = SetupVar.Value.ToString();
        }

        public void SetValue(int[] data, int offset)
        {
            // Low byte first: 0x34 and 0x12 give 0x1234 (4660), while 0xFF and 0xFF give -1
            // through the short cast.
            short value = (short)(data[offset] + (data[offset + 1] << 8));
            SetupVar.Value = value;
            ValueTxt.Text = SetupVar.Value.ToString();
        }

        public void Lock()
        {
            ValueTxt.IsEnabled = false;
        }

        public void Unlock()
        {
            ValueTxt.IsEnabled = true;
        }

        public void GetValue(int[] data, int offset)
        {
            int value;
            // Text that doesn't parse leaves both array entries unchanged; -1 writes 0xFF and
            // 0xFF.
            if (int.TryParse(ValueTxt.Text, out value))
            {
                data[offset] = (value & 0xFF);
                data[offset + 1] = ((value >> 8) & 0xFF);
            }
        }
    }
}
