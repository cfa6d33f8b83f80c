using System;
using System.IO.Ports;
using System.Linq;
using System.Windows;

namespace WPF_fjernkontrol
{
    /// <summary>
    /// Interaction logic for CommunicationView.xaml
    /// WPF layout classed used to setup communication method between active medium.
    /// </summary>
    public partial class CommunicationView : Window
    {
        #region Properties

        /// <summary>
        /// Currently selected serial port
        /// </summary>
        public string SelectedPort { get; set; }

        #endregion Properties

        #region Constructors

        public CommunicationView()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Initialize currently selected port and scan for all available serial ports.
        /// </summary>
        public void Init(string selectedPort)
        {
            // Set before scanning, since ScanPorts preselects from it.
            SelectedPort = selectedPort;
            ScanPorts();
        }

        /// <summary>
        /// Gets available serial ports, if certain serial port currently exists autoselect it
        /// otherwise if other exists select first serial port.
        /// </summary>
        private void ScanPorts()
        {
            // Cleared first so a rescan does not list ports twice.
            ComportSelection.Items.Clear();
            var ports = SerialPort.GetPortNames();
            foreach (var port in ports)
                ComportSelection.Items.Add(port);

            // Contains is case-sensitive. A null or missing port falls back to the first one
            // found. With no ports, nothing is selected.
            if (ports.Contains(SelectedPort))
                ComportSelection.SelectedValue = SelectedPort;
            else if (ports.Any())
                ComportSelection.SelectedIndex = 0;
        }

        /// <summary>
        /// Scanning port button event, scans for available serial ports.
        /// </summary>
        private void ScanPortClick(object sender, RoutedEventArgs e)
        {
            // A rescan reselects from SelectedPort, not from the current combo box pick, so a
            // choice not yet confirmed is replaced.
            ScanPorts();
        }

        /// <summary>
        /// Accept button of setting based serial port.
        /// </summary>
        private void ok_button_Click(object sender, RoutedEventArgs e)
        {
            // With no ports found nothing is selected, so SelectedPort becomes null here.
            SelectedPort = ComportSelection.SelectedItem as string;
            this.Close();
        }

        /// <summary>
        /// Close communicatio window button event.
        /// </summary>
        private void cancel_button_Click(object sender, RoutedEventArgs e)
        {
            // SelectedPort keeps the value given to Init.
            this.Close();
        }

        #endregion Methods
    }
}
