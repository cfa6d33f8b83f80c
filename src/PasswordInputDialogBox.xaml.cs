/*
 * Asks for a user name and password and checks them against a semicolon-separated license list
 * fetched over HTTP. It returns the user and an expiry date to the caller of GetInput. OK_Click
 * disables the window while CheckLicense runs and closes it only when the expiry is in the future,
 * so a failed check leaves the dialog open for another try. The downloaded list is kept in
 * LicenseFile for later attempts.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPF_fjernkontrol
{
    /// <summary>
    /// Interaction logic for PasswordInputDialog.xaml
    /// </summary>
    public partial class PasswordInputDialog : Window
    {
        UserNameAndPassword returnvalue = new UserNameAndPassword();
        private string? LicenseFile = null;

        public PasswordInputDialog()
        {
            InitializeComponent();
        }

        private async Task<DateTime> CheckLicense(string username, string password)
        {
            Caption.Content = "License Check";
            Caption.Foreground = Brushes.Black;

            // A failed download leaves LicenseFile null, so the next attempt downloads again; when
            // the list is already held, a short pause runs instead.
            if (LicenseFile == null)
            {
                try
                {
                    HttpClient http = new HttpClient();
                    var dat = await http.GetAsync("https://licenses.example/setuptool/Licens_List_exp.csv");
                    LicenseFile = await dat.Content.ReadAsStringAsync();
                }
                catch
                {
                    MessageBox.Show("could not access license server");
                    return DateTime.MinValue;
                }
            }
            else
            {
                await Task.Delay(500);
            }

            StringReader reader = new StringReader(LicenseFile);

            string line;
            while ((line = reader.ReadLine()?.Trim()) != null)
            {
                if (line.StartsWith('#'))
                    continue;
                if (!line.Any())
                    continue;

                var coloumns = line.Split(";");
                if (!coloumns.Any())
                    continue;
               
                // Columns 2 and 3 hold the user name and password, and both are compared ignoring
                // case.
                if (String.Compare(coloumns[2], username, true) != 0)
                    continue;

                if (String.Compare(coloumns[3], password, true) != 0)
                    continue;

                DateTime licenseEndTime = DateTime.MinValue;
                // The end date in column 4 is tried as day-month-year with a two-digit month, then
                // with a one-digit month, then in any invariant format. If none of these parses,
                // it stays MinValue and the license counts as expired.
                if (DateTime.TryParseExact(coloumns[4], "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var parsedTime))
                    licenseEndTime = parsedTime;
                else if (DateTime.TryParseExact(coloumns[4], "dd-M-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out parsedTime))
                    licenseEndTime = parsedTime;
                else if (DateTime.TryParse(coloumns[4], CultureInfo.InvariantCulture, out parsedTime))
                    licenseEndTime = parsedTime;

                // Whole days left, truncated: an end date 12 hours away gives 0, which counts as
                // expired.
                int validTime = (int)(licenseEndTime - DateTime.Now).TotalDays;

                if (validTime <= 0)
                {
                    Caption.Content = "License expired";
                    Caption.Foreground = Brushes.Red;
                    return DateTime.MinValue;
                }

                // Column 5 caps the offline days, e.g. 40 days left with a cap of 30 grants 30.
                validTime = Math.Min(validTime, int.Parse(coloumns[5]));

                MessageBox.Show($"Success, you have {validTime} days offline acces");
                return DateTime.Now.AddDays(validTime);
            }

            Caption.Content = "License not found";
            Caption.Foreground = Brushes.Red;
            return DateTime.MinValue;
        }

        public static UserNameAndPassword GetInput(string userName)
        {
            PasswordInputDialog dlg = new PasswordInputDialog();
            dlg.UserNameInputBox.Text = userName;
            dlg.ShowDialog();
            // Cancelling or closing the window returns the defaults, or the typed user with
            // MinValue if a check failed first.
            return dlg.returnvalue;
        }

        private async void OK_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;
            returnvalue.User = UserNameInputBox.Text;
           returnvalue.ExpirationDate = await CheckLicense(UserNameInputBox.Text, PasswordInputBox.Password);
            this.IsEnabled = true;
           if (returnvalue.ExpirationDate > DateTime.Now)
                this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

    public class UserNameAndPassword
    {
        public string User { get; set; } = string.Empty;
        /// <summary>
        /// MinValue marks that there is no valid license.
        /// </summary>
        public DateTime ExpirationDate { get; set; } = DateTime.MinValue;
    }
}
