/*
 * Exposes the strings and one icon of a resource table embedded under this class's full name. Each
 * property does a fresh lookup by a key spelled the same as the property. This class caches
 * nothing; the ResourceManager picks the entry for the current UI culture and falls back to the
 * neutral one, so a satellite table can change what a caller receives. A key with no entry yields
 * null rather than an error, while an entry of the wrong type makes GetString or the cast throw.
 */
using System.Drawing;
using System.Resources;

namespace ParameterLoadingUtility.Properties
{
  /// <summary>
  /// The strings and icon kept in Resources.resx.
  /// </summary>
  internal static class Resources
  {
    /// <summary>
    /// Built from typeof(Resources), so the base name is
    /// ParameterLoadingUtility.Properties.Resources. Renaming or moving the class changes the name
    /// the embedded table must carry; if no such table is found, every lookup throws
    /// MissingManifestResourceException.
    /// </summary>
    private static readonly ResourceManager Manager = new ResourceManager(typeof(Resources));

    /// <summary>
    /// Keys are string literals that the compiler does not check against the .resx. Renaming a
    /// property is harmless only if its literal stays the same, and a misspelt literal shows up
    /// only as null at run time.
    /// </summary>
    internal static string msgErrorPreviewTimeRange => Manager.GetString("msgErrorPreviewTimeRange");
    internal static string msgErrorWrongInputFormat => Manager.GetString("msgErrorWrongInputFormat");
    internal static string msgErrorEngineRpmRange => Manager.GetString("msgErrorEngineRpmRange");
    // TwinPumper
    internal static string AIN1_001_DESCRIPTION => Manager.GetString("AIN1_001_DESCRIPTION");
    /// <summary>
    /// The AIN1 group has eight entries, numbered 001, 002 and 023 to 028. There is no indexer, so
    /// a caller going through channels must choose the property for each number itself.
    /// </summary>
    internal static string AIN1_002_DESCRIPTION => Manager.GetString("AIN1_002_DESCRIPTION");
    internal static string AIN1_023_DESCRIPTION => Manager.GetString("AIN1_023_DESCRIPTION");
    internal static string AIN1_024_DESCRIPTION => Manager.GetString("AIN1_024_DESCRIPTION");
    internal static string AIN1_025_DESCRIPTION => Manager.GetString("AIN1_025_DESCRIPTION");
    internal static string AIN1_026_DESCRIPTION => Manager.GetString("AIN1_026_DESCRIPTION");
    internal static string AIN1_027_DESCRIPTION => Manager.GetString("AIN1_027_DESCRIPTION");
    internal static string AIN1_028_DESCRIPTION => Manager.GetString("AIN1_028_DESCRIPTION");
    /// <summary>
    /// N1 has eight entries, 001 to 008, and each one is a separate lookup with its own key.
    /// </summary>
    internal static string N1_001_DESCRIPTION => Manager.GetString("N1_001_DESCRIPTION");
    internal static string N1_002_DESCRIPTION => Manager.GetString("N1_002_DESCRIPTION");
    internal static string N1_003_DESCRIPTION => Manager.GetString("N1_003_DESCRIPTION");
    internal static string N1_004_DESCRIPTION => Manager.GetString("N1_004_DESCRIPTION");
    internal static string N1_005_DESCRIPTION => Manager.GetString("N1_005_DESCRIPTION");
    internal static string N1_006_DESCRIPTION => Manager.GetString("N1_006_DESCRIPTION");
    internal static string N1_007_DESCRIPTION => Manager.GetString("N1_007_DESCRIPTION");
    internal static string N1_008_DESCRIPTION => Manager.GetString("N1_008_DESCRIPTION");
    /// <summary>
    /// PID1 likewise has eight entries, 001 to 008.
    /// </summary>
    internal static string PID1_001_DESCRIPTION => Manager.GetString("PID1_001_DESCRIPTION");
    internal static string PID1_002_DESCRIPTION => Manager.GetString("PID1_002_DESCRIPTION");
    internal static string PID1_003_DESCRIPTION => Manager.GetString("PID1_003_DESCRIPTION");
    internal static string PID1_004_DESCRIPTION => Manager.GetString("PID1_004_DESCRIPTION");
    internal static string PID1_005_DESCRIPTION => Manager.GetString("PID1_005_DESCRIPTION");
    internal static string PID1_006_DESCRIPTION => Manager.GetString("PID1_006_DESCRIPTION");
    internal static string PID1_007_DESCRIPTION => Manager.GetString("PID1_007_DESCRIPTION");
    internal static string PID1_008_DESCRIPTION => Manager.GetString("PID1_008_DESCRIPTION");
    /// <summary>
    /// DIO1 has sixteen entries, 001 to 016, the largest numbered group here.
    /// </summary>
    internal static string DIO1_001_DESCRIPTION => Manager.GetString("DIO1_001_DESCRIPTION");
    internal static string DIO1_002_DESCRIPTION => Manager.GetString("DIO1_002_DESCRIPTION");
    internal static string DIO1_003_DESCRIPTION => Manager.GetString("DIO1_003_DESCRIPTION");
    internal static string DIO1_004_DESCRIPTION => Manager.GetString("DIO1_004_DESCRIPTION");
    internal static string DIO1_005_DESCRIPTION => Manager.GetString("DIO1_005_DESCRIPTION");
    internal static string DIO1_006_DESCRIPTION => Manager.GetString("DIO1_006_DESCRIPTION");
    internal static string DIO1_007_DESCRIPTION => Manager.GetString("DIO1_007_DESCRIPTION");
    internal static string DIO1_008_DESCRIPTION => Manager.GetString("DIO1_008_DESCRIPTION");
    internal static string DIO1_009_DESCRIPTION => Manager.GetString("DIO1_009_DESCRIPTION");
    internal static string DIO1_010_DESCRIPTION => Manager.GetString("DIO1_010_DESCRIPTION");
    internal static string DIO1_011_DESCRIPTION => Manager.GetString("DIO1_011_DESCRIPTION");
    internal static string DIO1_012_DESCRIPTION => Manager.GetString("DIO1_012_DESCRIPTION");
    internal static string DIO1_013_DESCRIPTION => Manager.GetString("DIO1_013_DESCRIPTION");
    internal static string DIO1_014_DESCRIPTION => Manager.GetString("DIO1_014_DESCRIPTION");
    internal static string DIO1_015_DESCRIPTION => Manager.GetString("DIO1_015_DESCRIPTION");
    internal static string DIO1_016_DESCRIPTION => Manager.GetString("DIO1_016_DESCRIPTION");
    /// <summary>
    /// From here on the keys are single named values rather than numbered series, and each still
    /// resolves through the current UI culture.
    /// </summary>
    internal static string HMI_DISPLAY_UNIT_LABEL => Manager.GetString("HMI_DISPLAY_UNIT_LABEL");
    internal static string ONLINE_TEXT => Manager.GetString("ONLINE_TEXT");
    internal static string ERROR_REQUEST_PARAMETER_PACKET_MSG => Manager.GetString("ERROR_REQUEST_PARAMETER_PACKET_MSG");
    internal static string ERROR_LOADING_PARAMETER_PACKET_MSG => Manager.GetString("ERROR_LOADING_PARAMETER_PACKET_MSG");
    internal static string ERROR_RESTRY_CANCEL_MSG => Manager.GetString("ERROR_RESTRY_CANCEL_MSG");
    internal static string PACKET_NUM_TITLE => Manager.GetString("PACKET_NUM_TITLE");
    internal static string RESPONSE_ERROR_TITLE => Manager.GetString("RESPONSE_ERROR_TITLE");
    internal static string ERROR_LOADING_TITLE_MSG => Manager.GetString("ERROR_LOADING_TITLE_MSG");
    /// <summary>
    /// Like every lookup here, these return the table's text unchanged. Nothing in this class
    /// checks that the text is non-empty or fits where the caller uses it.
    /// </summary>
    internal static string TWIN_PUMPER_XML => Manager.GetString("TWIN_PUMPER_XML");
    internal static string HMIDISPLAYUNIT_ELEMENT_XML => Manager.GetString("HMIDISPLAYUNIT_ELEMENT_XML");
    internal static string ATTR_NAME_XML => Manager.GetString("ATTR_NAME_XML");
    internal static string PS_UNITS_XML => Manager.GetString("PS_UNITS_XML");
    internal static string AIN_SETTING_XML => Manager.GetString("AIN_SETTING_XML");
    internal static string FREQUENCY_INPUT_SETTING_XML => Manager.GetString("FREQUENCY_INPUT_SETTING_XML");
    internal static string PID_SETTING_XML => Manager.GetString("PID_SETTING_XML");
    internal static string DIO_SETTING_XML => Manager.GetString("DIO_SETTING_XML");
    internal static string DESCRIPTION_ITEM_XML => Manager.GetString("DESCRIPTION_ITEM_XML");
    internal static string DIN => Manager.GetString("DIN");
    internal static string AIO_TYPE_XML => Manager.GetString("AIO_TYPE_XML");
    internal static string FILTER_ORDER_XML => Manager.GetString("FILTER_ORDER_XML");
    /// <summary>
    /// AIN_COEFF0 to 3_SETTING_XML and the AIN_COEFF0 to 3_XML entries below use different keys, so
    /// each resolves on its own and may hold different text.
    /// </summary>
    internal static string AIN_COEFF0_SETTING_XML => Manager.GetString("AIN_COEFF0_SETTING_XML");
    internal static string AIN_COEFF1_SETTING_XML => Manager.GetString("AIN_COEFF1_SETTING_XML");
    internal static string AIN_COEFF2_SETTING_XML => Manager.GetString("AIN_COEFF2_SETTING_XML");
    internal static string AIN_COEFF3_SETTING_XML => Manager.GetString("AIN_COEFF3_SETTING_XML");
    internal static string FIO_HIGH_LIMIT_XML => Manager.GetString("FIO_HIGH_LIMIT_XML");
    internal static string FIO_LOW_LIMIT_XML => Manager.GetString("FIO_LOW_LIMIT_XML");
    internal static string K_FACTOR_SETTING_XML => Manager.GetString("K_FACTOR_SETTING_XML");
    internal static string FEEDFORWARD_XML => Manager.GetString("FEEDFORWARD_XML");
    internal static string PROPORTIONAL_XML => Manager.GetString("PROPORTIONAL_XML");
    internal static string INTEGRAL_XML => Manager.GetString("INTEGRAL_XML");
    internal static string DERIVATIVE_XML => Manager.GetString("DERIVATIVE_XML");
    internal static string LOC_XML => Manager.GetString("LOC_XML");
    internal static string MAX_COMMAND_XML => Manager.GetString("MAX_COMMAND_XML");
    internal static string SETPOINT_LIMIT_XML => Manager.GetString("SETPOINT_LIMIT_XML");
    internal static string SETPOINT_XML => Manager.GetString("SETPOINT_XML");
    internal static string SETPOINT_PERCENT_XML => Manager.GetString("SETPOINT_PERCENT_XML");
    internal static string AIN1_ITEM_XML => Manager.GetString("AIN1_ITEM_XML");
    internal static string F1_ITEM_XML => Manager.GetString("F1_ITEM_XML");
    internal static string PID1_ITEM_XML => Manager.GetString("PID1_ITEM_XML");
    internal static string DIN1_ITEM_XML => Manager.GetString("DIN1_ITEM_XML");
    internal static string TYPE_XML => Manager.GetString("TYPE_XML");
    internal static string IAOVC_XML => Manager.GetString("IAOVC_XML");
    /// <summary>
    /// The PID_ entries below likewise use keys separate from FEEDFORWARD_XML, PROPORTIONAL_XML and
    /// the other unprefixed names above.
    /// </summary>
    internal static string AIN_COEFF0_XML => Manager.GetString("AIN_COEFF0_XML");
    internal static string AIN_COEFF1_XML => Manager.GetString("AIN_COEFF1_XML");
    internal static string AIN_COEFF2_XML => Manager.GetString("AIN_COEFF2_XML");
    internal static string AIN_COEFF3_XML => Manager.GetString("AIN_COEFF3_XML");
    internal static string ANI_HIGH_LIMIT_XML => Manager.GetString("ANI_HIGH_LIMIT_XML");
    internal static string ANI_LOW_LIMIT_XML => Manager.GetString("ANI_LOW_LIMIT_XML");
    internal static string K_FACTOR_XML => Manager.GetString("K_FACTOR_XML");
    internal static string PID_FEEDFORWARD_XML => Manager.GetString("PID_FEEDFORWARD_XML");
    internal static string PID_P_GAIN_XML => Manager.GetString("PID_P_GAIN_XML");
    internal static string PID_I_GAIN_XML => Manager.GetString("PID_I_GAIN_XML");
    internal static string PID_D_GAIN_XML => Manager.GetString("PID_D_GAIN_XML");
    internal static string PID_SETPOINT_XML => Manager.GetString("PID_SETPOINT_XML");
    internal static string PID_MODE_XML => Manager.GetString("PID_MODE_XML");
    internal static string PID_MAX_COMMAND_XML => Manager.GetString("PID_MAX_COMMAND_XML");
    internal static string PID_SETPOINT_LIMIT_XML => Manager.GetString("PID_SETPOINT_LIMIT_XML");
    internal static string PID_SETPOINT_PERCENT_XML => Manager.GetString("PID_SETPOINT_PERCENT_XML");
    /// <summary>
    /// These two follow the current UI culture like every other entry, so a satellite table that
    /// overrides them changes the value seen under that culture.
    /// </summary>
    internal static string FLOAT_STRING_FORMAT => Manager.GetString("FLOAT_STRING_FORMAT");
    internal static string XML_INDENT_CHARS => Manager.GetString("XML_INDENT_CHARS");
    /// <summary>
    /// GetObject returns object, so the cast throws InvalidCastException if the entry is not an
    /// Icon and passes null through when the key is absent.
    /// </summary>
    internal static Icon Icon3 => (Icon)Manager.GetObject("Icon3");
  }
}
