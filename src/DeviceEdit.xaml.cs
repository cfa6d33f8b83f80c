/*
 * Shows a modal window for creating or editing a device, using the device templates that
 * DataManager returns. EditDevice loads the templates, fills the controls through InitializeUI,
 * and then blocks in ShowDialog. Accept_Click and Cancel_Click set the success flag, which
 * EditDevice reads after the window closes. When no device is passed in, the new device starts
 * from the first template, and choosing a type copies that template's address into the address
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using WPF_fjernkontrol.Code;

namespace WPF_fjernkontrol
{
    /// <summary>
    /// Interaction logic for deviceedit.xaml
    /// </summary>
    public partial class DeviceEdit : Window
    {
        /// <summary>
        /// Set only by Accept_Click after the name check passes; EditDevice returns null unless it
        /// is true.
        /// </summary>
        bool success = false;
        public List<Device> AvailibleDevices { get; set; }
        public Device DeviceToEdit { get; set; }

        /// <summary>
        /// True when an existing device is passed in, so SetAdress keeps that device's address
        /// instead of taking the template's.
        /// </summary>
        bool IsEdit = false;

        public DeviceEdit()
        {
            InitializeComponent();
        }

        private async Task InitializeUI(Device device)
        {
            AvailibleDevices = await DataManager.GetDevices();
            foreach (var availibleDevice in AvailibleDevices)
                TypeComboBox.Items.Add(availibleDevice.Type);

            TypeComboBox.SelectedItem = device.Type;
            Adress.Value = device.Adress;
            NameText.Text = device.Name;
        }

        public async Task<Device> EditDevice(Device device = null)
        {
            AvailibleDevices = await DataManager.GetDevices();

            DeviceToEdit = device;
            // This is set before InitializeUI because selecting the type there raises
            // SelectionChanged, and SetAdress would otherwise replace the device's address with
            // the template's.
            IsEdit = true;

            if (DeviceToEdit == null)
            {
                IsEdit = false;
                DeviceToEdit = AvailibleDevices.First();
            }

            await InitializeUI(DeviceToEdit);

            ShowDialog();

            if (success)
            {
                string desiredType = TypeComboBox.SelectedItem as string;
                string originalType = DeviceToEdit.Type;
                if (DeviceToEdit.Type != desiredType)
                {
                    // On a type change the result becomes the matching template object from the
                    // fetched list, so the name and address are written onto it and not onto the
                    // device that was passed in.
                    DeviceToEdit = AvailibleDevices.FirstOrDefault(x => x.Type == desiredType);
                    if (DeviceToEdit == null)
                    {
                        MessageBox.Show(this, "Unknown template: " + originalType);
                        DeviceToEdit = device;
                    }
                    else
                        DeviceToEdit.Type = desiredType;
                }

                DeviceToEdit.Name = NameText.Text;
                DeviceToEdit.Adress = (int)Adress.Value;
                return DeviceToEdit;
            }
            return null;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            success = false;
            DeviceToEdit = null;
            this.Close();
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(NameText.Text))
            {
                MessageBox.Show(this, "Type Name!");
                return;
            }

            success = true;
            this.Close();
        }

        private void TypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAdress();
        }

        private void SetAdress()
        {
            if (IsEdit)
                return;

            string desiredType = TypeComboBox.SelectedItem as string;
            var device = AvailibleDevices.First(x=>x.Type == desiredType);
            Adress.Value = device.Adress;
        }

        private void GlobalKeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same empty-name check as the Accept button.
            if(e.Key == Key.Enter)
                Accept_Click(sender, e);
        }
    }
}
