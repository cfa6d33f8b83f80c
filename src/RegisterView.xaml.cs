/*
 * Shows a device's setup registers as a checkable list and keeps the device's RegisterSelection in
 * step with the checkboxes. ShowRegisters first writes the previous device's selection back, then
 * rebuilds one RegisterLine per setup variable. Checkbox and button handlers funnel into
 * UpdateVisibility, which hides unchecked lines while Show Selection is on and then copies the
 * checked addresses back to the device. Presets come from the current site and from DataManager
 * and load into the same checkboxes. Init must run before a device is shown, because preset
 * loading reads ParentWindow.CurrentSite.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WPF_fjernkontrol.Code;

namespace WPF_fjernkontrol {
  /// <summary>
  /// Interaction logic for RegisterView.xaml
  /// </summary>
  public partial class RegisterView : UserControl {
    /// <summary>
    /// Bound to listBox as its ItemsSource, holding one line per setup variable in setup order.
    /// </summary>
    public ObservableCollection<RegisterLine> RegisterLineObservable = new ObservableCollection<RegisterLine>();
    /// <summary>
    /// Null while no device is shown; SaveChanges then writes nothing back.
    /// </summary>
    internal Device CurrentDevice;
    public MainWindow ParentWindow;

    public RegisterView() {
      InitializeComponent();
    }

    public void Init(MainWindow parent) {
      this.ParentWindow = parent;
    }

    public void SaveChanges() {
      if (CurrentDevice != null)
        UpdateRegisterSelection();
    }


    public void ShowRegisters(Device? d = null) {
      SaveChanges();
      CurrentDevice = d;
      // ItemsSource is cleared before Items.Clear, because WPF throws on Items.Clear while an
      // ItemsSource is in use.
      listBox.ItemsSource = null;
      RegisterLineObservable.Clear();
      if (listBox.ItemsSource == null)
        listBox.Items.Clear();

      if (d == null) {
        PreSelection.Items.Clear();
        BtnSave.IsEnabled = false;
        BtnDelete.IsEnabled = false;
        BtnPresetSettings.IsEnabled = false;
      } else {
        List<int> selection = CurrentDevice.RegisterSelection.Adresses;
        // Read before any checkbox handler runs: with no lines yet, UpdateVisibility would force
        // Show Selection off and write that back to the device.
        bool showSelection = CurrentDevice.RegisterSelection.ShowSelection;
        // A stored selection the same size as the setup counts as select-all. Example: 3 stored
        // ids and 3 setup variables checks SelectAll and replaces the list with every setup
        // RegisterId, whatever ids were stored. This is the device's own list, so it changes in
        // place.
        if (selection.Count == d.Setup.Count) {
          SelectAll.IsChecked = true;
          selection.Clear();
          selection.AddRange(d.Setup.Select(x => x.RegisterId));
        }

        // The set gives a constant-time membership test for each setup variable.
        HashSet<int> selectedIds = selection.ToHashSet();
        foreach (SetupVar setupVar in d.Setup) {
          RegisterLineObservable.Add(new RegisterLine(setupVar, selectedIds.Contains(setupVar.RegisterId)));
        }
        ShowSelection.IsChecked = showSelection;

        UpdateVisibility();
        this.listBox.Visibility = Visibility.Hidden;
        this.listBox.ItemsSource = RegisterLineObservable;
        this.listBox.Visibility = Visibility.Visible;

        this.ReloadPresets();
        // Index 0 is the "New Preset" label, which maps to no preset, so selecting it applies
        // nothing.
        PreSelection.SelectedIndex = 0;

        BtnSave.IsEnabled = true;
        BtnDelete.IsEnabled = true;
        BtnPresetSettings.IsEnabled = true;
      }
    }

    /// <summary>
    /// A null (indeterminate) state leaves every line unchanged and only reapplies visibility.
    /// </summary>
    private void CheckBox_Checked(object sender, RoutedEventArgs e) {
      CheckBox box = (CheckBox)sender;
      if (box.IsChecked == true) {
        foreach (RegisterLine line in RegisterLineObservable) {
          line.Selected.IsChecked = true;
        }
      }

      if (box.IsChecked == false) {
        foreach (RegisterLine line in RegisterLineObservable) {
          line.Selected.IsChecked = false;
        }
      }

      UpdateVisibility();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      UpdateVisibility();
    }

    private void UpdateVisibility() {
      // True when no line is checked, which includes an empty list; Show Selection is then forced
      // off so the filter cannot hide every line.
      bool setall = RegisterLineObservable.All(x => x.Selected.IsChecked != true);
      if (setall) ShowSelection.IsChecked = false;
      foreach (RegisterLine line in RegisterLineObservable) {
        if (line.Selected.IsChecked != true && ShowSelection.IsChecked == true) {
          line.Visibility = Visibility.Hidden;
        }
        else {
          line.Visibility = Visibility.Visible;
        }
      }
      
      UpdateRegisterSelection();
    }

    /// <summary>
    /// Needs CurrentDevice to be set. It stores a new address list in display order, holding only
    /// the checked lines.
    /// </summary>
    private void UpdateRegisterSelection() {
      CurrentDevice.RegisterSelection.Adresses = RegisterLineObservable.Where(x => x.Selected.IsChecked == true).Select(x => x.setupVar.RegisterId).ToList();
      CurrentDevice.RegisterSelection.ShowSelection = ShowSelection.IsChecked == true;
    }

    private void ShowSelection_Checked(object sender, RoutedEventArgs e) {
      UpdateVisibility();
    }

    /// <summary>
    /// Checks exactly the lines whose value differs from their default. For example, Value 5 with
    /// DefaultValue 5 ends up unchecked.
    /// </summary>
    private void SelectChanged_Click(object sender, RoutedEventArgs e) {
      foreach (RegisterLine r in RegisterLineObservable) {
        r.Selected.IsChecked = r.setupVar.Value != r.setupVar.DefaultValue;
      }

      UpdateVisibility();
    }

#region Presets
    /// <summary>
    /// Rebuilds the list as the label, then site presets, then DataManager presets. Items are new
    /// objects, so the earlier choice is restored by the first preset with the same Name; with no
    /// match, nothing is selected.
    /// </summary>
    private void ReloadPresets() {
      RegisterSelection? selected = PreSelection.SelectedItem as RegisterSelection;
      PreSelection.Items.Clear();
      PreSelection.Items.Add(new Label() { Content = "New Preset" });

      foreach (var preset in ParentWindow.CurrentSite.GetPresets(this.CurrentDevice.Type))
        PreSelection.Items.Add(preset);

      foreach (var preset in DataManager.GetPresets(this.CurrentDevice.Type))
        PreSelection.Items.Add(preset);

      if (selected != null) {
        foreach (RegisterSelection preset in PreSelection.Items.OfType<RegisterSelection>()) {
          if (preset.Name == selected.Name) {
            PreSelection.SelectedItem = preset;
            break;
          }
        }
      }
    }

    private void PreSelection_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      if (PreSelection.SelectedItem != null)
        ShowPreset(PreSelection.SelectedItem as RegisterSelection);
    }

    /// <summary>
    /// Null arrives when the label is selected. Presets marked IsGlobal cannot be saved over or
    /// deleted from here.
    /// </summary>
    private void ShowPreset(RegisterSelection preset) {
      if (preset == null)
        return;
      
      ShowSelection.IsChecked = preset.ShowSelection;
      foreach (RegisterLine line in RegisterLineObservable) {
        line.Selected.IsChecked = preset.Adresses.Contains(line.setupVar.RegisterId);
      }
      
      UpdateVisibility();

      BtnSave.IsEnabled = !preset.IsGlobal;
      BtnDelete.IsEnabled = !preset.IsGlobal;
      BtnPresetSettings.IsEnabled = true;
    }

    /// <summary>
    /// Overwrites the preset in place with the current Show Selection flag and the checked
    /// addresses.
    /// </summary>
    private void UpdatePreset(RegisterSelection preset) {
      if (preset == null)
        return;
      preset.ShowSelection = ShowSelection.IsChecked == true;
      preset.Adresses.Clear();
      foreach (RegisterLine line in RegisterLineObservable) {
        if (line.Selected.IsChecked == true)
          preset.Adresses.Add(line.setupVar.RegisterId);
      }
      UpdateVisibility();
    }


    private void Save_Preset(object sender, RoutedEventArgs e) {
      RegisterSelection selected = PreSelection.SelectedItem as RegisterSelection;
      // No preset is selected, so ask for a name; an empty name or a cancelled dialog stops here.
      if (selected == null) {
        string input = TextInputDialog.GetInput(this);
        if (string.IsNullOrEmpty(input))
          return;
        // Write the checkboxes to the device first, so the copied selection matches what is on
        // screen.
        SaveChanges();
        RegisterSelection newpreset = new RegisterSelection(CurrentDevice.RegisterSelection);
        newpreset.Name = input;
        ParentWindow.CurrentSite.AddPreset(this.CurrentDevice.Type, newpreset);
        ReloadPresets();
        this.PreSelection.SelectedItem = newpreset;
      }
      else {
        UpdatePreset(selected);
        SaveChanges();
      }
    }

    /// <summary>
    /// Only site presets are edited. Whatever the dialog returns replaces the site list, however
    /// the dialog was closed.
    /// </summary>
    private void Edit_Preset(object sender, RoutedEventArgs e) {
      List<RegisterSelection> sitePresets = ParentWindow.CurrentSite.GetPresets(CurrentDevice.Type);
      PresetEdit wnd = new PresetEdit(sitePresets);
      wnd.ShowDialog();
      ParentWindow.CurrentSite.SetPresets(this.CurrentDevice.Type, wnd.GetRegisters());
      ReloadPresets();
    }

    private void Delete_Preset(object sender, RoutedEventArgs e) {
      RegisterSelection selected = PreSelection.SelectedItem as RegisterSelection;

      if (selected != null) {
        var result = MessageBox.Show(this.ParentWindow, "Are you sure you want to delete " + selected.Name + "?", "Please Confirm", MessageBoxButton.YesNo);
        if (result == MessageBoxResult.No)
          return;
        var list = ParentWindow.CurrentSite.GetPresets(this.CurrentDevice.Type);
        // Removal is by reference from the site list.
        list.Remove(selected);
        ParentWindow.CurrentSite.SetPresets(CurrentDevice.Type, list);
        ReloadPresets();
      }
    }


    #endregion
  }
}
