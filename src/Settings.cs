/*
 * Keeps per-user values between runs through ApplicationSettingsBase. Each property reads and
 * writes the base indexer under a key equal to its own name, and its attributes mark it
 * user-scoped with a default string converted to the property's type. Default is the one shared
 * instance the rest of the program reads. Changed values are written out only when Save is called
 * on it.
 */
using System.Configuration;

namespace ParameterLoadingUtility
{
  /// <summary>
  /// The user's settings, kept between runs.
  /// </summary>
  internal sealed class Settings : ApplicationSettingsBase
  {
    /// <summary>
    /// Synchronized marks the instance for thread-safe access and returns that same instance, which
    /// is why the result can be cast back to Settings.
    /// </summary>
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string xml_file_dir
    {
      // The indexer key must match the property name exactly; a mismatched key throws
      // SettingsPropertyNotFoundException on first use.
      get { return (string)this["xml_file_dir"]; }
      set { this["xml_file_dir"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("Office 2007 Green")]
    public string skin
    {
      // Holds a skin name as text, "Office 2007 Green" until the user stores another.
      get { return (string)this["skin"]; }
      set { this["skin"] = value; }
    }

    // Das: its Controller menu switches. It serves the IP configuration and the CAN status, not
    // the HMI addresses or the EB07 version.
    [UserScopedSetting]
    [DefaultSettingValue("True")]
    public bool DasWcuControllerIpAddressConfigEnabled
    {
      // Default strings such as "True" are converted by the bool type's converter, so they must be
      // valid bool text.
      get { return (bool)this["DasWcuControllerIpAddressConfigEnabled"]; }
      set { this["DasWcuControllerIpAddressConfigEnabled"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("True")]
    public bool DasDataunitControllerIpAddressConfigEnabled
    {
      get { return (bool)this["DasDataunitControllerIpAddressConfigEnabled"]; }
      set { this["DasDataunitControllerIpAddressConfigEnabled"] = value; }
    }

    /// <summary>
    /// This feature has a single Ccu switch, while each of the others has a Wcu and a Dataunit
    /// pair, giving seven switches in all.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("False")]
    public bool DasCcuHmiIpAddressesRetrievalEnabled
    {
      get { return (bool)this["DasCcuHmiIpAddressesRetrievalEnabled"]; }
      set { this["DasCcuHmiIpAddressesRetrievalEnabled"] = value; }
    }

    /// <summary>
    /// The two EB07 switches default to off, while the IP configuration and CAN status pairs
    /// default to on.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("False")]
    public bool DasWcuEb07VersionRetrievalEnabled
    {
      get { return (bool)this["DasWcuEb07VersionRetrievalEnabled"]; }
      set { this["DasWcuEb07VersionRetrievalEnabled"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("False")]
    public bool DasDataunitEb07VersionRetrievalEnabled
    {
      get { return (bool)this["DasDataunitEb07VersionRetrievalEnabled"]; }
      set { this["DasDataunitEb07VersionRetrievalEnabled"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("True")]
    public bool DasWcuCanBusStatusRetrievalEnabled
    {
      get { return (bool)this["DasWcuCanBusStatusRetrievalEnabled"]; }
      set { this["DasWcuCanBusStatusRetrievalEnabled"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("True")]
    public bool DasDataunitCanBusStatusRetrievalEnabled
    {
      get { return (bool)this["DasDataunitCanBusStatusRetrievalEnabled"]; }
      set { this["DasDataunitCanBusStatusRetrievalEnabled"] = value; }
    }
  }
}
