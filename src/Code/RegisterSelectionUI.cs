/*
 * A named list of register addresses with a show flag, and a UI subclass that adds a selection
 * flag. IsGlobal, IsSelected and Color are kept out of JSON, so loading or copying through JSON
 * leaves them at their defaults.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using WPF_fjernkontrol.Code;

namespace WPF_fjernkontrol.Code
{
    public class RegisterSelectionUI : RegisterSelection
    {
        [JsonIgnore]
        public bool IsSelected { get; set; }

        /// <summary>
        /// Copies through JSON, so the result has IsGlobal and IsSelected false even when the
        /// source is a global preset.
        /// </summary>
        public static RegisterSelectionUI FromRegisterSelection(RegisterSelection r)
        {
            return r.JsonCloneTo<RegisterSelectionUI>();
        }
    }

    public class RegisterSelection
    {
        public List<int> Adresses { get; set; } = new List<int>();

        public RegisterSelection()
        {
        }

        [JsonIgnore]
        public bool IsGlobal = false;

        /// <summary>
        /// Gives the copy its own address list; IsGlobal is not copied and stays false.
        /// </summary>
        public RegisterSelection(RegisterSelection registerSelection)
        {
            this.Name = registerSelection.Name;
            this.Adresses = registerSelection.Adresses.ToList();
            this.ShowSelection = registerSelection.ShowSelection;
        }

        public string Name { get; set; }
        public bool ShowSelection { get; set; }

        [JsonIgnore]
        public SolidColorBrush Color => IsGlobal ? Brushes.LightGray : Brushes.Transparent;

        public override string ToString()
        {
            return Name;
        }
    }
}
