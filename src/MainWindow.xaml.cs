/*
 * Runs the main window of a remote-control program that works with a site: a JSON file listing
 * devices whose registers are read and written over a serial port. Loading the window creates the
 * data folders, checks the licence, reads the settings, initialises the protocol with the stored
 * port and reopens the last site. A loaded or edited site is shown in the device list, and the
 * selected device fills the register view and three info tabs. The settings and protocol fields
 * are shared by the handlers: the port dialog rewrites the settings and re-initialises the
 * protocol. Read and write both go through ExchangeCheckedLines, which marks each checked line
 * with its communication state.
 */
using Microsoft.Win32;

using Newtonsoft.Json;

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using WPF_fjernkontrol.Code;
using WPF_fjernkontrol.Data;

namespace WPF_fjernkontrol
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Starts as an empty site, so adding a device works before any file is opened; LoadSite
        /// and Demo_Click replace it as a whole.
        /// </summary>
        public Site CurrentSite { get; set; } = new Site();

        SettingsContent settings = new SettingsContent();
        /// <summary>
        /// Initialised with the stored port in Window_Loaded and again each time the port dialog
        /// closes.
        /// </summary>
        PelmevoProtocol protocol = new PelmevoProtocol();

        public MainWindow()
        {
            InitializeComponent();
            // RegisterView is a named XAML element, so it only exists once InitializeComponent has
            // run.
            RegisterView.Init(this);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before the licence, settings or last-site files are read, because the tests
            // show it moves older files into DataManager's current folders.
            DataManager.CreateFolders();

            // The licence check: a stored licence that has run out asks for a new one, and the
            // program ends when that one has run out too.
            var license = new UserNameAndPassword();
            // Without a licence file, a new default object is checked instead.
            if (File.Exists(DataManager.LicenseFileName))
                license = JsonConvert.DeserializeObject<UserNameAndPassword>(File.ReadAllText(DataManager.LicenseFileName));
            if (license.ExpirationDate <= DateTime.Now)
            {
                // The dialog is seeded with the stored user name.
                license = PasswordInputDialog.GetInput(license.User);
                if (license.ExpirationDate <= DateTime.Now)
                {
                    Close();
                    return;
                }
                // Only a licence that has passed the check is stored, so later starts skip the
                // dialog until it runs out.
                File.WriteAllText(DataManager.LicenseFileName, JsonConvert.SerializeObject(license, Formatting.Indented));
            }

            settings = DataManager.ReadSettings();
            // The port is opened before any site is shown, so a reopened site can be read or
            // written at once.
            await protocol.Init(settings.Port);

            // An empty fallback means a missing or unreadable last-site record gives an empty
            // string, and then no site is loaded.
            var lastSite = DataManager.OpenLastSite(string.Empty);
            if (!string.IsNullOrEmpty(lastSite))
                LoadSite(lastSite);
        }

        private void LoadSite(string fileName)
        {
            Site site;
            try
            {
                // Any failure in reading, parsing or Loaded is reported and returns early, so
                // CurrentSite and the last-site record are left unchanged.
                site = JsonConvert.DeserializeObject<Site>(File.ReadAllText(fileName));
                site.Loaded();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Error in site file " + fileName + ":\n" + ex.Message);
                return;
            }
            CurrentSite = site;
            // The file is recorded as the last site only after it has loaded successfully.
            DataManager.UpdateLastSite(fileName);
            ShowSite();
        }

        private void ShowSite()
        {
            // Resetting the source clears the selection, so the register view and the info tabs
            // are emptied too.
            DeviceList.ItemsSource = null;
            DeviceList.ItemsSource = CurrentSite.Devices;
        }

        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When nothing is selected, for example after ShowSite resets the source, device is
            // null; null is passed on, and every tab is emptied.
            var device = DeviceList.SelectedItem as Device;
            RegisterView.ShowRegisters(device);
            ShowInfoWindow(InfoTab1, device?.InfoWindow1);
            ShowInfoWindow(InfoTab2, device?.InfoWindow2);
            ShowInfoWindow(InfoTab3, device?.InfoWindow3);
        }

        /// <summary>
        /// With a null definition the header is left as it was and only the content is replaced by
        /// an empty list; otherwise each Setup entry gets its own MinMaxRegister row.
        /// </summary>
        private void ShowInfoWindow(TabItem tab, InfoWindowDefinition? infoWindow)
        {
            var list = new StackPanel();
            if (infoWindow != null)
            {
                tab.Header = infoWindow.Name;
                foreach (var entry in infoWindow.Setup)
                    list.Children.Add(new MinMaxRegister(entry));
            }
            tab.Content = new ScrollViewer { Content = list };
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Filter = DataManager.SiteFileName,
                InitialDirectory = DataManager.SiteDataFolder
            };
            if (dialog.ShowDialog(this) == true)
                LoadSite(dialog.FileName);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Runs before the dialog opens, so it also happens when the save is cancelled.
            RegisterView.SaveChanges();
            var dialog = new SaveFileDialog
            {
                Filter = DataManager.SiteFileName,
                InitialDirectory = DataManager.SiteDataFolder
            };
            if (dialog.ShowDialog(this) == true)
            {
                File.WriteAllText(dialog.FileName, JsonConvert.SerializeObject(CurrentSite, Formatting.Indented));
                // A saved file becomes the last site, which is reopened on the next start.
                DataManager.UpdateLastSite(dialog.FileName);
            }
        }

        private void Demo_Click(object sender, RoutedEventArgs e)
        {
            CurrentSite = new Site().Randomize();
            ShowSite();
        }

        private async void AddDevice_Click(object sender, RoutedEventArgs e)
        {
            // Null means the dialog was cancelled, and the site is left untouched.
            var device = await new DeviceEdit { Owner = this }.EditDevice();
            if (device == null)
                return;
            // Info windows are generated before the device is added, so its tabs are filled when
            // it is selected.
            device.GenerateInfoWindows();
            CurrentSite.Devices.Add(device);
            ShowSite();
        }

        private async void EditDevice_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceList.SelectedItem is not Device device)
                return;
            // The index is taken before the dialog is awaited, so the edited device, which may be
            // a new object, replaces the old one in the same place in the list.
            var index = CurrentSite.Devices.IndexOf(device);
            // A changed type comes back as a new device made from that type's template.
            var edited = await new DeviceEdit { Owner = this }.EditDevice(device);
            if (edited == null)
                return;
            edited.GenerateInfoWindows();
            CurrentSite.Devices[index] = edited;
            ShowSite();
        }

        private async void Port_Click(object sender, RoutedEventArgs e)
        {
            var view = new CommunicationView { Owner = this };
            view.Init(settings.Port);
            view.ShowDialog();
            // SelectedPort is taken however the dialog was closed; it is saved and the protocol
            // re-initialised every time.
            settings.Port = view.SelectedPort;
            DataManager.WriteSettings(settings);
            await protocol.Init(settings.Port);
        }

        private async void Read_Click(object sender, RoutedEventArgs e)
        {
            await ExchangeCheckedLines(async (device, line) =>
            {
                try
                {
                    // A failed read throws TimeoutException, which is turned into an Error state;
                    // any other exception is not caught here.
                    var value = await protocol.ReadRegister(device.Adress, line.setupVar.RegisterId);
                    // The read value is stored in the register's data first, and then the line is
                    // redrawn from it.
                    line.setupVar.ValueUpdated(value);
                    line.UpdateValue();
                    return true;
                }
                catch (TimeoutException)
                {
                    // No port open, no reply or a wrong reply.
                    return false;
                }
            });
        }

        private async void Write_Click(object sender, RoutedEventArgs e)
        {
            await ExchangeCheckedLines(async (device, line) =>
            {
                // A failed write returns false instead of throwing, so no try block is needed.
                if (!await protocol.WriteRegister(device.Adress, line.setupVar.RegisterId, line.setupVar.Value))
                    return false;
                line.setupVar.ValueUpdated();
                return true;
            });
        }

        /// <summary>
        /// Runs one exchange for each checked line of the shown device, one after another, and
        /// shows its state on the line.
        /// </summary>
        private async Task ExchangeCheckedLines(Func<Device, RegisterLine, Task<bool>> exchange)
        {
            // With no device shown there are no lines to exchange.
            var device = RegisterView.CurrentDevice;
            if (device == null)
                return;
            // ToList fixes the set of checked lines before the first await, so ticking boxes
            // during the exchange does not change this run.
            foreach (var line in RegisterView.RegisterLineObservable.Where(x => x.Selected.IsChecked == true).ToList())
            {
                // Lines are handled strictly one at a time, each going from InProgress to Success
                // or Error before the next one starts.
                line.SetCommunicationState(RegisterLineCommunicationState.InProgress);
                var success = await exchange(device, line);
                line.SetCommunicationState(success ? RegisterLineCommunicationState.Success : RegisterLineCommunicationState.Error);
            }
        }
    }
}
