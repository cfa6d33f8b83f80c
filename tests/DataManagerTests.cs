/*
 * Tests DataManager's file handling: settings keep their port and fall back to an empty one, the
 * last-site record falls back to a given name and logs unreadable JSON, and CreateFolders moves
 * old files from the application-data root into its current folders. A module initializer points
 * the application-data folder at an empty temporary folder before any test runs. The tests share
 * DataManager's folders, so they are grouped in one xUnit collection.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using WPF_fjernkontrol.Code;
using WPF_fjernkontrol.Data;
using Xunit;

namespace WPF_fjernkontrol.Tests
{
    internal static class TestFolders
    {
        /// <summary>
        /// DataManager fixes its folders from the application-data folder once, so that folder is
        /// pointed at a fresh temporary one before any test touches DataManager.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryApplicationData()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // On Unix-like systems, .NET reads the application-data folder from this variable.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }
    }

    /// <summary>
    /// Tests in one xUnit collection do not run in parallel with each other.
    /// </summary>
    [Collection("DataManager")]
    public class DataManagerTests
    {
        [Fact]
        public void SettingsKeepThePort()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // An explicit file path keeps this test away from the default settings file.
            DataManager.WriteSettings(new SettingsContent { Port = "COM3" }, file);
            Assert.Equal("COM3", DataManager.ReadSettings(file).Port);
            File.Delete(file);
            // A missing settings file gives a default object with an empty port.
            Assert.Equal("", DataManager.ReadSettings(file).Port);
        }

        [Fact]
        public void LastSiteFallsBackToTheGivenName()
        {
            Directory.CreateDirectory(DataManager.AppDataFolder);
            var site = Path.Combine(DataManager.AppDataFolder, "last.pelmevoSite");
            File.WriteAllText(site, "{}");
            DataManager.UpdateLastSite(site);
            // The record names an existing file, so that file is returned instead of the fallback.
            Assert.Equal(site, DataManager.OpenLastSite("given"));

            File.Delete(site);
            // The record still names the deleted file, so the fallback is returned.
            Assert.Equal("given", DataManager.OpenLastSite("given"));

            File.WriteAllText(DataManager.LastFileName, "not json");
            var errorsBefore = File.Exists(DataManager.ErrorFileName) ? File.ReadAllText(DataManager.ErrorFileName) : "";
            Assert.Equal("given", DataManager.OpenLastSite("given"));
            var errorsAfter = File.ReadAllText(DataManager.ErrorFileName);
            // The log must have grown by an appended entry, not been rewritten, and that new part
            // must name the JSON parse exception.
            Assert.StartsWith(errorsBefore, errorsAfter);
            Assert.Contains(nameof(JsonReaderException), errorsAfter.Substring(errorsBefore.Length));
        }

        [Fact]
        public void CreateFoldersMovesOldFilesUnderTheAssemblyFolder()
        {
            var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var oldSite = Path.Combine(root, "Sites", "a.pelmevoSite");
            Directory.CreateDirectory(Path.GetDirectoryName(oldSite));
            File.WriteAllText(oldSite, "{}");
            File.WriteAllText(Path.Combine(root, "Settings.txt"), JsonConvert.SerializeObject(new SettingsContent { Port = "COM7" }));
            File.WriteAllText(Path.Combine(root, "LastSite.txt"), JsonConvert.SerializeObject(new LastSiteContent { LastSite = oldSite }));

            // The old Sites folder, Settings.txt and LastSite.txt are set up in the root above,
            // and are expected to be moved.
            DataManager.CreateFolders();

            var newSite = Path.Combine(DataManager.SiteDataFolder, "a.pelmevoSite");
            Assert.True(File.Exists(newSite));
            Assert.False(Directory.Exists(Path.Combine(root, "Sites")));
            Assert.False(File.Exists(Path.Combine(root, "Settings.txt")));
            Assert.False(File.Exists(Path.Combine(root, "LastSite.txt")));
            Assert.Equal("COM7", DataManager.ReadSettings().Port);
            // The last-site path is rewritten to point at the moved site file.
            Assert.Equal(newSite, DataManager.OpenLastSite(""));
            Assert.True(Directory.Exists(DataManager.DeviceExportFolder));

            // A last-site file without a site path must not stop the migration.
            Directory.Move(DataManager.SiteDataFolder, Path.Combine(root, "Sites"));
            // The site folder is moved back and the record has no LastSite value, so this second
            // run must still move the files and remove the record.
            File.WriteAllText(Path.Combine(root, "LastSite.txt"), "{}");
            DataManager.CreateFolders();
            Assert.True(File.Exists(newSite));
            Assert.False(File.Exists(Path.Combine(root, "LastSite.txt")));
        }
    }
}
