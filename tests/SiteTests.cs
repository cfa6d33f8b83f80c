/*
 * Tests how Site gathers register-selection presets per device type and prepares devices when a
 * site is loaded. Presets are kept in a dictionary keyed by type; missing or null entries become
 * empty lists, and a preset with an existing name replaces the older one.
 */
using System.Collections.Generic;
using System.Linq;
using WPF_fjernkontrol;
using WPF_fjernkontrol.Code;
using Xunit;

namespace WPF_fjernkontrol.Tests
{
    public class SiteTests
    {
        [Fact]
        public void LoadedMovesPresetsAndPreparesDevices()
        {
            var first = new Device { Type = "LV937", Adress = 12 };
            first.Setup.Add(new SetupVar { RegisterId = 5, Value = 7 });
            first.Setup.Add(new SetupVar { RegisterId = 2, Value = 3 });
            first.RegisterSelectionPresets.Add(new RegisterSelection { Name = "Pumps" });
            // This device already has a selection and one info entry, so Loaded must keep both as
            // they are.
            var second = new Device { Type = "LV937", Adress = 3, RegisterSelection = new RegisterSelection { Adresses = { 2 } } };
            second.Setup.Add(new SetupVar { RegisterId = 2 });
            second.RegisterSelectionPresets.Add(new RegisterSelection { Name = "Pumps" });
            second.InfoWindow1.Setup.Add(new BaseSetupVar());
            var site = new Site { Devices = { first, second } };

            site.Loaded();

            // The second device's preset has a name that is already taken, so it is stored with an
            // underscore and the device address added: Pumps_3 for address 3.
            Assert.Equal(new[] { "Pumps", "Pumps_3" }, site.GetPresets("LV937").Select(x => x.Name));
            Assert.Empty(first.RegisterSelectionPresets);
            Assert.Empty(second.RegisterSelectionPresets);
            // Loaded sets each OldValue to the current Value, so no register starts out marked as
            // changed.
            Assert.All(first.Setup, x => Assert.Equal(x.Value, x.OldValue));
            // Without a selection, a device selects every Setup register in Setup order, so the
            // ids are 5 and then 2, not sorted.
            Assert.Equal(new[] { 5, 2 }, first.RegisterSelection.Adresses);
            Assert.Equal(new[] { 2 }, second.RegisterSelection.Adresses);
            // Empty info windows are filled with consecutive register ids: 10 for the first
            // window, 4 for the second and 7 for the third.
            Assert.Equal(Enumerable.Range(0, 10), first.InfoWindow1.Setup.Select(x => x.RegisterId));
            Assert.Equal(Enumerable.Range(0, 4), first.InfoWindow2.Setup.Select(x => x.RegisterId));
            Assert.Equal(Enumerable.Range(0, 7), first.InfoWindow3.Setup.Select(x => x.RegisterId));
            // The second device keeps its single entry and gets none added to its other two
            // windows.
            Assert.Single(second.InfoWindow1.Setup);
            Assert.Empty(second.InfoWindow2.Setup);
            Assert.Empty(second.InfoWindow3.Setup);
        }

        [Fact]
        public void PresetsAreReplacedByNameAndNeverNull()
        {
            var site = new Site();
            site.AddPreset("LV937", new RegisterSelection { Name = "A" });
            site.AddPreset("LV937", new RegisterSelection { Name = "B" });
            var replacement = new RegisterSelection { Name = "A" };
            site.AddPreset("LV937", replacement);
            // Replacing A removes the old entry and appends the new one, so B comes first.
            Assert.Equal(new[] { "B", "A" }, site.GetPresets("LV937").Select(x => x.Name));
            Assert.Same(replacement, site.GetPresets("LV937").Last());

            var missing = site.GetPresets("LV949");
            Assert.Empty(missing);
            // GetPresets stores the new empty list it returns, and does the same for a null entry,
            // so later calls give the same instance.
            Assert.Same(missing, site.RegisterSelectionPresets["LV949"]);
            site.RegisterSelectionPresets["LV950"] = null;
            var fromNull = site.GetPresets("LV950");
            Assert.Empty(fromNull);
            Assert.Same(fromNull, site.RegisterSelectionPresets["LV950"]);

            var replacedList = new List<RegisterSelection>();
            var newList = new List<RegisterSelection>();
            site.SetPresets("LV937", replacedList);
            site.SetPresets("LV951", newList);
            // SetPresets stores the given list itself, both when it replaces a type and when it
            // adds a new one.
            Assert.Same(replacedList, site.GetPresets("LV937"));
            Assert.Same(newList, site.GetPresets("LV951"));
        }
    }
}
