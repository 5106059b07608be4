using System.Configuration;

namespace ParameterLoadingUtility
{
  /// <summary>
  /// The user's settings, kept between runs.
  /// </summary>
  internal sealed class Settings : ApplicationSettingsBase
  {
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string xml_file_dir
    {
      get { return (string)this["xml_file_dir"]; }
      set { this["xml_file_dir"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("Office 2007 Green")]
    public string skin
    {
      get { return (string)this["skin"]; }
      set { this["skin"] = value; }
    }
  }
}
