/*
 * Looks up images and one string by name in the resources embedded under this class's full name. A
 * missing key returns null, and an entry of the wrong type makes the cast or GetString throw.
 */
using System.Drawing;
using System.Resources;

namespace ParameterLoadingUtility
{
  /// <summary>
  /// The menu images and print title kept in MyResources.resx.
  /// </summary>
  internal static class MyResources
  {
    private static readonly ResourceManager Manager = new ResourceManager(typeof(MyResources));

    internal static Image can_status => (Image)Manager.GetObject("can_status");
    internal static Image engine_rpm => (Image)Manager.GetObject("engine_rpm");
    internal static Image ip_address_controller => (Image)Manager.GetObject("ip_address_controller");
    internal static Image ip_address_hmi => (Image)Manager.GetObject("ip_address_hmi");
    internal static Image slots_time => (Image)Manager.GetObject("slots_time");
    internal static Image version_eb07 => (Image)Manager.GetObject("version_eb07");
    internal static string hmi_title => Manager.GetString("hmi_title");
  }
}
