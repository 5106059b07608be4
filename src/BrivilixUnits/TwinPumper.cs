/*
 * Reads, writes and transfers the parameter set of one controller unit: eight analog-input, eight
 * frequency-input, eight PID and sixteen digital-input channels, plus an HMI display-unit value.
 * Settings come either from an XML parameter file (ReadParameterFile) or from the controller over
 * SSCP (RequestStwParameters through GetParameterPacket and UnloadBuffer). They go out either to
 * an XML file (SaveParameterFile) or to the controller (SetStwParameters through LoadBuffer and
 * SendParameterPacket). The per-channel arrays and the exists bitmaps inherited from
 * AbstractFracUnit are the shared state: reading a file entry or a controller reply sets a
 * channel's bit, and saving and sending visit only channels whose bit is set. Every packet payload
 * passes through the one inherited data buffer, so each reply is unpacked as soon as it arrives,
 * before the next query reuses that buffer.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using DevExpress.XtraEditors;
using DevExpress.LookAndFeel;
using System.Windows.Forms;
using ParameterLoadingUtility.Forms;
using ParameterLoadingUtility.Communications;
using ParameterLoadingUtility.Properties;

namespace ParameterLoadingUtility.BrivilixUnits
{
    /// <summary>
    /// Keeps its channel data partly in base-class arrays (analog and frequency inputs, reached
    /// through the aliases below) and partly in its own arrays (PIDs and digital inputs). The same
    /// zero-based channel index selects the array slot, the bitmap bit and the description entry.
    /// </summary>
    public class TwinPumper : AbstractFracUnit
    {
        /// <summary>
        /// Channel limits bound every loop over a channel type and are the range checks in
        /// UnloadBuffer and LoadBuffer. A channel number at or above its limit is ignored rather
        /// than stored or sent.
        /// </summary>
        private const int MaxTwinPumperPids = 8;
        private const int MaxTwinPumperFins = 8;
        private const int MaxTwinPumperAins = 8;
        private const int MaxTwinPumperDins = 16;

        /// <summary>
        /// Label text for each analog-input channel, indexed by zero-based channel number.
        /// SaveTwinPumperAnalogInSetting reads it through AinDescriptions as the name attribute of
        /// each saved item, so its length must cover MaxTwinPumperAins.
        /// </summary>
        private readonly string[] ainDescriptions = {
                                                        Resources.AIN1_001_DESCRIPTION,
                                                        Resources.AIN1_002_DESCRIPTION,
                                                        Resources.AIN1_023_DESCRIPTION,
                                                        Resources.AIN1_024_DESCRIPTION,
                                                        Resources.AIN1_025_DESCRIPTION,
                                                        Resources.AIN1_026_DESCRIPTION,
                                                        Resources.AIN1_027_DESCRIPTION,
                                                        Resources.AIN1_028_DESCRIPTION
                                                    };

        /// <summary>
        /// Label text for each frequency-input channel, read through FinDescriptions by index when
        /// a channel is saved, with one entry per channel up to MaxTwinPumperFins.
        /// </summary>
        private readonly string[] finDescriptions = {
                                                        Resources.N1_001_DESCRIPTION,
                                                        Resources.N1_002_DESCRIPTION,
                                                        Resources.N1_003_DESCRIPTION,
                                                        Resources.N1_004_DESCRIPTION,
                                                        Resources.N1_005_DESCRIPTION,
                                                        Resources.N1_006_DESCRIPTION,
                                                        Resources.N1_007_DESCRIPTION,
                                                        Resources.N1_008_DESCRIPTION
                                                    };

        /// <summary>
        /// Label text for each PID loop, read through PidDescriptions by index when a loop is saved
        /// to XML.
        /// </summary>
        private readonly string[] pidDescriptions = {
                                                        Resources.PID1_001_DESCRIPTION,
                                                        Resources.PID1_002_DESCRIPTION,
                                                        Resources.PID1_003_DESCRIPTION,
                                                        Resources.PID1_004_DESCRIPTION,
                                                        Resources.PID1_005_DESCRIPTION,
                                                        Resources.PID1_006_DESCRIPTION,
                                                        Resources.PID1_007_DESCRIPTION,
                                                        Resources.PID1_008_DESCRIPTION
                                                    };

        /// <summary>
        /// Supplies the units attribute on the setpoint-limit and setpoint elements of each saved
        /// PID loop, indexed by the same channel number as twinPumperPids.
        /// </summary>
        private readonly string[] pidSetpointUnits = { "", "", "", "", "", "", "", "" };

        /// <summary>
        /// Label text for each of the sixteen digital inputs, read through DinsDescriptions when a
        /// digital-input channel is saved.
        /// </summary>
        private readonly string[] dinDescriptions = {
                                                        Resources.DIO1_001_DESCRIPTION,
                                                        Resources.DIO1_002_DESCRIPTION,
                                                        Resources.DIO1_003_DESCRIPTION,
                                                        Resources.DIO1_004_DESCRIPTION,
                                                        Resources.DIO1_005_DESCRIPTION,
                                                        Resources.DIO1_006_DESCRIPTION,
                                                        Resources.DIO1_007_DESCRIPTION,
                                                        Resources.DIO1_008_DESCRIPTION,
                                                        Resources.DIO1_009_DESCRIPTION,
                                                        Resources.DIO1_010_DESCRIPTION,
                                                        Resources.DIO1_011_DESCRIPTION,
                                                        Resources.DIO1_012_DESCRIPTION,
                                                        Resources.DIO1_013_DESCRIPTION,
                                                        Resources.DIO1_014_DESCRIPTION,
                                                        Resources.DIO1_015_DESCRIPTION,
                                                        Resources.DIO1_016_DESCRIPTION
                                                    };

        /// <summary>
        /// PID loops stored by channel number. The file reader, UnloadBuffer (packet 0x17) and the
        /// PID save and send paths all read or write this same array, and pidExists marks which
        /// slots hold data.
        /// </summary>
        private readonly PidVersion2[] twinPumperPids = new PidVersion2[MaxTwinPumperPids];
        /// <summary>
        /// Digital-input records by channel number, filled by ReadTwinPumperDinParameters or
        /// UnloadBuffer (packet 0x1a) and sent as packet 0x1a. dinExists marks the filled slots.
        /// </summary>
        private readonly Dio[] twinPumperDins = new Dio[MaxTwinPumperDins];

        /// <summary>
        /// Format bases for the retry prompts. The request base is used when a query fails and the
        /// load base when a send fails. Each has ERROR_RESTRY_CANCEL_MSG appended and gets the
        /// packet number as its format argument.
        /// </summary>
        private readonly string requestErrorMsgBase = Resources.ERROR_REQUEST_PARAMETER_PACKET_MSG;
        private readonly string loadErrorMsgBase = Resources.ERROR_LOADING_PARAMETER_PACKET_MSG;

        /// <summary>
        /// Holds the HMI display unit whether it comes from the XML (A1/IDA) or from packet 0x09,
        /// and LoadBuffer serialises it for packet 0x09.
        /// </summary>
        private short displayUint;

        /// <summary>
        /// Unit type given at construction. UnitTypesMatch compares it against the type the
        /// connected controller reports.
        /// </summary>
        private readonly ushort unitType;

        /// <summary>
        /// Receives the raw payload of packet 0x05 byte by byte in UnloadBuffer. Its size is the
        /// communications layer's receive buffer length.
        /// </summary>
        private readonly byte[] debugTrace = new byte[ControllerSscpSww.RXDBLEN];

        // These join this file's names to the base members (AbstractFracUnit.cs).
        private Aio[] aios { get { return AnalogIns; } set { AnalogIns = value; } }
        /// <summary>
        /// Frequency-input array of the base class. The file reader, UnloadBuffer and LoadBuffer
        /// all index it by channel number.
        /// </summary>
        private Fio[] fios { get { return FrequencyIns; } set { FrequencyIns = value; } }
        /// <summary>
        /// Single byte buffer shared by every query and send. Some methods reach it through this
        /// alias and others through DataBufffer directly, and both name the same storage.
        /// </summary>
        private byte[] migBuffer { get { return DataBufffer; } set { DataBufffer = value; } }
        /// <summary>
        /// Analog-input exists bits, one per channel (bit 0 is channel 0). The ulong width is why
        /// the shift masks below use 0x3f.
        /// </summary>
        private ulong aioExists { get { return BitmapAnalogIns; } set { BitmapAnalogIns = value; } }
        /// <summary>
        /// Frequency-input exists bits. The uint width is why those shifts mask with 0x1f.
        /// </summary>
        private uint fioExists { get { return BitmapFrequencyIn; } set { BitmapFrequencyIn = value; } }
        /// <summary>
        /// PID exists bits, bit n for loop n. Set by the file reader and by packet 0x17 replies,
        /// and checked by the PID save and send loops.
        /// </summary>
        private uint pidExists { get { return BitmapPids; } set { BitmapPids = value; } }
        /// <summary>
        /// Digital-input exists bits, bit n for input n, up to bit 15 here.
        /// </summary>
        private ulong dinExists { get { return BitmapDigitalIns; } set { BitmapDigitalIns = value; } }
        /// <summary>
        /// Flag for the HMI display-unit value. When it is false, SaveTwinPumperHmiDisplayUnits
        /// writes nothing and SendTwinPumperHmiDisplayUnitsPacket skips the send but still advances
        /// progress.
        /// </summary>
        private bool IsHmiDisplayUnitsExists { get { return DisplayUnitsAvailable; } set { DisplayUnitsAvailable = value; } }
        private string fileName { get { return XmlFileName; } set { XmlFileName = value; } }
        private TaskSwitchingData[] taskSwitchingDatas { get { return ControllerTaskSwitchTrace; } set { ControllerTaskSwitchTrace = value; } }
        private TaskStatData[] taskStatDatas { get { return ControllerTasksStat; } set { ControllerTasksStat = value; } }
        private SlotStatData[] slotStatDatas { get { return ControllerSlotsStat; } set { ControllerSlotsStat = value; } }
        /// <summary>
        /// Type id of the connected controller as last recorded by SscpManager, used only by
        /// UnitTypesMatch.
        /// </summary>
        private ushort UnitsOnline { get { return SscpManager.UnitTypeId; } }
        /// <summary>
        /// CurrentStep and CompletedStep both read and write PacketsFinished. The repeated
        /// statement CurrentStep = ++CompletedStep therefore adds one to that single counter and
        /// writes the same value back.
        /// </summary>
        private int CurrentStep { get { return PacketsFinished; } set { PacketsFinished = value; } }
        private int CompletedStep { get { return PacketsFinished; } set { PacketsFinished = value; } }
        /// <summary>
        /// Denominator for every percentage computed in the request and send loops, so it must be
        /// non-zero before the first step completes.
        /// </summary>
        private int TotalStep { get { return PacketsTotal; } set { PacketsTotal = value; } }
        /// <summary>
        /// Write-only. The assigned value is multiplied by 100 and cast to short before going to
        /// ReportProgress; for example, assigning 5 reports 500.
        /// </summary>
        private int ProgressValue { set { ReportProgress((short)(value * 100)); } }
        /// <summary>
        /// Called at the start of a file read and of a controller request, before any exists bit is
        /// set again, so the read methods start from the base class's cleared state.
        /// </summary>
        private void ClearNonHmiSettingParameters() { ClearBitmapsAndFlags(); }

        /// <summary>
        /// Records the unit type for UnitTypesMatch and sets the HMI program name on
        /// FracUnitCommands when the object is created.
        /// </summary>
        public TwinPumper(MainForm context, ushort unitType, SynchronizationContext uicontext)
            : base(context, uicontext)
        {
            this.unitType = unitType;

            FracUnitCommands.HmiProgramName = "TwinPumper";
        }

        /// <summary>
        /// Writes one element holding the display unit as an invariant-culture integer, and only
        /// when the flag is set. A unit that never loaded a display value therefore saves no
        /// element.
        /// </summary>
        private void SaveTwinPumperHmiDisplayUnits(XmlWriter writer)
        {
            if (IsHmiDisplayUnitsExists)
            {
                writer.WriteStartElement(Resources.HMIDISPLAYUNIT_ELEMENT_XML);
                writer.WriteAttributeString(Resources.ATTR_NAME_XML, Resources.HMI_DISPLAY_UNIT_LABEL);
                writer.WriteString(displayUint.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes one child element per analog-input channel whose exists bit is set, named by
        /// DESCRIPTION_ITEM_XML plus the one-based channel number; channel 2 gets suffix 3. Status
        /// and filter order are written as invariant integers. The four calibration coefficients
        /// and the two limits use FLOAT_STRING_FORMAT.
        /// </summary>
        private void SaveTwinPumperAnalogInSetting(XmlWriter writer)
        {
            writer.WriteStartElement(Resources.AIN_SETTING_XML);
            for (var ainchnum = 0; ainchnum < MaxTwinPumperAins; ainchnum++)
            {
                // The 0x3f mask keeps the shift amount inside the 64 bits of the bitmap. For
                // channels 0 to 7 the mask changes nothing, and channel 4 tests bit value 16.
                var ainflag = (ulong)1 << (ainchnum & 0x3f);
                if ((aioExists & ainflag) == 0)
                    continue;
                var itemname = Resources.DESCRIPTION_ITEM_XML + (ainchnum + 1);
                writer.WriteStartElement(itemname);
                writer.WriteAttributeString(Resources.ATTR_NAME_XML, AinDescriptions[ainchnum]);
                writer.WriteElementString(Resources.AIO_TYPE_XML, aios[ainchnum].AioStatus.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString(Resources.FILTER_ORDER_XML, aios[ainchnum].AvgCounts.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString(Resources.AIN_COEFF0_SETTING_XML, aios[ainchnum].Coefficient0.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteElementString(Resources.AIN_COEFF1_SETTING_XML, aios[ainchnum].Coefficient1.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteElementString(Resources.AIN_COEFF2_SETTING_XML, aios[ainchnum].Coefficient2.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteElementString(Resources.AIN_COEFF3_SETTING_XML, aios[ainchnum].Coefficient3.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteElementString(Resources.FIO_HIGH_LIMIT_XML, aios[ainchnum].HighLimit.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteElementString(Resources.FIO_LOW_LIMIT_XML, aios[ainchnum].LowLimit.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Same pattern as the analog inputs for frequency channels. Each set channel writes its
        /// status, averaging count, K factor and high and low limits, and unset channels are
        /// skipped entirely.
        /// </summary>
        private void SaveTwinPumperFrequencyInSetting(XmlWriter writer)
        {
            writer.WriteStartElement(Resources.FREQUENCY_INPUT_SETTING_XML);
            for (var finchnum = 0; finchnum < MaxTwinPumperFins; finchnum++)
            {
                // uint bitmap, so the shift is masked to 0 to 31. Channel 3 tests 0x8.
                uint finflag = 0x00000001U << (finchnum & 0x1f);
                if ((fioExists & finflag) == 0)
                    continue;
                var itemname = Resources.DESCRIPTION_ITEM_XML + (finchnum + 1);
                writer.WriteStartElement(itemname);
                writer.WriteAttributeString(Resources.ATTR_NAME_XML, FinDescriptions[finchnum]);
                writer.WriteElementString(Resources.AIO_TYPE_XML, fios[finchnum].FioStatus.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString(Resources.FILTER_ORDER_XML, fios[finchnum].AverageCounts.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString(Resources.K_FACTOR_SETTING_XML, fios[finchnum].KFactor.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteElementString(Resources.FIO_HIGH_LIMIT_XML, fios[finchnum].HighLimit.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteElementString(Resources.FIO_LOW_LIMIT_XML, fios[finchnum].LowLimit.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// For each PID loop whose bit is set, writes the gains, then the mode inside a LOC element
        /// labelled with ONLINE_TEXT, then the maximum command as an invariant integer. It then
        /// writes the setpoint limit and setpoint (each with the channel's units attribute) and the
        /// setpoint percent. The nesting is one item element per loop inside one PID_SETTING_XML
        /// element.
        /// </summary>
        private void SaveTwinPumperPidParameters(XmlWriter writer)
        {
            writer.WriteStartElement(Resources.PID_SETTING_XML);
            for (var pidchnum = 0; pidchnum < MaxTwinPumperPids; pidchnum++)
            {
                uint pidflag = 0x00000001U << (pidchnum & 0x1f);
                if ((pidExists & pidflag) == 0)
                    continue;
                var itemname = Resources.DESCRIPTION_ITEM_XML + (pidchnum + 1);
                writer.WriteStartElement(itemname);
                writer.WriteAttributeString(Resources.ATTR_NAME_XML, PidDescriptions[pidchnum]);
                writer.WriteElementString(Resources.FEEDFORWARD_XML, twinPumperPids[pidchnum].FeedForward.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteElementString(Resources.PROPORTIONAL_XML, twinPumperPids[pidchnum].Kp.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteElementString(Resources.INTEGRAL_XML, twinPumperPids[pidchnum].Ki.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteElementString(Resources.DERIVATIVE_XML, twinPumperPids[pidchnum].Kd.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteStartElement(Resources.LOC_XML);
                writer.WriteAttributeString(Resources.ATTR_NAME_XML, Resources.ONLINE_TEXT);
                writer.WriteString(twinPumperPids[pidchnum].Mode.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
                writer.WriteElementString(Resources.MAX_COMMAND_XML, twinPumperPids[pidchnum].MaxCmd.ToString(CultureInfo.InvariantCulture));
                writer.WriteStartElement(Resources.SETPOINT_LIMIT_XML);
                writer.WriteAttributeString(Resources.PS_UNITS_XML, pidSetpointUnits[pidchnum]);
                writer.WriteString(twinPumperPids[pidchnum].MaxSetpoint.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteEndElement();
                writer.WriteStartElement(Resources.SETPOINT_XML);
                writer.WriteAttributeString(Resources.PS_UNITS_XML, pidSetpointUnits[pidchnum]);
                writer.WriteString(twinPumperPids[pidchnum].SetPoint.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteEndElement();
                writer.WriteStartElement(Resources.SETPOINT_PERCENT_XML);
                writer.WriteString(twinPumperPids[pidchnum].Percent.ToString(Resources.FLOAT_STRING_FORMAT));
                writer.WriteEndElement();
                // Closes the per-loop item element; the three WriteEndElement calls above closed
                // the setpoint-limit, setpoint and percent children.
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Digital inputs save only their debounce count, under FILTER_ORDER_XML. The item element
        /// name is Resources.DIN plus the one-based input number, not the description prefix used
        /// by the other channel types.
        /// </summary>
        private void SaveTwinPumperDinParameters(XmlWriter writer)
        {
            writer.WriteStartElement(Resources.DIO_SETTING_XML);
            for (var dinchnum = 0; dinchnum < MaxTwinPumperDins; dinchnum++)
            {
                var dinflag = (ulong)1 << (dinchnum & 0x3f);
                if ((dinExists & dinflag) == 0)
                    continue;
                var itemname = Resources.DIN + (dinchnum + 1);
                writer.WriteStartElement(itemname);
                writer.WriteAttributeString(Resources.ATTR_NAME_XML, DinsDescriptions[dinchnum]);
                writer.WriteElementString(Resources.FILTER_ORDER_XML, twinPumperDins[dinchnum].DebounceCount.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Looks up the XPath A1/IDA. When it exists, the flag is set and the text is parsed as a
        /// short. A missing node leaves both the flag and displayUint untouched. Text that is not a
        /// valid short throws, and ReadParameterFile catches and reports that.
        /// </summary>
        private void ReadTwinPumperHmiDisplayUnits(XmlDocument paraDoc)
        {
            var node = paraDoc.SelectSingleNode("A1/IDA");
            if (node != null)
            {
                IsHmiDisplayUnitsExists = true;
                displayUint = short.Parse(node.InnerText);
            }
        }

        /// <summary>
        /// For each analog channel whose item node (AIN1_ITEM_XML plus the one-based number)
        /// exists, sets the exists bit and then fills each field from its child path. A missing
        /// child falls back to a default: status 0, averaging count 1, and coefficients and limits
        /// 0. A missing item node leaves that channel's bit and data unchanged.
        /// </summary>
        private void ReadTwinPumperAnalogInSetting(XmlDocument paraDoc)
        {
            for (byte ainchnum = 0; ainchnum < TwinPumper.MaxTwinPumperAins; ainchnum++)
            {
                var itemstring = Resources.AIN1_ITEM_XML + (ainchnum + 1);
                var node = paraDoc.SelectSingleNode(itemstring);
                if (node == null)
                    continue;
                // The bit is set before any child is parsed, so if a later Parse throws, this
                // channel is already marked while some of its fields still hold earlier values;
                // ReadParameterFile then returns false.
                aioExists |= (ulong)1 << (ainchnum & 0x3f);

                var nodestring = itemstring + Resources.TYPE_XML;
                var snode = paraDoc.SelectSingleNode(nodestring);
                // byte.Parse accepts only 0 to 255 in the current culture's integer format.
                // Anything else throws out of this method.
                aios[ainchnum].AioStatus = (snode != null) ? byte.Parse(snode.InnerText) : (byte)0;

                nodestring = itemstring + Resources.IAOVC_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                // The averaging count defaults to 1 rather than 0 when its child is absent.
                aios[ainchnum].AvgCounts = (snode != null) ? byte.Parse(snode.InnerText) : (byte)1;

                nodestring = itemstring + Resources.AIN_COEFF0_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                aios[ainchnum].Coefficient0 = (snode != null) ? float.Parse(snode.InnerText) : 0;

                nodestring = itemstring + Resources.AIN_COEFF1_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                aios[ainchnum].Coefficient1 = (snode != null) ? float.Parse(snode.InnerText) : 0;

                nodestring = itemstring + Resources.AIN_COEFF2_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                aios[ainchnum].Coefficient2 = (snode != null) ? float.Parse(snode.InnerText) : 0;

                nodestring = itemstring + Resources.AIN_COEFF3_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                aios[ainchnum].Coefficient3 = (snode != null) ? float.Parse(snode.InnerText) : 0;

                nodestring = itemstring + Resources.ANI_HIGH_LIMIT_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                aios[ainchnum].HighLimit = (snode != null) ? float.Parse(snode.InnerText) : 0;

                nodestring = itemstring + Resources.ANI_LOW_LIMIT_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                aios[ainchnum].LowLimit = (snode != null) ? float.Parse(snode.InnerText) : 0;
            }
        }

        /// <summary>
        /// Frequency channels follow the analog-input pattern under F1_ITEM_XML paths. Defaults are
        /// status 0, averaging count 1, and K factor and limits 0.
        /// </summary>
        private void ReadTwinPumperFrequencyInSetting(XmlDocument paraDoc)
        {
            for (byte finchnum = 0; finchnum < TwinPumper.MaxTwinPumperFins; finchnum++)
            {
                var itemstring = Resources.F1_ITEM_XML + (finchnum + 1);
                var node = paraDoc.SelectSingleNode(itemstring);
                if (node == null)
                    continue;
                fioExists |= (uint)1 << (finchnum & 0x1f);

                var nodestring = itemstring + Resources.TYPE_XML;
                var snode = paraDoc.SelectSingleNode(nodestring);
                fios[finchnum].FioStatus = (snode != null) ? byte.Parse(snode.InnerText) : (byte)0;

                nodestring = itemstring + Resources.IAOVC_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                fios[finchnum].AverageCounts = (snode != null) ? byte.Parse(snode.InnerText) : (byte)1;

                nodestring = itemstring + Resources.K_FACTOR_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                fios[finchnum].KFactor = (snode != null) ? float.Parse(snode.InnerText) : 0;

                nodestring = itemstring + Resources.ANI_HIGH_LIMIT_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                fios[finchnum].HighLimit = (snode != null) ? float.Parse(snode.InnerText) : 0;

                nodestring = itemstring + Resources.ANI_LOW_LIMIT_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                fios[finchnum].LowLimit = (snode != null) ? float.Parse(snode.InnerText) : 0;
            }
        }

        /// <summary>
        /// PID loops are read from PID1_ITEM_XML paths. Every field defaults to zero when its child
        /// is absent. Mode is parsed as a byte and the maximum command as a ushort, so values
        /// outside those ranges throw.
        /// </summary>
        private void ReadTwinPumperPidParameters(XmlDocument paraDoc)
        {
            for (byte pidchnum = 0; pidchnum < TwinPumper.MaxTwinPumperPids; pidchnum++)
            {
                var itemstring = Resources.PID1_ITEM_XML + (pidchnum + 1);
                var node = paraDoc.SelectSingleNode(itemstring);
                if (node == null)
                    continue;
                pidExists |= (uint)1 << (pidchnum & 0x1f);

                var nodestring = itemstring + Resources.PID_FEEDFORWARD_XML;
                var snode = paraDoc.SelectSingleNode(nodestring);
                twinPumperPids[pidchnum].FeedForward = (snode != null) ? float.Parse(snode.InnerText) : 0.0f;

                nodestring = itemstring + Resources.PID_P_GAIN_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                twinPumperPids[pidchnum].Kp = (snode != null) ? float.Parse(snode.InnerText) : 0.0f;

                nodestring = itemstring + Resources.PID_I_GAIN_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                twinPumperPids[pidchnum].Ki = (snode != null) ? float.Parse(snode.InnerText) : 0.0f;

                nodestring = itemstring + Resources.PID_D_GAIN_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                twinPumperPids[pidchnum].Kd = (snode != null) ? float.Parse(snode.InnerText) : 0.0f;

                nodestring = itemstring + Resources.PID_SETPOINT_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                twinPumperPids[pidchnum].SetPoint = (snode != null) ? float.Parse(snode.InnerText) : 0.0f;

                nodestring = itemstring + Resources.PID_MODE_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                twinPumperPids[pidchnum].Mode = (snode != null) ? byte.Parse(snode.InnerText) : (byte)0;

                nodestring = itemstring + Resources.PID_MAX_COMMAND_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                twinPumperPids[pidchnum].MaxCmd = (snode != null) ? ushort.Parse(snode.InnerText) : (ushort)0;

                nodestring = itemstring + Resources.PID_SETPOINT_LIMIT_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                twinPumperPids[pidchnum].MaxSetpoint = (snode != null) ? float.Parse(snode.InnerText) : 0.0f;

                nodestring = itemstring + Resources.PID_SETPOINT_PERCENT_XML;
                snode = paraDoc.SelectSingleNode(nodestring);
                twinPumperPids[pidchnum].Percent = (snode != null) ? float.Parse(snode.InnerText) : 0.0f;
            }
        }

        /// <summary>
        /// Digital inputs are read from DIN1_ITEM_XML paths for all sixteen channels. Only the
        /// debounce count is read, from the IAOVC child, and it defaults to 0. The item node alone
        /// is enough to set the channel's bit.
        /// </summary>
        private void ReadTwinPumperDinParameters(XmlDocument paraDoc)
        {
            for (var dinchnum = 0; dinchnum < TwinPumper.MaxTwinPumperDins; dinchnum++)
            {
                var itemstring = Resources.DIN1_ITEM_XML + (dinchnum + 1);
                var node = paraDoc.SelectSingleNode(itemstring);
                if (node == null)
                    continue;
                dinExists |= (ulong)1 << (dinchnum & 0x3f);

                var nodestring = itemstring + Resources.IAOVC_XML;
                var snode = paraDoc.SelectSingleNode(nodestring);
                twinPumperDins[dinchnum].DebounceCount = (snode != null) ? ushort.Parse(snode.InnerText) : (ushort)0;
            }
        }

        /// <summary>
        /// Unpacks a query reply that GetParameterPacket has already placed in the shared buffer,
        /// choosing the target by packet number. Channel packets deserialise one record at offset 0
        /// into the matching array slot and set that channel's exists bit, so channels the
        /// controller answers for are later saved and sent. Out-of-range channels and packet
        /// numbers not listed here are ignored.
        /// </summary>
        private void UnloadBuffer(byte pknum, byte chnum, byte elenum, byte length)
        {
            // An empty reply stores nothing, so records already held for that channel keep their
            // values and no exists bit is set.
            if (length == 0)
                return;

            int i;
            switch (pknum)
            {
                case 0x0a:
                    {
                        // A reply for channel 8 or above would index past the arrays, so it is
                        // dropped.
                        if (chnum >= TwinPumper.MaxTwinPumperAins)
                            break;
                        aios[chnum] = SscpManager.FromBytes<Aio>(migBuffer, 0);
                        aioExists |= ((ulong)0x1 << (chnum & 0x3f));
                    }
                    break;
                case 0x10:
                    {
                        if (chnum >= TwinPumper.MaxTwinPumperFins)
                            break;
                        fios[chnum] = SscpManager.FromBytes<Fio>(migBuffer, 0);
                        fioExists |= (0x00000001U << (chnum & 0x1f));
                    }
                    break;
                case 0x17:
                    {
                        if (chnum >= TwinPumper.MaxTwinPumperPids)
                            break;
                        twinPumperPids[chnum] = SscpManager.FromBytes<PidVersion2>(migBuffer, 0);
                        pidExists |= (0x00000001U << (chnum & 0x1f));
                    }
                    break;
                case 0x1a:
                    {
                        if (chnum >= TwinPumper.MaxTwinPumperDins)
                            break;
                        twinPumperDins[chnum] = SscpManager.FromBytes<Dio>(migBuffer, 0);
                        dinExists |= ((ulong)0x1 << (chnum & 0x3f));
                    }
                    break;
                case 0x00:
                    {
                        // Task-switching data comes in blocks of 100 records, and the block index
                        // is chnum*2+elenum. Example: chnum 1, elenum 1 gives block 3, which is
                        // slots 300..399. The guard keeps the block within the trace.
                        if (chnum * 2 + elenum >= TraceLength / 100)
                            break;
                        // Record size comes from the marshalled layout of the element type, so
                        // record i starts at byte i * size. With a 12-byte record, for example,
                        // record 5 starts at byte 60.
                        int taskdatasize = Marshal.SizeOf(taskSwitchingDatas[0]);
                        for (i = 0; i < 100; i++)
                        {
                            taskSwitchingDatas[i + 100 * (chnum * 2 + elenum)] = SscpManager.FromBytes<TaskSwitchingData>(migBuffer, i * taskdatasize);
                        }
                    }
                    break;
                case 0x01:
                    {
                        // Channel 0 carries the two task statistics records at offsets 0 and one
                        // record size. Channel 1 carries ten slot records, and elenum picks the
                        // half they fill: 0 fills slots 0 to 9 and 1 fills slots 10 to 19. Other
                        // channel values are ignored.
                        switch (chnum)
                        {
                            case 0:
                                {
                                    int taskstatsize = Marshal.SizeOf(taskStatDatas[0]);
                                    for (int taskchnum = 0; taskchnum < 2; taskchnum++)
                                    {
                                        taskStatDatas[taskchnum] = SscpManager.FromBytes<TaskStatData>(migBuffer, taskchnum * taskstatsize);
                                    }
                                }
                                break;
                            case 1:
                                {
                                    // elenum 2 or more would write past slot 19, so such replies
                                    // are skipped.
                                    if (elenum >= 2)
                                        break;
                                    int slotstatsize = Marshal.SizeOf(slotStatDatas[0]);
                                    for (int slotchnum = 0; slotchnum < 10; slotchnum++)
                                    {
                                        slotStatDatas[slotchnum + 10 * elenum] = SscpManager.FromBytes<SlotStatData>(migBuffer, slotchnum * slotstatsize);
                                    }
                                }
                                break;
                        }
                    }
                    break;
                case 0x04:
                    {
                        // Deserialised from DataBufffer, which is the same buffer migBuffer names.
                        UnitCanStatus = SscpManager.FromBytes<MultiCanStatus>(DataBufffer, 0);
                    }
                    break;
                case 0x03:
                    {
                        UnitIpConfig = SscpManager.FromBytes<StwIpConfig>(DataBufffer, 0);
                    }
                    break;
                case 0x05:
                    {
                        // Copies exactly the reported record length. length is a byte, so at most
                        // 255 bytes are copied into debugTrace.
                        for (i = 0; i < length; i++)
                            debugTrace[i] = migBuffer[i];
                    }
                    break;
                case 0x07:
                    {
                        // The version arrives as a uint and is stored as its decimal digits in
                        // ASCII. For example, 1203 becomes the four bytes for "1203". FirmwareVer
                        // is cleared first so that digits left over from a longer earlier version
                        // do not remain after the new ones.
                        var firmwareVer = SscpManager.FromBytes<uint>(DataBufffer, 0).ToString(CultureInfo.InvariantCulture);
                        Array.Clear(FirmwareVer, 0, FirmwareVer.Length);
                        Encoding.ASCII.GetBytes(firmwareVer, 0, firmwareVer.Length, FirmwareVer, 0);
                    }
                    break;
                case 0x09:
                    {
                        // Reads the display unit from the first two bytes of the reply and raises
                        // the flag, so a later save writes it and a later send includes it.
                        displayUint = SscpManager.FromBytes<short>(migBuffer, 0);
                        IsHmiDisplayUnitsExists = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Serialises the record for one packet and channel into the shared buffer and returns its
        /// byte count. Returns 0 for an out-of-range channel or a packet number not handled here.
        /// SendParameterPacket casts the count to a byte and sends that many bytes.
        /// </summary>
        private int LoadBuffer(byte pknum, byte chnum)
        {
            var migBufferLen = 0;
            switch (pknum)
            {
                // Packet 0x03 serialises UnitIpConfig and ignores chnum. SetStwIpConfig is its
                // caller in this class.
                case 0x03:  // packet 3, ip address, mask and gateway
                    {
                        migBufferLen = SscpManager.GetBytes(UnitIpConfig, DataBufffer);
                    }
                    break;
                case 0x09:  // packet 9, hmi display units
                    {
                        // Serialises the two-byte display-unit value, whether it came from the
                        // file or from an earlier 0x09 reply.
                        migBufferLen = SscpManager.GetBytes(displayUint,  migBuffer);
                    }
                    break;
                case 0x0a:  // packet 10
                    {
                        if (chnum >= TwinPumper.MaxTwinPumperAins) break;
                        migBufferLen = SscpManager.GetBytes(aios[chnum], migBuffer);
                    }
                    break;
                case 0x10:  // packet 16
                    {
                        if (chnum >= TwinPumper.MaxTwinPumperFins) break;
                        migBufferLen = SscpManager.GetBytes(fios[chnum], migBuffer);
                    }
                    break;
                case 0x17:  // packet 23
                    {
                        if (chnum >= TwinPumper.MaxTwinPumperPids) break;
                        migBufferLen = SscpManager.GetBytes(twinPumperPids[chnum], migBuffer);
                    }
                    break;
                case 0x1a:  // packet 26
                    {
                        if (chnum >= TwinPumper.MaxTwinPumperDins)break;
                        migBufferLen = SscpManager.GetBytes(twinPumperDins[chnum], migBuffer);
                    }
                    break;
            }

            return migBufferLen;
        }

        /// <summary>
        /// The four description accessors are virtual so a derived unit can supply its own label
        /// tables. The save methods index them by channel number, so a replacement table must have
        /// at least as many entries as that channel type's limit.
        /// </summary>
        protected virtual string[] AinDescriptions
        {
            get { return ainDescriptions; }
        }

        protected virtual string[] FinDescriptions
        {
            get { return finDescriptions; }
        }

        protected virtual string[] PidDescriptions
        {
            get { return pidDescriptions; }
        }

        protected virtual string[] DinsDescriptions
        {
            get { return dinDescriptions; }
        }

        /// <summary>
        /// When the configured type is TwinPumperType, the match succeeds only if the connected
        /// controller reports ExactafracType. For any other configured type, it succeeds only if
        /// the controller reports TwinPumperType3.
        /// </summary>
        public override bool UnitTypesMatch()
        {
            var type = unitType;
            if (type == (ushort) NetApp.TwinPumperType)
            {
                if (UnitsOnline == (ushort) NetApp.ExactafracType)
                    return true;

                return false;
            }

            if (UnitsOnline == (ushort) NetApp.TwinPumperType3)
                return true;

            return false;
        }

        /// <summary>
        /// This override and the seven after it each return false, reporting profiling, IP
        /// configuration, HMI address, EB07 version and CAN status features as unavailable for this
        /// unit.
        /// </summary>
        public override bool ProfilingEnabled()
        {
            return false;
        }

        public override bool ProfilingGet5msSlotsTimeEnabled()
        { 
            return false;
        }

        public override bool ProfilingGetTaskSwitchingDataEnabled()
        { 
            return false;
        }

        public override bool ProfilingGetTasksTimeEnabled()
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

        /// <summary>
        /// Loads the XML file, then clears the non-HMI state, then reads the unit info and the five
        /// setting groups in order. A load failure or any exception while reading is shown in a
        /// message box and returns false.
        /// </summary>
        public override bool ReadParameterFile()
        {
            var paraDoc = new XmlDocument();
            try
            {
                paraDoc.Load(fileName);
            }
            catch (Exception e)
            {
                XtraMessageBox.Show(UserLookAndFeel.Default, e.Message, Resources.ERROR_LOADING_TITLE_MSG,
                                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return false;
            }

            // Placed after a successful load, so a file that cannot be opened or parsed as XML
            // leaves the current settings unchanged. A failure in the reads below can leave them
            // partly replaced.
            ClearNonHmiSettingParameters();

            try
            {
                ReadFracUnitInfo(paraDoc);
                ReadTwinPumperHmiDisplayUnits(paraDoc);
                ReadTwinPumperAnalogInSetting(paraDoc);
                ReadTwinPumperFrequencyInSetting(paraDoc);
                ReadTwinPumperPidParameters(paraDoc);
                ReadTwinPumperDinParameters(paraDoc);
            }
            catch (Exception e)
            {
                XtraMessageBox.Show(UserLookAndFeel.Default, e.Message, Resources.ERROR_LOADING_TITLE_MSG,
                                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates or overwrites the file and writes the author and date block, then one
        /// TWIN_PUMPER_XML element holding the display unit and the four channel groups. Only
        /// channels with exists bits set are written. Exceptions from creating or writing the file
        /// are not caught here.
        /// </summary>
        public override void SaveParameterFile()
        {
            var settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = Resources.XML_INDENT_CHARS,
                NewLineChars = Environment.NewLine,
                NewLineHandling = NewLineHandling.Replace
            };

            using (var writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartDocument();

                SaveAuthorInfoAndDate(writer);

                writer.WriteStartElement(Resources.TWIN_PUMPER_XML);
                SaveTwinPumperHmiDisplayUnits(writer);
                SaveTwinPumperAnalogInSetting(writer);
                SaveTwinPumperFrequencyInSetting(writer);
                SaveTwinPumperPidParameters(writer);   // pid
                SaveTwinPumperDinParameters(writer);
                writer.WriteEndElement();

                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Resets the progress counter and sets the total to the fixed PC transfer count, then
        /// queries the controller in a fixed order: firmware version, display unit, then every
        /// analog, frequency, PID and digital channel. Bits are set only for channels that reply
        /// with data. The first refused retry returns false, and a cancelled token throws
        /// OperationCanceledException.
        /// </summary>
        public override bool RequestStwParameters(CancellationToken token)
        {
            CurrentStep = CompletedStep = 0;
            TotalStep = PcProgress.PC_TRANSFER_PROGRESS;
            ClearNonHmiSettingParameters();
            // Request firmware version for transfer file and present rx/tx packet versions
            if (!RequestTwinPumperFirmwareVersionPacket(token))
                return false;
            // Request A1
            if (!RequestTwinPumperHmiDisplayUnitPacket(token))
                return false;
            // Request 20ma
            if (!RequestTwinPumperAnalogInPackets(token))
                return false;
            // Request freq
            if (!RequestTwinPumperFrequencyInPackets(token))
                return false;
            // Request pid
            if (!RequestTwinPumperPidPackets(token))
                return false;
            // Request dio
            if (!RequestTwinPumperDinPackets(token))
                return false;

            return true;
        }

        /// <summary>
        /// Computes the total from the current exists bits, then sends the display unit and each
        /// marked channel group in order. Each group counts one step per packet it sends, and the
        /// display-unit step counts even when nothing is sent, so a full run ends with the counter
        /// equal to TotalStep.
        /// </summary>
        public override bool SetStwParameters(CancellationToken token)
        {
            CurrentStep = CompletedStep = 0;
            TotalStep = GetFracfitUnitProgressStep();
            // Set  display units
            if (!SendTwinPumperHmiDisplayUnitsPacket(token))
                return false;
            // Set 20ma
            if (!SendTwinPumperAnalogInPackets(token))
                return false;
            // Set Freq
            if (!SendTwinPumperFrequencyInPackets(token))
                return false;
            // Set PID
            if (!SendCasMixerPackets(token))
                return false;
            // Set dio
            if (!SendTwinPumperDioPackets(token))
                return false;

            return true;
        }

        public override void SetStwIpConfig()
        {
            // Sends packet 0x03, which LoadBuffer fills from UnitIpConfig. The boolean result of
            // the send is discarded.
            SendParameterPacket(0x03, 0x00, 0x00, 0xf0);
        }

        /// <summary>
        /// One step for each channel whose exists bit is set, plus the HMI step.
        /// </summary>
        private int GetFracfitUnitProgressStep()
        {
            // Starts at 1 for the display-unit step, which SendTwinPumperHmiDisplayUnitsPacket
            // always counts. One loop over sixteen positions covers all four bitmaps, and the
            // per-type limits stop analog, frequency and PID bits above their channel count from
            // being counted. Example: analog bits 0 and 1 plus digital bit 5 give 1 + 2 + 1 = 4.
            // Because the result is at least 1, the percentage divisions in the send loops never
            // divide by zero.
            var steps = 1;
            for (var chnum = 0; chnum < MaxTwinPumperDins; chnum++)
            {
                var flag = (ulong)1 << chnum;
                if (chnum < MaxTwinPumperAins && (BitmapAnalogIns & flag) != 0)
                    steps++;
                if (chnum < MaxTwinPumperFins && (BitmapFrequencyIn & flag) != 0)
                    steps++;
                if (chnum < MaxTwinPumperPids && (BitmapPids & flag) != 0)
                    steps++;
                if ((BitmapDigitalIns & flag) != 0)
                    steps++;
            }

            return steps;
        }

        /// <summary>
        /// Untokened variant of the firmware query. It advances the step counter but reports no
        /// progress.
        /// </summary>
        public override bool RequestFirmwareVer()
        {
            return RequestTwinPumperFirmwareVersionPacket();
        }

        public override bool RequestTaskesSwitchingTrace(CancellationToken token)
        {
            // Grows by 10 for each of the 20 slots, reaching 200. The percentage is progress * 100
            // / 200, so after the first slot it is 5 and after the last it is 100.
            var progress = (short)0;
            for (var taskidx = 0; taskidx < 2; taskidx++)
            {
                for (var slotidx = 0; slotidx < 10; slotidx++)
                {
                    progress += 10;
                    // Each of the 20 slots asks packet 0x00 for two channels, 10 apart: task 0,
                    // slot 0 asks for 1 and 11, and task 1, slot 9 asks for 191 and 201. The
                    // channels stay within a byte.
                    var pk0 = (byte)(taskidx * 100 + slotidx * 10 + 1);
                    var pk1 = (byte)(taskidx * 100 + slotidx * 10 + 11);
                    // elenum is taskidx * 2 for the first channel of the pair and taskidx * 2 + 1
                    // for the second, so task 0 uses 0 and 1 and task 1 uses 2 and 3. Cancellation
                    // is checked after each query, and a failed query returns false with no retry
                    // prompt.
                    if (!GetParameterPacket(0x00, pk0, (byte)(taskidx * 2), 0))
                        return false;
                    token.ThrowIfCancellationRequested();
                    if (!GetParameterPacket(0x00, pk1, (byte)(taskidx * 2 + 1), 0))
                        return false;
                    token.ThrowIfCancellationRequested();
                    ProgressValue = (short)(progress * 100 / 200);
                }
            }

            return true;
        }

        /// <summary>
        /// Serialises the record with LoadBuffer and then sends that many bytes from the shared
        /// buffer. When LoadBuffer has nothing to send for the packet and channel, it returns 0 and
        /// a zero-length command is sent.
        /// </summary>
        protected override bool SendParameterPacket(byte pknum, byte chnum, byte elenum, byte addr)
        {                                                                                       //dynamically modify packet max length
            var length = (byte)LoadBuffer(pknum, chnum);
            return SscpManager.SendSscpCommand(pknum, chnum, elenum, addr, DataBufffer, length);
        }

        /// <summary>
        /// Sends the query and, if that succeeds, reads the reply into the shared buffer. The out
        /// arguments overwrite the method's parameters, so every check below uses the reply's
        /// packet, channel, element and address rather than the requested ones. Returns false only
        /// when the query fails or when an empty reply carries packet 0x08 or 0x0b.
        /// </summary>
        protected override bool GetParameterPacket(byte pknum, byte chnum, byte elenum, byte addr)
        {
            if (!SscpManager.SendSscpQuery(pknum, chnum, elenum, addr))
                return false;

            byte recordlen;
            SscpManager.GetQueryReplyPacket(out pknum, out chnum, out elenum,
                                      out addr, migBuffer, out recordlen);
            // An empty reply for any other packet still returns true, and UnloadBuffer stores
            // nothing for it.
            if (recordlen == 0)
            {
                if ((pknum == 0x08) || (pknum == 0x0b))
                {
                    return false;
                }
            }

            // Only replies addressed 0xf0 are unpacked. Other replies are accepted, and their data
            // stays in the buffer until the next query overwrites it.
            if (addr == 0xf0)
            {
                UnloadBuffer(pknum, chnum, elenum, recordlen);
            }

            return true;
        }

        /// <summary>
        /// isretry is reset to OK on each pass, so a successful query ends the loop. A failed one
        /// asks the user: Yes repeats the query, and No returns false.
        /// </summary>
        private bool RequestTwinPumperFirmwareVersionPacket()
        {
            DialogResult isretry;
            do
            {
                isretry = DialogResult.OK;
                bool ispreqsuccs = GetParameterPacket(0x07, 0x00, 0x00, 0xf0);
                if (!ispreqsuccs)
                {
                    var errorMsg = string.Format(requestErrorMsgBase + Resources.ERROR_RESTRY_CANCEL_MSG, 0x07);
                    isretry = XtraMessageBox.Show(UserLookAndFeel.Default, errorMsg, Resources.PACKET_NUM_TITLE,
                                                  MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                }
            } while (isretry == DialogResult.Yes);
            if (isretry == DialogResult.No)
                return false;
            CurrentStep = ++CompletedStep;
            return true;
        }

        /// <summary>
        /// Same retry loop as the untokened version, with a cancellation check after every attempt,
        /// including a successful one, and a progress report after success. Example: step 3 with
        /// TotalStep 60 gives 3 * 100 / 60 = 5 by integer division.
        /// </summary>
        private bool RequestTwinPumperFirmwareVersionPacket(CancellationToken token)
        {
            DialogResult isretry;
            do
            {
                isretry = DialogResult.OK;   // firmware version
                bool ispreqsuccs = GetParameterPacket(0x07, 0x00, 0x00, 0xf0);
                if (!ispreqsuccs)
                {
                    var errorMsg = string.Format(requestErrorMsgBase + Resources.ERROR_RESTRY_CANCEL_MSG, 0x07);
                    isretry = XtraMessageBox.Show(UserLookAndFeel.Default, errorMsg, Resources.PACKET_NUM_TITLE,
                                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                }
                token.ThrowIfCancellationRequested();
            } while (isretry == DialogResult.Yes);
            if (isretry == DialogResult.No)
                return false;
            CurrentStep = ++CompletedStep;
            ProgressValue = (short)(CurrentStep * 100 / TotalStep);
            return true;
        }

        /// <summary>
        /// Queries packet 0x09. A non-empty reply updates displayUint and raises the display-unit
        /// flag through UnloadBuffer.
        /// </summary>
        private bool RequestTwinPumperHmiDisplayUnitPacket(CancellationToken token)
        {
            DialogResult isretry;
            do
            {
                isretry = DialogResult.OK;   // display unit
                bool ispreqsuccs = GetParameterPacket(0x09, 0x00, 0x00, 0xf0);
                if (!ispreqsuccs)
                {
                    // The packet number shown to the user is the one requested, 0x09.
                    var errorMsg = string.Format(requestErrorMsgBase + Resources.ERROR_RESTRY_CANCEL_MSG, 0x09);
                    isretry = XtraMessageBox.Show(UserLookAndFeel.Default, errorMsg, Resources.PACKET_NUM_TITLE,
                                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                }
                token.ThrowIfCancellationRequested();
            } while (isretry == DialogResult.Yes);
            if (isretry == DialogResult.No)
                return false;
            CurrentStep = ++CompletedStep;
            ProgressValue = (short)(CurrentStep * 100 / TotalStep);
            return true;
        }

        /// <summary>
        /// Queries all eight analog channels whatever their bits. The user can retry each failed
        /// channel until it succeeds or is declined, and declining ends the whole request with
        /// false.
        /// </summary>
        private bool RequestTwinPumperAnalogInPackets(CancellationToken token)
        {
            for (byte aioidx = 0; aioidx < TwinPumper.MaxTwinPumperAins; aioidx++)
            {
                DialogResult isretry;
                do
                {
                    isretry = DialogResult.OK;   // ain
                    bool ispreqsuccs = GetParameterPacket(0x0a, aioidx, 0x00, 0xf0);
                    if (!ispreqsuccs)
                    {
                        var errorMsg = string.Format(requestErrorMsgBase + Resources.ERROR_RESTRY_CANCEL_MSG, 0x0a);
                        isretry = XtraMessageBox.Show(UserLookAndFeel.Default, errorMsg, Resources.PACKET_NUM_TITLE,
                                                      MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    }
                    token.ThrowIfCancellationRequested();
                } while (isretry == DialogResult.Yes);
                if (isretry == DialogResult.No)
                    return false;
                CurrentStep = ++CompletedStep;
                ProgressValue = (short)(CurrentStep * 100 / TotalStep);
            }

            return true;
        }

        /// <summary>
        /// Queries all eight frequency channels in order with the same retry, cancellation and
        /// progress handling as the analog-input loop.
        /// </summary>
        private bool RequestTwinPumperFrequencyInPackets(CancellationToken token)
        {
            for (byte finidx = 0; finidx < TwinPumper.MaxTwinPumperFins; finidx++)
            {
                DialogResult isretry;
                do
                {
                    isretry = DialogResult.OK;   // fin
                    bool ispreqsuccs = GetParameterPacket(0x10, finidx, 0x00, 0xf0);
                    if (!ispreqsuccs)
                    {
                        var errorMsg = string.Format(requestErrorMsgBase + Resources.ERROR_RESTRY_CANCEL_MSG, 0x10);
                        isretry = XtraMessageBox.Show(UserLookAndFeel.Default, errorMsg, Resources.PACKET_NUM_TITLE,
                                                      MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    }
                    token.ThrowIfCancellationRequested();
                } while (isretry == DialogResult.Yes);
                if (isretry == DialogResult.No)
                    return false;
                CurrentStep = ++CompletedStep;
                ProgressValue = (short)(CurrentStep * 100 / TotalStep);
            }

            return true;
        }

        /// <summary>
        /// Queries PID packet 0x17 for loops 0 to 7. Each reply fills twinPumperPids and sets
        /// pidExists through UnloadBuffer.
        /// </summary>
        private bool RequestTwinPumperPidPackets(CancellationToken token)
        {
            for (byte pididx = 0; pididx < TwinPumper.MaxTwinPumperPids; pididx++)
            {
                DialogResult isretry;
                do
                {
                    isretry = DialogResult.OK;   // pid
                    bool ispreqsuccs = GetParameterPacket(0x17, pididx, 0x00, 0xf0);
                    if (!ispreqsuccs)
                    {
                        var errorMsg = string.Format(requestErrorMsgBase + Resources.ERROR_RESTRY_CANCEL_MSG, 0x17);
                        isretry = XtraMessageBox.Show(UserLookAndFeel.Default, errorMsg, Resources.PACKET_NUM_TITLE,
                                                      MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    }
                    token.ThrowIfCancellationRequested();
                } while (isretry == DialogResult.Yes);
                if (isretry == DialogResult.No)
                    return false;
                CurrentStep = ++CompletedStep;
                ProgressValue = (short)(CurrentStep * 100 / TotalStep);
            }

            return true;
        }

        private bool RequestTwinPumperDinPackets(CancellationToken token)
        {
            // DINs are packet 0x1a, channels 0 to 15.
            for (byte dioidx = 0; dioidx < TwinPumper.MaxTwinPumperDins; dioidx++)
            {
                DialogResult isretry;
                do
                {
                    isretry = DialogResult.OK;   // din
                    bool ispreqsuccs = GetParameterPacket(0x1a, dioidx, 0x00, 0xf0);
                    if (!ispreqsuccs)
                    {
                        var errorMsg = string.Format(requestErrorMsgBase + Resources.ERROR_RESTRY_CANCEL_MSG, 0x1a);
                        isretry = XtraMessageBox.Show(UserLookAndFeel.Default, errorMsg, Resources.PACKET_NUM_TITLE,
                                                      MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    }
                    token.ThrowIfCancellationRequested();
                } while (isretry == DialogResult.Yes);
                if (isretry == DialogResult.No)
                    return false;
                CurrentStep = ++CompletedStep;
                ProgressValue = (short)(CurrentStep * 100 / TotalStep);
            }

            return true;
        }

        /// <summary>
        /// Sends packet 0x09 only when a display-unit value is present. A failed send prompts with
        /// the load error message and the response-error title.
        /// </summary>
        private bool SendTwinPumperHmiDisplayUnitsPacket(CancellationToken token)
        {
            if (IsHmiDisplayUnitsExists)
            {
                DialogResult isretry;
                do
                {
                    isretry = DialogResult.OK;   // display unit
                    bool ispreqsuccs = SendParameterPacket(0x09, 0x00, 0x00, 0xf0);
                    if (!ispreqsuccs)
                    {
                        var errorMsg = string.Format(loadErrorMsgBase + Resources.ERROR_RESTRY_CANCEL_MSG, 0x09);
                        isretry = XtraMessageBox.Show(UserLookAndFeel.Default, errorMsg, Resources.RESPONSE_ERROR_TITLE,
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    }
                    token.ThrowIfCancellationRequested();
                } while (isretry == DialogResult.Yes);
                if (isretry == DialogResult.No)
                    return false;
            }
            // Reached whether or not the packet was sent, which matches the one step
            // GetFracfitUnitProgressStep always counts.
            CurrentStep = ++CompletedStep;
            ProgressValue = (short) (CurrentStep*100/TotalStep);
            return true;
        }

        /// <summary>
        /// Sends packet 0x0a only for analog channels whose exists bit is set, one progress step
        /// each, matching the steps counted for this group.
        /// </summary>
        private bool SendTwinPumperAnalogInPackets(CancellationToken token)
        {
            for (byte aioidx = 0; aioidx < TwinPumper.MaxTwinPumperAins; aioidx++)
            {
                var flag = (ulong)1 << (aioidx & 0x3f);
                if ((aioExists & flag) == 0)
                    continue;
                DialogResult isretry;
                do
                {
                    isretry = DialogResult.OK;   // ain
                    bool ispreqsuccs = SendParameterPacket(0x0a, aioidx, 0x00, 0xf0);
                    if (!ispreqsuccs)
                    {
                        var errorMsg = string.Format(loadErrorMsgBase + Resources.ERROR_RESTRY_CANCEL_MSG, 0x0a);
                        isretry = XtraMessageBox.Show(UserLookAndFeel.Default, errorMsg, Resources.RESPONSE_ERROR_TITLE,
                                                      MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    }
                    token.ThrowIfCancellationRequested();
                } while (isretry == DialogResult.Yes);
                if (isretry == DialogResult.No)
                    return false;
                CurrentStep = ++CompletedStep;
                ProgressValue = (short)(CurrentStep * 100 / TotalStep);
            }
            return true;
        }

        /// <summary>
        /// Sends packet 0x10 only for frequency channels marked in fioExists, with the same retry
        /// and progress handling.
        /// </summary>
        private bool SendTwinPumperFrequencyInPackets(CancellationToken token)
        {
            for (byte finidx = 0; finidx < TwinPumper.MaxTwinPumperFins; finidx++)
            {
                uint finflag = 0x00000001U << (finidx & 0x1f);
                if ((fioExists & finflag) == 0)
                    continue;
                DialogResult isretry;
                do
                {
                    isretry = DialogResult.OK;   // fin
                    bool ispreqsuccs = SendParameterPacket(0x10, finidx, 0x00, 0xf0);
                    if (!ispreqsuccs)
                    {
                        var errorMsg = string.Format(loadErrorMsgBase + Resources.ERROR_RESTRY_CANCEL_MSG, 0x10);
                        isretry = XtraMessageBox.Show(UserLookAndFeel.Default, errorMsg, Resources.RESPONSE_ERROR_TITLE,
                                                      MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    }
                    token.ThrowIfCancellationRequested();
                } while (isretry == DialogResult.Yes);
                if (isretry == DialogResult.No)
                    return false;
                CurrentStep = ++CompletedStep;
                ProgressValue = (short)(CurrentStep * 100 / TotalStep);
            }
            return true;
        }

        /// <summary>
        /// Sends PID packet 0x17 for each loop whose exists bit is set.
        /// </summary>
        private bool SendCasMixerPackets(CancellationToken token)
        {
            // Loop limit and bit test match the PID term in GetFracfitUnitProgressStep, so each
            // loop sent here adds exactly one counted step.
            for (byte pididx = 0; pididx < TwinPumper.MaxTwinPumperPids; pididx++)
            {
                uint pidflag = 0x00000001U << (pididx & 0x1f);
                if ((pidExists & pidflag) == 0)
                    continue;
                DialogResult isretry;
                do
                {
                    isretry = DialogResult.OK;   // pid
                    bool ispreqsuccs = SendParameterPacket(0x17, pididx, 0x00, 0xf0);
                    if (!ispreqsuccs)
                    {
                        var errorMsg = string.Format(loadErrorMsgBase + Resources.ERROR_RESTRY_CANCEL_MSG, 0x17);
                        isretry = XtraMessageBox.Show(UserLookAndFeel.Default, errorMsg, Resources.RESPONSE_ERROR_TITLE,
                                                      MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    }
                    token.ThrowIfCancellationRequested();
                } while (isretry == DialogResult.Yes);
                if (isretry == DialogResult.No)
                    return false;
                CurrentStep = ++CompletedStep;
                ProgressValue = (short)(CurrentStep * 100 / TotalStep);
            }
            return true;
        }

        /// <summary>
        /// Sends packet 0x1a for each marked digital input. This is the last group in
        /// SetStwParameters, so after a full run the counter equals TotalStep.
        /// </summary>
        private bool SendTwinPumperDioPackets(CancellationToken token)
        {
            for (byte dinidx = 0; dinidx < TwinPumper.MaxTwinPumperDins; dinidx++)
            {
                var flag = (ulong)1 << (dinidx & 0x3f);
                if ((dinExists & flag) == 0)
                    continue;
                DialogResult isretry;
                do
                {
                    isretry = DialogResult.OK;   // din
                    bool ispreqsuccs = SendParameterPacket(0x1a, dinidx, 0x00, 0xf0);
                    if (!ispreqsuccs)
                    {
                        var errorMsg = string.Format(loadErrorMsgBase + Resources.ERROR_RESTRY_CANCEL_MSG, 0x1a);
                        isretry = XtraMessageBox.Show(UserLookAndFeel.Default, errorMsg, Resources.RESPONSE_ERROR_TITLE,
                                                      MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    }
                    token.ThrowIfCancellationRequested();
                } while (isretry == DialogResult.Yes);
                if (isretry == DialogResult.No)
                    return false;
                CurrentStep = ++CompletedStep;
                ProgressValue = (short)(CurrentStep * 100 / TotalStep);
            }
            return true;
        }
    }
}
