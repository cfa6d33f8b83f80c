/*
 * Plain property holders for a last site name and a port string, the port defaulting to empty.
 */
using System.Text.Json;

namespace WPF_fjernkontrol.Data
{
  class LastSiteContent {
    public string LastSite { get; set; }
  }

  public class SettingsContent
  {
    public string Port { get; set; } = string.Empty;
  }
}
