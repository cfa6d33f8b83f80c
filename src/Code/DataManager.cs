/*
 * Finds, loads and saves the program's data files. The paths are split between two folders: the
 * user's roaming application data folder, in a subfolder named after the assembly, and a Json
 * folder beside the executable that holds the device templates and the register-selection presets.
 * GetPresets reads the preset file once into the shared GlobalRegisterSelectionPresets cache and
 * serves each device type from it. GetDevices reads every template file again on each call, and
 * both GetDevice overloads search that fresh list. CreateFolders creates the application data
 * subfolder and moves older files into it, so it has to run before settings or the last site are
 * written there.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using WPF_fjernkontrol;
using WPF_fjernkontrol.Code;
using WPF_fjernkontrol.Data;

namespace WPF_fjernkontrol.Code
{
    public static class DataManager
    {
        /// <summary>
        /// Returns the preset list for one device type. The file is read only while the cache is
        /// null, so changes to the file after the first call are not seen until the property is set
        /// back to null. A known type returns the cached list itself, so changes a caller makes to
        /// it change the shared presets. An unknown type gets a new empty list that is not stored.
        /// </summary>
        public static List<RegisterSelection> GetPresets(string deviceType)
        {
            if (GlobalRegisterSelectionPresets == null)
            {
                if (File.Exists(PresetsFileName))
                {
                    GlobalRegisterSelectionPresets = JsonConvert.DeserializeObject<Dictionary<string, List<RegisterSelection>>>(File.ReadAllText(PresetsFileName));
                }
                else
                {
                    // With no preset file, a default set for LV937 is built and, where the folder
                    // allows it, written so the file exists on the next run.
                    GlobalRegisterSelectionPresets = new();
                    GlobalRegisterSelectionPresets.Add("LV937", new()
                        {
                            new RegisterSelection {Name="Global 937",Adresses = new(){1,3}, ShowSelection=true },
                            new RegisterSelection {Name="Global 937(B)",Adresses = new(){2}, ShowSelection=false},
                            new RegisterSelection {Name="Global 937(C)",Adresses = new(){4}, ShowSelection=true}
                        });
                    try
                    {
                        // Writes indented JSON keyed by device type, the same shape that is read
                        // back above.
                        File.WriteAllText(PresetsFileName, JsonConvert.SerializeObject(GlobalRegisterSelectionPresets, Formatting.Indented));
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // A read-only program folder keeps the file from being written; the
                        // defaults are then built again on the next run.
                    }
                }
                // IsGlobal is marked JsonIgnore, so it never comes from the file and has to be set
                // after every load; RegisterSelection.Color draws these presets light gray.
                foreach (var s in GlobalRegisterSelectionPresets.SelectMany(x => x.Value))
                    s.IsGlobal = true;
            }

            // The lookup uses the dictionary's default comparer, so the device type must match the
            // key's letter case exactly.
            if (GlobalRegisterSelectionPresets.ContainsKey(deviceType))
                return GlobalRegisterSelectionPresets[deviceType];

            return new();
        }

        /// <summary>
        /// Rebuilds the whole template list and returns the first template whose Type matches, or
        /// null. A call with one argument binds here rather than to the overload with the optional
        /// silent flag, because C# prefers the candidate that needs no default values.
        /// </summary>
        public static async Task<Device?> GetDevice(string Type)
        {
            var templates = await GetDevices();
            return templates.FirstOrDefault(x => x.Type == Type);
        }

        /// <summary>
        /// Each json file in the template folder but the preset file becomes one Device; a file
        /// that fails to parse shows a message and is skipped, so the result may be empty.
        /// </summary>
        public static async Task<List<Device>> GetDevices()
        {
            List<Device> templates = new List<Device>();
            // The preset file is excluded by comparing path strings, which works because
            // PresetsFileName is built from the same TemplateFolder value that EnumerateFiles is
            // given.
            foreach (var file in Directory.EnumerateFiles(TemplateFolder, "*.json").Where(x => x != PresetsFileName))
            {
                try
                {
                    var deviceTxt = await File.ReadAllTextAsync(file);
                    var device = JsonConvert.DeserializeObject<Device>(deviceTxt);
                    // The Name from the json becomes the template's Type, and Name is emptied, so
                    // templates are told apart by Type only.
                    device.Type = device.Name;
                    device.Name = "";
                    device.Init();
                    // The presets are cleared after Init, so every template leaves here with an
                    // empty preset list.
                    device.RegisterSelectionPresets.Clear();
                    templates.Add(device);
                }
                catch (Exception ex)
                {
                    // Any exception in this file, including a null result from parsing, is
                    // reported once for that file, and the loop goes on to the next one.
                    MessageBox.Show("Error in json file " + file + ":\n" + ex.Message);
                }
            }
            return templates;
        }

        /// <summary>
        /// These are file dialog filters in the "description|pattern" form.
        /// </summary>
        public static string DeviceFileName { get; } = "device|*.pelmevoDevice";
        public static string SiteFileName { get; } = "site|*.pelmevoSite";
        public static string ParamFileName { get; } = "parameters|*.pelmevoParams";

        /// <summary>
        /// This is the per-user roaming application data folder plus the executing assembly's name;
        /// every path below that uses AppDataFolder lives under it.
        /// </summary>
        public static string AppDataFolder { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Assembly.GetExecutingAssembly().GetName().Name);
        public static string LicenseFileName { get; } = Path.Combine(AppDataFolder, "License.txt");
        public static string SettingsFileName { get; } = Path.Combine(AppDataFolder, "Settings.txt");
        public static string LastFileName { get; } = Path.Combine(AppDataFolder, "LastSite.txt");
        public static string ErrorFileName { get; } = Path.Combine(AppDataFolder, "Error.txt");
        public static string SiteDataFolder { get; } = Path.Combine(AppDataFolder, "Sites");
        public static string DeviceExportFolder { get; } = Path.Combine(AppDataFolder, "Export");
        public static string InstallerFolder { get; } = Path.Combine(AppDataFolder, "Installer");

        /// <summary>
        /// This is the "Json" folder next to the executing assembly's file; it holds the device
        /// templates and the preset file.
        /// </summary>
        public static string TemplateFolder { get; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, "Json");
        public static string PresetsFileName { get; } = Path.Combine(TemplateFolder, "Params.json");

        public static string AdressTranslationFileName { get; } = Path.Combine(AppDataFolder, "AdressTranslations.txt");

        /// <summary>
        /// The cache filled by GetPresets. It stays null until the first call, and setting it to
        /// null forces the file to be read again.
        /// </summary>
        public static Dictionary<string, List<RegisterSelection>>? GlobalRegisterSelectionPresets { get; set; } = null;



        /// <summary>
        /// Returns new default settings when the file does not exist; the optional argument lets
        /// another settings file be read instead.
        /// </summary>
        public static SettingsContent ReadSettings(string? settingsFileName=null)
        {
            settingsFileName ??= SettingsFileName;
            if (File.Exists(settingsFileName))
            {
                return JsonConvert.DeserializeObject<SettingsContent>(File.ReadAllText(settingsFileName));
            }
            return new SettingsContent();
        }

        /// <summary>
        /// Overwrites the whole file with indented JSON. The folder has to exist already, which
        /// CreateFolders ensures for the default path.
        /// </summary>
        public static void WriteSettings(SettingsContent settings, string? settingsFileName=null)
        {
            settingsFileName ??= SettingsFileName;
            File.WriteAllText(settingsFileName, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        /// <summary>
        /// The move of files into the new folder is triggered only by the new Sites folder being
        /// absent. When no old Sites folder exists to move, that folder is not created here, so the
        /// block runs again on the next call. Files already moved are not found a second time.
        /// </summary>
        public static void CreateFolders()
        {
            if (!Directory.Exists(SiteDataFolder))
            {
                var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var oldSitesFolder = Path.Combine(appDataFolder, "Sites");
                var oldSettingsFileName = Path.Combine(appDataFolder, "Settings.txt");
                var oldlastFileName = Path.Combine(appDataFolder, "LastSite.txt");
                var oldErrorFileName = Path.Combine(appDataFolder, "Error.txt");
                var oldAdressTranslationFileName = Path.Combine(appDataFolder, "AdressTranslations.txt");

                // Must come before UpdateLastSite and the moves, because all of them write into
                // this folder.
                if (!Directory.Exists(AppDataFolder))
                    Directory.CreateDirectory(AppDataFolder);

                if (File.Exists(oldlastFileName))
                {
                    var lastFile = JsonConvert.DeserializeObject<LastSiteContent>(File.ReadAllText(oldlastFileName));
                    // Rewrites the stored path so a site under the old root points to the same
                    // relative place under the new root, e.g. AppData\Roaming\Sites\a.pelmevoSite
                    // becomes AppData\Roaming\<assembly>\Sites\a.pelmevoSite.
                    // A file without a site path is carried over empty.
                    var fullPath = string.IsNullOrEmpty(lastFile?.LastSite) ? "" : Path.GetFullPath(lastFile.LastSite);
                    var oldRootPath = Path.GetFullPath(appDataFolder);

                    var newPath = fullPath.Replace(oldRootPath, AppDataFolder);

                    // Writes the rewritten path to the new LastSite.txt before the old file is
                    // deleted.
                    UpdateLastSite(newPath);
                    File.Delete(oldlastFileName);
                }

                // Directory.Move needs the target not to exist, which the check on SiteDataFolder
                // above guarantees.
                if (Directory.Exists(oldSitesFolder))
                    Directory.Move(oldSitesFolder, SiteDataFolder);
                if (!Directory.Exists(InstallerFolder))
                    Directory.CreateDirectory(InstallerFolder);

                // File.Move without overwrite throws if the target file already exists.
                if (File.Exists(oldSettingsFileName))
                    File.Move(oldSettingsFileName, SettingsFileName);
                if (File.Exists(oldErrorFileName))
                    File.Move(oldErrorFileName, ErrorFileName);
                if (File.Exists(oldAdressTranslationFileName))
                    File.Move(oldAdressTranslationFileName, AdressTranslationFileName);
            }

            // The export folder is checked on every call, whether or not the move ran.
            if (!Directory.Exists(DeviceExportFolder))
            {
                Directory.CreateDirectory(DeviceExportFolder);
            }
        }

        /// <summary>
        /// Returns the stored last-site path only when it names a file that still exists. In every
        /// other case the argument comes back unchanged. A read or parse failure is appended to the
        /// error file with the current time instead of being raised.
        /// </summary>
        public static string OpenLastSite(string currentSiteFilename)
        {
            try
            {
                if (File.Exists(LastFileName))
                {
                    var lastFile = JsonConvert.DeserializeObject<LastSiteContent>(File.ReadAllText(LastFileName));
                    if (!string.IsNullOrEmpty(lastFile.LastSite) && File.Exists(lastFile.LastSite))
                    {
                        return lastFile.LastSite;
                    }
                }
            }
            catch (Exception e)
            {
                File.AppendAllText(DataManager.ErrorFileName, $"{DateTime.Now} {e} {Environment.NewLine}");
            }
            return currentSiteFilename;
        }

        /// <summary>
        /// Replaces the file with a JSON object holding just this one path.
        /// </summary>
        public static void UpdateLastSite(string filename)
        {
            File.WriteAllText(LastFileName, JsonConvert.SerializeObject(new LastSiteContent { LastSite = filename }, Formatting.Indented));
        }

        /// <summary>
        /// Unlike the other overload, more than one template of the same type is an error.
        /// SingleOrDefault throws, the catch reports it and null is returned. The silent flag hides
        /// both messages but not the null result. Errors inside GetDevices itself fall outside this
        /// try.
        /// </summary>
        internal static async Task<Device?> GetDevice(string type, bool silent = false)
        {
            var templates = await DataManager.GetDevices();
            try
            {
                var template = templates.SingleOrDefault(x => x.Type == type);
                if (template == null)
                {
                    if (!silent)
                        MessageBox.Show("No template of type: '" + type + "' found", "Error", MessageBoxButton.OK);
                }
                return template;
            }
            catch (Exception)
            {
                if (!silent)
                    MessageBox.Show("Multiple templates of type: '" + type + "' found", "Error", MessageBoxButton.OK);
            }
            return null;

        }
    }
}
