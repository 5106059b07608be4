/*
 * Moves a controller's parameter set between an XML parameter file and the device over SSCP query
 * and command packets. The ReadIpc* methods fill fields and per-group channel bitmaps from the
 * file, and the SaveIpc* methods write them back. The Request* methods go through
 * GetParameterPacket, which unpacks each reply into the shared buffer and hands it to
 * UnloadBuffer. The Send* methods go through SendParameterPacket, which builds each payload with
 * LoadBuffer. RequestStwParameters and SetStwParameters run these steps in a fixed order, show a
 * retry box on each timeout and report progress against precomputed packet totals. The set
 * sequence ends with the EEPROM save command.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using ParameterLoadingUtility.Forms;
using ParameterLoadingUtility.Communications;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;
using System.Windows.Forms;
using System.Globalization;
using ParameterLoadingUtility.UsefulBits;

namespace ParameterLoadingUtility.BrivilixUnits
{
    /// <summary>
    /// Keeps the channel data in the base unit's arrays and its own private fields. Each channel
    /// group has a bitmap in which bit n means channel n holds data from a file or a device reply.
    /// Saving and sending skip channels whose bit is clear, while requesting asks for every channel
    /// of every group.
    /// </summary>
    public class Ipc : AbstractFracUnit
    {
        /// <summary>
        /// Sets the size of tripThresholds. The trip loops only use indexes below Trip.Totaltrip
        /// (16), so slots 16 to 31 stay at zero.
        /// </summary>
        protected const int MaxTrips = 32;
        /// <summary>
        /// Caps the pump id bytes kept from a reply and the id bytes put in a packet. LoadBuffer
        /// adds one zero byte after the id, so a pump id payload is at most 21 bytes.
        /// </summary>
        protected const int PumpIdLen = 20;

        /// <summary>
        /// Set when a file has a pumpid element or a device reply carried one, and reset by
        /// ClearBitmapsAndFlags. SaveIpcPumpId and SendIpcPumpIdPacket do nothing while it is
        /// false.
        /// </summary>
        protected bool PumpIdAvailable = false;
        protected bool PumpIdUAvailable = false;
        /// <summary>
        /// The new modifier hides the inherited member of the same name, so base-unit code using
        /// that name reads its own member, not this array. The array starts as 20 zero bytes. A
        /// file read replaces it with the full UTF-8 length of the text, and a reply resizes it
        /// back to 20.
        /// </summary>
        protected new byte[] PumpId = new byte[PumpIdLen];
        /// <summary>
        /// Null until a file or a reply fills it. Every path that fills it also sets
        /// PumpIdUAvailable, and the save and send paths check that flag before touching the array.
        /// </summary>
        protected byte[] PumpIdU;

        /// <summary>
        /// Becomes true when a pumpcontrolparams or extrafeatures element is read, or when a PCP
        /// reply is unloaded. It gates both saving and sending of the PCP block.
        /// </summary>
        protected bool PcpAvailable { get; set; }
        /// <summary>
        /// These give derived units read access to the shift and safety start settings.
        /// SetShiftConfig and SetSafetyStartCfg change one value inside them, while UnloadBuffer
        /// replaces each of them whole from a reply.
        /// </summary>
        protected ShiftCfg ShiftConfig { get { return softShiftConfig; } }
        protected SafetyStartCfg SafetyConfig { get { return safetyStartConfig; } }
        /// <summary>
        /// Filled only when UnloadBuffer takes an AddressMainBoardPartId reply, and sized to that
        /// reply's length. While it is null, SavePartIdAndFirmware writes an empty id.
        /// </summary>
        protected byte[] MainBoardPartId;

        /// <summary>
        /// Task switching records in one trace packet (8 bytes each), and the records the trace
        /// loop asks for in all.
        /// </summary>
        protected const int TaskTraceGap = 30;
        /// <summary>
        /// Works out to (0x25 + 1) * 30 / 2 = 570 records. RequestTaskesSwitchingTrace therefore
        /// makes 19 requests of 30 records each, and its progress divides by this value.
        /// </summary>
        protected const int TaskCount = ((int)ParameterPacket.AddressTasksTrace2 + 1) * TaskTraceGap / 2;

        #region Packets and channels
        /// <summary>
        /// SSCP packet numbers (6 bits). The network, machine and profiling replies are the base
        /// unit's packets, told apart by their channel.
        /// </summary>
        protected enum ParameterPacket
        {
            /// <summary>
            /// Each value is the packet number that both the request and the send for that
            /// parameter use. UnloadBuffer and LoadBuffer switch on the same numbers to pick the
            /// field.
            /// </summary>
            AddressVersion = 0x10,
            AddressIppumpDisplayUnit = 0x11,
            AddressPumpaddress = 0x12,
            AddressTrips = 0x13,
            AddressAlarms = 0x14,
            AddressOpttriphabled = 0x15,
            AddressDouts = 0x16,
            AddressDins = 0x17,
            AddressFins = 0x18,
            AddressAouts = 0x19,
            AddressAins = 0x1A,
            AddressPcp = 0x1B,
            AddressShiftenabled = 0x1C,
            AddressSafetystartenabled = 0x1D,
            AddressAlarmshutdowns = 0x1E,
            AddressPids = 0x1F,
            AddressPumpId = 0x20,
            AddressPumpIdU = 0x21,
            AddressFactoryCommand = 0x22,
            AddressTasksTrace0 = 0x23,
            AddressTasksTrace2 = 0x25,
            AddressMainBoardPartId = 0x26,
            /// <summary>
            /// These four names share one packet number. Every case that uses them in UnloadBuffer
            /// and LoadBuffer therefore carries a when clause on the channel, since two constant
            /// case labels of equal value do not compile without one. A reply on another channel of
            /// this packet falls to default and changes nothing.
            /// </summary>
            AddressControllerIpAddress = SscpManager.UNETWORK,
            AddressIphmiAddressInfo = SscpManager.UNETWORK,
            AddressCanBusStatus = SscpManager.UNETWORK,
            AddressHmiIpAddresses = SscpManager.UNETWORK,
            AddressEb07Version = SscpManager.UMACHINE_INF,
            AddressTasksStatistics = SscpManager.UCHEMCTLR
        }

        /// <summary>
        /// Sent as the channel number of AddressFactoryCommand by SendIpcSaveToEepromCommand.
        /// LoadBuffer gives that packet a payload length of 1.
        /// </summary>
        protected enum Command { EepromSave = 0x01 }

        // Channel numbers; each end marker is the channel count.
        protected enum Ain { A1, EAin_NA = 12 }
        /// <summary>
        /// Each end marker is both the loop bound and the bound UnloadBuffer and LoadBuffer check
        /// chnum against. Changing one changes how many channels are asked for, saved and sent, and
        /// also ChannelPackets.
        /// </summary>
        protected enum Aout { A1, Eaout_NA = 8 }
        protected enum Fin { F1, EFin_NA = 8 }
        protected enum Din { D1, EDin_NA = 8 }
        protected enum Dout { DO1, Edout_NA = 16 }
        /// <summary>
        /// Pid8 = 7 is the last channel. The PID loops that run to Pid8 inclusive and those that
        /// stop before EPid_NA (8) therefore both cover channels 0 to 7.
        /// </summary>
        protected enum Pid { Pid1, Pid8 = 7, EPid_NA }
        protected enum Alarm { Ain_Trip_C1, Totalalarm = 16 }
        /// <summary>
        /// OptTrip_NA comes to 17. ReadIpcOptionalTrips shifts it left by 4 and uses 272 as the
        /// optional-trip word when a file has none.
        /// </summary>
        protected enum Trip { Ain_Trip_C1, Totaltrip = 16, OptTrip_NA }
        #endregion


        #region Descriptions
        /// <summary>
        /// Each description array is indexed by channel number and written only as the units
        /// attribute of that channel's element when saving. No reader parses the attribute back, so
        /// editing these texts changes saved files but not what is read or sent.
        /// </summary>
        private readonly string[] ainDescriptions =
        {
            "High Pressure",
            "Low Pressure",
            "Discharge Pressure Filtered",
            "Suction Pressure Filtered",
            "Discharge Pressure A Ch",
            "Suction Pressure A Ch",
            "Discharge Pressure B Ch",
            "Suction Pressure B Ch",
            "Coolant Level",
            "Empty",
            "Empty",
            "Empty"
        };

        /// <summary>
        /// An array must hold at least as many entries as its group has channels. Otherwise saving
        /// a channel whose bit is set past the end throws IndexOutOfRangeException.
        /// </summary>
        private readonly string[] aoutDescriptions =
        {
            "Prime Mover Speed Command",
            "Empty",
            "Empty",
            "Empty",
            "Empty",
            "Empty",
            "Empty",
            "Empty"
        };

        private readonly string[] finDescriptions =
        {
            "Primary Gear Speed",
            "Empty",
            "Empty",
            "Empty",
            "Empty",
            "Empty",
            "Empty",
            "Empty"
        };

        private readonly string[] dinDescriptions =
        {
            "Start Fail - Safety Start In",
            "Low Pressure - Safety Start In",
            "Safety OverRide In",
            "Filtered Suction Pressure Feedback In",
            "Empty",
            "Empty",
            "Empty",
            "Empty"
        };

        /// <summary>
        /// Holds sixteen entries, one for each Dout channel below Edout_NA.
        /// </summary>
        private readonly string[] doutDescriptions =
        {
            "Coolant Level",
            "Cylinder Lubricant",
            "Internal Lubricant",
            "Prime Mover RPM A",
            "Fault 8",
            "Discrete Out A",
            "Strobe Light",
            "Pressure Shutdown Latch",
            "Gear Speed A",
            "Alarm Bell",
            "Speed A Fail",
            "Prime Mover Off A",
            "Starter In A",
            "Error",
            "Alert",
            "Discrete Out"
        };

        private readonly string[] pidDescriptions =
        {
            "High Pressure",
            "Empty",
            "Empty",
            "Empty",
            "Empty",
            "Empty",
            "Empty",
            "Empty"
        };
        
        /// <summary>
        /// Indexed by alarm channel 0 to 15. The same text may appear on two channels, because the
        /// file tells channels apart by the number in the element name, not by this text.
        /// </summary>
        private readonly string[] alarmDescriptions =
        {
            "High Pressure",
            "Low Pressure",
            "Empty",
            "Safety Start",
            "Empty",
            "Filtered Suction Pressure Feedback",
            "Regulation SetPoint Max Limit",
            "Empty",
            "Empty",
            "Coolant Level",
            "Low Pressure",
            "High Pressure",
            "Suction Pressure Filtered",
            "Empty",
            "Empty",
            "Empty"
        };

        /// <summary>
        /// Indexed by trip channel 0 to 15. It is written next to each saved threshold and has no
        /// effect on reading.
        /// </summary>
        private readonly string[] tripDescriptions =
        {
            "Empty",
            "Empty",
            "Empty",
            "Empty",
            "Empty",
            "Empty",
            "String-A Overspeed",
            "Empty",
            "Empty",
            "Empty",
            "Low Pressure",
            "High Pressure",
            "Empty",
            "Discharge Pressure Filtered",
            "Empty",
            "Empty"
        };

        /// <summary>
        /// These are virtual so a derived unit can supply its own texts. The Save methods read only
        /// these properties, never the private arrays behind them.
        /// </summary>
        protected virtual string[] AinDescriptions { get { return ainDescriptions; } }
        protected virtual string[] AoutDescriptions { get { return aoutDescriptions; } }
        protected virtual string[] FinDescriptions { get { return finDescriptions; } }
        protected virtual string[] DinDescriptions { get { return dinDescriptions; } }
        protected virtual string[] DoutDescriptions { get { return doutDescriptions; } }
        protected virtual string[] PidDescriptions { get { return pidDescriptions; } }
        protected virtual string[] AlarmDescriptions { get { return alarmDescriptions; } }
        protected virtual string[] TripDescriptions { get { return tripDescriptions; } }
        #endregion

        /// <summary>
        /// Holds one float per trip channel. It is filled from the trip element's own text or from
        /// a 4-byte reply, and LoadBuffer sends it back as a Single.
        /// </summary>
        private readonly float[] tripThresholds = new float[MaxTrips];
        /// <summary>
        /// Carried as 16 bits in every direction: Int16.Parse from the file, FromBytes&lt;Int16&gt;
        /// from a reply and GetBytes&lt;Int16&gt; into a send.
        /// </summary>
        private short ipcDisplayUnit;
        /// <summary>
        /// Moved to and from the device as one block through LoadPcpBuffer and UnloadPcpBuffer. Its
        /// fields map one to one to the children of pumpcontrolparams.
        /// </summary>
        private PumpControlParameters pcp = new PumpControlParameters();
        /// <summary>
        /// Read from the opttriphabled element or from a 2-byte reply. It is saved and sent only
        /// while alarmOpsAvailable is true.
        /// </summary>
        private ushort tripsOptional;

        /// <summary>
        /// Bit n set means trip n + 1 holds a value. This bitmap lives in this class rather than in
        /// the base unit, which is why ClearBitmapsAndFlags clears it explicitly.
        /// </summary>
        private uint bitmapTrips;
        /// <summary>
        /// Gates saving and sending of tripsOptional. A file element or a reply sets it, but the
        /// 272 default does not.
        /// </summary>
        private bool alarmOpsAvailable;

        /// <summary>
        /// These two flags are set only when UnloadBuffer takes a device reply for their packet,
        /// never by a file read. SaveIpcExtraFeatures uses them to decide which children to write.
        /// </summary>
        private bool safetyStartAvailable;
        private bool softShiftAvailable;

        private ShiftCfg softShiftConfig = new ShiftCfg();
        private SafetyStartCfg safetyStartConfig = new SafetyStartCfg();

        /// <summary>
        /// Held as 32 bits and sent as 4 bytes. A value read from the file must still pass
        /// Byte.Parse, so it is limited to 0 to 255.
        /// </summary>
        private uint pumpAddress;

        #region Joined names
        // These join this file's own names to the base unit's members (AbstractFracUnit); Comm is this unit.
        private int packetCount { get { return PacketsFinished; } set { PacketsFinished = value; } }
        private int TotalPackets { get { return PacketsTotal; } set { PacketsTotal = value; } }
        /// <summary>
        /// Takes a whole percentage and passes it on multiplied by 100. For example, 51 of 102
        /// packets gives 50 here and 5000 to ReportProgress.
        /// </summary>
        private int processPercentage { set { ReportProgress((short)(value * 100)); } }
        /// <summary>
        /// SharedBin_func and DataBufffer name one buffer. Replies are unpacked into it and send
        /// payloads are built in it, so each packet's data has to be used before the next packet
        /// goes out.
        /// </summary>
        private Byte[] SharedBin_func { get { return DataBufffer; } set { DataBufffer = value; } }
        /// <summary>
        /// Returns this instance, so every Comm call below runs on this unit. In particular,
        /// Comm.ParameterRequest lands in this class's GetParameterPacket override.
        /// </summary>
        private Ipc Comm { get { return this; } }
        /// <summary>
        /// Every request method goes through here to the GetParameterPacket override, which queries
        /// the device and unloads the reply.
        /// </summary>
        private bool ParameterRequest(byte pknum, byte chnum, byte elnum, byte addr) { return GetParameterPacket(pknum, chnum, elnum, addr); }
        /// <summary>
        /// Every send method goes through here to the SendParameterPacket override, which builds
        /// the payload with LoadBuffer just before sending.
        /// </summary>
        private bool SendToTarget(byte pknum, byte chnum, byte elenum, byte addr) { return SendParameterPacket(pknum, chnum, elenum, addr); }
        private bool ParameterSend(byte pknum, byte chnum, byte elenum, byte addr, byte[] load, byte len) { return SscpManager.SendSscpCommand(pknum, chnum, elenum, addr, load, len); }
        private bool GetCommandPacket(byte pknum, byte chnum, byte elnum, byte addr) { return SscpManager.SendSscpQuery(pknum, chnum, elnum, addr); }
        private void UnpackPacket(out byte pknum, out byte chnum, out byte elnum, out byte addr, byte[] buffer, out byte len) { SscpManager.GetQueryReplyPacket(out pknum, out chnum, out elnum, out addr, buffer, out len); }
        private string Caption { get { return RetrieveCaptionString; } }
        private string CommandCap { get { return LoadCaptionString; } }
        private Aio[] ains { get { return AnalogIns; } set { AnalogIns = value; } }
        private Aio[] aouts { get { return AnalogOuts; } set { AnalogOuts = value; } }
        private Fio[] fins { get { return FrequencyIns; } set { FrequencyIns = value; } }
        private Dio[] dins { get { return DigitalIns; } set { DigitalIns = value; } }
        private Dio[] douts { get { return DigitalOuts; } set { DigitalOuts = value; } }
        private Communications.Pid[] pids { get { return Pids; } set { Pids = value; } }
        private Communications.Alarm[] alarms { get { return Alarms; } set { Alarms = value; } }
        private UInt32 bitmapAlarms { get { return BitmapAlarms; } set { BitmapAlarms = value; } }
        private UInt32 bitmapDout { get { return BitmapDigitalOuts; } set { BitmapDigitalOuts = value; } }
        private ulong bitmapDin { get { return BitmapDigitalIns; } set { BitmapDigitalIns = value; } }
        private UInt32 bitmapFin { get { return BitmapFrequencyIn; } set { BitmapFrequencyIn = value; } }
        private UInt32 bitmapAout { get { return BitmapAnalogOuts; } set { BitmapAnalogOuts = value; } }
        private ulong bitmapAin { get { return BitmapAnalogIns; } set { BitmapAnalogIns = value; } }
        private UInt32 bitmapPid { get { return BitmapPids; } set { BitmapPids = value; } }
        private TaskSwitchingData[] tasksTrace { get { return ControllerTaskSwitchTrace; } set { ControllerTaskSwitchTrace = value; } }
        private TaskStatData[] taskStats { get { return ControllerTasksStat; } set { ControllerTasksStat = value; } }
        private SlotStatData[] slots { get { return ControllerSlotsStat; } set { ControllerSlotsStat = value; } }
        private String FileName { get { return XmlFileName; } set { XmlFileName = value; } }
        private Byte[] deviceVersion { get { return FirmwareVer; } set { FirmwareVer = value; } }
        private StwIpConfig IpHmiAddressInfo { get { return UnitIpConfig; } set { UnitIpConfig = value; } }
        private Byte[] Eb07Version { get { return Eb07VersionBytes; } set { Eb07VersionBytes = value; } }
        #endregion

        #region Constructors
        public Ipc (MainForm context, SynchronizationContext uicontext) 
            : base(context, uicontext) 
        {
            // Type id 0 formats with X4 as "0000", which gives the name IPC0000. UnitTypesMatch
            // accepts only this id.
            UnitTypeId = 0x0000;
            UnitTypeName = "IPC" + UnitTypeId.ToString("X4");
        }
        #endregion


        /// <summary>
        /// Looks up alarm1 to alarm16 under alarmshutdownlimits. A present element sets its bit
        /// even when both limits are missing, and missing limits read as 0. This method only adds
        /// bits, so ReadParameterFile clears the bitmaps before calling it.
        /// </summary>
        protected void ReadIpcAlarmSetting(XmlDocument paraDoc)
        {
            for (byte i = (byte)Alarm.Ain_Trip_C1; i < (byte)Alarm.Totalalarm; ++i)
            {
                string baseVal = "//ipcparameters//alarmshutdownlimits//alarm";
                // Element names are 1-based while channels and bits are 0-based. For example,
                // alarm3 is channel 2, whose mask is 1 << 2 = 0x4.
                string alarm =  baseVal + Convert.ToString(i + 1);
                XmlNode node = paraDoc.SelectSingleNode(alarm);

                if(node != null)
                {
                    this.bitmapAlarms |= (uint)(1 << (i & 0x0f));

                    string alarmhilimit = alarm + "/highLimit";
                    XmlNode nodehilimit = paraDoc.SelectSingleNode(alarmhilimit);
                    // Single.Parse throws on text that is not a number. ReadParameterFile catches
                    // the exception and fails the whole read, leaving what earlier readers stored
                    // in place.
                    alarms[i].HighLimit = nodehilimit != null ? Single.Parse(nodehilimit.InnerText) : 0;

                    string alarmlolimit = alarm + "/lowLimit";
                    XmlNode nodelolimit = paraDoc.SelectSingleNode(alarmlolimit);
                    alarms[i].LowLimit = nodelolimit != null ? Single.Parse(nodelolimit.InnerText) : 0;
                }
            }
        }

        /// <summary>
        /// Unlike the analog and frequency groups, a digital output counts as present only when its
        /// avgCounts child exists. An element without that child leaves the bit clear, so the
        /// channel is neither saved nor sent.
        /// </summary>
        protected void ReadIpcDigitalOutSetting(XmlDocument paraDoc)
        {
            for (byte i = (byte)Dout.DO1; i < (byte)Dout.Edout_NA; ++i)
            {
                string doutdebouncecount = "//ipcparameters//discreteoutputs//discoutput" +
                    Convert.ToString(i + 1) + "/avgCounts";

                XmlNode node = paraDoc.SelectSingleNode(doutdebouncecount);

                if (node != null)
                {
                    // UInt16.Parse accepts 0 to 65535. A larger value throws and ends the file
                    // read.
                    douts[i].DebounceCount = UInt16.Parse(node.InnerText);
                    bitmapDout |= (uint)(1 << (i & 0x3f));
                }
            }
        }

        /// <summary>
        /// Follows the same rule as the outputs: the bit depends on the avgCounts child, not on the
        /// element itself. This bitmap is 64 bits wide, so bits are set with 1ul shifts.
        /// </summary>
        protected void ReadIpcDigitalInSetting(XmlDocument paraDoc)
        {
            for (byte i = (byte)Din.D1; i < (byte)Din.EDin_NA; ++i)
            {
                string dindebouncecount = "//ipcparameters//discreteinputs//disinput" +
                    Convert.ToString(i + 1) + "/avgCounts";

                XmlNode node = paraDoc.SelectSingleNode(dindebouncecount);

                if (node != null)
                {
                    dins[i].DebounceCount = UInt16.Parse(node.InnerText);
                    bitmapDin |= 1ul << (i & 0x3f);
                }
            }
        }

        /// <summary>
        /// A present finput element sets its bit, and each missing child reads as 0. avgCounts goes
        /// through Byte.Parse, so any value above 255 throws.
        /// </summary>
        protected void ReadIpcFrequencyInSetting(XmlDocument paraDoc)
        {
            for (byte i = (byte)Fin.F1; i < (byte)Fin.EFin_NA; ++i)
            {
                string ffindebouncecount = "//ipcparameters//frequencyinputs//finput" +
                    Convert.ToString(i + 1);

                XmlNode nodeff = paraDoc.SelectSingleNode(ffindebouncecount);

                if (nodeff != null)
                {
                    bitmapFin |= (uint)(1 << (i & 0x1f));

                    string ffindebouncecountdebouncecount = ffindebouncecount + "/avgCounts";
                    XmlNode nodefred = paraDoc.SelectSingleNode(ffindebouncecountdebouncecount);
                    fins[i].AverageCounts = (byte)(nodefred != null ? Byte.Parse(nodefred.InnerText) : 0);

                    string ffindebouncecountkfactor = ffindebouncecount + "/kFactor";
                    XmlNode nodequantity = paraDoc.SelectSingleNode(ffindebouncecountkfactor);
                    fins[i].KFactor = nodequantity != null ? Single.Parse(nodequantity.InnerText) : 0;

                    string ffindebouncecounthighlimit = ffindebouncecount + "/highLimit";
                    XmlNode nodehlimit = paraDoc.SelectSingleNode(ffindebouncecounthighlimit);
                    fins[i].HighLimit = nodehlimit != null ? Single.Parse(nodehlimit.InnerText) : 0;

                    string ffindebouncecountlowlimit = ffindebouncecount + "/lowLimit";
                    XmlNode nodellimit = paraDoc.SelectSingleNode(ffindebouncecountlowlimit);
                    fins[i].LowLimit = nodellimit != null ? Single.Parse(nodellimit.InnerText) : 0;
                }
            }
        }

        /// <summary>
        /// Virtual so a derived unit can read a different layout. A present aoutput element sets
        /// its bit, and each of the nine children that is missing reads as 0.
        /// </summary>
        protected virtual void ReadIpcAnalogOutSetting(XmlDocument paraDoc)
        {
            for (byte i = (byte)Aout.A1 ; i < (byte)Aout.Eaout_NA; ++i)
            {
                string baseVal = "//ipcparameters//analogoutputs//aoutput";
                string aout = baseVal + Convert.ToString(i + 1);

                XmlNode node = paraDoc.SelectSingleNode(aout);

                if(node != null)
                {
                    this.bitmapAout |= (uint)(1 << (i & 0x1f));

                    string val = aout + "/avgCounts";
                    XmlNode node0 = paraDoc.SelectSingleNode(val);
                    aouts[i].AvgCounts = (byte)(node0 != null ? Byte.Parse(node0.InnerText) : 0);

                    val = aout + "/coeff0";
                    XmlNode node1 = paraDoc.SelectSingleNode(val);
                    aouts[i].Coefficient0 = node1 != null ? Single.Parse(node1.InnerText) : 0;

                    val = aout + "/coeff1";
                    XmlNode node2 = paraDoc.SelectSingleNode(val);
                    aouts[i].Coefficient1 = node2 != null ? Single.Parse(node2.InnerText) : 0;

                    val = aout + "/coeff2";
                    XmlNode node3 = paraDoc.SelectSingleNode(val);
                    aouts[i].Coefficient2 = node3 != null ? Single.Parse(node3.InnerText) : 0;

                    val = aout + "/coeff3";
                    XmlNode node4= paraDoc.SelectSingleNode(val);
                    aouts[i].Coefficient3 = node4 != null ? Single.Parse(node4.InnerText) : 0;

                    val = aout + "/highLimit";
                    XmlNode node5 = paraDoc.SelectSingleNode(val);
                    aouts[i].HighLimit = node5 != null ? Single.Parse(node5.InnerText) : 0;

                    val = aout + "/lowLimit";
                    XmlNode node6= paraDoc.SelectSingleNode(val);
                    aouts[i].LowLimit = node6 != null ? Single.Parse(node6.InnerText) : 0;

                    val = aout + "/maxInEngUnits";
                    XmlNode node7 = paraDoc.SelectSingleNode(val);
                    aouts[i].MaximumInEngUnit = node7 != null ? Single.Parse(node7.InnerText) : 0;

                    val = aout + "/minInEngUnits";
                    XmlNode node8 = paraDoc.SelectSingleNode(val);
                    aouts[i].MinimumInEngUnit = node8 != null ? Single.Parse(node8.InnerText) : 0;
                }
            }
        }

        /// <summary>
        /// Uses the same layout as the outputs, under ainput1 to ainput12. The 0x0f mask keeps the
        /// shift below 16, and all 12 channels fit inside it, so bit n is channel n.
        /// </summary>
        protected virtual void ReadIpcAnalogInSetting(XmlDocument paraDoc)
        {
            for (byte i = (byte)Ain.A1 ; i < (byte)Ain.EAin_NA; ++i)
            {
                string baseVal = "//ipcparameters//analoginputs//ainput";
                string ain = baseVal + Convert.ToString(i + 1);

                XmlNode node = paraDoc.SelectSingleNode(ain);

                if(node != null)
                {
                    bitmapAin |= 1ul << (i & 0x0f);

                    string val = ain + "/avgCounts";
                    XmlNode node0 = paraDoc.SelectSingleNode(val);
                    ains[i].AvgCounts = (byte)(node0 != null ? Byte.Parse(node0.InnerText) : 0);

                    val = ain + "/coeff0";
                    XmlNode node1 = paraDoc.SelectSingleNode(val);
                    ains[i].Coefficient0 = node1 != null ? Single.Parse(node1.InnerText) : 0;

                    val = ain + "/coeff1";
                    XmlNode node2 = paraDoc.SelectSingleNode(val);
                    ains[i].Coefficient1 = node2 != null ? Single.Parse(node2.InnerText) : 0;

                    val = ain + "/coeff2";
                    XmlNode node3 = paraDoc.SelectSingleNode(val);
                    ains[i].Coefficient2 = node3 != null ? Single.Parse(node3.InnerText) : 0;

                    val = ain + "/coeff3";
                    XmlNode node4 = paraDoc.SelectSingleNode(val);
                    ains[i].Coefficient3 = node4 != null ? Single.Parse(node4.InnerText) : 0;

                    val = ain + "/highLimit";
                    XmlNode node5 = paraDoc.SelectSingleNode(val);
                    ains[i].HighLimit = node5 != null ? Single.Parse(node5.InnerText) : 0;

                    val = ain + "/lowLimit";
                    XmlNode node6 = paraDoc.SelectSingleNode(val);
                    ains[i].LowLimit = node6 != null ? Single.Parse(node6.InnerText) : 0;

                    val = ain + "/maxInEngUnits";
                    XmlNode node7 = paraDoc.SelectSingleNode(val);
                    ains[i].MaximumInEngUnit = node7 != null ? Single.Parse(node7.InnerText) : 0;

                    val = ain + "/minInEngUnits";
                    XmlNode node8 = paraDoc.SelectSingleNode(val);
                    ains[i].MinimumInEngUnit = node8 != null ? Single.Parse(node8.InnerText) : 0;
                }
            }
        }

        /// <summary>
        /// A missing ippumpdisplay element sets the unit to 0 rather than keeping the previous
        /// value. A present value must fit in Int16.
        /// </summary>
        protected void ReadIpcHmiDisplayUnit(XmlDocument paraDoc)
        {
            XmlNode pumpnode = paraDoc.SelectSingleNode("//ipcparameters/ippumpdisplay");
            ipcDisplayUnit = (short)(pumpnode != null ? Int16.Parse(pumpnode.InnerText) : 0);
        }

        /// <summary>
        /// Stores the UTF-8 bytes of the text at their full length. The 20-byte cap is applied only
        /// when LoadBuffer builds the packet, so a longer id is cut at that point.
        /// </summary>
        protected virtual void ReadIpcPumpId(XmlDocument paraDoc)
        {
            XmlNode node = paraDoc.SelectSingleNode("//ipcparameters/pumpid");
            if (node != null)
            {
                PumpIdAvailable = true;
                PumpId = StringToBytes(node.InnerText);
            }
        }

        /// <summary>
        /// Reads the pumpidutf8 element in the same way. Both ids come from the file as UTF-8, and
        /// they differ only in the decoding used when saving.
        /// </summary>
        protected virtual void ReadIpcPumpIdU(XmlDocument paraDoc)
        {
            XmlNode node = paraDoc.SelectSingleNode("//ipcparameters/pumpidutf8");
            if (node != null)
            {
                PumpIdUAvailable = true;
                PumpIdU = StringToBytes(node.InnerText);
            }
        }

        /// <summary>
        /// Always writes the alarmshutdownlimits wrapper, which is empty when no bit is set. Inside
        /// it goes one alarmN element for each set bit, with both limits written to six decimals.
        /// </summary>
        protected void SaveIpcAlarmSetting(XmlWriter writer)
        {
            writer.WriteStartElement("alarmshutdownlimits");
            for (int i = (int)Alarm.Ain_Trip_C1; i < (int)Alarm.Totalalarm; ++i)
            {
                uint indb = (uint)(1 << (i & 0x0f));
                if ((this.bitmapAlarms & indb) != 0)
                {
                    string str = "alarm" + Convert.ToString(i + 1);
                    writer.WriteStartElement(str);
                    writer.WriteAttributeString("units", AlarmDescriptions[i]);
                    writer.WriteElementString("highLimit", alarms[i].HighLimit.ToString("0.000000"));
                    writer.WriteElementString("lowLimit", alarms[i].LowLimit.ToString("0.000000"));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the debounce count back as avgCounts, the child the reader uses to decide whether
        /// the channel is present, so a saved file reads back with the same bits.
        /// </summary>
        protected void SaveIpcDigitalOutSetting(XmlWriter writer)
        {
            writer.WriteStartElement("discreteoutputs");
            for (int i = (int)Dout.DO1; i < (int)Dout.Edout_NA; ++i)
            {
                uint indb = (uint)(1 << (i & 0x3f));
                if ((this.bitmapDout & indb) != 0)
                {
                    string str = "discoutput" + Convert.ToString(i + 1);
                    writer.WriteStartElement(str);
                    writer.WriteAttributeString("units", DoutDescriptions[i]);
                    writer.WriteElementString("avgCounts", douts[i].DebounceCount.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes only inputs whose bit is set, testing a 64-bit mask to match bitmapDin.
        /// </summary>
        protected void SaveIpcDigitalInSetting(XmlWriter writer)
        {
            writer.WriteStartElement("discreteinputs");
            for (int i = (int)Din.D1; i < (int)Din.EDin_NA; ++i)
            {
                ulong indb = 1ul << (i & 0x3f);
                if ((this.bitmapDin & indb) != 0)
                {
                    string str = "disinput" + Convert.ToString(i + 1);
                    writer.WriteStartElement(str);
                    writer.WriteAttributeString("units", DinDescriptions[i]);
                    writer.WriteElementString("avgCounts", dins[i].DebounceCount.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes avgCounts with the invariant culture and the three floats with six decimals. The
        /// child order here does not matter to the reader, which finds each child by name.
        /// </summary>
        protected void SaveIpcFrequencyInSetting(XmlWriter writer)
        {
            writer.WriteStartElement("frequencyinputs");
            for (int i = (int)Fin.F1; i < (int)Fin.EFin_NA; ++i)
            {
                uint indb = (uint)(1 << (i & 0x1f));
                if ((this.bitmapFin & indb) != 0)
                {
                    string str = "finput" + Convert.ToString(i + 1);
                    writer.WriteStartElement(str);
                    writer.WriteAttributeString("units", FinDescriptions[i]);
                    writer.WriteElementString("avgCounts", fins[i].AverageCounts.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("kFactor", fins[i].KFactor.ToString("0.000000"));
                    writer.WriteElementString("highLimit", fins[i].HighLimit.ToString("0.000000"));
                    writer.WriteElementString("lowLimit", fins[i].LowLimit.ToString("0.000000"));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the nine children ReadIpcAnalogOutSetting looks for, so every saved channel reads
        /// back with its bit set.
        /// </summary>
        protected virtual void SaveIpcAnalogOutSetting(XmlWriter writer)
        {
            writer.WriteStartElement("analogoutputs");
            for (int i = (int)Aout.A1; i < (int)Aout.Eaout_NA; ++i)
            {
                uint indb = (uint)(1 << (i & 0x1f));
                if ((this.bitmapAout & indb) != 0)
                {
                    string str = "aoutput" + Convert.ToString(i + 1);
                    writer.WriteStartElement(str);
                    writer.WriteAttributeString("units", AoutDescriptions[i]);
                    writer.WriteElementString("avgCounts", aouts[i].AvgCounts.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("coeff0", aouts[i].Coefficient0.ToString("0.000000"));
                    writer.WriteElementString("coeff1", aouts[i].Coefficient1.ToString("0.000000"));
                    writer.WriteElementString("coeff2", aouts[i].Coefficient2.ToString("0.000000"));
                    writer.WriteElementString("coeff3", aouts[i].Coefficient3.ToString("0.000000"));
                    writer.WriteElementString("highLimit", aouts[i].HighLimit.ToString("0.000000"));
                    writer.WriteElementString("lowLimit", aouts[i].LowLimit.ToString("0.000000"));
                    writer.WriteElementString("maxInEngUnits", aouts[i].MaximumInEngUnit.ToString("0.000000"));
                    writer.WriteElementString("minInEngUnits", aouts[i].MinimumInEngUnit.ToString("0.000000"));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Tests the same 0x0f-masked bit that the reader and UnloadBuffer set for analog inputs.
        /// </summary>
        protected virtual void SaveIpcAnalogInSetting(XmlWriter writer)
        {
            writer.WriteStartElement("analoginputs");
            for (int i = (int)Ain.A1; i < (int)Ain.EAin_NA; ++i)
            {
                ulong indb = 1ul << (i & 0x0f);
                if ((this.bitmapAin & indb) != 0)
                {
                    string str = "ainput" + Convert.ToString(i + 1);
                    writer.WriteStartElement(str);
                    writer.WriteAttributeString("units", AinDescriptions[i]);
                    writer.WriteElementString("avgCounts", ains[i].AvgCounts.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("coeff0", ains[i].Coefficient0.ToString("0.000000"));
                    writer.WriteElementString("coeff1", ains[i].Coefficient1.ToString("0.000000"));
                    writer.WriteElementString("coeff2", ains[i].Coefficient2.ToString("0.000000"));
                    writer.WriteElementString("coeff3", ains[i].Coefficient3.ToString("0.000000"));
                    writer.WriteElementString("highLimit", ains[i].HighLimit.ToString("0.000000"));
                    writer.WriteElementString("lowLimit", ains[i].LowLimit.ToString("0.000000"));
                    writer.WriteElementString("maxInEngUnits", ains[i].MaximumInEngUnit.ToString("0.000000"));
                    writer.WriteElementString("minInEngUnits", ains[i].MinimumInEngUnit.ToString("0.000000"));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Always written, so a file saved here makes the next read take this value rather than the
        /// 0 fallback.
        /// </summary>
        protected void SaveIpcHmiDisplayUnit(XmlWriter writer)
        {
            writer.WriteElementString("ippumpdisplay", ipcDisplayUnit.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Decodes as ASCII up to the first zero byte. Text that IsPrintable rejects is saved as
        /// Unknown, and reading that file back then makes Unknown the pump id.
        /// </summary>
        protected virtual void SaveIpcPumpId(XmlWriter writer)
        {
            if (PumpIdAvailable)
            {
                string text = BytesToString(PumpId, PumpId.Length, Encoding.ASCII);
                writer.WriteElementString("pumpid", IsPrintable(text) ? text : "Unknown");
            }
        }

        /// <summary>
        /// Decodes as UTF-8 up to the first zero byte and saves "Unknown UTF-8" in place of text
        /// that IsPrintable rejects.
        /// </summary>
        protected virtual void SaveIpcPumpIdU(XmlWriter writer)
        {
            if (PumpIdUAvailable)
            {
                string text = BytesToString(PumpIdU, PumpIdU.Length, Encoding.UTF8);
                writer.WriteElementString("pumpidutf8", IsPrintable(text) ? text : "Unknown UTF-8");
            }
        }

        #region Read Xml parameters
        /// <summary>
        /// Takes the trip value from the element's own text, not from a child. A present element
        /// sets its bit, and its text must parse as a Single or the read fails.
        /// </summary>
        private void ReadIpcTripThresholds(XmlDocument paraDoc)
        {
            for (byte i = (byte)Trip.Ain_Trip_C1; i < (byte)Trip.Totaltrip; ++i)
            {
                string base_val =  "//ipcparameters//tripshutdownlimits//trip" +
                    Convert.ToString(i + 1);

                XmlNode tripnode = paraDoc.SelectSingleNode(base_val);

                if (tripnode != null)
                {
                    bitmapTrips |= (uint)(1 << (i & 0x1f));

                    XmlNode node = paraDoc.SelectSingleNode(base_val);

                    if (node != null)
                    {
                        tripThresholds[i] = Single.Parse(node.InnerText);
                    }
                    else
                    {
                        tripThresholds[i] = 0;
                    }
                }
            }
        }

        private void ReadIpcOptionalTrips(XmlDocument paraDoc)
        {
            // When opttriphabled is present it supplies the word and also marks the word for
            // saving and sending.
            XmlNode node = paraDoc.SelectSingleNode("//ipcparameters/opttriphabled");

            if (node != null)
            {
                tripsOptional = UInt16.Parse(node.InnerText);
                alarmOpsAvailable = true;
            }
            else
            {
                // With no element the word becomes 17 << 4 = 272. alarmOpsAvailable stays false,
                // so this default is neither saved nor sent.
                tripsOptional = (ushort)(((ushort) Trip.OptTrip_NA) << 4);
            }
        }

        /// <summary>
        /// A present pumpcontrolparams element marks PCP for saving and sending even when it has no
        /// children. Every field is assigned, and a missing child gives 0 rather than keeping an
        /// earlier value.
        /// </summary>
        protected virtual void ReadIpcPcpParameters(XmlDocument paraDoc)
        {
            XmlNode node = paraDoc.SelectSingleNode("//ipcparameters/pumpcontrolparams");

            if (node != null)
            {
                PcpAvailable = true;

                string base_val1 = "//ipcparameters/pumpcontrolparams/enginetype";
                XmlNode node1 = paraDoc.SelectSingleNode(base_val1);
                // enginetype, transmissiontype and numberofplungers go through Byte.Parse, so each
                // one takes 0 to 255.
                pcp.EngineType = (byte)(node1 != null ? Byte.Parse(node1.InnerText) : 0);

                string base_val2 = "//ipcparameters/pumpcontrolparams/transmissiontype";
                XmlNode node2 = paraDoc.SelectSingleNode(base_val2);
                pcp.TransmissionType = (byte)(node2 != null ? Byte.Parse(node2.InnerText) : 0);

                string base_val3 = "//ipcparameters/pumpcontrolparams/numberofplungers";
                XmlNode node3 = paraDoc.SelectSingleNode(base_val3);
                pcp.NumberOfPlungers = (byte)(node3 != null ? Byte.Parse(node3.InnerText) : 0);

                string base_val4 = "//ipcparameters/pumpcontrolparams/trippressure";
                XmlNode node4 = paraDoc.SelectSingleNode(base_val4);
                // trippressure and gearsutilized go through UInt16.Parse, so each one takes 0 to
                // 65535.
                pcp.TripPressure = (ushort)(node4 != null ? UInt16.Parse(node4.InnerText) : 0);

                string base_val5 = "//ipcparameters/pumpcontrolparams/gearsutilized";
                XmlNode node5 = paraDoc.SelectSingleNode(base_val5);
                pcp.GearsUtilized = (ushort)(node5 != null ? UInt16.Parse(node5.InnerText) : 0);

                string base_val6 = "//ipcparameters/pumpcontrolparams/pumpgearratio";
                XmlNode node6 = paraDoc.SelectSingleNode(base_val6);
                pcp.PumpGearRatio = node6 != null ? Single.Parse(node6.InnerText) : 0;

                string base_val7 = "//ipcparameters/pumpcontrolparams/stroke";
                XmlNode node7 = paraDoc.SelectSingleNode(base_val7);
                pcp.Stroke = node7 != null ? Single.Parse(node7.InnerText) : 0;

                string base_val8 = "//ipcparameters/pumpcontrolparams/bore";
                XmlNode node8 = paraDoc.SelectSingleNode(base_val8);
                pcp.Bore = node8 != null ? Single.Parse(node8.InnerText) : 0;

                string base_val9 = "//ipcparameters/pumpcontrolparams/pumpefficiency";
                XmlNode node9 = paraDoc.SelectSingleNode(base_val9);
                pcp.PumpEfficiency = node9 != null ? Single.Parse(node9.InnerText) : 0;
            }
        }

        /// <summary>
        /// Prefers the separate shiftconfig and safetystartconfig elements and returns when both
        /// exist. If either is missing it falls back to extrafeatures, whose softshift and
        /// safetystart children then overwrite both settings, with 0 for an absent child. File
        /// reads change only the values, never softShiftAvailable or safetyStartAvailable.
        /// </summary>
        protected virtual void ReadIpcExtraFeatures(XmlDocument paraDoc)
        {
            // The shift result is stored first because the && below would skip a call placed on
            // its right. With this order both readers always run, whatever the safety start read
            // returns.
            var shiftRead = ReadIpcShiftPacket(paraDoc);
            if (ReadIpcSafetyStartPacket(paraDoc) && shiftRead)
                return;

            XmlNode node = paraDoc.SelectSingleNode("//ipcparameters/extrafeatures");
            if (node != null)
            {
                // Setting PcpAvailable here means a file that has extrafeatures but no
                // pumpcontrolparams still saves and sends the PCP block with whatever pcp holds.
                PcpAvailable = true;

                string base_val1 = "//ipcparameters/extrafeatures/softshift";
                XmlNode node1 = paraDoc.SelectSingleNode(base_val1);
                SetShiftConfig((byte)(node1 != null ? Byte.Parse(node1.InnerText) : 0));

                string base_val2 = "//ipcparameters/extrafeatures/safetystart";
                XmlNode node2 = paraDoc.SelectSingleNode(base_val2);
                SetSafetyStartCfg((byte)(node2 != null ? Byte.Parse(node2.InnerText) : 0));
            }
        }

        /// <summary>
        /// Returns true whenever shiftconfig exists, even without a softshiftenabled child, in
        /// which case the value is set to 0.
        /// </summary>
        private bool ReadIpcShiftPacket(XmlDocument paraDoc)
        {
            XmlNode node = paraDoc.SelectSingleNode("//ipcparameters/shiftconfig");
            if (node != null)
            {
                XmlNode valueNode = paraDoc.SelectSingleNode("//ipcparameters/shiftconfig/softshiftenabled");
                SetShiftConfig((byte)(valueNode != null ? Byte.Parse(valueNode.InnerText) : 0));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same rule as the shift reader: the element's presence alone makes it return
        /// true, and a missing safetystartenabled child gives 0.
        /// </summary>
        private bool ReadIpcSafetyStartPacket(XmlDocument paraDoc)
        {
            XmlNode node = paraDoc.SelectSingleNode("//ipcparameters/safetystartconfig");
            if (node != null)
            {
                XmlNode valueNode = paraDoc.SelectSingleNode("//ipcparameters/safetystartconfig/safetystartenabled");
                SetSafetyStartCfg((byte)(valueNode != null ? Byte.Parse(valueNode.InnerText) : 0));
                return true;
            }

            return false;
        }

        /// <summary>
        /// The alarm shutdown hooks for read, save, request, send, load and unload are all virtual.
        /// In this class they do nothing beyond a cancellation check in request and send.
        /// </summary>
        protected virtual void ReadIpcAlarmShutdownSetting(XmlDocument paraDoc)
        {
            return;
        }

        /// <summary>
        /// Looks up pid1 to pid8 with single slashes, so pids must be a direct child of
        /// ipcparameters. The other channel groups are found with the // descendant axis instead.
        /// </summary>
        protected virtual void ReadIpcPidParameters(XmlDocument paraDoc)
        {
            for (byte i = (byte)Pid.Pid1; i < (byte)Pid.EPid_NA; ++i)
            {
                string baseVal = "//ipcparameters/pids/pid" + Convert.ToString(i+1);
                XmlNode node = paraDoc.SelectSingleNode(baseVal);
                if (node != null)
                {
                    // The 0x3f mask leaves channels 0 to 7 as bits 0 to 7 of the 32-bit bitmap.
                    this.bitmapPid |= (uint)(1 << (i & 0x3f));

                    string str = baseVal + "/feedForward";
                    XmlNode node0 = paraDoc.SelectSingleNode(str);
                    pids[i].PidFeedForward = (node0 != null ? Single.Parse(node0.InnerText) : 0);

                    str = baseVal + "/kp";
                    XmlNode node1 = paraDoc.SelectSingleNode(str);
                    pids[i].PidKp = (node1 != null ? Single.Parse(node1.InnerText) : 0);

                    str = baseVal + "/ki";
                    XmlNode node2 = paraDoc.SelectSingleNode(str);
                    pids[i].PidKi = (node2 != null ? Single.Parse(node2.InnerText) : 0);

                    str = baseVal + "/kd";
                    XmlNode node3 = paraDoc.SelectSingleNode(str);
                    pids[i].PidKd = (node3 != null ? Single.Parse(node3.InnerText) : 0);
                }
            }

            return;
        }

        /// <summary>
        /// Replaces the whole UnitIpConfig only when iphmiaddressinfo exists. Each address is read
        /// as a single decimal UInt32, not as dotted text, and a missing child gives 0.
        /// </summary>
        private void ReadIpHmiAddressInfo(XmlDocument paraDoc)
        {
            XmlNode node = paraDoc.SelectSingleNode("//ipcparameters/iphmiaddressinfo");
            if (node != null)
            {
                XmlNode host = node.SelectSingleNode("hostipaddr");
                XmlNode mask = node.SelectSingleNode("subnetmask");
                XmlNode gateway = node.SelectSingleNode("gatewayipaddr");
                XmlNode dhcp = node.SelectSingleNode("usedhcp");
                UnitIpConfig = new StwIpConfig
                {
                    HostIpAddr = host != null ? UInt32.Parse(host.InnerText) : 0,
                    SubnetMask = mask != null ? UInt32.Parse(mask.InnerText) : 0,
                    GatewayIpAddr = gateway != null ? UInt32.Parse(gateway.InnerText) : 0,
                    UseDhcp = (byte)(dhcp != null ? Byte.Parse(dhcp.InnerText) : 0)
                };
            }
        }

        /// <summary>
        /// The version is the controller's own; a file does not change it.
        /// </summary>
        private void ReadDeviceVersion(XmlDocument paraDoc)
        {
            return;
        }

        /// <summary>
        /// Sets the address only when the element exists, so an absent element keeps the last
        /// value. Byte.Parse limits the file value to 0 to 255, although the field and the packet
        /// hold 32 bits.
        /// </summary>
        protected virtual void ReadIpcPumpAddress(XmlDocument paraDoc)
        {
            XmlNode node = paraDoc.SelectSingleNode("//ipcparameters/pumpAddress");
            if (node != null)
            {
                pumpAddress = (byte)(node != null ? Byte.Parse(node.InnerText) : 0);
            }
        }
        #endregion

        #region Save parameters to xml
        /// <summary>
        /// Writes each set trip as the text of its own element, with a units attribute. This is the
        /// shape ReadIpcTripThresholds parses back.
        /// </summary>
        private void SaveIpcTripThresholds(XmlWriter writer)
        {
            writer.WriteStartElement("tripshutdownlimits");
            for (int i = (int)Trip.Ain_Trip_C1; (i < (int)Trip.Totaltrip); ++i)
            {
                uint indb = (uint)(1 << (i & 0x1f));
                if ((this.bitmapTrips & indb) != 0)
                {
                    string str = "trip" + Convert.ToString(i + 1);
                    writer.WriteStartElement(str);
                    writer.WriteAttributeString("units", TripDescriptions[i]);
                    writer.WriteString(tripThresholds[i].ToString("0.000000"));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the word only when it came from a file element or a reply, never the 272 default.
        /// </summary>
        private void SaveIpcOptionalTrips(XmlWriter writer)
        {
            if (alarmOpsAvailable)
            {
                writer.WriteStartElement("opttriphabled");
                writer.WriteAttributeString("units", "binary");
                writer.WriteString(tripsOptional.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Stroke and bore carry an inchesmm attribute fixed at inches. The reader ignores
        /// attributes and takes the number as it is.
        /// </summary>
        protected virtual void SaveIpcPcpParameters(XmlWriter writer)
        {
            if (PcpAvailable)
            {
                writer.WriteStartElement("pumpcontrolparams");

                writer.WriteStartElement("enginetype");
                writer.WriteAttributeString("units", "enum");
                writer.WriteString(pcp.EngineType.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                writer.WriteStartElement("transmissiontype");
                writer.WriteAttributeString("units", "enum");
                writer.WriteString(pcp.TransmissionType.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                writer.WriteElementString("numberofplungers", 
                    pcp.NumberOfPlungers.ToString(CultureInfo.InvariantCulture));

                writer.WriteElementString("trippressure", 
                    pcp.TripPressure.ToString(CultureInfo.InvariantCulture));

                writer.WriteElementString("gearsutilized", 
                    pcp.GearsUtilized.ToString(CultureInfo.InvariantCulture));

                writer.WriteElementString("pumpgearratio", pcp.PumpGearRatio.ToString("0.000000"));

                writer.WriteStartElement("stroke");
                writer.WriteAttributeString("inchesmm", "inches");
                writer.WriteString(pcp.Stroke.ToString("0.000000"));
                writer.WriteEndElement();

                writer.WriteStartElement("bore");
                writer.WriteAttributeString("inchesmm", "inches");
                writer.WriteString(pcp.Bore.ToString("0.000000"));
                writer.WriteEndElement();

                writer.WriteElementString("pumpefficiency", pcp.PumpEfficiency.ToString("0.000000"));

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes the extrafeatures shape, not shiftconfig and safetystartconfig, and only for
        /// settings a device reply has set. After a file read both flags are false, so nothing is
        /// written here.
        /// </summary>
        protected virtual void SaveIpcExtraFeatures(XmlWriter writer) 
        {
            if (safetyStartAvailable || softShiftAvailable)
            {
                writer.WriteStartElement("extrafeatures");

                if (softShiftAvailable)
                {
                    writer.WriteStartElement("softshift");
                    writer.WriteAttributeString("units", "enabled");
                    writer.WriteString(ShiftConfig.SoftShiftEnabled.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }

                if (safetyStartAvailable)
                {
                    writer.WriteStartElement("safetystart");
                    writer.WriteAttributeString("units", "enabled");
                    writer.WriteString(SafetyConfig.SafetyStartEnabled.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        protected virtual void SaveIpcAlarmShutdownSetting(XmlWriter writer)
        {
            return;
        }

        /// <summary>
        /// Always writes the pids wrapper directly under the root, which is where
        /// ReadIpcPidParameters looks for it.
        /// </summary>
        protected virtual void SaveIpcPidParameters(XmlWriter writer)
        {
            writer.WriteStartElement("pids");
            for (int i = (int)Pid.Pid1; (i < (int)Pid.EPid_NA); ++i)
            {
                uint indb = (uint)(1 << (i & 0x3f));
                if ((this.bitmapPid & indb) != 0)
                {
                    string str = "pid" + Convert.ToString(i + 1);
                    writer.WriteStartElement(str);
                    writer.WriteAttributeString("units", PidDescriptions[i]);
                    writer.WriteElementString("feedForward", pids[i].PidFeedForward.ToString("0.000000"));
                    writer.WriteElementString("kp", pids[i].PidKp.ToString("0.000000"));
                    writer.WriteElementString("ki", pids[i].PidKi.ToString("0.000000"));
                    writer.WriteElementString("kd", pids[i].PidKd.ToString("0.000000"));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Always written, as 0 if no file or reply has set it yet.
        /// </summary>
        protected virtual void SaveIpcPumpAddress(XmlWriter writer)
        {
            writer.WriteStartElement("pumpAddress");
            writer.WriteString(pumpAddress.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Runs before the root element opens, so it writes comments only.
        /// </summary>
        private void SavePartIdAndFirmware(XmlWriter writer)
        {
            // Comes from the base unit and runs before the part-id comment, also outside the root
            // element.
            SaveAuthorInfoAndDate(writer);
            writer.WriteComment(" Main board part id: " + BitConverter.ToString(MainBoardPartId ?? new byte[0]) +
                                ", firmware: " + UnitFirmwareVersion + " ");
        }

        /// <summary>
        /// Always written from UnitIpConfig, each address as one decimal number, which is the form
        /// ReadIpHmiAddressInfo parses.
        /// </summary>
        private void SaveIpHmiAddressInfo(XmlWriter writer)
        {
            writer.WriteStartElement("iphmiaddressinfo");
            writer.WriteElementString("hostipaddr", UnitIpConfig.HostIpAddr.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("subnetmask", UnitIpConfig.SubnetMask.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("gatewayipaddr", UnitIpConfig.GatewayIpAddr.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("usedhcp", UnitIpConfig.UseDhcp.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>
        /// deviceversion is written for the reader of the file only. ReadDeviceVersion ignores it
        /// on the next read.
        /// </summary>
        private void SaveDeviceVersion(XmlWriter writer)
        {
            writer.WriteElementString("deviceversion", UnitFirmwareVersion);
        }
        #endregion

        #region Requests
        /// <summary>
        /// Asks for the shift packet until it is answered or the user cancels the timeout box. A
        /// reply with data replaces softShiftConfig and sets softShiftAvailable in UnloadBuffer. An
        /// empty reply leaves the 0 that RequestStwParameters set beforehand.
        /// </summary>
        protected virtual bool RequestIpcShiftPacket(CancellationToken token)
        {
            DialogResult result;

            do
            {
                // Reset on each pass so that a Retry chosen in the previous box does not loop
                // again after a success.
                result = DialogResult.OK;

                if (!Comm.ParameterRequest((byte)ParameterPacket.AddressShiftenabled, 0x00, 0x00, 0x00))
                {
                    string str = String.Format("Timeout requesting Shift configuration from device.");
                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                    // Checked after the box closes, so a cancellation made while the dialog was
                    // open throws OperationCanceledException rather than returning false.
                    token.ThrowIfCancellationRequested();
                }
            } while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel)
            {
                return false;
            }

            // Only a success is counted. The percentage uses integer division, so 1 of 102 packets
            // shows 0 percent.
            packetCount += 1;
            processPercentage = (short)(packetCount * 100 / TotalPackets);
            return true;
        }

        /// <summary>
        /// Follows the same retry and count steps as the shift request. A reply with data sets
        /// safetyStartAvailable.
        /// </summary>
        protected virtual bool RequestIpcSafetyStartPacket(CancellationToken token)
        {
            DialogResult result;

            do
            {
                result = DialogResult.OK;

                if (!Comm.ParameterRequest((byte)ParameterPacket.AddressSafetystartenabled, 0x00, 0x00, 0x00))
                {
                    string str = String.Format("Timeout requesting Safety Start configuration from device.");
                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                    token.ThrowIfCancellationRequested();
                }
            } while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel)
            {
                return false;
            }

            packetCount += 1;
            processPercentage = (short)(packetCount * 100 / TotalPackets);
            return true;
        }

        /// <summary>
        /// Counts no packet, which is why GetTotalPacketsTobeRequested has no term for alarm
        /// shutdowns.
        /// </summary>
        protected virtual bool RequestIpcAlarmShutdownPackets(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            return true;
        }

        /// <summary>
        /// Asks for all eight PID channels whatever bitmapPid holds. A reply with data sets that
        /// channel's bit in UnloadBuffer.
        /// </summary>
        protected virtual bool RequestIpcPidPackets(CancellationToken token)
        {
            DialogResult result;

            for (byte ch = (byte)Pid.Pid1; ch <= (byte)Pid.Pid8; ++ch)
            {
                do
                {
                    result = DialogResult.OK;

                    if (!Comm.ParameterRequest((byte)ParameterPacket.AddressPids, ch, 0x00, 0x00))
                    {
                        // The box numbers channels from 1, the same way the file names them.
                        string str = string.Format("Timeout requesting PIDS #{0} from device.", ch + 1);
                        result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                                                     MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                        token.ThrowIfCancellationRequested();
                    }
                }
                while (result == DialogResult.Retry);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }

        /// <summary>
        /// UnloadBuffer reads the first four bytes of the reply as a UInt32.
        /// </summary>
        protected virtual bool RequestIpcPumpAddressPackets(CancellationToken token)
        {
            DialogResult result;

            do
            {
                result = DialogResult.OK;

                if (!Comm.ParameterRequest((byte)ParameterPacket.AddressPumpaddress, 0x00, 0x00, 0x00))
                {
                    string str = String.Format("Timeout requesting Pump Address from device.");
                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption, 
                                                 MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                    token.ThrowIfCancellationRequested();
                }
            }
            while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel)
            {
                return false;
            }

            packetCount += 1;
            processPercentage = (short)(packetCount * 100 / TotalPackets);
            return true;
        }

        /// <summary>
        /// Used only by RequestFirmwareVer. It takes no token, counts no progress and has no limit
        /// on retries.
        /// </summary>
        protected bool RequestIpcFirmwareVersionPacket()
        {
            DialogResult result;

            do
            {
                result = DialogResult.OK;

                if (!Comm.ParameterRequest((byte)ParameterPacket.AddressVersion, 0x00, 0x00, 0x00))
                {
                    var str = String.Format("Timeout requesting Firmware Version from device.");
                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                                                 MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                }
            } while (result == DialogResult.Retry);

            return result != DialogResult.Cancel;
        }

        /// <summary>
        /// The overload used inside RequestStwParameters, which also checks cancellation and counts
        /// the packet. UnloadBuffer copies the version bytes into FirmwareVer.
        /// </summary>
        protected bool RequestIpcFirmwareVersionPacket(CancellationToken token)
        {
            DialogResult result = DialogResult.OK;

            do
            {
                result = DialogResult.OK;

                if (!Comm.ParameterRequest((byte)ParameterPacket.AddressVersion, 0x00, 0x00, 0x00))
                {
                    var str = String.Format("Timeout requesting Firmware Version from device.");
                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                                                 MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                    token.ThrowIfCancellationRequested();
                }
            } while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel)
            {
                return false;
            }

            packetCount += 1;
            processPercentage = (short)(packetCount * 100 / TotalPackets);
            return true;
        }

        /// <summary>
        /// The reply sets ipcDisplayUnit as an Int16 read from the first two bytes.
        /// </summary>
        protected bool RequestIpcHmiDisplayUnitPacket(CancellationToken token)
        {
            DialogResult result = DialogResult.OK;

            do
            {
                result = DialogResult.OK;

                if (!Comm.ParameterRequest((byte)ParameterPacket.AddressIppumpDisplayUnit, 0x00, 0x00, 0x00))
                {
                    var str = String.Format("Timeout requesting IP Display Unit from device.");
                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                                                 MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                    token.ThrowIfCancellationRequested();
                }
            } while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel)
            {
                return false;
            }

            packetCount += 1;
            processPercentage = (short)(packetCount * 100 / TotalPackets);
            return true;
        }

        /// <summary>
        /// Asks for channels 0 to 15 in order. Cancel on any one returns false at once, so the
        /// later alarm channels keep their bits clear.
        /// </summary>
        protected bool RequestIpcAlarmPackets(CancellationToken token)
        {
            DialogResult result;

            for (byte ch = (byte)Alarm.Ain_Trip_C1; ch < ((byte) Alarm.Totalalarm); ++ch)
            {
                do
                {
                    result = DialogResult.OK;

                    if (!Comm.ParameterRequest((byte)ParameterPacket.AddressAlarms, ch, 0x00, 0x00))
                    {
                        var str = String.Format("Timeout requesting Alarm#{0} from device.", ch + 1);
                        result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                        token.ThrowIfCancellationRequested();
                    }
                } while (result == DialogResult.Retry);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }


        /// <summary>
        /// Asks for all 16 output channels, each of which replies with one Dio struct at offset 0.
        /// </summary>
        protected bool RequestIpcDigitalOutPackets(CancellationToken token)
        {
            DialogResult result;

            for (byte ch = (byte)Dout.DO1; ch < (byte)Dout.Edout_NA; ++ch)
            {
                do
                {
                    result = DialogResult.OK;

                    if (!Comm.ParameterRequest((byte)ParameterPacket.AddressDouts, ch, 0x00, 0x00))
                    {
                        var str = String.Format("Timeout requesting Digital Output#{0} from device.", ch + 1);
                        result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                        token.ThrowIfCancellationRequested();
                    }
                } while (result == DialogResult.Retry);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }


        /// <summary>
        /// Asks for the 8 input channels. Each reply sets a bit in the 64-bit bitmapDin.
        /// </summary>
        protected bool RequestIpcDigitalInPackets(CancellationToken token)
        {
            DialogResult result;

            for (byte ch = (byte)Din.D1; ch < (byte)Din.EDin_NA; ++ch)
            {
                do
                {
                    result = DialogResult.OK;

                    if (!Comm.ParameterRequest((byte)ParameterPacket.AddressDins, ch, 0x00, 0x00))
                    {
                        var str = String.Format("Timeout requesting Digital Input#{0} from device.", ch + 1);
                        result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                        token.ThrowIfCancellationRequested();
                    }
                } while (result == DialogResult.Retry);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }


        /// <summary>
        /// Asks for the 8 frequency input channels, each unloaded as one Fio.
        /// </summary>
        protected bool RequestIpcFrequencyInPackets(CancellationToken token)
        {
            DialogResult result;

            for (byte ch = (byte)Fin.F1; ch < (byte)Fin.EFin_NA; ++ch)
            {
                do
                {
                    result = DialogResult.OK;

                    if (!Comm.ParameterRequest((byte)ParameterPacket.AddressFins, ch, 0x00, 0x00))
                    {
                        var str = String.Format("Timeout requesting Frequency Input#{0} from device.", ch + 1);
                        result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                        token.ThrowIfCancellationRequested();
                    }
                } while (result == DialogResult.Retry);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }


        /// <summary>
        /// Asks for the 8 analog output channels, each unloaded as one Aio.
        /// </summary>
        protected bool RequestIpcAnalogOutPackets(CancellationToken token)
        {
            DialogResult result;

            for (byte ch = (byte)Aout.A1; ch < (byte)Aout.Eaout_NA; ++ch)
            {
                do
                {
                    result = DialogResult.OK;

                    if (!Comm.ParameterRequest((byte)ParameterPacket.AddressAouts, ch, 0x00, 0x00))
                    {
                        var str = String.Format("Timeout requesting Analog Output#{0} from device.", ch + 1);
                        result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                        token.ThrowIfCancellationRequested();
                    }
                } while (result == DialogResult.Retry);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }


        /// <summary>
        /// Asks for the 12 analog input channels. This is the last channel group before PCP in the
        /// request order.
        /// </summary>
        protected bool RequestIpcAnalogInPackets(CancellationToken token)
        {
            DialogResult result;

            for (byte ch = (byte)Ain.A1; ch < (byte)Ain.EAin_NA; ++ch)
            {
                do
                {
                    result = DialogResult.OK;

                    if (!Comm.ParameterRequest((byte)ParameterPacket.AddressAins, ch, 0x00, 0x00))
                    {
                        var str = String.Format("Timeout requesting Analog Input#{0} from device.", ch + 1);
                        result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                        token.ThrowIfCancellationRequested();
                    }
                } while (result == DialogResult.Retry);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }

        #endregion

        #region Sends
        /// <summary>
        /// Sent on every set, whatever softShiftAvailable holds. LoadBuffer serialises
        /// softShiftConfig as the last file read or reply left it.
        /// </summary>
        protected virtual bool SendIpcShiftPacket(CancellationToken token)
        {
            DialogResult result;

            do
            {
                result = DialogResult.OK;

                // SendToTarget builds the payload through LoadBuffer just before sending, so the
                // value sent is the field's value at this moment.
                if (!SendToTarget((byte)ParameterPacket.AddressShiftenabled, 0x00, 0x00, 0x00))
                {
                    var str = string.Format("Timeout writing Shift config packet to device fail.");
                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap,
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);

                    token.ThrowIfCancellationRequested();
                }
            }
            while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel)
            {
                return false;
            }

            packetCount += 1;
            processPercentage = (short)(packetCount * 100 / TotalPackets);
            return true;
        }

        /// <summary>
        /// Like the shift packet, this is sent on every set and is not gated by
        /// safetyStartAvailable.
        /// </summary>
        protected virtual bool SendIpcSafetyStartPacket(CancellationToken token)
        {
            DialogResult result;

            do
            {
                result = DialogResult.OK;

                if (!SendToTarget((byte)ParameterPacket.AddressSafetystartenabled, 0x00, 0x00, 0x00))
                {
                    var str = string.Format("Timeout writing Safety Start packet to device fail.");
                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap,
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);

                    token.ThrowIfCancellationRequested();
                }
            }
            while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel)
            {
                return false;
            }

            packetCount += 1;
            processPercentage = (short)(packetCount * 100 / TotalPackets);
            return true;
        }

        protected virtual bool SendIpcAlarmShutdownPackets(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            return true;
        }

        /// <summary>
        /// Sends only channels whose bit is set, but counts every channel so the progress matches
        /// the eight PID packets included in GetTotalPacketsTobeSent.
        /// </summary>
        protected virtual bool SendIpcPidPackets(CancellationToken token)
        {
            for (byte ch = (byte)Pid.Pid1; ch <= (byte)Pid.Pid8; ++ch)
            {
                var indb = (uint)(1 << (ch & 0x3f));

                if ((bitmapPid & indb) != 0)
                {
                    DialogResult result;

                    do
                    {
                        result = DialogResult.OK;

                        if (!SendToTarget((byte)ParameterPacket.AddressPids, ch, 0x00, 0x00))
                        {
                            var str = String.Format("Timeout writing PIDS #{0} packet to device.", ch + 1);
                            result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap, 
                                MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                            token.ThrowIfCancellationRequested();
                        }
                    } while (result == DialogResult.Retry);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }

        /// <summary>
        /// Always sent, as four bytes taken from pumpAddress.
        /// </summary>
        protected virtual bool SendIpcPumpAddressPackets(CancellationToken token)
        {
            DialogResult result;

            do
            {
                result = DialogResult.OK;

                if (!SendToTarget((byte)ParameterPacket.AddressPumpaddress, 0x00, 0x00, 0x00))
                {
                    var str = string.Format("Timeout writing Pump Address packet to device fail.");
                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap,
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);

                    token.ThrowIfCancellationRequested();
                }
            }
            while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel)
            {
                return false;
            }

            packetCount += 1;
            processPercentage = (short)(packetCount * 100 / TotalPackets);
            return true;
        }

        /// <summary>
        /// Always sent first in SetStwParameters, as the two bytes of ipcDisplayUnit.
        /// </summary>
        protected bool SendIpcHmiDisplayUnitPacket(CancellationToken token)
        {
            DialogResult result;

            do
            {
                result = DialogResult.OK;

                if (!SendToTarget((byte)ParameterPacket.AddressIppumpDisplayUnit, 0x00, 0x00, 0x00))
                {
                    String str = String.Format("Timeout writing IP Display packet to device fail.");


                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap,
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);

                    token.ThrowIfCancellationRequested();
                }
            }
            while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel)
            {
                return false;
            }

            packetCount += 1;
            processPercentage = (short)(packetCount*100/TotalPackets);
            return true;
        }

        /// <summary>
        /// A channel whose bit is clear is skipped without a box but still counted, so progress
        /// still reaches the alarm share of the total.
        /// </summary>
        protected bool SendIpcAlarmPackets(CancellationToken token)
        {
            for (byte ch = (byte) Alarm.Ain_Trip_C1; ch < (byte) Alarm.Totalalarm; ++ch)
            {
                var indb = (uint)(1 << (ch & 0x0f));

                if ((this.bitmapAlarms & indb) != 0)
                {
                    DialogResult result;

                    do
                    {
                        result = DialogResult.OK;

                        if (!SendToTarget((byte) ParameterPacket.AddressAlarms, ch, 0x00, 0x00))
                        {
                            var str = String.Format("Timeout writing Alarm#{0} packet to device.", ch + 1);
                            result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap, 
                                MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                            token.ThrowIfCancellationRequested();
                        }
                    } while (result == DialogResult.Retry);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
                }

                packetCount += 1;
                processPercentage = (short)(packetCount*100/TotalPackets);
            }

            return true;
        }

        /// <summary>
        /// Shifts into the 32-bit output bitmap. For channels 0 to 15, the 0x3f mask leaves the
        /// channel number unchanged.
        /// </summary>
        protected bool SendIpcDigitalOutPackets(CancellationToken token)
        {
            for (byte ch = (byte)Dout.DO1; ch < (byte)Dout.Edout_NA; ++ch)
            {
                var indb = (uint)(1 << (ch & 0x3f));

                if ((this.bitmapDout & indb) != 0)
                {
                    DialogResult result;

                    do
                    {
                        result = DialogResult.OK;

                        if (!SendToTarget((byte)ParameterPacket.AddressDouts, ch, 0x00, 0x00))
                        {
                            var str = String.Format("Timeout writing Digital Output#{0} packet to device fail.", ch + 1);
                            result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap,
                                MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                            token.ThrowIfCancellationRequested();
                        }
                    } while (result == DialogResult.Retry);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }

        protected bool SendIpcDigitalInPackets(CancellationToken token)
        {
            for (byte ch = (byte)Din.D1; ch < (byte)Din.EDin_NA; ++ch)
            {
                // The digital input and analog input bitmaps are 64 bits wide, hence the ulong
                // shift. The other groups use 32-bit bitmaps.
                ulong indb = (ulong)1 << (ch & 0x3f);

                if ((bitmapDin & indb) != 0)
                {
                    DialogResult result;

                    do
                    {
                        result = DialogResult.OK;

                        if (!SendToTarget((byte)ParameterPacket.AddressDins, ch, 0x00, 0x00))
                        {
                            var str = String.Format("Timeout writing Digital Input#{0} packet to device fail.", ch + 1);
                            result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap,
                                MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                            token.ThrowIfCancellationRequested();
                        }
                    } while (result == DialogResult.Retry);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }


        /// <summary>
        /// Sends the Fio struct of each frequency input whose bit is set.
        /// </summary>
        protected bool SendIpcFrequencyInPackets(CancellationToken token)
        {
            for (byte ch = (byte)Fin.F1; ch < (byte)Fin.EFin_NA; ++ch)
            {
                var indb = (uint)(1 << (ch & 0x1f));

                if ((bitmapFin & indb) != 0)
                {
                    DialogResult result;

                    do
                    {
                        result = DialogResult.OK;

                        if (!SendToTarget((byte)ParameterPacket.AddressFins, ch, 0x00, 0x00))
                        {
                            var str = String.Format("Timeout writing Frequency Input#{0} packet to device fail.", ch + 1);
                            result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap,
                                MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                            token.ThrowIfCancellationRequested();
                        }
                    } while (result == DialogResult.Retry);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }


        /// <summary>
        /// Sends the Aio struct of each analog output whose bit is set.
        /// </summary>
        protected bool SendIpcAnalogOutPackets(CancellationToken token)
        {
            for (byte ch = (byte)Aout.A1; ch < (byte)Aout.Eaout_NA; ++ch)
            {
                var indb = (uint)(1 << (ch & 0x1f));

                if ((bitmapAout & indb) != 0)
                {
                    DialogResult result;

                    do
                    {
                        result = DialogResult.OK;

                        if (!SendToTarget((byte)ParameterPacket.AddressAouts, ch, 0x00, 0x00))
                        {
                            var str = String.Format("Timeout writing Analog Output#{0} packet to device fail.", ch + 1);
                            result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap,
                                MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                            token.ThrowIfCancellationRequested();
                        }
                    } while (result == DialogResult.Retry);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }


        /// <summary>
        /// Uses the same 0x0f-masked bit as the analog input reader and UnloadBuffer.
        /// </summary>
        protected bool SendIpcAnalogInPackets(CancellationToken token)
        {
            for (byte ch = (byte)Ain.A1; ch < (byte)Ain.EAin_NA; ++ch)
            {
                ulong indb = (ulong)1 << (ch & 0x0f);

                if ((bitmapAin & indb) != 0)
                {
                    DialogResult result;

                    do
                    {
                        result = DialogResult.OK;

                        if (!SendToTarget((byte)ParameterPacket.AddressAins, ch, 0x00, 0x00))
                        {
                            var str = String.Format("Timeout writing Analog Input#{0} packet to device fail.", ch + 1);
                            result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap,
                                MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                            token.ThrowIfCancellationRequested();
                        }
                    } while (result == DialogResult.Retry);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }
            
            return true;
        }

        /// <summary>
        /// The command travels as the channel number. LoadBuffer gives this packet a length of 1
        /// and writes nothing into the buffer for it.
        /// </summary>
        protected bool SendIpcSaveToEepromCommand(CancellationToken token)
        {
            DialogResult result;

            do
            {
                result = DialogResult.OK;

                if (!SendToTarget((byte)ParameterPacket.AddressFactoryCommand,
                    (byte)Command.EepromSave, 0x00, 0x00))
                {
                    var str = String.Format("Timeout writing Save To Eeprom Packet to device fail.");

                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap,
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);

                    token.ThrowIfCancellationRequested();
                }
            }
            while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel)
            {
                return false;
            }

            packetCount += 1;
            processPercentage = (short)(packetCount * 100 / TotalPackets);
            return true;
        }
        #endregion

        #region Trips
        /// <summary>
        /// Asks for all 16 trip channels. The first four bytes of each reply become that channel's
        /// threshold and set its bit.
        /// </summary>
        private bool RequestIpcTripPackets(CancellationToken token)
        {
            DialogResult result;

            for (byte ch = (byte)Trip.Ain_Trip_C1; ch < (byte)Trip.Totaltrip; ++ch)
            {
                do
                {
                    result = DialogResult.OK;

                    if (!Comm.ParameterRequest((byte)ParameterPacket.AddressTrips, ch, 0x00, 0x00))
                    {
                        var str = String.Format("Timeout requesting Trip#{0} from device.", ch + 1);
                        result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                                                     MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                        token.ThrowIfCancellationRequested();
                    }
                } while (result == DialogResult.Retry);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }

        /// <summary>
        /// UnloadBuffer cuts a reply longer than 20 bytes to 20 and sets PumpIdAvailable.
        /// </summary>
        private bool RequestIpcPumpIdPacket(CancellationToken token)
        {
            DialogResult result;

            do
            {
                result = DialogResult.OK;

                if (!Comm.ParameterRequest((byte)ParameterPacket.AddressPumpId, 0x00, 0x00, 0x00))
                {
                    var str = String.Format("Timeout requesting 'Pump ID' from device.");
                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                    token.ThrowIfCancellationRequested();
                }
            } while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel)
            {
                return false;
            }

            packetCount += 1;
            processPercentage = (short)(packetCount * 100 / TotalPackets);
            return true;
        }

        /// <summary>
        /// Asks for the UTF-8 id, using the same box text as the ASCII id.
        /// </summary>
        private bool RequestIpcPumpIdUPacket(CancellationToken token)
        {
            DialogResult result;

            do
            {
                result = DialogResult.OK;

                if (!Comm.ParameterRequest((byte)ParameterPacket.AddressPumpIdU, 0x00, 0x00, 0x00))
                {
                    var str = String.Format("Timeout requesting 'Pump ID' from device.");
                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                    token.ThrowIfCancellationRequested();
                }
            } while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel)
            {
                return false;
            }

            packetCount += 1;
            processPercentage = (short)(packetCount * 100 / TotalPackets);
            return true;
        }

        /// <summary>
        /// A reply with data sets tripsOptional and alarmOpsAvailable, so the word is later saved
        /// and sent.
        /// </summary>
        private bool RequestIpcOptionalTripsPacket(CancellationToken token)
        {
            DialogResult result;

            do
            {
                result = DialogResult.OK;

                if (!Comm.ParameterRequest((byte)ParameterPacket.AddressOpttriphabled, 0x00, 0x00, 0x00))
                {
                    var str = String.Format("Timeout requesting optional trips packet from device.");
                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                                                 MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                    token.ThrowIfCancellationRequested();
                }
            } while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel)
            {
                return false;
            }

            packetCount += 1;
            processPercentage = (short)(packetCount * 100 / TotalPackets);
            return true;
        }

        /// <summary>
        /// An empty PCP reply makes GetParameterPacket return false, which shows the timeout box
        /// here just as a lost reply does.
        /// </summary>
        protected bool RequestIpcPcpPacket(CancellationToken token)
        {
            DialogResult result;

            do
            {
                result = DialogResult.OK;

                if (!Comm.ParameterRequest((byte)ParameterPacket.AddressPcp, 0x00, 0x00, 0x00))
                {
                    var str = string.Format("Timeout requesting PCP from device.");
                    result = XtraMessageBox.Show(UserLookAndFeel.Default, str, Caption,
                                                 MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                    token.ThrowIfCancellationRequested();
                }
            } while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel)
            {
                return false;
            }

            packetCount += 1;
            processPercentage = (short)(packetCount * 100 / TotalPackets);
            return true;
        }

        /// <summary>
        /// Sends the Single threshold of each trip whose bit is set, and counts every channel.
        /// </summary>
        private bool SendIpcTripPackets(CancellationToken token)
        {
            for (byte ch = (byte)Trip.Ain_Trip_C1; ch < (byte)Trip.Totaltrip; ++ch)
            {
                var indb = (uint)(1 << (ch & 0x1f));

                if ((bitmapTrips & indb) != 0)
                {
                    DialogResult result;

                    do
                    {
                        result = DialogResult.OK;

                        if (!SendToTarget((byte)ParameterPacket.AddressTrips, ch, 0x00, 0x00))
                        {
                            var str = String.Format("Timeout writing Trip#{0} packet to device failed.", ch + 1);
                            result = XtraMessageBox.Show(UserLookAndFeel.Default,
                                                         str, CommandCap,
                                                         MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                            token.ThrowIfCancellationRequested();
                        }
                    } while (result == DialogResult.Retry);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }

        /// <summary>
        /// Skipped without counting when no id was read. The packet carries at most 20 id bytes
        /// followed by a zero byte.
        /// </summary>
        private bool SendIpcPumpIdPacket(CancellationToken token)
        {
            if (PumpIdAvailable)
            {
                DialogResult result;

                do
                {
                    result = DialogResult.OK;

                    if (!SendToTarget((byte)ParameterPacket.AddressPumpId, 0x00, 0x00, 0x00))
                    {
                        var str = string.Format("Timeout writing 'Pump ID' packet to device.");
                        result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap,
                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                        token.ThrowIfCancellationRequested();
                    }
                } while (result == DialogResult.Retry);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }

        /// <summary>
        /// Follows the same rules as the ASCII id: gated by PumpIdUAvailable, capped at 20 bytes
        /// plus a terminator.
        /// </summary>
        private bool SendIpcPumpIdUPacket(CancellationToken token)
        {
            if (PumpIdUAvailable)
            {
                DialogResult result;

                do
                {
                    result = DialogResult.OK;

                    if (!SendToTarget((byte)ParameterPacket.AddressPumpIdU, 0x00, 0x00, 0x00))
                    {
                        var str = string.Format("Timeout writing 'Pump ID' packet to device.");
                        result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap,
                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                        token.ThrowIfCancellationRequested();
                    }
                } while (result == DialogResult.Retry);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }

        /// <summary>
        /// Skipped when no file element or reply supplied the word, so the 272 default never goes
        /// out.
        /// </summary>
        private bool SendIpcOptionalTripsPacket(CancellationToken token)
        {
            if (alarmOpsAvailable)
            {
                DialogResult result;

                do
                {
                    result = DialogResult.OK;

                    if (!SendToTarget((byte)ParameterPacket.AddressOpttriphabled, 0x00, 0x00, 0x00))
                    {
                        var str = String.Format("Timeout writing Optional Trip packet to device.");
                        result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap,
                                                     MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                        token.ThrowIfCancellationRequested();
                    }
                } while (result == DialogResult.Retry);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }

        /// <summary>
        /// PcpAvailable can come from pumpcontrolparams, from extrafeatures or from a PCP reply.
        /// </summary>
        protected bool SendIpcPcpPacket(CancellationToken token)
        {
            if (PcpAvailable)
            {
                DialogResult result;

                do
                {
                    result = DialogResult.OK;

                    if (!SendToTarget((byte)ParameterPacket.AddressPcp, 0x00, 0x00, 0x00))
                    {
                        var str = String.Format("Timeout writing PCP packet to device.");
                        result = XtraMessageBox.Show(UserLookAndFeel.Default, str, CommandCap,
                                                     MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                        token.ThrowIfCancellationRequested();
                    }
                } while (result == DialogResult.Retry);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                packetCount += 1;
                processPercentage = (short)(packetCount * 100 / TotalPackets);
            }

            return true;
        }
        #endregion

        #region Loads
        protected virtual int LoadPcpBuffer()
        {
            // Returns the byte count GetBytes writes into the shared buffer. LoadBuffer passes
            // that count on as the send length.
            return SscpManager.GetBytes<PumpControlParameters>(pcp, this.SharedBin_func);
        }

        protected virtual void UnloadPcpBuffer()
        {
            // Replaces pcp with the struct read from offset 0 and marks it for sending and saving.
            this.pcp = SscpManager.FromBytes<PumpControlParameters>(SharedBin_func, 0);
            PcpAvailable = true;
        }

        protected virtual void UnloadAlarmShutdownLimitsBuffer(byte chnum)
        {
            return;
        }

        protected virtual int LoadAlarmShutdownLimitsBuffer(byte chnum)
        {
            return 0;
        }

        /// <summary>
        /// Turns a reply already unpacked into the shared buffer into fields, chosen by packet
        /// number and, where numbers are shared, by channel. Channel groups check chnum against
        /// their count before writing and setting the bit, so an out-of-range channel is dropped.
        /// Packets with no case change nothing.
        /// </summary>
        private void UnloadBuffer(byte pknum, byte chnum, byte elenum, byte length)
        {
            // An empty reply changes nothing, so fields keep their earlier or preset values.
            if (length == 0)
            {
                return;
            }

            switch (pknum)
            {
                case (byte)ParameterPacket.AddressShiftenabled:
                    softShiftConfig = SscpManager.FromBytes<ShiftCfg>(SharedBin_func, 0);
                    softShiftAvailable = true;
                    break;

                case (byte)ParameterPacket.AddressSafetystartenabled:
                    safetyStartConfig = SscpManager.FromBytes<SafetyStartCfg>(SharedBin_func, 0);
                    safetyStartAvailable = true;
                    break;

                case (byte)ParameterPacket.AddressVersion:
                    // Copies length bytes into FirmwareVer, so that array must be at least as long
                    // as the reply.
                    for (var indb = 0; indb < length; indb += 1)
                    {
                        deviceVersion[indb] = SharedBin_func[indb];
                    }
                    break;

                case (byte)ParameterPacket.AddressAins:
                    if (chnum < (byte) Ain.EAin_NA)
                    {
                        // Each channel reply holds one struct at offset 0, which replaces the
                        // whole array entry.
                        ains[chnum] = SscpManager.FromBytes<Aio>(SharedBin_func, 0);
                        this.bitmapAin |= 1ul << (chnum & 0x0f);
                    }
                    break;

                case (byte)ParameterPacket.AddressAouts:
                    if (chnum < (byte) Aout.Eaout_NA)
                    {
                        aouts[chnum] = SscpManager.FromBytes<Aio>(SharedBin_func, 0);
                        this.bitmapAout |= (uint)(1 << (chnum & 0x1f));
                    }
                    break;

                case (byte)ParameterPacket.AddressFins:
                    if (chnum < (byte) Fin.EFin_NA)
                    {
                        fins[chnum] = SscpManager.FromBytes<Fio>(SharedBin_func, 0);
                        this.bitmapFin |= (uint)(1 << (chnum & 0x1f));
                    }
                    break;

                case (byte)ParameterPacket.AddressDins:
                    if (chnum < (byte)Din.EDin_NA)
                    {
                        dins[chnum] = SscpManager.FromBytes<Dio>(SharedBin_func, 0);
                        this.bitmapDin |= 1ul << (chnum & 0x3f);
                    }
                    break;

                case (byte) ParameterPacket.AddressDouts:
                    if (chnum < (byte)Dout.Edout_NA)
                    {
                        douts[chnum] = SscpManager.FromBytes<Dio>(SharedBin_func, 0);
                        this.bitmapDout |= (uint)(1 << (chnum & 0x3f));
                    }
                    break;

                case (byte) ParameterPacket.AddressPids:
                    if (chnum < (byte) Pid.EPid_NA)
                    {
                        pids[chnum] = SscpManager.FromBytes<Communications.Pid>(SharedBin_func, 0);
                        this.bitmapPid |= (uint)(1 << (chnum & 0x3f));
                    }
                    break;

                case (byte) ParameterPacket.AddressPumpaddress:
                    // Read as four bytes, although a value from the file is limited to 0 to 255.
                    pumpAddress = SscpManager.FromBytes<UInt32>(SharedBin_func, 0);
                    break;

                case (byte) ParameterPacket.AddressPcp:
                    UnloadPcpBuffer();
                    break;

                case (byte) ParameterPacket.AddressPumpIdU:
                    // The length is capped at PumpIdLen and the array resized to 20 bytes. Bytes
                    // past the reply length keep whatever the array held before, and BytesToString
                    // stops at the first zero when saving.
                    if (length > PumpIdLen)
                    {
                        length = PumpIdLen;
                    }
                    Array.Resize(ref PumpIdU, PumpIdLen);
                    for (var indb = 0; indb < length; indb += 1)
                    {
                        PumpIdU[indb] = SharedBin_func[indb];
                    }
                    PumpIdUAvailable = true;
                    break;

                case (byte) ParameterPacket.AddressPumpId:
                    if (length > PumpIdLen)
                    {
                        length = PumpIdLen;
                    }
                    // Array.Resize keeps the first bytes of the old array, whether it was the
                    // 20-byte start value or a longer id read from a file.
                    Array.Resize(ref PumpId, PumpIdLen);
                    for (var indb = 0; indb < length; indb += 1)
                    {
                        PumpId[indb] = SharedBin_func[indb];
                    }
                    PumpIdAvailable = true;
                    break;

                case (byte) ParameterPacket.AddressTasksTrace0:
                    {
                        // Rebuilds the record index the trace request split into a channel and an
                        // element. For example, channel 2 with element 30 gives 540, which is the
                        // request made at i = 540.
                        var traceIndex = chnum * 255 + elenum;
                        if (traceIndex >= tasksTrace.Length)
                        {
                            break;
                        }

                        var size = Marshal.SizeOf(typeof(TaskSwitchingData));
                        // Reads up to 30 records, each the size of TaskSwitchingData, and stops at
                        // the end of ControllerTaskSwitchTrace, so the last block may fill fewer.
                        for (var indb = 0; indb < TaskTraceGap && traceIndex + indb < tasksTrace.Length; indb += 1)
                        {
                            tasksTrace[traceIndex + indb] = SscpManager.FromBytes<TaskSwitchingData>(SharedBin_func, indb * size);
                        }
                    }
                    break;

                case (byte) ParameterPacket.AddressTasksStatistics:
                    // The profiling channel number picks what this reply holds: task statistics,
                    // or one half of the slot statistics.
                    switch (chnum)
                    {
                        case SscpManager.UPROF_FETCH_TASK:
                            {
                                var size = Marshal.SizeOf(typeof(TaskStatData));
                                // The task statistics channel always fills every entry of ControllerTasksStat from
                                // one reply, whatever its length.
                                for (var indb = 0; indb < taskStats.Length; indb += 1)
                                {
                                    taskStats[indb] = SscpManager.FromBytes<TaskStatData>(SharedBin_func, indb * size);
                                }
                            }
                            break;

                        case SscpManager.UPROF_FETCH_SLOT_BOT:
                        case SscpManager.UPROF_FETCH_SLOT_TOP:
                            {
                                var size = Marshal.SizeOf(typeof(SlotStatData));
                                // The slot count per packet comes from the reply length, not from
                                // a fixed constant. For example, a 200-byte reply of 20-byte slots
                                // holds 10 slots, and the top half lands at indices 10 to 19.
                                // Any remainder bytes of a partial slot are ignored.
                                var slotsPerPacket = length / size;
                                for (var indb = 0; indb < slotsPerPacket; indb += 1)
                                {
                                    var index = indb + slotsPerPacket * (chnum - SscpManager.UPROF_FETCH_SLOT_BOT);
                                    if (index >= slots.Length)
                                    {
                                        break;
                                    }
                                    slots[index] = SscpManager.FromBytes<SlotStatData>(SharedBin_func, indb * size);
                                }
                            }
                            break;
                    }
                    break;

                case (byte) ParameterPacket.AddressAlarms:
                    // Each alarm reply holds one Communications.Alarm struct and sets bit chnum in
                    // bitmapAlarms.
                    if (chnum < (byte)Alarm.Totalalarm)
                    {
                        alarms[chnum] = SscpManager.FromBytes<Communications.Alarm>(SharedBin_func, 0);
                        this.bitmapAlarms |= (uint)(1 << (chnum & 0x0f));
                    }
                    break;

                case (byte) ParameterPacket.AddressOpttriphabled:
                    // Two bytes become the word, and the flag marks it for saving and sending.
                    tripsOptional = SscpManager.FromBytes<UInt16>(SharedBin_func, 0);
                    alarmOpsAvailable = true;
                    break;

                case (byte) ParameterPacket.AddressTrips:
                    if (chnum < (byte)Trip.Totaltrip)
                    {
                        // The first four bytes are read as a Single.
                        tripThresholds[chnum] = SscpManager.FromBytes<Single>(SharedBin_func, 0);
                        bitmapTrips |= (uint)(1 << (chnum & 0x1f));
                    }
                    break;

                case (byte) ParameterPacket.AddressAlarmshutdowns:
                    UnloadAlarmShutdownLimitsBuffer(chnum);
                    break;

                case (byte) ParameterPacket.AddressMainBoardPartId:
                    // Sized exactly to the reply, so a shorter later reply also shrinks the array.
                    MainBoardPartId = new byte[length];
                    for (var indb = 0; indb < length; indb += 1)
                    {
                        MainBoardPartId[indb] = SharedBin_func[indb];
                    }
                    break;

                // Reads from DataBufffer, the same buffer as SharedBin_func, and only on the
                // UMULTICAN channel.
                case (byte) ParameterPacket.AddressCanBusStatus when chnum == SscpManager.UMULTICAN:
                    UnitCanStatus = SscpManager.FromBytes<MultiCanStatus>(DataBufffer, 0);
                    break;

                case (byte) ParameterPacket.AddressIphmiAddressInfo when chnum == SscpManager.UIPCONFIG:
                    // Replaces the whole IP configuration, which is then written on the next save.
                    IpHmiAddressInfo = SscpManager.FromBytes<StwIpConfig>(SharedBin_func, 0);
                    break;

                case (byte) ParameterPacket.AddressHmiIpAddresses when chnum == SscpManager.UHMIADDR:
                    // Zero-terminated address strings, one every HmiIpStrLen bytes.
                    HmiIpsBytes = new byte[length];
                    Array.Copy(DataBufffer, HmiIpsBytes, length);
                    break;

                case (byte) ParameterPacket.AddressEb07Version when chnum == SscpManager.UPROGVER:
                    // Copies the bytes into Eb07VersionBytes, which must be at least as long as
                    // the reply.
                    for (var indb = 0; indb < length; indb += 1)
                    {
                        Eb07Version[indb] = SharedBin_func[indb];
                    }
                    break;

                case (byte) ParameterPacket.AddressIppumpDisplayUnit:
                    // The first two bytes are read as an Int16.
                    ipcDisplayUnit = SscpManager.FromBytes<Int16>(SharedBin_func, 0);
                    break;

                case (byte) ParameterPacket.AddressControllerIpAddress when chnum == SscpManager.UIPADDR:
                    // Read only on the UIPADDR channel. SetStwIpAddress sends the value back on
                    // the same packet and channel.
                    UnitIpAddress = SscpManager.FromBytes<UInt32>(DataBufffer, 0);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Serialises the field for the given packet into the shared buffer and returns its length,
        /// which SendParameterPacket casts to a byte. A packet with no case, or a channel past its
        /// group's count, gives 0, and the packet then goes out with no data.
        /// </summary>
        private int LoadBuffer(byte pknum, byte chnum)
        {
            var len = 0;

            switch (pknum)
            {
                case (byte)ParameterPacket.AddressIphmiAddressInfo when chnum == SscpManager.UIPCONFIG:
                    // Used by SetStwIpConfig. The whole StwIpConfig struct is the payload.
                    len = SscpManager.GetBytes<StwIpConfig>(this.IpHmiAddressInfo, this.SharedBin_func);
                    break;

                case (byte)ParameterPacket.AddressControllerIpAddress when chnum == SscpManager.UIPADDR:
                    len = SscpManager.GetBytes<UInt32>(UnitIpAddress, this.DataBufffer);
                    break;

                case (byte)ParameterPacket.AddressIppumpDisplayUnit:
                    len = SscpManager.GetBytes<Int16>(ipcDisplayUnit, this.SharedBin_func);
                    break;

                case (byte)ParameterPacket.AddressOpttriphabled:
                    len = SscpManager.GetBytes<UInt16>(tripsOptional, this.SharedBin_func);
                    break;

                case (byte)ParameterPacket.AddressShiftenabled:
                    len = SscpManager.GetBytes(softShiftConfig, SharedBin_func);
                    break;

                case (byte)ParameterPacket.AddressSafetystartenabled:
                    len = SscpManager.GetBytes(safetyStartConfig, SharedBin_func);
                    break;

                case (byte)ParameterPacket.AddressAins:
                    if (chnum < (byte)Ain.EAin_NA)
                    {
                        len = SscpManager.GetBytes<Aio>(ains[chnum], this.SharedBin_func);
                    }
                    break;

                case (byte)ParameterPacket.AddressAouts:
                    if (chnum < (byte)Aout.Eaout_NA)
                    {
                        len = SscpManager.GetBytes<Aio>(aouts[chnum], this.SharedBin_func);
                    }
                    break;

                case (byte)ParameterPacket.AddressFins:
                    if (chnum < (byte)Fin.EFin_NA)
                    {
                        len = SscpManager.GetBytes<Fio>(fins[chnum], this.SharedBin_func);
                    }
                    break;

                case (byte)ParameterPacket.AddressDins:
                    if (chnum < (byte)Din.EDin_NA)
                    {
                        len = SscpManager.GetBytes<Dio>(dins[chnum], this.SharedBin_func);
                    }
                    break;

                case (byte)ParameterPacket.AddressDouts:
                    if (chnum < (byte)Dout.Edout_NA)
                    {
                        len = SscpManager.GetBytes<Dio>(douts[chnum], this.SharedBin_func);
                    }
                    break;

                case (byte)ParameterPacket.AddressPids:
                    if (chnum < (byte)Pid.EPid_NA)
                    {
                        len = SscpManager.GetBytes<Communications.Pid>(pids[chnum], this.SharedBin_func);
                    }
                    break;

                case (byte)ParameterPacket.AddressPcp:
                    len = LoadPcpBuffer();
                    break;

                case (byte)ParameterPacket.AddressPumpId:
                    // len is set in the loop test to the smaller of the array length and 20. A
                    // 3-byte id gives three copied bytes, a zero at index 3 and a length of 4.
                    for (byte indb = 0; indb < (len = PumpId.Length < PumpIdLen ? PumpId.Length : PumpIdLen); indb += 1)
                    {
                        SharedBin_func[indb] = PumpId[indb];
                    }
                    SharedBin_func[len] = 0x00; // Make sure the string is NULL terminated
                    ++len;
                    break;

                case (byte)ParameterPacket.AddressPumpIdU:
                    // The same cap of PumpIdLen and the same terminator apply as for Pump ID.
                    for (byte indb = 0; indb < (len = PumpIdU.Length < PumpIdLen ? PumpIdU.Length : PumpIdLen); indb += 1)
                    {
                        SharedBin_func[indb] = PumpIdU[indb];
                    }
                    // DataBufffer is the same buffer as SharedBin_func, so this zero lands right
                    // after the copied bytes.
                    DataBufffer[len] = 0x00;
                    ++len;
                    break;

                case (byte)ParameterPacket.AddressFactoryCommand:
                    // The length is 1, and the command itself is in the channel number.
                    len = 1;
                    break;

                case (byte)ParameterPacket.AddressAlarms:
                    if (chnum < (byte)Alarm.Totalalarm)
                    {
                        len = SscpManager.GetBytes<Communications.Alarm>(alarms[chnum], this.SharedBin_func);
                    }
                    break;

                case (byte) ParameterPacket.AddressAlarmshutdowns:
                    // This base hook returns 0 here, so the packet would carry no data.
                    len = LoadAlarmShutdownLimitsBuffer(chnum);
                    break;

                case (byte) ParameterPacket.AddressTrips:
                    if (chnum < (byte)Trip.Totaltrip)
                    {
                        // Four bytes of the trip's Single threshold.
                        len = SscpManager.GetBytes<Single>(tripThresholds[chnum], this.SharedBin_func);
                    }
                    break;

                case (byte)ParameterPacket.AddressPumpaddress:
                    // Four bytes, whatever range the file allowed.
                    len = SscpManager.GetBytes<UInt32>(pumpAddress, this.SharedBin_func);
                    break;
            }

            return len;
        }
        #endregion

        #region Unit Test Plan Implementation

        #region UnitType
        public override bool UnitTypesMatch()
        {
            // Only type id 0 matches, which is the id the constructor sets.
            switch (UnitTypeId)
            {
                case 0x0000:
                    return true;
                default:
                    return false;
            }
        }
        #endregion

        #region GetSummary

        /// <summary>
        /// Controller IP address, HMI address and Eb07 version retrieval are all off for this unit.
        /// </summary>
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

        /// <summary>
        /// Always on, because IsFeatureEnabled returns true for any name.
        /// </summary>
        public override bool CanBusStatusRetrievalEnabled()
        {
            return IsFeatureEnabled("IPC");
        }
        #endregion

        #region ReadParameterFile
        /// <summary>
        /// Loads the whole file first. A load error shows its message and returns false before
        /// anything is cleared, so the current parameters stay as they were.
        /// </summary>
        public override bool ReadParameterFile()
        {
            var paraDoc = new XmlDocument();

            try
            {
                paraDoc.Load(FileName);
            }
            catch (Exception exc)
            {
                var result = XtraMessageBox.Show(UserLookAndFeel.Default, exc.Message, MainForm.OpenCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Clears after a successful load, so every bit and flag afterwards comes from this
            // file alone.
            ClearBitmapsAndFlags();

            try
            {
                // The readers are independent, except that ReadIpcExtraFeatures runs after
                // ReadIpcPcpParameters and can set PcpAvailable again.
                ReadIpHmiAddressInfo(paraDoc);
                ReadDeviceVersion(paraDoc);
                ReadIpcTripThresholds(paraDoc);
                ReadIpcAlarmSetting(paraDoc);
                ReadIpcOptionalTrips(paraDoc);
                ReadIpcDigitalOutSetting(paraDoc);
                ReadIpcDigitalInSetting(paraDoc);
                ReadIpcFrequencyInSetting(paraDoc);
                ReadIpcAnalogOutSetting(paraDoc);
                ReadIpcAnalogInSetting(paraDoc);
                ReadIpcHmiDisplayUnit(paraDoc);
                ReadIpcPcpParameters(paraDoc);
                ReadIpcExtraFeatures(paraDoc);
                ReadIpcAlarmShutdownSetting(paraDoc);
                ReadIpcPidParameters(paraDoc);
                ReadIpcPumpAddress(paraDoc);
                ReadIpcPumpId(paraDoc);
                ReadIpcPumpIdU(paraDoc);

                return true;
            }
            catch (Exception exc)
            {
                // A parse error fails the read part of the way through. By then the bitmaps are
                // already cleared and the earlier readers' values are in place.
                XtraMessageBox.Show(UserLookAndFeel.Default, exc.Message, "Cannot Open File");
                return false;
            }
        }
        #endregion

        #region SaveParameterFile
        /// <summary>
        /// Creates or overwrites FileName with four-space indents and CRLF line ends. The part-id
        /// comment goes before the root element. The element order here need not match the read
        /// order, because the readers find elements by path.
        /// </summary>
        public override void SaveParameterFile()
        {
            var settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "    ",
                NewLineChars = "\r\n",
                NewLineHandling = NewLineHandling.Replace
            };

            // An exception from any writer call leaves the using block, which disposes the writer.
            using (var writer = XmlWriter.Create(FileName, settings))
            {
                writer.WriteStartDocument();
                SavePartIdAndFirmware(writer);
                writer.WriteStartElement("ipcparameters");
                SaveIpHmiAddressInfo(writer);
                SaveDeviceVersion(writer);
                SaveIpcPumpAddress(writer);
                SaveIpcPumpId(writer);
                SaveIpcPumpIdU(writer);
                SaveIpcTripThresholds(writer);
                SaveIpcAlarmSetting(writer);
                SaveIpcOptionalTrips(writer);
                SaveIpcDigitalOutSetting(writer);
                SaveIpcDigitalInSetting(writer);
                SaveIpcFrequencyInSetting(writer);
                SaveIpcAnalogOutSetting(writer);
                SaveIpcAnalogInSetting(writer);
                SaveIpcHmiDisplayUnit(writer);
                SaveIpcPcpParameters(writer);
                SaveIpcExtraFeatures(writer);
                SaveIpcAlarmShutdownSetting(writer);
                SaveIpcPidParameters(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
        }
        #endregion

        #region Stw Parameters
        /// <summary>
        /// Reads every parameter from the device in a fixed order. Each step returns false when the
        /// user cancels its timeout box, and later steps are then not tried. Progress is counted
        /// toward GetTotalPacketsTobeRequested.
        /// </summary>
        public override bool RequestStwParameters(CancellationToken token)
        {
            packetCount = 0;
            TotalPackets = GetTotalPacketsTobeRequested();
            // Cleared before any request, so only channels that reply with data end up with their
            // bits set.
            ClearBitmapsAndFlags();
            // Preset to 0 so that an empty shift or safety start reply, which UnloadBuffer
            // ignores, reads as 0.
            SetShiftConfig(0);
            SetSafetyStartCfg(0);

            if (!RequestUnitEepromKey(token)) { return false; }
            if (!RequestIpcFirmwareVersionPacket(token)) { return false; }
            if (!RequestIpcHmiDisplayUnitPacket(token)) { return false; }
            if (!RequestIpcPumpAddressPackets(token)) { return false; }
            if (!RequestIpcTripPackets(token)) { return false; }
            if (!RequestIpcAlarmPackets(token)) { return false; }
            if (!RequestIpcOptionalTripsPacket(token)) { return false; }
            if (!RequestIpcDigitalOutPackets(token)) { return false; }
            if (!RequestIpcDigitalInPackets(token)) { return false; }
            if (!RequestIpcFrequencyInPackets(token)) { return false; }
            if (!RequestIpcAnalogOutPackets(token)) { return false; }
            if (!RequestIpcAnalogInPackets(token)) { return false; }
            if (!RequestIpcPcpPacket(token)) { return false; }
            if (!RequestIpcShiftPacket(token)) { return false; }
            if (!RequestIpcSafetyStartPacket(token)) { return false; }
            if (!RequestIpcAlarmShutdownPackets(token)) { return false; }
            if (!RequestIpcPidPackets(token)) { return false; }
            if (!RequestIpcPumpIdPacket(token)) { return false; }
            if (!RequestIpcPumpIdUPacket(token)) { return false; }
            return true;
        }
        #endregion

        #region Set STW configuration
        /// <summary>
        /// Sends what the bitmaps and flags hold from the last file read or device read, without
        /// clearing them first. The EEPROM save command goes last, after every other step has
        /// succeeded, and a cancel at any step returns before it.
        /// </summary>
        public override bool SetStwParameters(CancellationToken token)
        {
            packetCount = 0;
            TotalPackets = GetTotalPacketsTobeSent();

            if (!SendIpcHmiDisplayUnitPacket(token)) { return false; }
            if (!SendIpcPumpAddressPackets(token)) { return false; }
            if (!SendIpcTripPackets(token)) { return false; }
            if (!SendIpcAlarmPackets(token)) { return false; }
            if (!SendIpcOptionalTripsPacket(token)) { return false; }
            if (!SendIpcDigitalOutPackets(token)) { return false; }
            if (!SendIpcDigitalInPackets(token)) { return false; }
            if (!SendIpcFrequencyInPackets(token)) { return false; }
            if (!SendIpcAnalogOutPackets(token)) { return false; }
            if (!SendIpcAnalogInPackets(token)) { return false; }
            if (!SendIpcPcpPacket(token)) { return false; }
            if (!SendIpcShiftPacket(token)) { return false; }
            if (!SendIpcSafetyStartPacket(token)) { return false; }
            if (!SendIpcAlarmShutdownPackets(token)) { return false; }
            if (!SendIpcPidPackets(token)) { return false; }
            if (!SendIpcPumpIdPacket(token)) { return false; }
            if (!SendIpcPumpIdUPacket(token)) { return false; }
            if (!SendIpcSaveToEepromCommand(token)) { return false; }
            return true;
        }

        public override void SetStwIpConfig()
        {
            // Sends UnitIpConfig through LoadBuffer's UIPCONFIG case. The send result is dropped
            // and no box is shown.
            this.SendParameterPacket((byte)ParameterPacket.AddressIphmiAddressInfo, SscpManager.UIPCONFIG, 0x00, 0x00);
            return;
        }

        /// <summary>
        /// Sends UnitIpAddress on the packet and channel its request reads.
        /// </summary>
        public override void SetStwIpAddress()
        {
            this.SendParameterPacket((byte)ParameterPacket.AddressControllerIpAddress, SscpManager.UIPADDR, 0x00, 0x00);
        }
        #endregion

        #region DEVICE VERSION
        public override bool RequestFirmwareVer()
        {
            // Uses the overload without a token or progress count, so it can run outside a request
            // sequence.
            return RequestIpcFirmwareVersionPacket();
        }
        #endregion

        #region RequestTaskesSwitchingTrace
        /// <summary>
        /// Requests 19 blocks of 30 records, at i = 0, 30, and so on up to 540. Each start index is
        /// split into a channel (i / 255) and an element (i % 255), which UnloadBuffer joins back
        /// to place the block. A lost reply returns false at once, without a box.
        /// </summary>
        public override bool RequestTaskesSwitchingTrace(CancellationToken token)
        {
            short cnt = 0;

            for (ushort i = 0; i < ((int)ParameterPacket.AddressTasksTrace2 + 1) * TaskTraceGap / 2;
                i += TaskTraceGap)
            {
                cnt += TaskTraceGap;
                // For example, i = 270 gives channel 1 and element 15, and i = 540 gives channel 2
                // and element 30.
                var posInList = (byte) (i/(255));
                var index = (byte) (i%(255));
                var result = Comm.ParameterRequest((byte) ParameterPacket.AddressTasksTrace0, posInList,
                    index, 0x00
                    );

                if (!result)
                {
                    return false;
                }

                token.ThrowIfCancellationRequested();
                // cnt reaches 570 on the last block, so the final report is 100 percent, which is
                // 10000 to ReportProgress.
                processPercentage = (short) (cnt*100/TaskCount);
            }

            return true;
        }

        #endregion

        #region Helper Function

        protected void SetShiftConfig(byte val)
        {
            // Changes only the enabled value. softShiftAvailable stays as it is.
            this.softShiftConfig.SoftShiftEnabled = val;
        }

        protected void SetSafetyStartCfg(byte val)
        {
            // Changes only the enabled value. safetyStartAvailable stays as it is.
            this.safetyStartConfig.SafetyStartEnabled = val;
        }

        /// <summary>
        /// The packets each sequence counts: every channel, and the single packets named below. A
        /// send skips the optional trips, PCP and pump ids it has not got, so it can end short.
        /// </summary>
        protected virtual int GetTotalPacketsTobeRequested()
        {
            // EEPROM key, version, display unit, pump address, optional trips, PCP, shift, safety start, both pump ids
            return 10 + ChannelPackets;
        }

        /// <summary>
        /// With ChannelPackets at 92, a full read counts 10 + 92 = 102 packets and a send counts 9
        /// + 92 = 101.
        /// </summary>
        protected virtual int GetTotalPacketsTobeSent()
        {
            // Display unit, pump address, optional trips, PCP, shift, safety start, both pump ids, EEPROM save
            return 9 + ChannelPackets;
        }

        /// <summary>
        /// 16 trips, 16 alarms, 16 digital outputs, 8 digital inputs, 8 frequency inputs, 8 analog
        /// outputs, 12 analog inputs and 8 PIDs give 92. Changing any group's end marker changes
        /// both totals.
        /// </summary>
        private const int ChannelPackets = (int)Trip.Totaltrip + (int)Alarm.Totalalarm + (int)Dout.Edout_NA + (int)Din.EDin_NA +
                                           (int)Fin.EFin_NA + (int)Aout.Eaout_NA + (int)Ain.EAin_NA + (int)Pid.EPid_NA;

        /// <summary>
        /// The unit reports no feature set, so every feature named is taken as present.
        /// </summary>
        protected bool IsFeatureEnabled(string feature)
        {
            return true;
        }

        private static byte[] StringToBytes(string text)
        {
            // A null text gives an empty array. Other text gives its UTF-8 bytes at full length,
            // with no cap.
            return Encoding.UTF8.GetBytes(text ?? String.Empty);
        }

        /// <summary>
        /// Stops at the first zero byte, at length, or at the array end, whichever comes first. For
        /// example, bytes 41 42 00 43 decode as "AB" in ASCII. A null array gives an empty string.
        /// </summary>
        private static string BytesToString(byte[] data, int length, Encoding encoding)
        {
            if (data == null)
            {
                return String.Empty;
            }

            var end = 0;
            while (end < length && end < data.Length && data[end] != 0)
            {
                ++end;
            }

            return encoding.GetString(data, 0, end);
        }

        private static bool IsPrintable(string text)
        {
            // Passes the check to the IsPrintable string extension from UsefulBits.
            return text.IsPrintable();
        }
        #endregion

        #endregion

        /// <summary>
        /// Both pump id flags are reset, so an id that the next file or read lacks is neither saved
        /// nor sent.
        /// </summary>
        protected override void ClearBitmapsAndFlags()
        {
            // bitmapTrips belongs to this class, so it is cleared here after the base call.
            base.ClearBitmapsAndFlags();

            bitmapTrips = 0x00;
            PumpIdAvailable = false;
            PumpIdUAvailable = false;

            // These flags gate saving and sending of the single packets. After clearing, only what
            // the next file or read supplies goes out.
            alarmOpsAvailable = false;
            PcpAvailable = false;

            safetyStartAvailable = false;
            softShiftAvailable = false;
        }

        protected override bool SendParameterPacket(byte pknum, byte chnum, byte elenum, byte addr)
        {
            // Builds the payload in the shared buffer and sends that many bytes. The byte cast
            // means any payload struct must stay under 256 bytes.
            byte datalen = (byte) LoadBuffer(pknum, chnum);

            return Comm.ParameterSend(pknum, chnum, elenum, addr, SharedBin_func, datalen);
        }

        protected override bool GetParameterPacket(byte pknum, byte chnum, byte elnum, byte addr)
        {
            // Sends the query. A lost reply returns false, which the caller shows as a timeout.
            if (!Comm.GetCommandPacket(pknum, chnum, elnum, addr))
                return false;

            byte len;

            // The out parameters overwrite the arguments, so the code below works on the packet,
            // channel and address the reply carries.
            Comm.UnpackPacket(out pknum, out chnum, out elnum, out addr, SharedBin_func, out len);

            // An empty reply counts as a failure only for alarm shutdowns and PCP. For other
            // packets it counts as answered, and UnloadBuffer ignores it.
            if (len == 0)
            {
                switch (pknum)
                {
                    case (byte) ParameterPacket.AddressAlarmshutdowns:
                    case (byte) ParameterPacket.AddressPcp:
                        return false;
                }
            }

            // Only replies with address 0 are unloaded. Replies with any other address count as
            // answered but change no field.
            if (addr == 0x00)
            {
                UnloadBuffer(pknum, chnum, elnum, len);
            }

            return true;
        }
    }
}
