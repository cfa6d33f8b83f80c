/*
 * Lets the user reorder, rename, delete, copy, paste, export and import a list of register
 * presets, working on a private editable copy held in RegisterSelections. The constructor wraps
 * each incoming RegisterSelection as a RegisterSelectionUI and attaches a context menu to
 * SelectionList whose items call the Btn_ handlers. Each handler edits RegisterSelections and then
 * calls UpdatePresetList, which rebuilds the on-screen list from it while keeping the selection,
 * so the list is the source of truth and SelectionList only mirrors it. Copy and export serialize
 * the selected presets to indented JSON, while paste and import both pass text to
 * AddPresetFromText. GetRegisters hands the current list back as RegisterSelection values.
 */
using Microsoft.Win32;

using Newtonsoft.Json;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using WPF_fjernkontrol.Code;

namespace WPF_fjernkontrol
{
    /// <summary>
    ///     Interaction logic for PresetEdit.xaml
    /// </summary>
    public partial class PresetEdit : Window
    {
        /// <summary>
        /// Working copy that every handler edits; its order is the order shown in SelectionList and
        /// returned by GetRegisters.
        /// </summary>
        public List<RegisterSelectionUI> RegisterSelections;

        public PresetEdit(List<RegisterSelection> registerSelections)
        {
            InitializeComponent();

            // UpdatePresetList fills SelectionList, so this must come after InitializeComponent
            // has created that element.
            RegisterSelections = registerSelections.Select(RegisterSelectionUI.FromRegisterSelection).ToList();
            UpdatePresetList();

            var cm = new ContextMenu();

            // Up
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(new TextBlock { Text = "Move Up ", VerticalAlignment = VerticalAlignment.Center });
            // The second text block shows an icon glyph from the Segoe MDL2 Assets font next to
            // the label.
            header.Children.Add(new TextBlock { Text = "\xE110", FontFamily = new("Segoe MDL2 Assets"), VerticalAlignment = VerticalAlignment.Center });
            var btn = new MenuItem { Header = header };
            btn.Click += Btn_Up;
            cm.Items.Add(btn);

            // Down
            header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(new TextBlock { Text = "Move Down ", VerticalAlignment = VerticalAlignment.Center });
            header.Children.Add(new TextBlock { Text = "\xE1FD", FontFamily = new("Segoe MDL2 Assets"), VerticalAlignment = VerticalAlignment.Center });
            btn = new() { Header = header };
            btn.Click += Btn_Down;
            cm.Items.Add(btn);

            // Seperator
            cm.Items.Add(new Separator());

            // Copy
            btn = new() { Header = "Copy" };
            btn.Click += Btn_Copy;
            cm.Items.Add(btn);

            // Paste
            btn = new() { Header = "Paste" };
            btn.Click += Btn_Paste;
            cm.Items.Add(btn);

            // Delete
            btn = new() { Header = "Delete" };
            btn.Click += Btn_Delete;
            cm.Items.Add(btn);

            cm.Items.Add(new Separator());

            // Export
            btn = new() { Header = "Export" };
            btn.Click += Btn_Export;
            cm.Items.Add(btn);

            // Import
            btn = new() { Header = "Import" };
            btn.Click += Btn_Import;
            cm.Items.Add(btn);

            // The menu is attached to the list itself, so every action works on whatever is
            // selected there at click time.
            SelectionList.ContextMenu = cm;
        }

        /// <summary>
        /// Rebuilds the list items from RegisterSelections. The selected items are remembered first
        /// because clearing Items drops the selection, and any item that was selected before is
        /// marked selected again through its IsSelected property.
        /// </summary>
        private void UpdatePresetList()
        {
            var selectedItems = SelectionList.SelectedItems.Cast<object>().ToList();
            SelectionList.Items.Clear();
            SelectionList.SelectedItems.Clear();
            foreach (var register in RegisterSelections)
            {
                SelectionList.Items.Add(register);
                if (selectedItems.Contains(register)) // Re-select item if previously selected
                {
                    register.IsSelected = true;
                }
            }
        }

