/*
 * Stands in for a unit when none is identified. Only searching for a unit, releasing PCAN and
 * reading PCAN info can be enabled, and all three follow the flag passed at construction. Every
 * other query and operation returns false or does nothing, and no pump ID is held.
 */
using System.Threading;
using ParameterLoadingUtility.Forms;

namespace ParameterLoadingUtility.BrivilixUnits
{
  public sealed class NullObjectUnit : AbstractFracUnit
  {
    /// <summary>
    /// This is readonly, so the three PCAN flags stay fixed for the life of the instance, and a
    /// changed PCAN state needs a new instance.
    /// </summary>
    private readonly bool isPcanReady;

    public NullObjectUnit(MainForm context, bool isPcanReady, SynchronizationContext uicontext)
      : base(context, uicontext)
    {
      Owner = context;
      Description = "9999";
      HmiLevel = "0";
      PumpId = null;
      this.isPcanReady = isPcanReady;
    }

    public override bool SearchFracUnitEnabled()
    {
      return isPcanReady;
    }

    public override bool ReleasePcanEnabled()
    {
      return isPcanReady;
    }

    public override bool GetPcanInfoEnabled()
    {
      return isPcanReady;
    }

    /// <summary>
    /// Parameter loading stays disabled whether or not PCAN is ready.
    /// </summary>
    public override bool ParameterLoadingRetrievalEnabled()
    {
      return false;
    }

    public override bool ControllerIpAddressConfigEnabled()
    {
      return false;
    }

    public override bool HmiIpAddressesRetrievalEnabled()
    {
      return false;
    }

    public override bool Eb07VersionRetrievalEnabled()
    {
      return false;
    }

    public override bool CanBusStatusRetrievalEnabled()
    {
      return false;
    }

    public override bool ReadParameterFile()
    {
      return false;
    }

    /// <summary>
    /// Nothing is written, so no parameter file is produced.
    /// </summary>
    public override void SaveParameterFile()
    {
      
    }

    public override bool RequestStwParameters(CancellationToken token)
    {
      return false;
    }

    public override bool SetStwParameters(CancellationToken token)
    {
      return false;
    }

    /// <summary>
    /// Both IP setters do nothing.
    /// </summary>
    public override void SetStwIpAddress()
    {
    
    }

    public override void SetStwIpConfig()
    {
    
    }

    public override bool RequestFirmwareVer()
    {
      return false;
    }

    public override bool RequestTaskesSwitchingTrace(CancellationToken token)
    {
      // Cancellation is checked first, so a cancelled token throws; otherwise false is returned.
      token.ThrowIfCancellationRequested();
      return false;

    }

    /// <summary>
    /// Both packet methods report failure without sending or reading anything.
    /// </summary>
    protected override bool SendParameterPacket(byte pknum, byte chnum, byte elenum, byte addr)
    {
      return false;
    }

    protected override bool GetParameterPacket(byte pknum, byte chnum, byte elnum, byte addr)
    {
      return false;
    }
  }
}
