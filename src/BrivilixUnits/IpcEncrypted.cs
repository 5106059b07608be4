/*
 * Defines two IPC unit variants that differ from the base Ipc only in identity settings, in which
 * optional capabilities they report, and in pump ID handling. IpcEncrypted routes three capability
 * checks through the base IsFeatureEnabled and fixes the rest. IpcUnicodeEncrypted turns those
 * three on unconditionally and keeps the pump ID as UTF-16 text in the parameter XML.
 */
#region

using System.Xml;
using ParameterLoadingUtility.UsefulBits;
using ParameterLoadingUtility.BrivilixUnits;

#endregion


namespace ParameterLoadingUtility.BrivilixUnits
{
  public class IpcEncrypted : Ipc
  {
    public IpcEncrypted(Forms.MainForm context, System.Threading.SynchronizationContext uicontext)
      : base(context, uicontext) {
      UnitIndex = "IPC";
      HmiBootCrcQ = 44304;
      // CommIndex is still 0 when this runs, since nothing shown assigns it first, so the path
      // comes out as "IPC0\config.xml".
      ConfigFilePath = "IPC" + CommIndex + "\\config.xml";
    }


    protected string UnitIndex { get; set; }
    protected int HmiBootCrcQ { get; set; }
    protected string ConfigFilePath { get; set; }
    protected int CommIndex { get; set; }
    protected int UnitFeatureSet { get; set; }


    // This joins this file's name to Ipc's feature check.
    private bool SupportsFeature(string feature) { return IsFeatureEnabled(feature); }


    public override bool ControllerIpAddressConfigEnabled() {
      return SupportsFeature("A");
    }


    public override bool HmiIpAddressesRetrievalEnabled() {
      return SupportsFeature("C");
    }


    public override bool Eb07VersionRetrievalEnabled() {
      return SupportsFeature("C");
    }


    /// <summary>
    /// Overall profiling reports off, but task switching data reports on, so callers read each flag
    /// separately.
    /// </summary>
    public override bool ProfilingEnabled() {
      return false;
    }


    public override bool ProfilingGetTaskSwitchingDataEnabled() {
      return true;
    }


    public override bool ProfilingGetTasksTimeEnabled() {
      return false;
    }


    public override bool CanBusStatusRetrievalEnabled() {
      return true;
    }
  }

  public class IpcUnicodeEncrypted : IpcEncrypted
  {
    public IpcUnicodeEncrypted(Forms.MainForm context, System.Threading.SynchronizationContext uicontext)
      : base(context, uicontext) {
      UnitIndex = "IPU";
      HmiBootCrcQ = 58968;
      // Rebuilt here with CommIndex still 0, so it repeats the value set by the base constructor.
      ConfigFilePath = "IPC" + CommIndex + "\\config.xml";
    }


    public override bool UnitTypesMatch() {
      var unitFeatureSet = UnitFeatureSet;
      // Only feature set 2 counts as a match, and any other value returns false.
      if (unitFeatureSet == 2) {
        return true;
      }
      return false;
    }


    public override bool ControllerIpAddressConfigEnabled() {
      return true;
    }


    public override bool HmiIpAddressesRetrievalEnabled() {
      return true;
    }


    public override bool Eb07VersionRetrievalEnabled() {
      return true;
    }


    protected override void ReadIpcPumpId(XmlDocument paraDoc) {
      var node = paraDoc.SelectSingleNode("//ipcparameters/PumpID");
      // A missing PumpID element leaves PumpIdAvailable and PumpId unchanged.
      if (node == null) {
        return;
      }
      PumpIdAvailable = true;
      // Encoding.Unicode is UTF-16 little-endian, so "AB" becomes the four bytes 41 00 42 00.
      PumpId = System.Text.Encoding.Unicode.GetBytes(node.InnerText);
    }


    protected override void SaveIpcPumpId(XmlWriter writer) {
      if (!PumpIdAvailable) {
        return;
      }
      var pumpIdStr = System.Text.Encoding.Unicode.GetString(PumpId);
      // Trailing U+0000 characters are dropped, so bytes 41 00 00 00 decode to "A\0" and are
      // written as "A".
      pumpIdStr = pumpIdStr.TrimEnd('\x0000');
      // A non-printable ID is written as "N/A", and reading the file back stores the bytes of
      // "N/A".
      writer.WriteElementString("PumpID", pumpIdStr.IsPrintable() ? pumpIdStr : "N/A");
    }
  }
}