        private void Btn_Up(object sender, RoutedEventArgs e)
        {
            if (SelectionList.SelectedItems.Count == 0) return;
            // Items are taken in list order, so the topmost item moves first. An item moves only
            // when the slot above is not held by a selected item, which has then stayed, so a
            // selected block already at the top does not move.
            var selection = GetSelectionUI()
                .ToList();
            // Example: with [A, B, C, D] and B, D selected, B swaps above A to give [B, A, C, D],
            // then D swaps above C to give [B, A, D, C].
            foreach (var item in selection)
            {
                var index = RegisterSelections.IndexOf(item);
                if (index > 0 && !selection.Contains(RegisterSelections[index - 1]))
                {
                    // Removing and reinserting at index - 1 swaps the item with its upper
                    // neighbour.
                    RegisterSelections.Remove(item);
                    RegisterSelections.Insert(index - 1, item);
                }
            }
            UpdatePresetList();
        }

        private void Btn_Down(object sender, RoutedEventArgs e)
        {
            if (SelectionList.SelectedItems.Count == 0) return;
            var selection = GetSelectionUI()
                .Reverse() // Reverse so the highest index items are moved first
                .ToList();
            // Example: with [A, B, C, D] and A, C selected, C moves first to give [A, B, D, C],
            // then A swaps with B to give [B, A, D, C].
            foreach (var item in selection)
            {
                var index = RegisterSelections.IndexOf(item);
                // An item moves only when the slot below is not held by a selected item, which has
                // then stayed, so a selected block already at the bottom does not move.
                if (index < RegisterSelections.Count - 1 && !selection.Contains(RegisterSelections[index + 1]))
                {
                    RegisterSelections.Remove(item);
                    RegisterSelections.Insert(index + 1, item);
                }
            }
            UpdatePresetList();
        }

        private void Btn_Copy(object sender, RoutedEventArgs e)
        {
            if (SelectionList.SelectedItems.Count == 0) return;
            var selection = GetSelection();
            // Copies the selected presets as indented JSON in list order rather than click order,
            // which Btn_Paste can read back.
            Clipboard.SetText(JsonConvert.SerializeObject(selection, Formatting.Indented));
            MessageBox.Show(this, $"Copied {selection.Count} Presets");
        }

        private void Btn_Paste(object sender, RoutedEventArgs e)
        {
            // Non-text clipboard content is ignored without a message.
            if (Clipboard.ContainsText())
            {
                AddPresetFromText(Clipboard.GetText());
            }
        }

        /// <summary>
        /// Parses a JSON array of presets and appends them to the end of RegisterSelections; null
        /// or empty text does nothing. Each imported preset is renamed until its name is unique
        /// among all presets, including ones added earlier in the same batch, and the imported ones
        /// then become the selection.
        /// </summary>
        private void AddPresetFromText(string? json)
        {
            if (string.IsNullOrEmpty(json)) return;
            // Cleared so that only the imported presets end up selected.
            SelectionList.SelectedItems.Clear();
            List<RegisterSelectionUI> importedRegisters = new();
            try
            {
                var registerSelections = JsonConvert.DeserializeObject<List<RegisterSelectionUI>>(json).Select(RegisterSelectionUI.FromRegisterSelection);

                foreach (var reg in registerSelections)
                {
                    importedRegisters.Add(reg);
                    // Check that the imported preset's name isn't already taken
                    var existingReg = RegisterSelections.FirstOrDefault(x => x.Name == reg.Name);
                    while (existingReg != null)
                    {
                        // Example: if "Pump" and "Pump_Imported" both exist, an imported "Pump"
                        // becomes "Pump_Imported_Imported".
                        reg.Name += "_Imported";

                        existingReg = RegisterSelections.FirstOrDefault(x => x.Name == reg.Name);
                    }

                    RegisterSelections.Add(reg);
                }
            }
            catch (Exception)
            {
                // Any parse or conversion error lands here; presets added before the error stay in
                // the list, and the steps below still run.
                MessageBox.Show(this, "Data could not be parsed");
            }
            // Only presets actually added are marked selected and counted, so the count is zero
            // when parsing fails before any were added.
            importedRegisters.ForEach(x => x.IsSelected = true);
            UpdatePresetList();
            MessageBox.Show(this, $"Updated {importedRegisters.Count} Presets");
        }

