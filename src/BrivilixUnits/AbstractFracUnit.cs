/*
 * Defines the shared base for frac unit controllers. It owns the fixed-size parameter tables, the
 * version data and the network data that are read from or written to a unit, and it builds each
 * request on two abstract packet methods that derived units implement. Fetch requests pass
 * PARM_REQ and FETCH to GetParameterPacket, while the profiling enable goes through
 * SendParameterPacket. Progress of a multi-packet transfer is counted in PacketsFinished against
 * PacketsTotal and posted to attached handlers through the synchronization context given at
 * construction. Parameter files are written and read as XML by the Save and Read helpers, and
 * firmware version strings are compared part by part as integers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.Xml;
using System.Globalization;
using System.Windows.Forms;
using System.IO;

using DevExpress.XtraEditors;
using DevExpress.LookAndFeel;

using ParameterLoadingUtility.Communications;
using ParameterLoadingUtility.Interfaces;
using ParameterLoadingUtility.Forms;
using System.Reflection;

namespace ParameterLoadingUtility.BrivilixUnits
{
/// <summary>
/// Base for the unit classes; the constructor allocates the tables once, each at its fixed maximum
/// size, and derived classes supply the packet transport and the file handling.
/// </summary>
public abstract class AbstractFracUnit : IBrivilixUnit
{
#region Constants.

/// <summary>
/// Byte lengths of the version and address buffers; Eb07VerLen and FirmWareVerLen size the arrays
/// created in the constructor.
/// </summary>
protected const int Eb07VerLen                          =  36;
protected const int HmiIpStrLen                         =  48;
protected const int FirmWareVerLen                      =  16;

/// <summary>
/// Table sizes used by the constructor, which allocates one array per I/O kind at these counts and
/// a stage table of MaxStages by MaxChems.
/// </summary>
protected const int MaxChems                            = 12;
protected const int MaxChemDescSize                     = 32;   // Number of characters in each chem descriptor.
protected const int MaxStages                           = 100;
protected const int MaxAins                             = 64;
protected const int MaxDins                             = 64;
protected const int MaxAouts                            = 32;
protected const int MaxFins                             = 32;
protected const int MaxDouts                            = 32;
protected const int MaxPids                             = 32;
protected const int MaxAlarms                           = 32;

protected const int MaxTasks                            = 10;
/// <summary>
/// Two slots per task, so 20 slot statistics entries for the 10 tasks.
/// </summary>
protected const int MaxTaskSlots                        = (MaxTasks * 2);

/// <summary>
/// Number of task switching trace entries allocated; SaveTaskesSwitchingTraceFile walks this whole
/// range.
/// </summary>
protected const int TraceLength                         = 8000;
protected const int TaskTraceLen                        = 6000;

protected const float LbsperGaLofWater                  = 8.34515f;

/// <summary>
/// Captions and message text for the Retry, Ignore and Abort prompts during retrieval and loading;
/// the message text names all three choices.
/// </summary>
protected const string RetrieveCaptionString            = "Retrieve parameters";
protected const string RetrieveMsgSubString             = "Retry? Ignore to proceed to the next parameter, Abort to quit retrieving.";
protected const string LoadCaptionString                = "Load Parameters";
protected const string LoadMsgSubString                 = "Retry? Ignore to proceed to the next parameter, Abort to quit loading.";

#endregion

/// <summary>
/// Context captured at construction; ReportProgress posts handler calls to it, so handlers run
/// wherever this context dispatches posted work.
/// </summary>
private readonly SynchronizationContext uiContext;

#region Constructors

/// <summary>
/// Stores the owner form and context, takes SscpManager.Instance, and allocates the receive buffer
/// along with the parameter, Acc, firmware and profiling tables at their maximum sizes.
/// </summary>
protected AbstractFracUnit(MainForm ownerForm, SynchronizationContext uiContext)
{
    Owner = ownerForm;

    this.uiContext = uiContext;

    SscpManager                 = SscpManager.Instance;

    DataBufffer                 = new Byte[ControllerSscpSww.RXDBLEN];

    UnitCanStatus               = new MultiCanStatus();

    Eb07VersionBytes            = new Byte[Eb07VerLen];

    UnitIpConfig                = new StwIpConfig();

    // Two-dimensional table with one entry per stage and chemical, 100 by 12.
    AccJobStages                = new AccStage[MaxStages, MaxChems];
    MaxChemicalCommand          = new UInt16[MaxChems];
    // Jagged array: only the outer array of 12 is created here, so each chemical's name array
    // stays null until it is assigned.
    ChemicalNames               = new Byte[MaxChems][];
    Chemicals                   = new Chemical[MaxChems];
    AnalogIns                   = new Aio[MaxAins];
    AnalogOuts                  = new Aio[MaxAouts];
    FrequencyIns                = new Fio[MaxFins];
    DigitalIns                  = new Dio[MaxDins];
    DigitalOuts                 = new Dio[MaxDouts];
    Pids                        = new Pid[MaxPids];
    Alarms                      = new Alarm[MaxAlarms];

    // Acc copies of the I/O tables, each the same size as its live table and tracked by its own
    // bitmap further down.
    AnologInsAcc                = new Aio[MaxAins];
    AnalogOutsAcc               = new Aio[MaxAouts];
    FrequencyInsAcc             = new Fio[MaxFins];
    DigitalInsAcc               = new Dio[MaxDins];
    DigitalOutsAcc              = new Dio[MaxDouts];
    PidsAcc                     = new Pid[MaxPids];
    AlarmsAcc                   = new Alarm[MaxAlarms];

    FirmwareVer                 = new Byte[FirmWareVerLen];
    
    // Profiling buffers: 8000 trace entries, 20 slot entries and 10 task entries.
    ControllerTaskSwitchTrace   = new TaskSwitchingData[TraceLength];
    ControllerSlotsStat         = new SlotStatData[MaxTaskSlots];
    ControllerTasksStat         = new TaskStatData[MaxTasks];
    ControllerTasksNames        = new String[MaxTasks];
    }
#endregion

#region Public Members

/// <summary>
/// These read-only views return the protected arrays and objects themselves, not copies, so callers
/// see later updates and can change entries.
/// </summary>
public Esx3XlOutChannelStatus StwOutputChannelStatus           { get { return Stw3XlOutChannelStatus; } }
public String [] StwTaskNames                                  { get { return ControllerTasksNames; } }
public TaskStatData[] StwTaskStatistics                        { get { return ControllerTasksStat; } }
public SlotStatData[] StwSlotStatistics                        { get { return ControllerSlotsStat; } }
public FiveMsTaskMisses Task5MsMisses                          { get { return Controller5MsTaskMisses; } }
public String DisplayInfo                                      { get { return DisplayMessage; } }
public String XmlFileName                                      { get; set; }
/// <summary>
/// Formats UnitIpAddress as a dotted quad with the most significant byte first. For example,
/// 0xC0A80105 yields 192, 168, 1 and 5, giving 192.168.1.5. The top byte needs no mask because the
/// shift is done on an unsigned value.
/// </summary>
public String IpAddressString
    {
    get
        {
        return String.Format("{0}.{1}.{2}.{3}", UnitIpAddress >> 24, (UnitIpAddress >> 16) & 0xFF, (UnitIpAddress >> 8) & 0xFF, UnitIpAddress & 0xFF);
        }
    }

public String UnitTypeName                                     { get; set; }
public String UnitSubTypeName                                  { get; set; }
public UInt32 UnitIpAddress                                    { get; set; }
public StwIpConfig UnitIpConfig                                { get; set; }

public Byte[] Eb07VerBytes                                     { get { return Eb07VersionBytes; } }
public Byte[] HmiIpAddressesBytes                              { get { return HmiIpsBytes; } }
public MultiCanStatus UnitMultiCanStatus                       { get { return UnitCanStatus; } }

// The main window's and the IP dialog's own names for the members above.
public String LoadXmlFiledir                                   { get { return XmlFileName; } set { XmlFileName = value; } }
public UInt32 ControllerIpAddress                              { get { return UnitIpAddress; } set { UnitIpAddress = value; } }
public String VersionName                                      { get { return UnitTypeName; } }
public Byte[] IpAddress                                        { get { return HmiIpAddressesBytes; } }
public FiveMsTaskMisses FiveMsMisses                           { get { return Task5MsMisses; } }

/// <summary>
/// Decodes FirmwareVer with the system default code page and keeps only the leading run of letters,
/// digits, white space and punctuation. The first other character, such as the zero padding after a
/// shorter string, ends the result, so the bytes of 5.2.1 followed by zeros give 5.2.1.
/// </summary>
public String UnitFirmwareVersion
    {
    get
        {
        var strVer = Encoding.Default.GetString(FirmwareVer);
        var len = strVer.Length;
        for (var ii = 0; ii < strVer.Length; ii++)
            {
            if (Char.IsLetterOrDigit(strVer[ii]) || Char.IsWhiteSpace(strVer[ii]) || Char.IsPunctuation(strVer[ii]))
                {
                continue;
                }

            len = ii;
            break;
            }
        if (len < strVer.Length)
            {
            strVer = strVer.Remove(len);
            }
        return strVer;
        }
    }

/// <summary>
/// Each derived unit reports which optional retrievals it supports through these four checks.
/// </summary>
public abstract bool ControllerIpAddressConfigEnabled();

public abstract bool HmiIpAddressesRetrievalEnabled();

public abstract bool Eb07VersionRetrievalEnabled();

public abstract bool CanBusStatusRetrievalEnabled();

/// <summary>
/// Read parameters from the xml file.
/// </summary>
public abstract bool ReadParameterFile();

/// <summary>
/// Save parameters to the xml file.
/// </summary>
public abstract void SaveParameterFile();

/// <summary>
/// Request the remote unit parameters.
/// </summary>
/// <returns></returns>
public abstract bool RequestStwParameters(CancellationToken token);

/// <summary>
/// Set the remote unit parameters.
/// </summary>
/// <returns></returns>
public abstract bool SetStwParameters(CancellationToken token);

/// <summary>
/// Set the remote unit IP configuration.
/// </summary>
public abstract void SetStwIpConfig();

/// <summary>
/// Returns true if succeeded.
/// </summary>
/// <returns></returns>
public abstract bool RequestFirmwareVer();

/// <summary>
/// </summary>
/// <param name="token">External cancellation stop the long-time communication process</param>
/// <returns></returns>
public abstract bool RequestTaskesSwitchingTrace(CancellationToken token);
#endregion

#region Public Menbers
/// <summary>
/// True when the type id saved with the parameters equals the current UnitTypeId; ReadFracUnitInfo
/// fills UnitTypeId from a file, while SaveBrivilixUnitInfo writes UnitTypeIdSaved.
/// </summary>
public virtual bool UnitTypesMatch()
{
    return (UnitTypeIdSaved == UnitTypeId);
}

/// <summary>
/// Each fetch method here sends one request through GetParameterPacket with PARM_REQ and FETCH,
/// varying only the packet group and channel, and returns whatever that method returns.
/// </summary>
public bool RequestStwIpAddress()
{
    return GetParameterPacket(SscpManager.UNETWORK, SscpManager.UIPADDR, SscpManager.PARM_REQ, SscpManager.FETCH);
}

public bool RequestStwIpConfig()
{
    return GetParameterPacket(SscpManager.UNETWORK, SscpManager.UIPCONFIG, SscpManager.PARM_REQ, SscpManager.FETCH);
}

public bool RequestStwMultiCanStatus()
{
    return GetParameterPacket(SscpManager.UNETWORK, SscpManager.UMULTICAN, SscpManager.PARM_REQ, SscpManager.FETCH);
}

public bool RequestHmiIpAddresses()
{
    return GetParameterPacket(SscpManager.UNETWORK, SscpManager.UHMIADDR, SscpManager.PARM_REQ, SscpManager.FETCH);
}

public bool RequestEb07VerStr()
{
    return GetParameterPacket(SscpManager.UMACHINE_INF, SscpManager.UPROGVER, SscpManager.PARM_REQ, SscpManager.FETCH);
}

/// <summary>
/// Profiling is off by default; derived units override these checks to offer it.
/// </summary>
public virtual Boolean ProfilingEnabled()                      { return false; }
public virtual Boolean ProfilingGet5msSlotsTimeEnabled()       { return false; }
public virtual Boolean ProfilingGetTaskSwitchingDataEnabled()  { return false; }
public virtual Boolean ProfilingGetTasksTimeEnabled()          { return false; }

public bool RunProfiling()
{
    // The enable is sent through SendParameterPacket with PARM_SET and UENABLE, unlike the fetch
    // requests, which use GetParameterPacket with PARM_REQ.
    return SendParameterPacket(SscpManager.UCHEMCTLR, SscpManager.UPROF_ENABLE, SscpManager.PARM_SET, SscpManager.UENABLE);
}

public bool RequestTaskesRunningTimes()
{
    return GetParameterPacket(SscpManager.UCHEMCTLR, SscpManager.UPROF_FETCH_TASK, SscpManager.PARM_REQ, SscpManager.FETCH);
}

/// <summary>
/// </summary>
/// <returns></returns>
public bool Request5MsSlotsRunningTimes()
{
    // The && stops early: the top slot block is requested only if the bottom one succeeded, and
    // the result is true only when both requests succeed.
    return 
        GetParameterPacket(SscpManager.UCHEMCTLR, SscpManager.UPROF_FETCH_SLOT_BOT, SscpManager.PARM_REQ, SscpManager.FETCH) &&
        GetParameterPacket(SscpManager.UCHEMCTLR, SscpManager.UPROF_FETCH_SLOT_TOP, SscpManager.PARM_REQ, SscpManager.FETCH);
}

public bool Request5MsTaskMissCount()
{
    return GetParameterPacket(SscpManager.UCHEMCTLR, SscpManager.UPROF_MISS_5MS, SscpManager.PARM_REQ, SscpManager.FETCH);
}

/// <summary>
/// The caller's channel byte is passed in place of a fixed channel code, so this one method serves
/// every output channel.
/// </summary>
public bool RequestStwOutChannelStatus(Byte channel)
{
    return GetParameterPacket(SscpManager.UOUTCHAN, channel, SscpManager.PARM_REQ, SscpManager.FETCH);
}
#endregion

#region Properties

// protected properties
protected ushort UnitTypeId                                    { get; set; }
/// <summary>
/// Backing storage for the public views above; the constructor creates FirmwareVer,
/// Eb07VersionBytes and UnitCanStatus, but not HmiIpsBytes.
/// </summary>
protected Byte[] FirmwareVer                                   { get; set; }
protected MultiCanStatus UnitCanStatus                         { get; set; }
protected Byte[] Eb07VersionBytes                              { get; set; }
protected Byte[] HmiIpsBytes                                   { get; set; }
protected UInt32 EepromKey                                     { get; set; }
protected ushort UnitTypeIdSaved                               { get; set; }
protected String UnitTypeNameSaved                             { get; set; }
protected SscpManager SscpManager                              { get; set; }

protected MainForm Owner                                       { get; set; }
protected String Description                                   { get; set; }
protected String HmiLevel                                      { get; set; }
protected Byte[] PumpId                                        { get; set; }

protected String DisplayMessage                                { get; set; }

protected String[] ControllerTasksNames                        { get; set; }

/// <summary>
/// Each bitmap has as many bits as its table has entries: ulong for the 64 analog and digital
/// inputs, UInt32 for the 32-entry tables. ClearBitmapsAndFlags zeroes all of them.
/// </summary>
protected ulong BitmapAnalogIns                                { get; set; }
protected ulong BitmapDigitalIns                               { get; set; }
protected UInt32 BitmapAnalogOuts                              { get; set; }
protected UInt32 BitmapFrequencyIn                             { get; set; }
protected UInt32 BitmapDigitalOuts                             { get; set; }
protected UInt32 BitmapPids                                    { get; set; }
protected UInt32 BitmapAlarms                                  { get; set; }

/// <summary>
/// Second set of bitmaps, matching the Acc tables, plus one for the chemicals.
/// </summary>
protected ulong BitmapAnalogInsAcc                             { get; set; }
protected ulong BitmapDigitalInsAcc                            { get; set; }
protected UInt32 BitmapAnalogOutsAcc                           { get; set; }
protected UInt32 BitmapFrequencyInsAcc                         { get; set; }
protected UInt32 BitmapDigitalOutsAcc                          { get; set; }
protected UInt32 BitmapPidsAcc                                 { get; set; }
protected UInt32 BitmapChimicals                               { get; set; }
protected UInt32 BitmapAlarmsAcc                               { get; set; }

protected bool DisplayUnitsAvailable                           { get; set; }
protected UInt32 BitmapDisplayDevs                             { get; set; }
/// <summary>
/// Record the required total receving packets for UI progressbar form maximum value.
/// </summary>
protected int PacketsTotal                                     { get; set; }
/// <summary>
/// Count of completed packets; RequestUnitEepromKey increments it and reports it as a share of
/// PacketsTotal.
/// </summary>
protected int PacketsFinished                                  { get; set; }

protected Byte[] DataBufffer                                   { get; set; }
protected UInt16[] MaxChemicalCommand                          { get; set; }

protected Byte[][] ChemicalNames                               { get; set; }

protected Chemical[] Chemicals                                 { get; set; }
protected AccStage[ , ] AccJobStages                           { get; set; }

protected Aio[] AnalogIns                                      { get; set; }
protected Aio[] AnalogOuts                                     { get; set; }
protected Fio[] FrequencyIns                                   { get; set; }

protected Dio[] DigitalIns                                     { get; set; }
protected Dio[] DigitalOuts                                    { get; set; }

protected Pid[] Pids                                           { get; set; }

protected Alarm[] Alarms                                       { get; set; }

protected Aio[] AnologInsAcc                                   { get; set; }
protected Aio[] AnalogOutsAcc                                  { get; set; }
protected Fio[] FrequencyInsAcc                                { get; set; }
protected Dio[] DigitalInsAcc                                  { get; set; }
protected Dio[] DigitalOutsAcc                                 { get; set; }
protected Pid[] PidsAcc                                        { get; set; }
protected Alarm[] AlarmsAcc                                    { get; set; }

protected TaskSwitchingData [] ControllerTaskSwitchTrace       { get; set; }
protected SlotStatData      [] ControllerSlotsStat             { get; set; }
protected TaskStatData      [] ControllerTasksStat             { get; set; }
protected FiveMsTaskMisses Controller5MsTaskMisses             { get; set; }

protected Esx3XlOutChannelStatus Stw3XlOutChannelStatus        { get; set; }

#endregion

#region Event Members

/// <summary>
/// Handlers added here are invoked through ReportProgress; detaching one removes it from any later
/// posts.
/// </summary>
public void AttachProgressbarHandler(EventHandler<ProgressEventArgs> handler)
{
    ProgressReportEvent += handler;
}

public void DetachProgressbarHandler(EventHandler<ProgressEventArgs> handler)
{
    ProgressReportEvent -= handler;
}

private event EventHandler<ProgressEventArgs> ProgressReportEvent;

#endregion

#region Protected Members

/// <summary>
/// RequestUnitEepromKey passes hundredths of a percent, so a finished transfer reports 10000, which
/// still fits in a short.
/// </summary>
protected void ReportProgress(short percent)
{
    if (ProgressReportEvent != null)
        {

        // Handlers run on the UI thread through Post, so they never run on the communication
        // thread. The event is read again when the delegate runs, and a handler detached by then
        // is not called.
        uiContext.Post(state => ProgressReportEvent?.Invoke(this, new ProgressEventArgs(percent)), null);
        }
    }

/// <summary>
/// Asks SscpManager to find a unit, shows the matching device type through the owner form, then
/// marks the manager available or not. The chemical unit types also pass SscpManager.UnitTypeId to
/// the display, while NullUnit and unlisted types pass false.
/// </summary>
public void SearchForConnectedFracUnit()
{
    switch (SscpManager.SearchForFracUnit())
        {
    case UnitType.NullUnit:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.NullUnit, false), Owner.uiContext);
        break;

    case UnitType.Ipc:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.IpcDevice), Owner.uiContext);
        break;

    case UnitType.IpcEncrypted:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.IpcDeviceEncrypted), Owner.uiContext);
        break;

    case UnitType.IpcElectric:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.IpcElectric), Owner.uiContext);
        break;

    case UnitType.IpcUnicode:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.IpcUnicode), Owner.uiContext);
        break;

    case UnitType.IpcUnicodeEncrypted:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.IpcUnicodeEncrypted), Owner.uiContext);
        break;

    case UnitType.Blender:
    // Several unit types share one case; both blender types map to BlenderChem together with the
    // unit type id.
    case UnitType.Blender12Chem:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.BlenderChem, 0, (int) SscpManager.UnitTypeId), Owner.uiContext);
        break;

    case UnitType.BlenderElectric:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.BlenderElectric), Owner.uiContext);
        break;

    case UnitType.Cas:
    case UnitType.Hydrator5Chem:
    case UnitType.CasCx6:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.HydratorChem, 0, (int) SscpManager.UnitTypeId), Owner.uiContext);
        break;

    case UnitType.HydratorElectric:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.HydratorElectric), Owner.uiContext);
        break;

    case UnitType.CasCx10:
    case UnitType.Hydrator8Chem:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.HydratorChem, 0, (int) SscpManager.UnitTypeId), Owner.uiContext);
        break;

    case UnitType.DrygelHydrator:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.HydratorChem, 0, (int) SscpManager.UnitTypeId), Owner.uiContext);
        break;

    case UnitType.Das:
    case UnitType.DasSuitcase:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.DasChem, 0, (int) SscpManager.UnitTypeId), Owner.uiContext);
        break;

    case UnitType.StgBlender:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.StgBlender), Owner.uiContext);
        break;

    case UnitType.StgCommandCenter:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.StgComman), Owner.uiContext);
        break;

    case UnitType.Esx:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.Esx), Owner.uiContext);
        break;

    case UnitType.TwinPumper:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.TwinPumper), Owner.uiContext);
        break;

    case UnitType.Mc120Mixer:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.BlenderChem, 0, (int) SscpManager.UnitTypeId), Owner.uiContext);
        break;

    // Any type not listed above is shown as BlenderChem with false, the same way NullUnit is shown
    // but with the blender type.
    default:
        Owner.ConnectedDeviceTypeMsg.Set(Owner.DisplayConnectedDeviceType(SscpType.BlenderChem, false), Owner.uiContext);
        break;
        }

    // Availability follows FoundFracUnit, not the type shown above, and the receive buffer is
    // cleared only when a unit was found.
    if (SscpManager.FoundFracUnit())
        {
        Owner.IsSscpManagerAvailable.Set(true, Owner.uiContext);
        SscpManager.ClearRxBuffer();
        }
    else
        {
        Owner.IsSscpManagerAvailable.Set(false, Owner.uiContext);
        }
    }

/// <summary>
/// Fetches the EEPROM key, showing a Retry or Cancel box after each failed send and repeating while
/// the user picks Retry. The token is checked after each attempt, so an external cancel throws
/// OperationCanceledException instead of returning. When the user picks Cancel, the packet is still
/// counted and progress reported, and the method returns false.
/// </summary>
protected bool RequestUnitEepromKey(CancellationToken token)
{
    DialogResult result;
    do
        {
        // Reset on every pass, so a retry that succeeds after earlier failures ends the loop with
        // OK.
        result = DialogResult.OK;
        bool isSent = GetParameterPacket(SscpManager.UNETWORK, SscpManager.UEEKEY, SscpManager.PARM_REQ,
                                          SscpManager.FETCH);
        if (!isSent)
            {
            var msgStr = String.Format("The Retrieving {0} Communications Parameters failed to be retrieved/sent. This " +
                                       "indicates a cabling problem, an incorrect cross-over cable or that the wrong software is being used.", UnitTypeName);
            result = XtraMessageBox.Show(UserLookAndFeel.Default, msgStr,
                                                                   "Communications Parameters Retrieved Message", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
            }

        token.ThrowIfCancellationRequested();

        } while (result == System.Windows.Forms.DialogResult.Retry);

    ++PacketsFinished;
    // Progress in hundredths of a percent: with 3 of 12 packets done, 3 * 10000 / 12 gives 2500,
    // shown as 25%.
    ReportProgress((short) ((PacketsFinished * 10000) / PacketsTotal));

    return (result == System.Windows.Forms.DialogResult.OK) ? true : false;
    }

/// <summary>
/// Optional features default to off; derived units override the ones they support.
/// </summary>
public virtual Boolean StwOutChannelRetrievalEnabled()
{
    return false;
    }

public virtual Boolean GetPcanInfoEnabled()
{
    return false;
    }

public virtual Boolean ReleasePcanEnabled()
{
    return false;
    }

public virtual Boolean SearchFracUnitEnabled()                 { return false; }
/// <summary>
/// Retrieval and loading are allowed by default whenever the manager reports a found unit.
/// </summary>
public virtual Boolean ParameterLoadingRetrievalEnabled()      { return SscpManager.FoundFracUnit(); }

public virtual Boolean UseNewStyleIpAddressEditWindow()        { return false; }

/// <summary>
/// Does nothing by default; units that set the IP address override it.
/// </summary>
public virtual void SetStwIpAddress()
{
    }

/// <summary>
/// </summary>
/// <param name="strVer"></param>
/// <returns></returns>
public bool VersionNewerThan(string strVer)
{
    // Compares the firmware version with strVer after cutting both at their first character that
    // is not a digit or a dot, then compares part by part as integers over only the parts both
    // have. 5.10 against 5.9 is newer because 10 > 9, and 5.2.1 against 5.2 is not newer because
    // the third part is never compared. Any part that fails to parse, such as an empty one, makes
    // the result false.
    string firmware = UnitFirmwareVersion;
    RemoveTrailingLetters(ref strVer);
    RemoveTrailingLetters(ref firmware);
    
    String[] currVersion = firmware.Split('.');
    String[] comparedVersion = strVer.Split('.');
    int numberOfSubVersions = (currVersion.Length < comparedVersion.Length) ? currVersion.Length : comparedVersion.Length;

    try
        {
        for (int ii = 0; ii < numberOfSubVersions; ++ii)
            {
            if (int.Parse(currVersion[ii]) > int.Parse(comparedVersion[ii]))
                {
                return true;
                }
            if (int.Parse(currVersion[ii]) < int.Parse(comparedVersion[ii]))
                {
                return false;
                }
            }
        }
    catch (Exception)
        {
        return false;
        }

    // Same version, so it is not newer than self.
    return false;
    }

/// <summary>
/// </summary>
/// <param name="strVer"></param>
/// <returns></returns>
public bool VersionNoOlderThan(string strVer)
{
    // Works like VersionNewerThan, except that the shorter version is padded with .0 parts until
    // both have the same count, and equal versions count as no older. 5.2 against 5.2.0 pads to
    // 5.2.0 and returns true, while 5.1 against 5.2 returns false. A part that fails to parse
    // returns false.
    string firmware = UnitFirmwareVersion;
    RemoveTrailingLetters(ref strVer);
    RemoveTrailingLetters(ref firmware);

    var currVersion = firmware.Split('.');
    var comparedVersion = strVer.Split('.');
    // Pad the shorter version with zero sub-versions.
    while (currVersion.Length < comparedVersion.Length)
        {
        firmware += ".0";
        currVersion = firmware.Split('.');
        }

    while (currVersion.Length > comparedVersion.Length)
        {
        strVer += ".0";
        comparedVersion = strVer.Split('.');
        }

    try
        {
        for (int ii = 0; ii < currVersion.Length; ++ii)
            {
            if (int.Parse(currVersion[ii]) > int.Parse(comparedVersion[ii]))
                {
                return true;
                }
            if (int.Parse(currVersion[ii]) < int.Parse(comparedVersion[ii]))
                {
                return false;
                }
            }
        }
    catch (Exception)
        {
        return false;
        }

    // Same version, so it is not OLDER than self.
    return true;
    }

/// <summary>
/// Save Traces to a file 
/// </summary>
public virtual void SaveTaskesSwitchingTraceFile()
{
    // XmlFileName is used as the output path here, and any existing file at that path is
    // overwritten.
    using (FileStream fileStream = new FileStream(XmlFileName, FileMode.Create))
        {
        using (StreamWriter writer = new StreamWriter(fileStream, Encoding.ASCII))
            {
            // CSV header; each row holds one trace entry's time stamp and task id.
            writer.WriteLine("TimeStamp,TaskID");
            // Steps by two, so only the entries at even indices are written: 4000 rows after the
            // header from the 8000-entry trace.
            for (int ii = 0; ii < TraceLength; ii += 2)
                {
                writer.WriteLine("{0},{1}", ControllerTaskSwitchTrace[ii].TimeStamp, ControllerTaskSwitchTrace[ii].TaskId);
                }
            writer.Flush();
            writer.Close();
            }
        }
    }

/// <summary>
/// Zeroes every bitmap, both live and Acc, along with the chemical and display device bitmaps, and
/// marks display units unavailable.
/// </summary>
protected virtual void ClearBitmapsAndFlags()
{
    BitmapAnalogIns = 0;
    BitmapDigitalIns = 0;
    BitmapAnalogOuts = 0;
    BitmapFrequencyIn = 0;
    BitmapDigitalOuts = 0;
    BitmapPids = 0;
    BitmapAlarms = 0;

    BitmapAnalogInsAcc = 0;
    BitmapDigitalInsAcc = 0;
    BitmapAnalogOutsAcc = 0;
    BitmapFrequencyInsAcc = 0;
    BitmapDigitalOutsAcc = 0;
    BitmapPidsAcc = 0;
    BitmapAlarmsAcc = 0;
    BitmapChimicals = 0;

    BitmapDisplayDevs = 0;
    DisplayUnitsAvailable = false;
    }

/// <summary>
/// </summary>
/// <param name="writer"></param>
protected void SaveBrivilixUnitInfo(XmlWriter writer)
{
    // Writes a Controller element holding the saved type id in invariant digits, the sub type name
    // and the firmware bytes; ReadFracUnitInfo reads Type and SubTypeName back from the same path
    // below the root.
    writer.WriteStartElement("Controller");
    writer.WriteAttributeString("Units", "Metric");
    writer.WriteElementString("Type", UnitTypeIdSaved.ToString(CultureInfo.InvariantCulture));
    writer.WriteElementString("SubTypeName", UnitSubTypeName);
    // The buffer is written as ASCII up to its first zero byte, which XML cannot hold.
    writer.WriteElementString("Magician", SscpManager.ByteArrayToStr(FirmwareVer, FirmwareVer.Length, Encoding.ASCII));
    writer.WriteEndElement();
    }

/// <summary>
/// </summary>
/// <param name="paraDoc"></param>
protected void ReadFracUnitInfo(XmlDocument paraDoc) 
{
    var xmlNode = paraDoc.SelectSingleNode("/*/Controller/Type");
    UnitTypeId = (ushort)(xmlNode == null ? SscpManager.INVALID_UNIT : ushort.Parse(xmlNode.InnerText));

    xmlNode = paraDoc.SelectSingleNode("/*/Controller/SubTypeName");
    // A missing SubTypeName leaves the property null rather than empty.
    UnitSubTypeName = xmlNode == null ? null : xmlNode.InnerText;
    }

