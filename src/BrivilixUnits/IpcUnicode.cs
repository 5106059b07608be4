/*
 * Models an IPC unit that stores its pump ID as UTF-16 text. It enables controller IP
 * configuration and HMI IP retrieval, and disables EB07 version and CAN bus status retrieval. The
 * pump ID is read from the parameter XML into bytes and written back as text with its zero padding
 * trimmed.
 */
using System.Text;
using System.Xml;
using ParameterLoadingUtility.Forms;
using System.Threading;

namespace ParameterLoadingUtility.BrivilixUnits
{
  public class IpcUnicode : Ipc
  {
    public IpcUnicode(MainForm context, SynchronizationContext uicontext)
        : base(context, uicontext)
    {
      // The "81" level and 160 price format identify this controller type.
      HmiLevel = "81"; // Hmi Level of this IPC
      priceFormat = (ushort)160; // Price Format of this IPC.

      // This must come after the priceFormat assignment, since PriceFormat reads the field and
      // would show 0 if it ran earlier.
      Description = "Price Format: " + PriceFormat + " (Unicode)";
    }

    private ushort priceFormat;

    protected ushort PriceFormat { get { return priceFormat; } }

    /// <summary>
    /// This is always true here, because priceFormat is private and only ever set to 160 in the
    /// constructor.
    /// </summary>
    public override bool UnitTypesMatch()
    {
      ushort price_format = PriceFormat;

      if (price_format == 160)
          return true;

      return false;
    }


    public override bool ControllerIpAddressConfigEnabled()
    {
        return true;
    }

    public override bool HmiIpAddressesRetrievalEnabled()
    {
        return true;
    }

    public override bool Eb07VersionRetrievalEnabled()
    {
        return false;
    }

    public override bool CanBusStatusRetrievalEnabled()
    {
        return false;
    }

    protected override void ReadIpcPumpId(XmlDocument paraDoc)
    {
        XmlNode PumpId_Node = paraDoc.SelectSingleNode("//ipcparameters/PumpId");
        if (PumpId_Node == null) return;

        PumpIdAvailable = true;
        // Encoding.Unicode is UTF-16 little-endian, with two bytes per character, so "A1" becomes
        // the bytes 41 00 31 00.
        PumpId = Encoding.Unicode.GetBytes(PumpId_Node.InnerText);
    }

    protected override void SaveIpcPumpId(XmlWriter writer)
    {
        // When no pump ID was read, no PumpId element is written at all.
        if (!PumpIdAvailable) return;

        // Trailing NUL characters are trimmed, so an all-zero buffer gives an empty string and
        // "-----" is written instead.
        string id = System.Text.Encoding.Unicode.GetString(PumpId).TrimEnd('\0');
        writer.WriteElementString("PumpId", (id != "") ? id : "-----");
    }
  }
}