        private List<RegisterSelection> GetSelection()
        {
            // Keeps list order and casts each wrapper back to a RegisterSelection, which is what
            // gets serialized or renamed.
            return RegisterSelections
                .Where(SelectionList.SelectedItems.Contains)
                .Select(x => (RegisterSelection)x)
                .ToList();
        }

        private IEnumerable<RegisterSelectionUI> GetSelectionUI()
        {
            // The query is lazy, so callers that change RegisterSelections while looping must call
            // ToList first, as Btn_Up and Btn_Down do.
            return RegisterSelections
                .Where(SelectionList.SelectedItems.Contains);
        }

        private void Btn_Export(object sender, RoutedEventArgs e)
        {
            if (SelectionList.SelectedItems.Count == 0) return;
            var selection = GetSelection();
            // The selection also goes to the clipboard, before and independently of the file
            // dialog.
            Clipboard.SetText(JsonConvert.SerializeObject(selection, Formatting.Indented));

            // Export button saves a file.
            SaveFileDialog dialog = new()
            {
                Filter = DataManager.ParamFileName,
                FileName = $"RegisterExport_{DateTime.Now:yyyyMMdd_HHmm}",
                InitialDirectory = DataManager.DeviceExportFolder
            };

            // The suggested file name carries the current date and time down to the minute.
            // ShowDialog returns a nullable bool, and only true means a file was chosen.
            var result = dialog.ShowDialog();

            if (result == true)
            {
                // Writes the same JSON as the clipboard copy and replaces any existing file at
                // that path.
                System.IO.File.WriteAllText(dialog.FileName, JsonConvert.SerializeObject(selection, Formatting.Indented));
                MessageBox.Show(this, $"Exported {selection.Count} Presets");
            }
        }

        private void Btn_Import(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new()
            {
                Filter = DataManager.ParamFileName,
                InitialDirectory = DataManager.DeviceExportFolder
            };

            var result = dialog.ShowDialog();

            // Process if a file has been selected in the dialog.
            if (result == true && System.IO.File.Exists(dialog.FileName))
            {
                // Passing the whole file to AddPresetFromText gives file import the same renaming
                // and error handling as paste.
                AddPresetFromText(System.IO.File.ReadAllText(dialog.FileName));
            }
        }

        private void Btn_Delete(object sender, RoutedEventArgs e)
        {
            if (SelectionList.SelectedItems.Count == 0) return;
            // The count in the question comes from the list's selection, the same set that
            // RemoveAll uses below.
            var result = MessageBox.Show(this, $"Are you sure you want to delete {SelectionList.SelectedItems.Count} Presets?", "Please Confirm", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.No) return;

            // RemoveAll returns how many presets were removed, and the message reports that
            // number.
            var deleted = RegisterSelections.RemoveAll(SelectionList.SelectedItems.Contains);
            MessageBox.Show(this, $"Deleted {deleted} Presets");

            UpdatePresetList();
        }

        private void Btn_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public List<RegisterSelection> GetRegisters()
        {
            // Casts each wrapper back in current list order, so reordering, deletions and imports
            // made in this window are reflected.
            return RegisterSelections.Select(x => (RegisterSelection)x).ToList();
        }

        private void Btn_Edit(object sender, RoutedEventArgs e)
        {
            // Renaming works on exactly one preset, and a null or empty result from the input
            // dialog leaves the name unchanged.
            if (SelectionList.SelectedItems.Count == 0) return;
            var selection = GetSelection();
            if (selection.Count > 1)
            {
                MessageBox.Show(this, "Please only select 1 preset at a time", "Only One", MessageBoxButton.OK);
            }
            else
            {
                var register = selection.First();
                var newname = TextInputDialog.GetInput(this, register.Name);
                if (string.IsNullOrEmpty(newname)) return;
                register.Name = newname;
                UpdatePresetList();
            }
        }
    }
}
