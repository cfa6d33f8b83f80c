/*
 * Models a site made of devices, each with setup variables, three info windows of registers and
 * register-selection presets, and writes demo data as indented JSON with Newtonsoft.Json.
 * Site.Loaded walks every device in turn. For each one it fills empty info windows, records each
 * setup value as its old value, and builds a default register selection. It then moves the
 * device's own presets into the site-level dictionary keyed by device type, renaming any whose
 * name already exists by appending the device address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using WPF_fjernkontrol.Code;

namespace WPF_fjernkontrol {
    public class BaseSetupVar {
        public string Name { get; set; } = "Variabel";
        public int RegisterId { get; set; }
        public string HelpText { get; set; } = "Regulates xyz";
        public int Value { get; set; }
        public SpecialSetupVarType SpecialCase { get; set; }
    }

    public class SetupVar : BaseSetupVar {
        public string Unit { get; set; } = "%";
        public int DefaultValue { get; set; } = 0;
        public int MinValue { get; set; } = 0;
        public int MaxValue { get; set; } = 1024;
        public int OldValue { get; set; }
        /// <summary>
        /// With an argument, Value is set first. Either way OldValue ends equal to Value, so a call
        /// with no argument just records the current Value as the baseline.
        /// </summary>
        public void ValueUpdated(int? newValue = null) {
            if (newValue != null) Value = (int)newValue;
            OldValue = Value;
        }
    }

    public class Site {
        public string Name { get; set; }
        public List<Device> Devices { get; set; } = new List<Device>();
        public Dictionary<string, List<RegisterSelection>> RegisterSelectionPresets { get; set; } = new Dictionary<string, List<RegisterSelection>>();

        
        /// <summary>
        /// Devices are handled one at a time, so presets from earlier devices are already in the
        /// dictionary when later devices are checked for name clashes. Clearing each device's list
        /// afterwards stops a second Loaded call from copying the same presets again.
        /// </summary>
        public void Loaded() {
            Devices.ForEach(x => {
                x.GenerateInfoWindows();
                x.Setup.ForEach(y => y.ValueUpdated());
                x.Init();
                // The same RegisterSelection object is passed on and may be renamed in place
                // before it is stored.
                foreach(var p in x.RegisterSelectionPresets) {
                    UpgradePreset(x.Type, p, x.Adress);
                }
                x.RegisterSelectionPresets.Clear();
            });
        }

        public Site Randomize() {
            Random rnd = new Random();
            Name = RandomName.GenerateName(10);
            // rnd.Next(4,10) is evaluated again on every pass, so the loop limit is redrawn from 4
            // to 9 each time and the number of devices added depends on those draws.
            for(int i = 0; i < rnd.Next(4,10); i++) {
                Devices.Add(new Device().Randomize());
            }
            // Overwrites Site-Demo.txt in the current working directory.
            File.WriteAllText("Site-Demo.txt", JsonConvert.SerializeObject(this, Formatting.Indented));
            return this;
        }

        /// <summary>
        /// Creates an empty list for an unknown type, or when the stored value is null, so the
        /// result is never null. It is the stored list itself, so adding to it changes the site.
        /// </summary>
        public List<RegisterSelection> GetPresets(string deviceType) {
            if (!RegisterSelectionPresets.ContainsKey(deviceType)) 
                RegisterSelectionPresets.Add(deviceType, new List<RegisterSelection>());
            if (RegisterSelectionPresets[deviceType] == null) RegisterSelectionPresets[deviceType] = new List<RegisterSelection>();
            return RegisterSelectionPresets[deviceType];
        }
        
        /// <summary>
        /// Example: type LV949 already has a preset "Pump", and a device at address 12 brings
        /// another "Pump". That one is renamed "Pump_12" and added. If "Pump_12" also exists,
        /// AddPreset replaces it.
        /// </summary>
        public void UpgradePreset(string deviceType, RegisterSelection newPreset, int DeviceId) {
            var list = GetPresets(deviceType);
            var existingPreset = list.FirstOrDefault(x => x.Name == newPreset.Name);
            if (existingPreset != null) newPreset.Name = $"{newPreset.Name}_{DeviceId}";
            AddPreset(deviceType, newPreset);
        }
        /// <summary>
        /// Removes only the first preset with the same name and then appends, so names stay unique
        /// within a type as long as presets are added through here.
        /// </summary>
        public void AddPreset(string deviceType, RegisterSelection newPreset) {
            var list = GetPresets(deviceType);
            var existingPreset = list.FirstOrDefault(x => x.Name == newPreset.Name);
            if (existingPreset != null) RegisterSelectionPresets[deviceType].Remove(existingPreset);
            RegisterSelectionPresets[deviceType].Add(newPreset);
        }
        /// <summary>
        /// Stores the given list reference as is, replacing any earlier list. A null list is stored
        /// too, and GetPresets swaps it for an empty one later.
        /// </summary>
        public void SetPresets(string deviceType, List<RegisterSelection> newPresets) {
            if (!RegisterSelectionPresets.ContainsKey(deviceType)) 
                RegisterSelectionPresets.Add(deviceType, newPresets);
            else
                RegisterSelectionPresets[deviceType] = newPresets;
        }
        
    }
    public class InfoWindowDefinition {
        public string Name { get; set; }
        public List<BaseSetupVar> Setup { get; set; } = new List<BaseSetupVar>();
    }
    public class Device {
        public string Type { get; set; } = "LV949";
        public string Name { get; set; }
        public int Adress { get; set; }
        public RegisterSelection RegisterSelection { get; set; }
        public List<SetupVar> Setup { get; set; } = new List<SetupVar>();
        public InfoWindowDefinition InfoWindow1 { get; set; } = new InfoWindowDefinition() { 
            Name = "AIN" 
        };
        public InfoWindowDefinition InfoWindow2 { get; set; } = new InfoWindowDefinition() { 
            Name = "AOUT"
        };
        public InfoWindowDefinition InfoWindow3 { get; set; } = new InfoWindowDefinition() { 
            Name = "FLOW"
        };
        public string Note { get; set; } = "Lorem ipsum dolor sit amet, consectetur adipisci elit, sed eiusmod tempor incidunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrum exercitationem ullam corporis suscipit laboriosam, nisi ut aliquid ex ea commodi consequatur. Quis aute iure reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint obcaecat cupiditat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.";
        public List<RegisterSelection> RegisterSelectionPresets { get; set; } = new List<RegisterSelection>();

        /// <summary>
        /// Runs only when no selection exists. The selection covers the register ids of all setup
        /// variables in list order, with duplicates kept.
        /// </summary>
        public void Init() {
            if (RegisterSelection == null) {
                RegisterSelection = new RegisterSelection();
                RegisterSelection.Adresses = Setup.ConvertAll(x => x.RegisterId);
            }
        }
        /// <summary>
        /// Builds 100 variables named RegisterNavn_0 to RegisterNavn_99. Register ids are 0 to 254
        /// and may repeat, values are 0 to 1023, and the address is 0 to 254. The result overwrites
        /// Device-Demo.txt.
        /// </summary>
        public Device Randomize() {
            Random rnd = new Random();
            Name = RandomName.GenerateName(0);
            Adress = rnd.Next(255);

            for(int i = 0; i < 100;i++) {
                string varName = "RegisterNavn_"+i;
                SetupVar setup = new SetupVar() {
                    Name = varName,
                    RegisterId = rnd.Next(255),
                    Value = rnd.Next(1024)
                };
                setup.ValueUpdated();
                Setup.Add(setup);
            }
            Init();
            GenerateInfoWindows();
            File.WriteAllText("Device-Demo.txt", JsonConvert.SerializeObject(this, Formatting.Indented));
            return this;
        }
        public void GenerateInfoWindows() {
            // Only InfoWindow1 is checked. If it already has entries, all three windows are left
            // as they are; otherwise windows 2 and 3 are appended to even if they already hold
            // entries.
            if (this.InfoWindow1.Setup.Count > 0) return;
            // Adds 10, 4 and 7 entries named from the window name, such as AIN_1 to AIN_10, with
            // zero-based register ids and value 0.
            for (int i = 0; i < 10; i++) {
                string varName = $"{this.InfoWindow1.Name}_{i + 1}";
                BaseSetupVar setup = new BaseSetupVar() {
                    Name = varName,
                    RegisterId = i,
                    Value = 0
                };
                this.InfoWindow1.Setup.Add(setup);
            }
            for (int i = 0; i < 4; i++) {
                string varName = $"{this.InfoWindow2.Name}_{i + 1}";
                BaseSetupVar setup = new BaseSetupVar() {
                    Name = varName,
                    RegisterId = i,
                    Value = 0
                };
                this.InfoWindow2.Setup.Add(setup);
            }
            for (int i = 0; i < 7; i++) {
                string varName = $"{this.InfoWindow3.Name}_{i + 1}";
                BaseSetupVar setup = new BaseSetupVar() {
                    Name = varName,
                    RegisterId = i,
                    Value = 0
                };
                this.InfoWindow3.Setup.Add(setup);
            }
        }
        /// <summary>
        /// For example, "LV949-Pump (12)".
        /// </summary>
        public override string ToString() {
            return $"{this.Type}-{this.Name} ({this.Adress})";
        }
            
    }
}