/// <summary>
/// Saving Machine EEPROM Key
/// </summary>
/// <param name="writer"></param>
protected void SaveEepromKey(XmlWriter writer)
{
    // Writes the key as decimal text in invariant culture, which ReadEepromKey parses back.
    writer.WriteStartElement("EepromKey");
    writer.WriteAttributeString("Units", "Metric");
    writer.WriteString(EepromKey.ToString(CultureInfo.InvariantCulture));
    writer.WriteEndElement();
    }

/// <summary>
/// </summary>
/// <param name="writer"></param>
protected void SaveAuthorInfoAndDate(XmlWriter writer)
{
    // Adds two XML comments: the running assembly's version, then the machine name, the login user
    // name and the local time in the full date, short time pattern.
    writer.WriteComment("For V_" + Assembly.GetExecutingAssembly().GetName().Version + " and later  ");
    writer.WriteComment("Generated by: " + Environment.MachineName + " [login username: " + Environment.UserName + "] Generated on: " + DateTime.Now.ToString("f") + " (local time)");
    }

/// <summary>
/// </summary>
/// <param name="paraDoc"></param>
protected void ReadEepromKey(XmlDocument paraDoc)
{
    var xmlNode = paraDoc.SelectSingleNode("/*/EepromKey");
    // A missing element gives zero, while text that is not a number makes uint.Parse throw.
    EepromKey = xmlNode == null ? 0 : uint.Parse(xmlNode.InnerText);
    }

