using System.Drawing;
using System.Resources;

namespace ParameterLoadingUtility.Properties
{
  /// <summary>
  /// The strings and icon kept in Resources.resx.
  /// </summary>
  internal static class Resources
  {
    private static readonly ResourceManager Manager = new ResourceManager(typeof(Resources));

    internal static string msgErrorPreviewTimeRange => Manager.GetString("msgErrorPreviewTimeRange");
    internal static string msgErrorWrongInputFormat => Manager.GetString("msgErrorWrongInputFormat");
    internal static string msgErrorEngineRpmRange => Manager.GetString("msgErrorEngineRpmRange");
    internal static Icon Icon3 => (Icon)Manager.GetObject("Icon3");
  }
}
