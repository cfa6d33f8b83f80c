/*
 * Code-behind for a WPF window that only loads its XAML layout.
 */
using System.Windows;

namespace WPF_fjernkontrol
{
    public partial class Settings : Window
    {
        public Settings()
        {
            InitializeComponent();
        }
    }
}
