using System.Drawing;
using System.Resources;

namespace ParameterLoadingUtility
{
  /// <summary>
  /// The application icon kept in EmbeddedIcons.resx.
  /// </summary>
  internal static class EmbeddedIcons
  {
    private static readonly ResourceManager Manager = new ResourceManager(typeof(EmbeddedIcons));

    internal static Icon AccIcon => (Icon)Manager.GetObject("AccIcon");
  }
}