/// <summary>
/// Cut alpha postfix string. R5-dev.20 -> R5
/// The argument is passed by "ref",so no return back is needed.
/// </summary>
/// <param name="strVer"></param>
private static void RemoveTrailingLetters(ref string strVer)
{
    // Starting at the full length leaves a string of only digits and dots whole. Otherwise
    // everything from the first other character on is removed, so 5.10b-rc becomes 5.10, and a
    // string that starts with a letter becomes empty.
    int lettersIdx = strVer.Length;
    for (int ii = 0; ii < strVer.Length; ii++)
        {
        // Search for the first character that is neither a digit nor a dot.
        if (Char.IsDigit(strVer[ii]) || strVer[ii] == '.')
            {
            continue;
            }

        lettersIdx = ii;
        break;
        }
    if (lettersIdx < strVer.Length)
        {
        strVer = strVer.Remove(lettersIdx);
        }
    }

/// <summary>
///  Set
/// </summary>
/// <param name="pknum"></param>
/// <param name="chnum"></param>
/// <param name="elenum"></param>
/// <param name="addr"></param>
/// <returns></returns>
protected abstract Boolean SendParameterPacket(Byte pknum, Byte chnum, Byte elenum, Byte addr);

/// <summary>
///  Get
/// </summary>
/// <param name="pknum"></param>
/// <param name="chnum"></param>
/// <param name="elnum"></param>
/// <param name="addr"></param>
/// <returns></returns>
protected abstract Boolean GetParameterPacket(Byte pknum, Byte chnum, Byte elnum, Byte addr);

#endregion
}

}
