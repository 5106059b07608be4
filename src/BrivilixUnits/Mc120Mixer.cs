/*
 * Keeps one MC-120W mixer's parameter set in memory and moves it between the controller and an XML
 * parameter file. Reads from the controller start at RequestStwParameters, which runs a chain of
 * Request methods; each calls GetParameterPacket, whose UnloadBuffer decodes the reply in
 * DataBufffer into a per-channel array and sets that channel's bit in a base-class bitmap.
 * SetStwParameters runs the Send methods, which skip channels whose bit is clear and call
 * SendParameterPacket, where LoadBuffer serializes the field back into DataBufffer.
 * SaveParameterFile writes the same bitmap-gated sections, and ReadParameterFile clears the
 * bitmaps and sets a bit for each node it finds, so the last read or file load decides what a
 * later send covers. Every step advances Stage against TotalStages for progress, and a
 * Retry/Cancel dialog lets the user repeat or abort any failed packet.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;
using System.Text;

using DevExpress.XtraEditors;

using ParameterLoadingUtility.Communications;
using ParameterLoadingUtility.Forms;

namespace ParameterLoadingUtility.BrivilixUnits
{
    /// <summary>
    /// Holds the mixer's parameters in fixed-size arrays indexed by channel number. Each array is
    /// paired with a base-class bitmap whose bit n says channel n holds real data, and those bits
    /// decide what is saved to file and what is sent to the controller.
    /// </summary>
    public class Mc120Mixer : AbstractFracUnit
    {
        /// <summary>
        /// Eight chemical slots. This is also the number of job stages, chemical names and flows,
        /// and the channel bound for the 0x0C, 0x0D, 0x0E and 0x11 packets.
        /// </summary>
        private const int MaxMixerChems = 8;
        /// <summary>
        /// Sixteen PID loops. This is also the length of each job stage's Loading array, which the
        /// constructor allocates and ReadMixerJobSetup fills slot by slot.
        /// </summary>
        private const int MaxMixerPids = 16;
        /// <summary>
        /// Forty digital inputs is more than 32, so the digital input bitmap is a ulong and its
        /// shifts are masked with 0x3F.
        /// </summary>
        private const int MaxMixerDins = 40;
        private const int MaxMixerDouts = 32;
        private const int MaxMixerFins = 16;
        private const int MaxMixerAouts = 16;
        /// <summary>
        /// Thirty-six analog inputs also need the 64-bit bitmap. Outputs, frequency inputs, PIDs
        /// and chemicals all fit a uint map masked with 0x1F.
        /// </summary>
        private const int MaxMixerAins = 36;
        /// <summary>
        /// Display devices have no bitmap. All 28 are always saved, and every device node present
        /// in a file is read back.
        /// </summary>
        private const int MaxMixerDevices = 28;

        /// <summary>
        /// Packet 0x3F reaches the protected buffers: chnum picks the buffer and elenum the offset
        /// in it. Buffer 0 holds the task switching trace. Max control commands share the chem
        /// buffer. Chemical packets are numbered from ProtOfsetMixerChemical + 1.
        /// </summary>
        private const byte ProtBuffChem = 0x01;
        /// <summary>
        /// Paddle setpoint block. It carries one short, read into and written from
        /// mixPaddleSetpoint.
        /// </summary>
        private const byte ProtBuffPaddleSetpoint = 0x02;
        /// <summary>
        /// Alarm block. It carries one Alarm record, kept in MixerAlarmLimits[0] and flagged by bit
        /// 0 of the alarm bitmap.
        /// </summary>
        private const byte ProtBuffMixAlarm = 0x03;
        /// <summary>
        /// Same block number as the chemical buffer, so LoadBuffer and UnloadBuffer handle both
        /// names through the single ProtBuffChem case.
        /// </summary>
        private const byte ProtBuffMixMaxCmd = ProtBuffChem;
        /// <summary>
        /// Adding 1, 2 and 3 gives 0x0C, 0x0D and 0x0E: the job stage, chemical name and chemical
        /// settings packets whose empty replies GetParameterPacket accepts as success.
        /// </summary>
        private const byte ProtOfsetMixerChemical = 0x0B;

        /// <summary>
        /// Decoded from block ProtBuffChem of packet 0x3F, or taken from the file's maxCtrlCmd
        /// node. Only MaxPaddleCmd is saved to and read from the file.
        /// </summary>
        private MaxPlus1CtrlCmds maxCtrlCommands;
        /// <summary>
        /// Set once the controller replies with the max control block or the file has a maxCtrlCmd
        /// node. ClearBitmapsAndFlags resets it. It gates both SaveMixerMaxCtrlCmds and
        /// SendMixerMaxCtrlCmds.
        /// </summary>
        private bool maxCtrlCmdsAvailable;

        /// <summary>
        /// Each table supplies the name attribute of a saved channel element, indexed by the same
        /// channel number as the data arrays.
        /// </summary>
        private readonly string[] ainDescriptions;
        private readonly string[] aoutDescriptions;
        private readonly string[] finDescriptions;
        private readonly string[] dinDescriptions;
        private readonly string[] doutDescriptions;
        private readonly string[] pidDescriptions;
        /// <summary>
        /// Unit attribute for saved PID setpoints. Only indexes 12 to 15 are ever saved, and of
        /// those only index 12 has a non-empty unit.
        /// </summary>
        private readonly string[] pidSetpointUnits;
        private readonly string[] displayDevicesDescriptions;

        /// <summary>
        /// Eight job stages. UnloadBuffer and LoadBuffer move them two at a time per 0x0C packet,
        /// and the file always stores all eight.
        /// </summary>
        private readonly AccStageVersion2[] jobStages;
        /// <summary>
        /// Digital inputs and outputs share the DioVersion2 layout. Inputs keep state and debounce
        /// count in the file; outputs keep only the debounce count.
        /// </summary>
        private readonly DioVersion2[] mixerDins;
        private readonly DioVersion2[] mixerDouts;
        /// <summary>
        /// One record per PID loop, marshalled whole in packet 0x06. The file keeps gains,
        /// feed-forward and, for loops 12 and up, the setpoint.
        /// </summary>
        private readonly PidVersion3[] mixerPids;
        /// <summary>
        /// Per-device display settings. Only precisionChem is saved and read, and no packet in this
        /// class requests or sends these records.
        /// </summary>
        private readonly CanDeviceInfo[] mixerDevices;

        /// <summary>
        /// Prefixes for the retry dialogs: the first for failed reads from the controller, the
        /// second for failed writes to it.
        /// </summary>
        private readonly string requestErrorMsgBase;
        private readonly string loadErrorMsgBase;

        /// <summary>
        /// HMI display units, filled whole from packet 0x01 or field by field from the file.
        /// HmiDisplayUnitsAvailable says whether it holds real data.
        /// </summary>
        private HmiDisplayUnits mixerDisplayUints;

        /// <summary>
        /// Saved to and read from the file only. No packet in this class fills or sends this field.
        /// </summary>
        private short resetTotalsFlag;
        /// <summary>
        /// Filled from block ProtBuffPaddleSetpoint of packet 0x3F or from the file, and sent back
        /// through the same block.
        /// </summary>
        private short mixPaddleSetpoint;
        /// <summary>
        /// Like resetTotalsFlag, this value is saved and read but never exchanged with the
        /// controller here.
        /// </summary>
        private short fanSetpoint;

        #region Joins
        // These join this file's names to the base members in AbstractFracUnit.
        private int Stage { get { return PacketsFinished; } set { PacketsFinished = value; } }
        /// <summary>
        /// Divisor for the progress fraction. Each top-level operation sets it to its step count
        /// before the first step.
        /// </summary>
        private int TotalStages { get { return PacketsTotal; } set { PacketsTotal = value; } }
        /// <summary>
        /// Write-only. It takes a percentage and reports it times 100, so 50 percent becomes
        /// ReportProgress(5000) and 100 percent becomes 10000.
        /// </summary>
        private int ProgressPercentage { set { ReportProgress((short)(value * 100)); } }
        private byte[] MsgBuffer { get { return DataBufffer; } set { DataBufffer = value; } }
        /// <summary>
        /// Same AnalogIns array the base class owns. Indexes 0 to 35 match ainDescriptions and the
        /// bits of MixerAinMap.
        /// </summary>
        private Aio[] MixerAinInfos { get { return AnalogIns; } set { AnalogIns = value; } }
        private Aio[] MixerAoutInfos { get { return AnalogOuts; } set { AnalogOuts = value; } }
        /// <summary>
        /// A second name for the same AnalogOuts array as MixerAoutInfos. SaveMixerAnalogOutSetting
        /// reads through both.
        /// </summary>
        private Aio[] aoutputs_ { get { return AnalogOuts; } set { AnalogOuts = value; } }
        private Fio[] MixerFinInfos { get { return FrequencyIns; } set { FrequencyIns = value; } }
        /// <summary>
        /// Only element 0 is used by this class. It pairs with bit 0 of MixerAlarmMap.
        /// </summary>
        private Alarm[] MixerAlarmLimits { get { return Alarms; } set { Alarms = value; } }
        /// <summary>
        /// One byte array per chemical holding its name as UTF-16. Replies fill a 34-byte buffer;
        /// file loads give exactly the encoded length.
        /// </summary>
        private byte[][] ChemicalNameBytes { get { return ChemicalNames; } set { ChemicalNames = value; } }
        /// <summary>
        /// One ushort per chemical. The 0x11 packet carries all eight back to back, two bytes each.
        /// </summary>
        private ushort[] ChemicalFlows { get { return MaxChemicalCommand; } set { MaxChemicalCommand = value; } }
        private uint AvailableChemicals { get { return BitmapChimicals; } set { BitmapChimicals = value; } }
        /// <summary>
        /// A ulong because analog inputs reach index 35. Bit n is set when input n has data from a
        /// reply or the file.
        /// </summary>
        private ulong MixerAinMap { get { return BitmapAnalogIns; } set { BitmapAnalogIns = value; } }
        private ulong MixerDinMap { get { return BitmapDigitalIns; } set { BitmapDigitalIns = value; } }
        private uint MixerAoutMap { get { return BitmapAnalogOuts; } set { BitmapAnalogOuts = value; } }
        private uint MixerFinMap { get { return BitmapFrequencyIn; } set { BitmapFrequencyIn = value; } }
        private uint MixerDoutMap { get { return BitmapDigitalOuts; } set { BitmapDigitalOuts = value; } }
        private uint MixerPidMap { get { return BitmapPids; } set { BitmapPids = value; } }
        /// <summary>
        /// Only bit 0 is ever tested or set by this class.
        /// </summary>
        private uint MixerAlarmMap { get { return BitmapAlarms; } set { BitmapAlarms = value; } }
        /// <summary>
        /// Set by a 0x01 reply or by an hmiDisplayUnits node in the file. It gates both saving and
        /// sending the units.
        /// </summary>
        private bool HmiDisplayUnitsAvailable { get { return DisplayUnitsAvailable; } set { DisplayUnitsAvailable = value; } }
        private string parameterFilePath { get { return XmlFileName; } set { XmlFileName = value; } }
        /// <summary>
        /// Goes straight to GetParameterPacket, so the Request methods' retry loops see its success
        /// or failure directly.
        /// </summary>
        private bool RequestParameterPacket(byte pknum, byte chnum, byte elenum, byte addr) { return GetParameterPacket(pknum, chnum, elenum, addr); }
        #endregion

        /// <summary>
        /// Builds the fixed description tables and per-channel arrays. unitType is stored as the
        /// type written into saved files, and UnitTypeName is fixed to this model.
        /// </summary>
        public Mc120Mixer(MainForm context, ushort unitType, SynchronizationContext uicontext)
            : base(context, uicontext)
        {
            // C# requires an array initializer to have exactly the stated number of elements, so
            // each table below must keep one entry per channel of its Max constant.
            pidSetpointUnits = new string[MaxMixerPids]
            {
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "MPa",
                "",
                "",
                ""
            };

            // Index n labels analog input n in the saved file. Index 35 is the last input covered
            // by the 36-bit range.
            ainDescriptions = new string[MaxMixerAins]
            {
                "Dry Wt.",
                "Vibrator Ampt.",
                "CC #0 Lvl.",
                "CC #1 Lvl.",
                "CC #2 Lvl.",
                "CC #3 Lvl.",
                "CC #4 Lvl.",
                "CC #5 Lvl.",
                "CC #6 Lvl.",
                "CC #7 Lvl.",
                "Bucket #0 Lvl.",
                "Bucket #1 Lvl.",
                "Bucket #2 Lvl.",
                "PIC #0 P1.",
                "PIC #1 P1.",
                "PIC #2 P1.",
                "PIC #3 P1.",
                "Mix Paddle",
                "Hyd Fan",
                "Mix Paddle 2",
                "Hyd Fan 2",
                "Suction P2.",
                "Discharge P2.",
                "Wing Tank P2.",
                "Acid Tank P2.",
                "Fresh Wtr P2.",
                "Surface Wtr P2.",
                "BCU #0 P1.",
                "BCU #1 P1.",
                "BCU #2 P1.",
                "BCU #3 P1.",
                "BCU #4 P1.",
                "BCU #5 P1.",
                "BCU #6 P1.",
                "BCU #7 P1.",
                "Unused"
            };
            aoutDescriptions = new string[MaxMixerAouts]
            {
                "Mix C Speed",
                "Vibrator Ampt.",
                "PIC #0 C1.",
                "PIC #1 C1.",
                "PIC #2 C1.",
                "PIC #3 C1.",
                "Mix Paddle",
                "Hyd Fan",
                "MD0 P1",
                "IDensity",
                "Unused",
                "Unused",
                "Unused",
                "Unused",
                "Unused",
                "Unused"
            };
            finDescriptions = new string[MaxMixerFins]
            {
                "CC #0 Out Pac",
                "CC #1 Out Pac",
                "CC #2 Out Pac",
                "CC #3 Out Pac",
                "CC #4 Out Pac",
                "CC #5 Out Pac",
                "CC #6 Out Pac",
                "CC #7 Out Pac",
                "Unused",
                "Unused",
                "Unused",
                "Unused",
                "Unused",
                "Unused",
                "Unused",
                "Unused"
            };
            // Index n labels digital input n. Indexes 10 to 39 carry generic IO channel labels.
            dinDescriptions = new string[MaxMixerDins]
            {
                "Swtich PB3-8",
                "Swtich PB3-A3",
                "Swtich PB3-A2",
                "Swtich PB3-A1",
                "Swtich PB3-D1",
                "Swtich PB3-G1",
                "Swtich RPM Dir",
                "Flowswtich L#1",
                "Flowswtich L#2",
                "Unused",
                "IO IN CH01",
                "IO IN CH02",
                "IO IN CH03",
                "IO IN CH04",
                "IO IN CH05",
                "IO IN CH06",
                "IO IN CH07",
                "IO IN CH08",
                "IO IN CH09",
                "IO IN CH10",
                "IO IN CH11",
                "IO IN CH12",
                "IO IN CH13",
                "IO IN CH14",
                "IO IN CH15",
                "IO IN CH16",
                "IO IN CH17",
                "IO IN CH18",
                "IO IN CH19",
                "IO IN CH20",
                "IO IN CH21",
                "IO IN CH22",
                "IO IN CH23",
                "IO IN CH24",
                "IO IN CH25",
                "IO IN CH26",
                "IO IN CH27",
                "IO IN CH28",
                "IO IN CH29",
                "IO IN CH30"
            };
            // Index n labels digital output n, in the same order as the bits of the output map.
            doutDescriptions = new string[MaxMixerDouts]
            {
                "Green Light L3",
                "Amber Light L3",
                "Red Light L3",
                "Hydraulic Valve",
                "Jet Valve",
                "Dry Add Valve",
                "Ch A Cleanout",
                "Ch B Cleanout",
                "Internal Horn",
                "Active Faults1",
                "Active Faults2",
                "Unused",
                "Unused",
                "Unused",
                "Unused",
                "Unused",
                "Unused",
                "Unused",
                "Unused",
                "Unused",
                "SC PRV Open",
                "SC PRV Close",
                "SC Cut in",
                "SC Cut out",
                "SC Valve Open",
                "SC Valve Close",
                "Plug Valve Open",
                "Plug Vavle Close",
                "Unused",
                "Unused",
                "Unused",
                "Unused"
            };
            // Sixteen PID labels. Index 12 pairs with the MPa setpoint unit above.
            pidDescriptions = new string[MaxMixerPids]
            {
                "PIC Absent Pro",
                "PIC Contonous Pro",
                "PIC Volume Pro",
                "Absent P1",
                "Contonous P1",
                "Volume P1",
                "P1 High Limit1",
                "P1 High Limit2",
                "Suction Limit",
                "Suction Deviation",
                "Discharge Limit",
                "Discharge Deviation",
                "Every Pump Press",
                "Delta Limit",
                "Delta Deviation",
                "Unused"
            };

            // Twenty-eight device labels, one per mixerDevices entry. They are written through the
            // DisplayDevicesDescriptions property.
            displayDevicesDescriptions = new string[MaxMixerDevices]
            {
                "CCU #0",
                "CCU #1",
                "CCU #2",
                "CCU #3",
                "CCU #4",
                "CCU #5",
                "CCU #6",
                "CCU #7",
                "BCU #0",
                "BCU #1",
                "BCU #2",
                "BCU #3",
                "BCU #4",
                "BCU #5",
                "BCU #6",
                "BCU #7",
                "PIC #0",
                "PIC #1",
                "PIC #2",
                "PIC #3",
                "Rack #0",
                "Rack #1",
                "Mix Hyd #0",
                "Mix Hyd #1",
                "Liq BCU",
                "ReWater BCU",
                "TopWater BCU",
                "H2O2 BCU"
            };

            // The unit's own type, written to the saved file. UnitTypesMatch checks the type
            // read back from a file.
            UnitTypeIdSaved = unitType;

            // Each of the eight stages gets a 16-entry Loading array here, before any file or
            // controller data arrives. ReadMixerJobSetup writes into these arrays by index.
            jobStages = new AccStageVersion2[MaxMixerChems];
            for (int pos = 0; pos < MaxMixerChems; ++pos)
            {
                jobStages[pos].Loading = new float[MaxMixerPids];
            }

            // These arrays start zeroed. Their bitmaps stay clear until a reply or a file node
            // fills an entry.
            mixerPids = new PidVersion3[MaxMixerPids];
            mixerDins = new DioVersion2[MaxMixerDins];
            mixerDouts = new DioVersion2[MaxMixerDouts];

            mixerDevices = new CanDeviceInfo[MaxMixerDevices];

            // Combined with a topic such as "analog in No. {0} settings." to form the retry dialog
            // text.
            requestErrorMsgBase = "Error requesting mixer ";
            loadErrorMsgBase = "Error loading mixer ";

            UnitTypeName = "MC-120W";
        }

        #region Save Parameters
        /// <summary>
        /// Writes the element only when the units are known, because the reader treats the node's
        /// presence as "available".
        /// </summary>
        private void SaveMixerHmiDisplayUnits(XmlWriter writer)
        {
            // Each child carries one short as inner text. The name attribute is a fixed label that
            // ReadMixerHmiDisplayUnits does not read back, since it uses only InnerText.
            if (HmiDisplayUnitsAvailable)
            {
                writer.WriteStartElement("hmiDisplayUnits");
                writer.WriteStartElement("suctionDischarge");
                writer.WriteAttributeString("name", "kPa");
                // Invariant culture keeps the integer free of culture-specific formatting.
                writer.WriteString(mixerDisplayUints.SuctionDischarge.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
                writer.WriteStartElement("pressure");
                writer.WriteAttributeString("name", "psi");
                writer.WriteString(mixerDisplayUints.Pressure.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
                writer.WriteStartElement("liquidChemical");
                writer.WriteAttributeString("name", "mL/s");
                writer.WriteString(mixerDisplayUints.LiquidChemical.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
                writer.WriteStartElement("dryChemical");
                writer.WriteAttributeString("name", "kg/m3");
                writer.WriteString(mixerDisplayUints.DryChemical.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
                writer.WriteStartElement("viscosityOrProppant");
                writer.WriteAttributeString("name", "ppg");
                writer.WriteString(mixerDisplayUints.ViscosityOrProppant.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
                // Written under the Mc120Mds element name. The reader loads it into
                // DensityOrMc120Mds.
                writer.WriteStartElement("Mc120Mds");
                writer.WriteAttributeString("name", "None");
                writer.WriteString(mixerDisplayUints.DensityOrMc120Mds.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
                // Closes hmiDisplayUnits. All six children are written together, so a file saved
                // here gives every unit field a value on read.
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes only analog inputs whose bitmap bit is set. On read, a missing element leaves its
        /// bit clear, so that channel is not sent later.
        /// </summary>
        private void SaveMixerAnalogInSetting(XmlWriter writer)
        {
            writer.WriteStartElement("analogininfo");
            for (int i = 0; i < MaxMixerAins; ++i)
            {
                // i & 0x3F keeps the shift in 0 to 63; with i below 36 it equals i. For example, i
                // = 35 tests bit 35.
                if ((MixerAinMap & ((ulong)1 << (i & 0x3F))) == 0) continue;

                // The element name is "aininfo0" plus the one-based index, so channel 0 is
                // aininfo01 and channel 11 is aininfo012. ReadMixerAnalogInSetting builds the same
                // names.
                writer.WriteStartElement("aininfo0" + (i + 1).ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("name", ainDescriptions[i]);

                writer.WriteElementString("AioStatus", MixerAinInfos[i].AioStatus.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("AvgCounts", MixerAinInfos[i].AvgCounts.ToString(CultureInfo.InvariantCulture));
                // E16 prints 17 significant digits in exponent form, enough for a float to parse
                // back to the same value.
                writer.WriteElementString("Coefficient0", MixerAinInfos[i].Coefficient0.ToString("E16"));
                writer.WriteElementString("Coefficient1", MixerAinInfos[i].Coefficient1.ToString("E16"));
                writer.WriteElementString("Coefficient2", MixerAinInfos[i].Coefficient2.ToString("E16"));
                writer.WriteElementString("Coefficient3", MixerAinInfos[i].Coefficient3.ToString("E16"));
                writer.WriteElementString("HighLimit", MixerAinInfos[i].HighLimit.ToString("E16"));
                writer.WriteElementString("LowLimit", MixerAinInfos[i].LowLimit.ToString("E16"));
                writer.WriteElementString("MaximumInEngUnit", MixerAinInfos[i].MaximumInEngUnit.ToString("E16"));
                writer.WriteElementString("MinimumInEngUnit", MixerAinInfos[i].MinimumInEngUnit.ToString("E16"));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Same shape as the analog input section, but masked to 32 bits because outputs fit a uint
        /// map.
        /// </summary>
        private void SaveMixerAnalogOutSetting(XmlWriter writer)
        {
            writer.WriteStartElement("analogoutinfo");
            for (int i = 0; i < MaxMixerAouts; ++i)
            {
                if ((MixerAoutMap & ((uint)1 << (i & 0x1F))) == 0) continue;

                writer.WriteStartElement("aoutinfo0" + (i + 1).ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("name", aoutDescriptions[i]);

                writer.WriteElementString("AioStatus", MixerAoutInfos[i].AioStatus.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("AvgCounts", MixerAoutInfos[i].AvgCounts.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("Coefficient0", MixerAoutInfos[i].Coefficient0.ToString("E16"));
                // Coefficient1 is written with explicit start and end calls instead of
                // WriteElementString; the resulting element is the same.
                writer.WriteStartElement("Coefficient1");
                writer.WriteString(MixerAoutInfos[i].Coefficient1.ToString("E16"));
                writer.WriteEndElement();
                writer.WriteStartElement("Coefficient2");
                if (!aoutDescriptions[i].Contains("Unused"))
                    writer.WriteAttributeString("name", "Unused");
                writer.WriteString(MixerAoutInfos[i].Coefficient2.ToString("E16"));
                writer.WriteEndElement();
                writer.WriteStartElement("Coefficient3");
                if (!aoutDescriptions[i].Contains("Unused"))
                    writer.WriteAttributeString("name", "Unused");
                writer.WriteString(MixerAoutInfos[i].Coefficient3.ToString("E16"));
                writer.WriteEndElement();
                writer.WriteElementString("HighLimit", MixerAoutInfos[i].HighLimit.ToString("E16"));
                writer.WriteElementString("LowLimit", MixerAoutInfos[i].LowLimit.ToString("E16"));
                // Max and min are read through aoutputs_, which is the same AnalogOuts array as
                // MixerAoutInfos.
                writer.WriteElementString("MaximumInEngUnit", aoutputs_[i].MaximumInEngUnit.ToString("E16"));
                writer.WriteElementString("MinimumInEngUnit", aoutputs_[i].MinimumInEngUnit.ToString("E16"));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        /// <summary>
        /// Saves frequency inputs. Status and count are stored under the AioStatus and AvgCounts
        /// tags the analog sections use, and the reader looks for those same tags.
        /// </summary>
        private void SaveMixerFrequencyInSetting(XmlWriter writer)
        {
            writer.WriteStartElement("frequencyininfo");
            for (int i = 0; i < MaxMixerFins; ++i)
            {
                if ((MixerFinMap & ((uint)1 << (i & 0x1F))) == 0) continue;

                writer.WriteStartElement("fininfo0" + (i + 1).ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("name", finDescriptions[i]);

                writer.WriteElementString("AioStatus", MixerFinInfos[i].FioStatus.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("AvgCounts", MixerFinInfos[i].AverageCounts.ToString(CultureInfo.InvariantCulture));
                // On read, a missing KFactor resets to 0 instead of keeping the old value; it is
                // the only field in this section that does.
                writer.WriteElementString("KFactor", MixerFinInfos[i].KFactor.ToString("E16"));
                writer.WriteElementString("HighLimit", MixerFinInfos[i].HighLimit.ToString("E16"));
                writer.WriteElementString("LowLimit", MixerFinInfos[i].LowLimit.ToString("E16"));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Saves each mapped digital input's state and debounce count. The count is stored under
        /// AvgCounts, the tag the reader expects.
        /// </summary>
        private void SaveMixerDigitalInSetting(XmlWriter writer)
        {
            writer.WriteStartElement("digitalinfo");
            for (int i = 0; i < MaxMixerDins; ++i)
            {
                // Digital inputs reach index 39, so this test uses the ulong bitmap and a 0x3F
                // mask.
                if ((MixerDinMap & ((ulong)1 << (i & 0x3F))) == 0) continue;

                writer.WriteStartElement("dinfo0" + (i + 1).ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("name", dinDescriptions[i]);

                writer.WriteElementString("currentStatus", mixerDins[i].DioState.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("AvgCounts", mixerDins[i].DebounceCount.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Outputs carry only their debounce count. Element names use the "doutfo0" prefix, which
        /// ReadMixerDigitalOutSetting matches.
        /// </summary>
        private void SaveMixerDigitalOutSetting(XmlWriter writer)
        {
            writer.WriteStartElement("digitaloutinfo");
            for (int i = 0; i < MaxMixerDouts; ++i)
            {
                if ((MixerDoutMap & ((uint)1 << (i & 0x1F))) == 0) continue;

                string name = "doutfo0" + (i + 1).ToString(CultureInfo.InvariantCulture);
                writer.WriteStartElement(name);
                writer.WriteAttributeString("name", doutDescriptions[i]);

                writer.WriteElementString("AvgCounts", mixerDouts[i].DebounceCount.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Saves feed-forward and gains for each mapped PID loop.
        /// </summary>
        private void SaveMixerPidParameters(XmlWriter writer)
        {
            writer.WriteStartElement("pidinfo");
            for (int i = 0; i < MaxMixerPids; ++i)
            {
                if ((MixerPidMap & ((uint)1 << (i & 0x1F))) == 0) continue;

                writer.WriteStartElement("pidinfo0" + (i + 1).ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("name", pidDescriptions[i]);

                writer.WriteElementString("feedForward", mixerPids[i].FeedForward.ToString("E16"));
                writer.WriteElementString("Kp", mixerPids[i].Kp.ToString("E16"));
                writer.WriteElementString("Ki", mixerPids[i].Ki.ToString("E16"));
                writer.WriteElementString("Kd", mixerPids[i].Kd.ToString("E16"));
                // Only loops 12 to 15 save a setpoint, and ReadMixerPidParameters reads one only
                // for the same range. Lower loops keep whatever setpoint is in memory.
                if (i >= 12)
                {
                    writer.WriteStartElement("setpoint");
                    // pidSetpointUnits gives "MPa" for loop 12 and an empty unit for loops 13 to
                    // 15.
                    writer.WriteAttributeString("unit", pidSetpointUnits[i]);
                    writer.WriteString(mixerPids[i].Setpoint.ToString("E16"));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Saves each chemical whose bit is set in AvailableChemicals, combining its name bytes,
        /// Chemical record and flow.
        /// </summary>
        private void SaveMixerChemicalSetting(XmlWriter writer)
        {
            writer.WriteStartElement("chemicalsettinginfo");
            for (int i = 0; i < MaxMixerChems; ++i)
            {
                if ((AvailableChemicals & ((uint)1 << (i & 0x1F))) == 0) continue;

                writer.WriteStartElement("chemicalsettinginfo0" + (i + 1).ToString(CultureInfo.InvariantCulture));
                // Names are UTF-16 bytes, and trailing NULs from a fixed 34-byte buffer are
                // trimmed. Example: bytes for "AB" followed by 30 zero bytes decode to "AB" plus
                // 15 NULs, which trim to "AB".
                string name = Encoding.Unicode.GetString(ChemicalNameBytes[i]).TrimEnd('\0');
                writer.WriteElementString("Name", name);
                writer.WriteStartElement("ChemicalType");
                writer.WriteAttributeString("unit", "None");
                writer.WriteString(Chemicals[i].Type.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
                writer.WriteElementString("BulkDensity", Chemicals[i].BulkDensity.ToString("E16"));
                writer.WriteElementString("DeliverFactor", Chemicals[i].DeliverFactor.ToString("E16"));
                writer.WriteElementString("LbsPerRevolution", Chemicals[i].LbsPerRevolution.ToString("E16"));
                // FlowRate is this chemical's entry in ChemicalFlows, the array packet 0x11
                // carries.
                writer.WriteElementString("FlowRate", ChemicalFlows[i].ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes all eight jobs regardless of any bitmap, each with its wet volume and the first
        /// eight Loading slots.
        /// </summary>
        private void SaveMixerJobSetup(XmlWriter writer)
        {
            writer.WriteStartElement("MixerJobInfo");
            for (int job = 0; job < MaxMixerChems; ++job)
            {
                string name = "Job" + (job + 1).ToString(CultureInfo.InvariantCulture);
                writer.WriteStartElement(name);
                writer.WriteStartElement("wetVolume");
                writer.WriteAttributeString("unit", "m3");
                writer.WriteString(jobStages[job].Volume.ToString("E16"));
                writer.WriteEndElement();
                // slot1 to slot8 hold Loading[0] to Loading[7]. The reader loops over 16 slots, so
                // slot9 to slot16 are absent in this file and read as 0.
                writer.WriteElementString("slot1", jobStages[job].Loading[0].ToString("E16"));
                writer.WriteElementString("slot2", jobStages[job].Loading[1].ToString("E16"));
                writer.WriteElementString("slot3", jobStages[job].Loading[2].ToString("E16"));
                writer.WriteElementString("slot4", jobStages[job].Loading[3].ToString("E16"));
                writer.WriteElementString("slot5", jobStages[job].Loading[4].ToString("E16"));
                writer.WriteElementString("slot6", jobStages[job].Loading[5].ToString("E16"));
                writer.WriteElementString("slot7", jobStages[job].Loading[6].ToString("E16"));
                writer.WriteElementString("slot8", jobStages[job].Loading[7].ToString("E16"));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Always written, so the flag survives a save and load. On read, a missing node becomes 0.
        /// </summary>
        private void SaveMixerResetTotalFlag(XmlWriter writer)
        {
            writer.WriteStartElement("resetMixerTotalFlag");
            writer.WriteAttributeString("name", "1:reset set;0:reset unset");
            writer.WriteString(resetTotalsFlag.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
        /// <summary>
        /// Written as a bare integer with no attributes. The reader parses it with short.Parse.
        /// </summary>
        private void SaveMixerFanSetpoint(XmlWriter writer)
        {
            writer.WriteStartElement("fanOutputSetpoint");
            writer.WriteString(fanSetpoint.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
        /// <summary>
        /// The RPM unit attribute is a label only; the reader parses just the inner text.
        /// </summary>
        private void SaveMixerPaddleSetpoint(XmlWriter writer)
        {
            writer.WriteStartElement("mixPaddleSetpoint");
            writer.WriteAttributeString("unit", "RPM");
            writer.WriteString(mixPaddleSetpoint.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>
        /// The wrapper element is always written, but its limits only when bit 0 of the alarm map
        /// is set. ReadMixerAlarmSetting sets that bit whenever the wrapper exists and reads any
        /// missing limit as 0.
        /// </summary>
        private void SaveMixerAlarmSetting(XmlWriter writer)
        {
            writer.WriteStartElement("mixerAlarmLimitSetup");
            if ((MixerAlarmMap & 0x01) != 0)
            {
                // "R" formats a float so that it parses back to the same value.
                writer.WriteElementString("HighLimit", MixerAlarmLimits[0].HighLimit.ToString("R"));
                writer.WriteElementString("LowLimit", MixerAlarmLimits[0].LowLimit.ToString("R"));
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Skipped entirely when no max control block is held. On read, the presence of this node
        /// is what sets maxCtrlCmdsAvailable.
        /// </summary>
        private void SaveMixerMaxCtrlCmds(XmlWriter writer)
        {
            if(!maxCtrlCmdsAvailable)
            {
                return;
            }

            writer.WriteStartElement("maxCtrlCmd");
            writer.WriteStartElement("paddleCmd");
            writer.WriteString(maxCtrlCommands.MaxPaddleCmd.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes all 28 devices unconditionally. The name comes through the virtual
        /// DisplayDevicesDescriptions property, so a subclass override changes these names, while
        /// the other sections read their fields directly.
        /// </summary>
        private void SaveMixerDisplayDevicesSetting(XmlWriter writer)
        {
            writer.WriteStartElement("HmiDisplayDevices");
            for (int i = 0; i < MaxMixerDevices; ++i)
            {
                string name = "displayDeviceInfo0" + (i + 1).ToString(CultureInfo.InvariantCulture);
                writer.WriteStartElement(name);
                writer.WriteAttributeString("name", DisplayDevicesDescriptions[i]);
                writer.WriteElementString("chemPrecision", mixerDevices[i].precisionChem.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion

        #region Read Parameters
        /// <summary>
        /// The presence of hmiDisplayUnits marks the units available. Each child found overwrites
        /// its field, and each missing child keeps the previous value.
        /// </summary>
        private void ReadMixerHmiDisplayUnits(XmlDocument paraDoc)
        {
            XmlNode serverNode = paraDoc.SelectSingleNode("/BriviLixParameters/hmiDisplayUnits");
            if (serverNode != null)
            {
                HmiDisplayUnitsAvailable = true;
                XmlNode xmlNode = paraDoc.SelectSingleNode("/BriviLixParameters/hmiDisplayUnits/suctionDischarge");
                // short.Parse throws on malformed text. ReadParameterFile catches that and returns
                // false, with earlier sections already loaded.
                mixerDisplayUints.SuctionDischarge = (xmlNode != null) ? short.Parse(xmlNode.InnerText) : mixerDisplayUints.SuctionDischarge;
                xmlNode = paraDoc.SelectSingleNode("/BriviLixParameters/hmiDisplayUnits/Mc120Mds");
                mixerDisplayUints.DensityOrMc120Mds = (xmlNode != null) ? short.Parse(xmlNode.InnerText) : mixerDisplayUints.DensityOrMc120Mds;
                xmlNode = paraDoc.SelectSingleNode("/BriviLixParameters/hmiDisplayUnits/pressure");
                mixerDisplayUints.Pressure = (xmlNode != null) ? short.Parse(xmlNode.InnerText) : mixerDisplayUints.Pressure;
                xmlNode = paraDoc.SelectSingleNode("/BriviLixParameters/hmiDisplayUnits/liquidChemical");
                mixerDisplayUints.LiquidChemical = (xmlNode != null) ? short.Parse(xmlNode.InnerText) : mixerDisplayUints.LiquidChemical;
                xmlNode = paraDoc.SelectSingleNode("/BriviLixParameters/hmiDisplayUnits/dryChemical");
                mixerDisplayUints.DryChemical = (xmlNode != null) ? short.Parse(xmlNode.InnerText) : mixerDisplayUints.DryChemical;
                xmlNode = paraDoc.SelectSingleNode("/BriviLixParameters/hmiDisplayUnits/viscosityOrProppant");
                mixerDisplayUints.ViscosityOrProppant = (xmlNode != null) ? short.Parse(xmlNode.InnerText) : mixerDisplayUints.ViscosityOrProppant;
                xmlNode = paraDoc.SelectSingleNode("/BriviLixParameters/hmiDisplayUnits/Mc120Mds");
                mixerDisplayUints.DensityOrMc120Mds = (xmlNode != null) ? short.Parse(xmlNode.InnerText) : mixerDisplayUints.DensityOrMc120Mds;
            }
        }

        /// <summary>
        /// For each input node present, this sets the bitmap bit and then loads each child that
        /// exists. Absent channels keep their data and a clear bit, because ClearBitmapsAndFlags
        /// ran first.
        /// </summary>
        private void ReadMixerAnalogInSetting(XmlDocument paraDoc)
        {
            for (byte pos = 0; pos < (byte)MaxMixerAins; ++pos)
            {
                // The path uses the same "aininfo0" plus one-based index rule as
                // SaveMixerAnalogInSetting.
                string nodeStr = "/BriviLixParameters/analogininfo/aininfo0" + (pos + 1).ToString(CultureInfo.InvariantCulture);
                XmlNode serverNode = paraDoc.SelectSingleNode(nodeStr);
                if (serverNode != null)
                {
                    // The bit is set before any child is parsed, so a parse failure further down
                    // still leaves this channel marked.
                    MixerAinMap = MixerAinMap | (ulong)((ulong)1 << (pos & 0x3f));

                    string addNode = nodeStr + "/AioStatus";
                    XmlNode xmlNode = paraDoc.SelectSingleNode(addNode);
                    // A missing child keeps the value already in memory, so a partial node merges
                    // with existing data.
                    MixerAinInfos[pos].AioStatus = (xmlNode != null) ? byte.Parse(xmlNode.InnerText) : MixerAinInfos[pos].AioStatus;
                    addNode = nodeStr + "/AvgCounts";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAinInfos[pos].AvgCounts = (xmlNode != null) ? byte.Parse(xmlNode.InnerText) : MixerAinInfos[pos].AvgCounts;
                    addNode = nodeStr + "/Coefficient0";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAinInfos[pos].Coefficient0 = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAinInfos[pos].Coefficient0;
                    addNode = nodeStr + "/Coefficient1";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAinInfos[pos].Coefficient1 = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAinInfos[pos].Coefficient1;
                    addNode = nodeStr + "/Coefficient2";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAinInfos[pos].Coefficient2 = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAinInfos[pos].Coefficient2;
                    addNode = nodeStr + "/Coefficient3";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAinInfos[pos].Coefficient3 = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAinInfos[pos].Coefficient3;
                    addNode = nodeStr + "/HighLimit";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAinInfos[pos].HighLimit = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAinInfos[pos].HighLimit;
                    addNode = nodeStr + "/LowLimit";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAinInfos[pos].LowLimit = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAinInfos[pos].LowLimit;
                    addNode = nodeStr + "/MaximumInEngUnit";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAinInfos[pos].MaximumInEngUnit = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAinInfos[pos].MaximumInEngUnit;
                    addNode = nodeStr + "/MinimumInEngUnit";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAinInfos[pos].MinimumInEngUnit = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAinInfos[pos].MinimumInEngUnit;
                }
            }
        }

        /// <summary>
        /// Mirror of ReadMixerAnalogInSetting for the output section, using a 32-bit mask.
        /// </summary>
        private void ReadMixerAnalogOutSetting(XmlDocument paraDoc)
        {
            for (byte pos = 0; pos < (byte)MaxMixerAouts; ++pos)
            {
                string nodeStr = "/BriviLixParameters/analogoutinfo/aoutinfo0" + (pos + 1).ToString(CultureInfo.InvariantCulture);
                XmlNode serverNode = paraDoc.SelectSingleNode(nodeStr);
                if (serverNode != null)
                {
                    // Output bits come only from node presence here, and SendMixerAnalogOutPackets
                    // later sends exactly these channels.
                    MixerAoutMap = MixerAoutMap | (uint)((uint)1 << (pos & 0x1f));

                    string addNode = nodeStr + "/AioStatus";
                    XmlNode xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAoutInfos[pos].AioStatus = (xmlNode != null) ? byte.Parse(xmlNode.InnerText) : MixerAoutInfos[pos].AioStatus;
                    addNode = nodeStr + "/AvgCounts";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAoutInfos[pos].AvgCounts = (xmlNode != null) ? byte.Parse(xmlNode.InnerText) : MixerAoutInfos[pos].AvgCounts;
                    addNode = nodeStr + "/Coefficient0";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAoutInfos[pos].Coefficient0 = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAoutInfos[pos].Coefficient0;
                    addNode = nodeStr + "/Coefficient1";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAoutInfos[pos].Coefficient1 = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAoutInfos[pos].Coefficient1;
                    addNode = nodeStr + "/Coefficient2";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAoutInfos[pos].Coefficient2 = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAoutInfos[pos].Coefficient2;
                    addNode = nodeStr + "/Coefficient3";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAoutInfos[pos].Coefficient3 = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAoutInfos[pos].Coefficient3;
                    addNode = nodeStr + "/HighLimit";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAoutInfos[pos].HighLimit = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAoutInfos[pos].HighLimit;
                    addNode = nodeStr + "/LowLimit";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAoutInfos[pos].LowLimit = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAoutInfos[pos].LowLimit;
                    addNode = nodeStr + "/MaximumInEngUnit";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAoutInfos[pos].MaximumInEngUnit = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAoutInfos[pos].MaximumInEngUnit;
                    addNode = nodeStr + "/MinimumInEngUnit";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerAoutInfos[pos].MinimumInEngUnit = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerAoutInfos[pos].MinimumInEngUnit;
                }
            }
        }

        /// <summary>
        /// Reads frequency inputs. Unlike the other children, a missing KFactor resets to 0.
        /// </summary>
        private void ReadMixerFrequencyInSetting(XmlDocument paraDoc)
        {
            for (byte pos = 0; pos < (byte)MaxMixerFins; ++pos)
            {
                string nodeStr = "/BriviLixParameters/frequencyininfo/fininfo0" + (pos + 1).ToString(CultureInfo.InvariantCulture);
                XmlNode serverNode = paraDoc.SelectSingleNode(nodeStr);
                if (serverNode != null)
                {
                    MixerFinMap = MixerFinMap | ((uint)((uint)1 << (pos & 0x1F)));

                    string addNode = nodeStr + "/AioStatus";
                    XmlNode xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerFinInfos[pos].FioStatus = (xmlNode != null) ? byte.Parse(xmlNode.InnerText) : MixerFinInfos[pos].FioStatus;
                    addNode = nodeStr + "/AvgCounts";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerFinInfos[pos].AverageCounts = (xmlNode != null) ? byte.Parse(xmlNode.InnerText) : MixerFinInfos[pos].AverageCounts;
                    addNode = nodeStr + "/KFactor";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerFinInfos[pos].KFactor = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : 0;
                    addNode = nodeStr + "/HighLimit";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerFinInfos[pos].HighLimit = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerFinInfos[pos].HighLimit;
                    addNode = nodeStr + "/LowLimit";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    MixerFinInfos[pos].LowLimit = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : MixerFinInfos[pos].LowLimit;
                }
            }
        }

        /// <summary>
        /// Reads state and debounce count for each present input. The debounce count is parsed as a
        /// UInt16 from the AvgCounts tag.
        /// </summary>
        private void ReadMixerDigitalInSetting(XmlDocument paraDoc)
        {
            for (byte pos = 0; pos < (byte)MaxMixerDins; ++pos)
            {
                string nodeStr = "/BriviLixParameters/digitalinfo/dinfo0" + (pos + 1).ToString(CultureInfo.InvariantCulture);
                XmlNode serverNode = paraDoc.SelectSingleNode(nodeStr);
                if (serverNode != null)
                {
                    MixerDinMap = MixerDinMap | (ulong)((ulong)1 << (pos & 0x3f));

                    string addNode = nodeStr + "/currentStatus";
                    XmlNode xmlNode = paraDoc.SelectSingleNode(addNode);
                    mixerDins[pos].DioState = (xmlNode != null) ? byte.Parse(xmlNode.InnerText) : mixerDins[pos].DioState;
                    addNode = nodeStr + "/AvgCounts";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    mixerDins[pos].DebounceCount = (xmlNode != null) ? UInt16.Parse(xmlNode.InnerText) : mixerDins[pos].DebounceCount;
                }
            }
        }

        /// <summary>
        /// Outputs restore only their debounce count; other DioVersion2 fields keep what memory
        /// held.
        /// </summary>
        private void ReadMixerDigitalOutSetting(XmlDocument paraDoc)
        {
            for (byte pos = 0; pos < (byte)MaxMixerDouts; ++pos)
            {
                string nodeStr = "/BriviLixParameters/digitaloutinfo/doutfo0" + (pos + 1).ToString(CultureInfo.InvariantCulture);
                XmlNode serverNode = paraDoc.SelectSingleNode(nodeStr);
                if (serverNode != null)
                {
                    MixerDoutMap = MixerDoutMap | (uint)((uint)1 << (pos & 0x1F));

                    string addNode = nodeStr + "/AvgCounts";
                    XmlNode xmlNode = paraDoc.SelectSingleNode(addNode);
                    mixerDouts[pos].DebounceCount = (xmlNode != null) ? UInt16.Parse(xmlNode.InnerText) : mixerDouts[pos].DebounceCount;
                }
            }
        }

        /// <summary>
        /// Reads feed-forward and gains for each present loop, plus a setpoint only for loops 12 to
        /// 15, matching SaveMixerPidParameters.
        /// </summary>
        private void ReadMixerPidParameters(XmlDocument paraDoc)
        {
            for (byte pos = 0; pos < (byte)MaxMixerPids; ++pos)
            {
                string nodeStr = "/BriviLixParameters/pidinfo/pidinfo0" + (pos + 1).ToString(CultureInfo.InvariantCulture);
                XmlNode serverNode = paraDoc.SelectSingleNode(nodeStr);
                if (serverNode != null)
                {
                    MixerPidMap = MixerPidMap | (uint)((uint)1 << (pos & 0x1F));

                    string addNode = nodeStr + "/feedForward";
                    XmlNode xmlNode = paraDoc.SelectSingleNode(addNode);
                    mixerPids[pos].FeedForward = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : mixerPids[pos].FeedForward;
                    addNode = nodeStr + "/Kp";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    mixerPids[pos].Kp = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : mixerPids[pos].Kp;
                    addNode = nodeStr + "/Ki";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    mixerPids[pos].Ki = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : mixerPids[pos].Ki;
                    addNode = nodeStr + "/Kd";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    mixerPids[pos].Kd = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : mixerPids[pos].Kd;
                    if (pos >= 12)
                    {
                        addNode = nodeStr + "/setpoint";
                        xmlNode = paraDoc.SelectSingleNode(addNode);
                        mixerPids[pos].Setpoint = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : mixerPids[pos].Setpoint;
                    }
                }
            }
        }

        /// <summary>
        /// For each chemical node present, this sets its AvailableChemicals bit and refills name,
        /// type, densities and flow.
        /// </summary>
        private void ReadMixerChemicalSetting(XmlDocument paraDoc)
        {
            for (byte pos = 0; pos < (byte)MaxMixerChems; ++pos)
            {
                string nodeStr = "/BriviLixParameters/chemicalsettinginfo/chemicalsettinginfo0" + (pos + 1).ToString(CultureInfo.InvariantCulture);
                XmlNode serverNode = paraDoc.SelectSingleNode(nodeStr);
                if (serverNode != null)
                {
                    AvailableChemicals = AvailableChemicals | (uint)((uint)1 << (pos & 0x1F));

                    string addNode = nodeStr + "/Name";
                    XmlNode xmlNode = paraDoc.SelectSingleNode(addNode);
                    // Names are stored as UTF-16 bytes. A missing Name gives an empty array, which
                    // LoadBuffer later sends as zero bytes.
                    if(xmlNode != null)
                        ChemicalNameBytes[pos] = Encoding.Unicode.GetBytes(xmlNode.InnerText);
                    else
                        ChemicalNameBytes[pos] = Encoding.Unicode.GetBytes(string.Empty);
                    addNode = nodeStr + "/ChemicalType";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    Chemicals[pos].Type = (xmlNode != null) ? byte.Parse(xmlNode.InnerText) : Chemicals[pos].Type;
                    addNode = nodeStr + "/BulkDensity";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    Chemicals[pos].BulkDensity = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : Chemicals[pos].BulkDensity;
                    addNode = nodeStr + "/DeliverFactor";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    // DeliverFactor falls back to a DensityFactor node when the DeliverFactor node
                    // is absent. If neither exists, the old value stays.
                    if (xmlNode != null)
                        Chemicals[pos].DeliverFactor = float.Parse(xmlNode.InnerText);
                    else
                    {
                        addNode = nodeStr + "/DensityFactor";
                        xmlNode = paraDoc.SelectSingleNode(addNode);
                        Chemicals[pos].DeliverFactor = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : Chemicals[pos].DeliverFactor;
                    }
                    addNode = nodeStr + "/LbsPerRevolution";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    Chemicals[pos].LbsPerRevolution = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : Chemicals[pos].LbsPerRevolution;
                    addNode = nodeStr + "/FlowRate";
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    // A missing FlowRate does not keep the old value; it is set to the fixed value
                    // 0x4b0.
                    if (xmlNode != null)
                    {
                        ChemicalFlows[pos] = ushort.Parse(xmlNode.InnerText);
                    }
                    else
                    {
                        ChemicalFlows[pos] = (ushort)0x4b0;
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites all eight jobs on every read, with no bitmap. Missing wetVolume or slot nodes
        /// become 0.
        /// </summary>
        private void ReadMixerJobSetup(XmlDocument paraDoc)
        {
            for (byte job = 0; job < (byte)MaxMixerChems; ++job)
            {
                string nodeStr = "/BriviLixParameters/MixerJobInfo/Job" + (job + 1).ToString(CultureInfo.InvariantCulture);
                string addNode = nodeStr + "/wetVolume";
                XmlNode xmlNode = paraDoc.SelectSingleNode(addNode);
                float wetVolume = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : 0;
                // Loops over 16 slots (MaxMixerPids), the Loading length set in the constructor. A
                // file saved here has slot1 to slot8, so entries 8 to 15 read as 0.
                for (int pos = 0; pos < (int)MaxMixerPids; ++pos)
                {
                    addNode = nodeStr + "/slot" + (pos + 1).ToString(CultureInfo.InvariantCulture);
                    xmlNode = paraDoc.SelectSingleNode(addNode);
                    jobStages[job].Loading[pos] = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : 0;
                }
                // Volume is assigned after the slots. If float.Parse throws on a slot, this job
                // keeps its old volume.
                jobStages[job].Volume = wetVolume;
            }
        }

        /// <summary>
        /// A missing node resets the flag to 0 rather than keeping the previous value; the fan and
        /// paddle setpoint readers below do the same.
        /// </summary>
        private void ReadMixerResetTotalsFlag(XmlDocument paraDoc)
        {
            XmlNode serverNode = paraDoc.SelectSingleNode("/BriviLixParameters/resetMixerTotalFlag");
            resetTotalsFlag = (serverNode != null) ? short.Parse(serverNode.InnerText) : (short)0;
        }
        private void ReadMixerFanSetpoint(XmlDocument paraDoc)
        {
            XmlNode serverNode = paraDoc.SelectSingleNode("/BriviLixParameters/fanOutputSetpoint");
            fanSetpoint = (serverNode != null) ? short.Parse(serverNode.InnerText) : (short)0;
        }
        private void ReadMixerPaddleSetpoint(XmlDocument paraDoc)
        {
            XmlNode serverNode = paraDoc.SelectSingleNode("/BriviLixParameters/mixPaddleSetpoint");
            mixPaddleSetpoint = (serverNode != null) ? short.Parse(serverNode.InnerText) : (short)0;
        }

        /// <summary>
        /// The presence of the wrapper sets the alarm map to exactly 0x01, and any missing limit
        /// reads as 0. Without the wrapper, the map stays as ClearBitmapsAndFlags left it.
        /// </summary>
        private void ReadMixerAlarmSetting(XmlDocument paraDoc)
        {
            XmlNode serverNode = paraDoc.SelectSingleNode("/BriviLixParameters/mixerAlarmLimitSetup");
            if (serverNode != null)
                MixerAlarmMap = 0x01;
            else
                return;

            string nodeStr = "/BriviLixParameters/mixerAlarmLimitSetup/HighLimit";
            XmlNode xmlNode = paraDoc.SelectSingleNode(nodeStr);
            MixerAlarmLimits[0].HighLimit = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : 0;
            nodeStr = "/BriviLixParameters/mixerAlarmLimitSetup/LowLimit";
            xmlNode = paraDoc.SelectSingleNode(nodeStr);
            MixerAlarmLimits[0].LowLimit = (xmlNode != null) ? float.Parse(xmlNode.InnerText) : 0;
        }

        /// <summary>
        /// The node's presence alone sets maxCtrlCmdsAvailable. A missing paddleCmd keeps the
        /// in-memory value.
        /// </summary>
        private void ReadMixerMaxCtrlCmds(XmlDocument paraDoc)
        {
            XmlNode serverNode = paraDoc.SelectSingleNode("/BriviLixParameters/maxCtrlCmd");
            if (serverNode != null)
            {
                maxCtrlCmdsAvailable = true;
            }
            else
            {
                return;
            }

            string nodeStr = "/BriviLixParameters/maxCtrlCmd/paddleCmd";
            XmlNode xmlNode = paraDoc.SelectSingleNode(nodeStr);
            maxCtrlCommands.MaxPaddleCmd = (xmlNode != null) ? ushort.Parse(xmlNode.InnerText) : maxCtrlCommands.MaxPaddleCmd;
        }

        /// <summary>
        /// Devices have no bitmap. A present device node without chemPrecision sets the precision
        /// to 0; an absent device node leaves it unchanged.
        /// </summary>
        private void ReadMixerDisplayDevicesSetting(XmlDocument paraDoc)
        {
            for (byte pos = 0; pos < (byte)MaxMixerDevices; ++pos)
            {
                string nodeStr = "/BriviLixParameters/HmiDisplayDevices/displayDeviceInfo0" + (pos + 1).ToString(CultureInfo.InvariantCulture);
                XmlNode serverNode = paraDoc.SelectSingleNode(nodeStr);
                if (serverNode != null)
                {
                    string addNode = nodeStr + "/chemPrecision";
                    XmlNode xmlNode = paraDoc.SelectSingleNode(addNode);
                    mixerDevices[pos].precisionChem = (xmlNode != null) ? byte.Parse(xmlNode.InnerText) : (byte)0;
                }
            }
        }
        #endregion

        #region Unload/Load Data
        /// <summary>
        /// Decodes one reply in DataBufffer (MsgBuffer is the same array) into the field chosen by
        /// pknum and chnum. It sets the matching bitmap bit so the channel is later saved and sent.
        /// Out-of-range channel numbers and unknown packets change nothing.
        /// </summary>
        private void UnloadBuffer(byte pknum, byte chnum, byte elenum, byte length)
        {
            // Zero-length replies decode nothing. GetParameterPacket has already turned them into
            // success or failure.
            if (length == 0) return;

            int i;
            switch (pknum)
            {
                case 0x00:  // Firmware version
                case 0x02:
                    // A new array is made each time, so bytes past the reply length stay zero.
                    // Example: a 5-byte reply leaves the rest of FirmwareVer zero-filled.
                    FirmwareVer = new byte[FirmWareVerLen];
                    for (i = 0; (i < length) && (i < FirmWareVerLen); ++i)
                    {
                        FirmwareVer[i] = DataBufffer[i];
                    }
                    break;
                case 0x01:  // Mixer HMI
                    // The whole HMI record is read from offset 0, and the units are marked
                    // available for saving and sending.
                    mixerDisplayUints = SscpManager.FromBytes<HmiDisplayUnits>(MsgBuffer, 0);
                    HmiDisplayUnitsAvailable = true;
                    break;
                case 0x03:  // Mixer AnalogIn
                    // Channels at or past the table size are dropped without touching the bitmap.
                    if (chnum >= MaxMixerAins) break;
                    MixerAinInfos[chnum] = SscpManager.FromBytes<Aio>(MsgBuffer, 0);
                    // The OR keeps bits from earlier replies. For example, replies for channels 0
                    // and 3 give a map of 0x9.
                    MixerAinMap = MixerAinMap | ((ulong)0x01 << (chnum & 0x3F));
                    break;
                case 0x04:  // Mixer DigitalIn
                    if (chnum >= MaxMixerDins) break;
                    mixerDins[chnum] = SscpManager.FromBytes<DioVersion2>(MsgBuffer, 0);
                    MixerDinMap = MixerDinMap | ((ulong)0x01 << (chnum & 0x3F));
                    break;
                case 0x05:  // Mixer DigitalOut
                    if (chnum >= MaxMixerDouts) break;
                    mixerDouts[chnum] = SscpManager.FromBytes<DioVersion2>(MsgBuffer, 0);
                    MixerDoutMap = MixerDoutMap | ((uint)0x01 << (chnum & 0x1F));
                    break;
                case 0x06:	// PID Parameters
                    if (chnum >= MaxMixerPids) break;
                    mixerPids[chnum] = SscpManager.FromBytes<PidVersion3>(MsgBuffer, 0);
                    MixerPidMap = MixerPidMap | ((uint)0x01 << (chnum & 0x1F));
                    break;
                case 0x07:	// MixerFrequencyIn
                    if (chnum >= MaxMixerFins) break;
                    MixerFinInfos[chnum] = SscpManager.FromBytes<Fio>(MsgBuffer, 0);
                    MixerFinMap = MixerFinMap | ((uint)0x01 << (chnum & 0x1F));
                    break;
                case 0x08:  // Mixer AnalogOut
                    if (chnum >= MaxMixerAouts) break;
                    MixerAoutInfos[chnum] = SscpManager.FromBytes<Aio>(MsgBuffer, 0);
                    MixerAoutMap = MixerAoutMap | ((uint)0x01 << (chnum & 0x1F));
                    break;
                case 0x0C:  // Chemical
                    if (chnum > (MaxMixerChems - 1)) break;
                    // One stage's marshalled size sets the stride between the two stages in the
                    // reply.
                    int chemInfoSize = Marshal.SizeOf(jobStages[0]);
                    // Stages start after a 2-byte prefix and ParConstVersion2.AccParaSize bytes,
                    // which this case skips.
                    int readIndex = 2 + ParConstVersion2.AccParaSize;
                    // Two consecutive stages come per reply, starting at chnum: chnum 6 fills
                    // stages 6 and 7. The chnum bound stops a reply for chnum 7 from going past
                    // stage 7. No bitmap is set, since jobs are always saved and sent.
                    for (i = 0; (i < 2) && (chnum < MaxMixerChems); ++i)
                    {
                        jobStages[chnum] = SscpManager.FromBytes<AccStageVersion2>(MsgBuffer, readIndex);
                        readIndex += chemInfoSize;
                        // chnum is a byte parameter, so this increment changes only the local
                        // copy.
                        chnum += 1;
                    }
                    break;
                case 0x0D:  // Chemical Name
                    if (chnum > (byte)(MaxMixerChems - 1)) break;
                    // A fresh 34-byte buffer is made per name, and up to length bytes, at most
                    // 34, are copied into it.
                    ChemicalNameBytes[chnum] = new byte[34];
                    // This case sets no bitmap bit. A chemical counts as available only after its
                    // 0x0E settings reply.
                    for (i = 0; (i < length) && (i < 34); ++i)
                    {
                        ChemicalNameBytes[chnum][i] = MsgBuffer[i];
                    }
                    break;
                case 0x0E:  // Chemical Settings
                    if (chnum > (byte)(MaxMixerChems - 1)) break;
                    // The settings reply sets the chemical's AvailableChemicals bit, which then
                    // gates saving its name, settings and flow, and sending its settings and name.
                    Chemicals[chnum] = SscpManager.FromBytes<Chemical>(MsgBuffer, 0);
                    AvailableChemicals = AvailableChemicals | ((uint)0x01 << (chnum & 0x1F));
                    break;
                // Flows are consecutive ushorts from offset 0. Reading stops once the index
                // reaches the reply length or after one entry per chemical. An 8-flow reply of 16
                // bytes stops after the eighth.
                case 0x11:  // Chemical Flow
                    // Each flow is Marshal.SizeOf(ushort), which is 2 bytes. Example: a 6-byte
                    // reply reads flows 0, 1 and 2; readIndex then reaches 6 and the loop stops,
                    // so flows 3 to 7 keep their values.
                    int flowInfoSize = Marshal.SizeOf(ChemicalFlows[0]);
                    readIndex = 0;
                    for (i = 0; i < MaxMixerChems; ++i)
                    {
                        ChemicalFlows[i] = SscpManager.FromBytes<ushort>(MsgBuffer, readIndex);
                        readIndex += flowInfoSize;
                        // The length check comes after the read, so at least one flow is decoded
                        // whenever the reply is non-empty.
                        if (readIndex >= length) break;
                    }
                    break;
                // Packet 0x3F is a shared buffer. chnum selects which protected block the payload
                // belongs to.
                case 0x3F:
                    switch (chnum)
                    {
                        case 0x00:  // Task switching trace, entries from offset elenum on
                            // chnum is 0 here, so the trace index is elenum + i, and
                            // RequestTaskesSwitchingTrace asks for offsets 0, 13, 26, 39 and 52.
                            // Only whole records that fit in length are read: were records 8
                            // bytes, length 20 would give i = 0 and 1.
                            int traceSize = Marshal.SizeOf(typeof(TaskSwitchingData));
                            for (i = 0; (i + 1) * traceSize <= length; ++i)
                            {
                                ControllerTaskSwitchTrace[chnum * 100 + elenum + i] = SscpManager.FromBytes<TaskSwitchingData>(DataBufffer, i * traceSize);
                            }
                            break;
                        case ProtBuffChem:
                            // The whole max control block is decoded and flagged available, which
                            // lets SaveMixerMaxCtrlCmds and SendMixerMaxCtrlCmds act on it.
                            maxCtrlCommands = SscpManager.FromBytes<MaxPlus1CtrlCmds>(MsgBuffer, 0);
                            maxCtrlCmdsAvailable = true;
                            break;
                        case ProtBuffPaddleSetpoint:
                            // A single short read from offset 0.
                            mixPaddleSetpoint = SscpManager.FromBytes<short>(MsgBuffer, 0);
                            break;
                        case ProtBuffMixAlarm:
                            // The record goes into slot 0, and bit 0 marks it for saving and
                            // sending.
                            MixerAlarmLimits[0] = SscpManager.FromBytes<Alarm>(MsgBuffer, 0);
                            MixerAlarmMap = MixerAlarmMap | 0x01;
                            break;
                    }
                    break;
                case SscpManager.UNETWORK:
                    switch (chnum)
                    {
                        case SscpManager.UIPADDR:
                            // The address arrives as a raw 32-bit value at offset 0.
                            UnitIpAddress = SscpManager.FromBytes<UInt32>(DataBufffer, 0);
                            break;
                        case SscpManager.UMULTICAN:
                            UnitCanStatus = SscpManager.FromBytes<MultiCanStatus>(DataBufffer, 0);
                            break;
                        case SscpManager.UHMIADDR:
                            // Zero-terminated ASCII addresses in 48-byte blocks.
                            HmiIpsBytes = new byte[length];
                            Array.Copy(DataBufffer, HmiIpsBytes, length);
                            break;
                    }
                    break;
                case SscpManager.UMACHINE_INF:  // EB07 version
                    // Like the firmware version: at most Eb07VerLen bytes are copied into a fresh
                    // zeroed array.
                    Eb07VersionBytes = new byte[Eb07VerLen];
                    for (i = 0; (i < length) && (i < Eb07VerLen); ++i)
                    {
                        Eb07VersionBytes[i] = DataBufffer[i];
                    }
                    break;
                case SscpManager.UCHEMCTLR:  // Profiling
                    switch (chnum)
                    {
                        case SscpManager.UPROF_FETCH_TASK:
                            // Stops at MaxTasks or when the next whole record would pass length.
                            // With 12-byte records and length 50, four fit (48 bytes) and a fifth
                            // would need 60.
                            int taskSize = Marshal.SizeOf(typeof(TaskStatData));
                            for (i = 0; (i < MaxTasks) && ((i + 1) * taskSize <= length); ++i)
                            {
                                ControllerTasksStat[i] = SscpManager.FromBytes<TaskStatData>(DataBufffer, i * taskSize);
                            }
                            break;
                        // Each half of the 5 ms slots comes in its own reply.
                        case SscpManager.UPROF_FETCH_SLOT_BOT:
                        case SscpManager.UPROF_FETCH_SLOT_TOP:
                            int slotSize = Marshal.SizeOf(typeof(SlotStatData));
                            // Bottom replies fill slots from 0 and top replies from MaxTaskSlots /
                            // 2. Were MaxTaskSlots 40, a top reply would fill slots 20 to 39.
                            int firstSlot = (chnum == SscpManager.UPROF_FETCH_SLOT_TOP) ? MaxTaskSlots / 2 : 0;
                            for (i = 0; (i < MaxTaskSlots / 2) && ((i + 1) * slotSize <= length); ++i)
                            {
                                ControllerSlotsStat[firstSlot + i] = SscpManager.FromBytes<SlotStatData>(DataBufffer, i * slotSize);
                            }
                            break;
                        case SscpManager.UPROF_MISS_5MS:
                            // The miss counters come as one record from offset 0.
                            Controller5MsTaskMisses = SscpManager.FromBytes<FiveMsTaskMisses>(DataBufffer, 0);
                            break;
                    }
                    break;
                case SscpManager.UOUTCHAN:  // Output channel status
                    // The output channel status comes whole from offset 0.
                    Stw3XlOutChannelStatus = SscpManager.FromBytes<Esx3XlOutChannelStatus>(DataBufffer, 0);
                    break;
            }
        }

        /// <summary>
        /// Serializes the field chosen by pknum and chnum into DataBufffer and returns the byte
        /// count to send. Unknown packets and out-of-range channels return 0, so
        /// SendParameterPacket then sends an empty payload.
        /// </summary>
        private int LoadBuffer(byte pknum, byte chnum)
        {
            int nCnt = 0;
            byte[] tempByte;
            int writeIndex;
            int i;
            switch (pknum)
            {
                case 0x01:  // Mixer HMI
                    // SscpManager.GetBytes returns how many bytes it wrote, and that count becomes
                    // the packet length.
                    nCnt = SscpManager.GetBytes(mixerDisplayUints, MsgBuffer);
                    break;
                case 0x03:  // Mixer AnalogIn
                    if (chnum >= MaxMixerAins) break;
                    nCnt = SscpManager.GetBytes(MixerAinInfos[chnum], MsgBuffer);
                    break;
                case 0x04:  // Mixer DigitalIn
                    if (chnum >= MaxMixerDins) break;
                    nCnt = SscpManager.GetBytes(mixerDins[chnum], MsgBuffer);
                    break;
                case 0x05:  // Mixer DigitalOut
                    if (chnum >= MaxMixerDouts) break;
                    nCnt = SscpManager.GetBytes(mixerDouts[chnum], MsgBuffer);
                    break;
                case 0x06:	// PID Parameters
                    if (chnum >= MaxMixerPids) break;
                    nCnt = SscpManager.GetBytes(mixerPids[chnum], MsgBuffer);
                    break;
                case 0x07:	// MixerFrequencyIn
                    if (chnum >= MaxMixerFins) break;
                    nCnt = SscpManager.GetBytes(MixerFinInfos[chnum], MsgBuffer);
                    break;
                case 0x08:  // Mixer AnalogOut
                    if (chnum >= MaxMixerAouts) break;
                    nCnt = SscpManager.GetBytes(MixerAoutInfos[chnum], MsgBuffer);
                    break;
                case 0x0A:  // STW IP config
                    // Uses UnitIpConfig, not a mixer array. SetStwIpConfig is the caller that
                    // sends this packet.
                    nCnt = SscpManager.GetBytes(UnitIpConfig, DataBufffer);
                    break;
                case 0x0C:	// Chemical
                    if (chnum > (MaxMixerChems - 1)) break;

                    // Each stage is marshalled into a scratch buffer and then appended, so the two
                    // stages sit back to back in DataBufffer, at the offset the reply has them.
                    tempByte = new byte[1024];
                    // This case writes only from offset 2 + AccParaSize on. The bytes before that
                    // are left as they are in DataBufffer and still fall inside nCnt.
                    writeIndex = 2 + ParConstVersion2.AccParaSize;
                    // The count is the prefix plus two stages: with a stage size of S it is 2 +
                    // AccParaSize + 2S.
                    nCnt = writeIndex + Marshal.SizeOf(jobStages[chnum]) * 2;
                    for (int j = 0; (j < 2) && (chnum < MaxMixerChems); ++j)
                    {
                        // Each stage is marshalled into the 1024-byte tempByte, and its returned
                        // length is copied across byte by byte.
                        int tempLength = SscpManager.GetBytes(jobStages[chnum], tempByte);
                        for (int k = 0; k < tempLength; ++k)
                        {
                            MsgBuffer[writeIndex++] = tempByte[k];
                        }
                        // As in UnloadBuffer, this moves only the local chnum, so the second pass
                        // takes the next stage.
                        chnum += 1;
                    }
                    break;
                case 0x0D:	// Chemical Name
                    if (chnum > (byte)(MaxMixerChems - 1)) break;
                    // At most 31 name bytes are sent. A 34-byte buffer from the controller sends
                    // its first 31; a 6-byte name read from the file ("ABC" in UTF-16) sends 6.
                    nCnt = (ChemicalNameBytes[chnum].Length > 31 ? 31 : ChemicalNameBytes[chnum].Length);
                    for (i = 0; i < nCnt; ++i)
                    {
                        MsgBuffer[i] = ChemicalNameBytes[chnum][i];
                    }
                    break;
                case 0x0E:	// Chemical Settings
                    if (chnum > (byte)(MaxMixerChems - 1)) break;
                    nCnt = SscpManager.GetBytes(Chemicals[chnum], MsgBuffer);
                    break;
                case 0x11:	// ChemicalFlow
                    // Flows are marshalled one by one through a scratch buffer into consecutive
                    // 2-byte slots.
                    tempByte = new byte[2048];
                    writeIndex = 0;

                    int flowInfoSize = Marshal.SizeOf(ChemicalFlows[0]);
                    // Always eight flows, 16 bytes, whatever AvailableChemicals holds.
                    nCnt = flowInfoSize * MaxMixerChems;
                    for (int j = 0; j < MaxMixerChems; ++j)
                    {
                        int tempLength = SscpManager.GetBytes(ChemicalFlows[j], tempByte);
                        for (i = 0; i < tempLength; ++i)
                        {
                            MsgBuffer[writeIndex++] = tempByte[i];
                        }
                    }
                    break;
                case 0x3F:
                    // Block 0, the trace, has no case here, so asking to send it returns 0.
                    switch (chnum)
                    {
                        case ProtBuffChem:
                            nCnt = SscpManager.GetBytes(maxCtrlCommands, MsgBuffer);
                            break;
                        case ProtBuffPaddleSetpoint:
                            nCnt = SscpManager.GetBytes(mixPaddleSetpoint, MsgBuffer);
                            break;
                        case ProtBuffMixAlarm:
                            nCnt = SscpManager.GetBytes(MixerAlarmLimits[0], MsgBuffer);
                            break;
                    }
                    break;
            }
            return nCnt;
        }
        #endregion

        /// <summary>
        /// Virtual accessors over the constructor's tables. Within this class, only
        /// DisplayDevicesDescriptions is read through its property.
        /// </summary>
        protected virtual string[] AinDescriptions { get { return ainDescriptions; } }
        protected virtual string[] AoutDescriptions { get { return aoutDescriptions; } }
        protected virtual string[] FinDescriptions { get { return finDescriptions; } }
        protected virtual string[] DinDescriptions { get { return dinDescriptions; } }
        protected virtual string[] DoutDescriptions { get { return doutDescriptions; } }
        protected virtual string[] PidDescriptions { get { return pidDescriptions; } }
        protected virtual string[] DisplayDevicesDescriptions { get { return displayDevicesDescriptions; } }

        /// <summary>
        /// Only a file saved from a unit of type Mc120Mixer matches this mixer.
        /// </summary>
        public override bool UnitTypesMatch()
        {
            // UnitTypeId comes from the file's Controller/Type node in ReadParameterFile, or is
            // SscpManager.INVALID_UNIT when that node is missing.
            ushort mainForm = UnitTypeId;
            return (mainForm == (ushort)UnitType.Mc120Mixer);
        }

        #region Profiling
        /// <summary>
        /// This and the three switches below return true with no condition, so every profiling
        /// fetch is offered for this unit. UnloadBuffer decodes their replies under UCHEMCTLR and
        /// under block 0 of packet 0x3F.
        /// </summary>
        public override bool ProfilingEnabled()
        {
            return true;
        }

        public override bool ProfilingGet5msSlotsTimeEnabled()
        {
            return true;
        }

        public override bool ProfilingGetTaskSwitchingDataEnabled()
        {
            return true;
        }

        public override bool ProfilingGetTasksTimeEnabled()
        {
            return true;
        }
        #endregion

        #region IP Config

        /// <summary>
        /// Both IP features are always on. The controller address is sent through SetStwIpConfig,
        /// and HMI addresses arrive under UNETWORK.
        /// </summary>
        public override bool ControllerIpAddressConfigEnabled()
        {
            return true;
        }

        public override bool HmiIpAddressesRetrievalEnabled()
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Enables the EB07 version fetch, whose reply UnloadBuffer decodes under UMACHINE_INF.
        /// </summary>
        public override bool Eb07VersionRetrievalEnabled()
        {
            return true;
        }

        /// <summary>
        /// Enables the multi-CAN status fetch, decoded under UNETWORK with UMULTICAN.
        /// </summary>
        public override bool CanBusStatusRetrievalEnabled()
        {
            return true;
        }

        /// <summary>
        /// Enables the output channel status fetch, decoded under UOUTCHAN.
        /// </summary>
        public override bool StwOutChannelRetrievalEnabled()
        {
            return true;
        }

        #region XmlReadWriteWorkers
        /// <summary>
        /// Loads the XML file at parameterFilePath into memory, section by section, in the same
        /// order SaveParameterFile writes them.
        /// </summary>
        public override bool ReadParameterFile()
        {
            XmlDocument paraDoc = new XmlDocument();
            try
            {
                paraDoc.Load(parameterFilePath);
            }
            catch (Exception ex)
            {
                // A file that will not load is reported to the user and leaves all in-memory data
                // and bitmaps untouched.
                DialogResult result = XtraMessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Bitmaps are cleared only after the file has parsed as XML, so each section rebuilds
            // its bits from node presence alone.
            ClearBitmapsAndFlags();
            try
            {
                XmlNode typeNode = paraDoc.SelectSingleNode("/BriviLixParameters/Controller/Type");
                // A missing type node sets UnitTypeId to INVALID_UNIT, and UnitTypesMatch later
                // compares that value.
                UnitTypeId = (typeNode != null) ? ushort.Parse(typeNode.InnerText) : SscpManager.INVALID_UNIT;
                ReadMixerHmiDisplayUnits(paraDoc);
                ReadMixerAnalogInSetting(paraDoc);
                ReadMixerAnalogOutSetting(paraDoc);
                ReadMixerFrequencyInSetting(paraDoc);
                ReadMixerDigitalInSetting(paraDoc);
                ReadMixerDigitalOutSetting(paraDoc);
                ReadMixerPidParameters(paraDoc);
                ReadMixerChemicalSetting(paraDoc);
                ReadMixerJobSetup(paraDoc);
                ReadMixerResetTotalsFlag(paraDoc);
                ReadMixerPaddleSetpoint(paraDoc);
                ReadMixerFanSetpoint(paraDoc);
                ReadMixerAlarmSetting(paraDoc);
                ReadMixerMaxCtrlCmds(paraDoc);
                ReadMixerDisplayDevicesSetting(paraDoc);
            }
            catch (Exception)
            {
                // Any parse failure returns false with no message. Sections before the failure
                // stay loaded and their bits stay set.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes every section under a BriviLixParameters root, tab-indented with CRLF line ends.
        /// Channel sections include only channels whose bitmap bit is set.
        /// </summary>
        public override void SaveParameterFile()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = ("\t");
            settings.NewLineChars = "\r\n";
            // Replace normalizes newlines in the output to the configured CRLF.
            settings.NewLineHandling = NewLineHandling.Replace;
            using (XmlWriter writer = XmlWriter.Create(parameterFilePath, settings))
            {
                writer.WriteStartDocument();
                // Author info and date are written before the root element opens; the unit info
                // follows inside it.
                SaveAuthorInfoAndDate(writer);
                writer.WriteStartElement("BriviLixParameters");
                SaveBrivilixUnitInfo(writer);
                SaveMixerHmiDisplayUnits(writer);
                SaveMixerAnalogInSetting(writer);
                SaveMixerAnalogOutSetting(writer);
                SaveMixerFrequencyInSetting(writer);
                SaveMixerDigitalInSetting(writer);
                SaveMixerDigitalOutSetting(writer);
                SaveMixerPidParameters(writer);
                SaveMixerChemicalSetting(writer);
                SaveMixerJobSetup(writer);
                SaveMixerResetTotalFlag(writer);
                SaveMixerPaddleSetpoint(writer);
                SaveMixerFanSetpoint(writer);
                SaveMixerAlarmSetting(writer);
                SaveMixerMaxCtrlCmds(writer);
                SaveMixerDisplayDevicesSetting(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                // Flush and Close run before the using block disposes the writer.
                writer.Flush();
                writer.Close();
            }
        }
        #endregion

        #region Request Parameters
        /// <summary>
        /// PacketsTotal sets the divisor for ReportProgress: one step per packet the methods below
        /// count, plus the starting 1.
        /// </summary>
        public override bool RequestStwParameters(CancellationToken token)
        {
            // 184 is the 183 request steps below plus the starting 1: 1 firmware, 1 HMI, 36 + 16 +
            // 16 + 40 + 32 analog, frequency and digital channels, 16 PIDs, 8 + 8 chemicals and
            // names, 4 job pairs and 5 single blocks.
            PacketsTotal = 184;
            Stage = 1;
            // The bitmaps are cleared so that after this run they mark only channels the
            // controller replied to.
            ClearBitmapsAndFlags();
            // Each step runs only if the previous one succeeded. A Cancel in any retry dialog
            // stops the whole read with false, and a cancelled token throws out of it.
            if (!RequestMixerFirmwareVersionPacket(token)) return false;
            if (!RequestMixerHmiDisplayUnitPacket(token)) return false;
            if (!RequestMixerAnalogInPackets(token)) return false;
            if (!RequestMixerAnalogOutPackets(token)) return false;
            if (!RequestMixerFrequencyInPackets(token)) return false;
            if (!RequestMixerDigitalInPackets(token)) return false;
            if (!RequestMixerDigitalOutPackets(token)) return false;
            if (!RequestMixerPidPackets(token)) return false;
            if (!RequestMixerChemicalPackets(token)) return false;
            if (!RequestMixerChemicalNamePackets(token)) return false;
            if (!RequestMixerJobSetupPackets(token)) return false;
            if (!RequestMixerMaxChemCmdsPacket(token)) return false;
            if (!RequestResetTotalFlag(token)) return false;
            if (!RequestPaddleSetpoint(token)) return false;
            if (!RequestMixerAlarmPackets(token)) return false;
            if (!RequestMixerMaxCtrlCmdsPackets(token)) return false;
            return true;
        }

        public override bool SetStwParameters(CancellationToken token)
        {
            // 183 is the 182 send steps plus the starting 1, since the send list has no firmware
            // step. Skipped channels still count a step, so the bar still reaches 100.
            PacketsTotal = 183;
            Stage = 1;
            // There is no ClearBitmapsAndFlags here: the bitmaps from the last read or file load
            // decide which channels are sent.
            if (!SendMixerHmiDisplayUnitsPacket(token)) return false;
            if (!SendMixerAnalogInPackets(token)) return false;
            if (!SendMixerAnalogOutPackets(token)) return false;
            if (!SendMixerFrequencyInPackets(token)) return false;
            if (!SendMixerDigitalInPackets(token)) return false;
            if (!SendMixerDigitalOutPackets(token)) return false;
            if (!SendMixerPidPackets(token)) return false;
            if (!SendMixerChemicalsPackets(token)) return false;
            if (!SendMixerChemicalNamesPackets(token)) return false;
            if (!SendMixerJobSetupPackets(token)) return false;
            if (!SendMixerMaxChemCmdsPacket(token)) return false;
            if (!SendResetTotalFlag(token)) return false;
            if (!SendPaddleSetpoint(token)) return false;
            if (!SendMixerAlarmPackets(token)) return false;
            if (!SendMixerMaxCtrlCmds(token)) return false;
            return true;
        }
        #endregion

        #region Set Parameters
        public override void SetStwIpConfig()
        {
            // Packet 0x0a has its payload filled from UnitIpConfig by LoadBuffer. The send result
            // is not returned to the caller.
            SendParameterPacket(0x0a, 0x0a, 0x0a, 0x4a);
        }
        #endregion

        #region Request All Parameters
        public override bool RequestFirmwareVer()
        {
            // This token-free overload sends packet 0x00 and does not move progress.
            // RequestStwParameters uses the other overload, with packet 0x02.
            return RequestMixerFirmwareVersionPacket();
        }

        public override bool RequestTaskesSwitchingTrace(CancellationToken token)
        {
            short i = 0;
            // pos takes the values 0, 13, 26, 39 and 52, giving five requests.
            for (ushort pos = 0; pos < 5 * 13; pos += 13)
            {
                i++;
                // pos / 100 is 0 for all five, so every request asks for block 0, the trace, at
                // offset pos. UnloadBuffer stores entries from that offset.
                byte protIndex = (byte)(pos / 100);
                byte protOffset = (byte)(pos % 100);
                if (!GetParameterPacket(0x3f, protIndex, protOffset, 0x09))
                    return false;

                token.ThrowIfCancellationRequested();
                // i * 10000 / 5 reports 2000, 4000 and so on up to 10000, the same 0 to 10000
                // scale the ProgressPercentage setter uses.
                ReportProgress((short)((i * 10000) / 5));
            }
            return true;
        }
        #endregion

        #region Protocol Methods
        protected override bool SendParameterPacket(byte pknum, byte chnum, byte elenum, byte addr)
        {
            // LoadBuffer fills DataBufffer first. Its count becomes the packet's length byte,
            // which is 0 when LoadBuffer has no case for the packet.
            byte length = (byte)LoadBuffer(pknum, chnum);
            return SscpManager.SendSscpCommand(pknum, chnum, elenum, addr, DataBufffer, length);
        }

        protected override bool GetParameterPacket(byte pknum, byte chnum, byte elenum, byte addr)
        {
            // A failed query send ends here with false, before any reply is read.
            if (!SscpManager.SendSscpQuery(pknum, chnum, elenum, addr))
                return false;

            byte length;
            // The out parameters overwrite pknum, chnum, elenum and addr with the reply's values,
            // so everything after this works on the reply header.
            SscpManager.GetQueryReplyPacket(out pknum, out chnum, out elenum, out addr, DataBufffer, out length);

            // An empty reply fails, except for packets 0x0C to 0x0E (ProtOfsetMixerChemical + 1 to
            // + 3), where it counts as success with nothing stored.
            if (length == 0)
            {
                switch (pknum)
                {
                    case 1 + ProtOfsetMixerChemical:
                    case 2 + ProtOfsetMixerChemical:
                    case 3 + ProtOfsetMixerChemical:
                        return true; //These packets don't exist
                    default:
                        return false;
                }
            }

            // Only replies addressed 0x09, or FETCH for the base requests, are decoded into memory.
            // Other addresses succeed without storing anything.
            if (addr == 0x09 || addr == SscpManager.FETCH)
                UnloadBuffer(pknum, chnum, elenum, length);

            // Success here means a non-empty reply arrived, whether or not it was decoded.
            return true;
        }

        #endregion


        /// <summary>
        /// Also drops maxCtrlCmdsAvailable, so a new read or file load must find the block again
        /// before it is saved or sent.
        /// </summary>
        protected override void ClearBitmapsAndFlags()
        {
            base.ClearBitmapsAndFlags();
            maxCtrlCmdsAvailable = false;
        }

        #region Request Methods
        /// <summary>
        /// This retry loop is used throughout. result starts at None; a failed packet shows a
        /// Retry/Cancel warning. Retry repeats the request, Cancel ends with false, and success
        /// leaves None and exits the loop.
        /// </summary>
        private bool RequestMixerFirmwareVersionPacket()
        {
            DialogResult result;
            do
            {
                result = DialogResult.None;

                // Packet 0x00; UnloadBuffer copies its reply into FirmwareVer.
                bool reslut1 = RequestParameterPacket(0x00, 0x00, 0x00, 0x09);
                if (!reslut1)
                {
                    string msg = string.Format(requestErrorMsgBase + "firmware.");
                    result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                }
            }
            while (result == DialogResult.Retry);

            // cancel is pressed
            if (result == DialogResult.Cancel) return false;
            else return true;
        }

        /// <summary>
        /// Reads packet 0x01, the HMI display units, then advances one progress step.
        /// </summary>
        private bool RequestMixerHmiDisplayUnitPacket(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.None;

                bool reslut1 = RequestParameterPacket(0x01, 0x00, 0x00, 0x09);
                if (!reslut1)
                {
                    string msg = string.Format(requestErrorMsgBase + "HMI display units settings.");
                    result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                }
            }
            while (result == DialogResult.Retry);

            // cancel is pressed
            if (result == DialogResult.Cancel) return false;

            // The token is checked only after the request completes, so a cancel takes effect
            // between steps by throwing OperationCanceledException.
            token.ThrowIfCancellationRequested();
            Stage = Stage + 1;
            // Example: at Stage 92 of 184 this gives 50, which is reported as 5000.
            ProgressPercentage = (short)(Stage * 100 / TotalStages);
            return true;
        }
        /// <summary>
        /// Same as the parameterless overload but with packet 0x02 and one progress step. It is the
        /// first step of RequestStwParameters.
        /// </summary>
        private bool RequestMixerFirmwareVersionPacket(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.None;

                bool reslut1 = RequestParameterPacket(0x02, 0x00, 0x00, 0x09);
                if (!reslut1)
                {
                    string msg = string.Format(requestErrorMsgBase + "firmware.");
                    result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                }
            }
            while (result == DialogResult.Retry);

            // cancel is pressed
            if (result == DialogResult.Cancel) return false;

            token.ThrowIfCancellationRequested();
            Stage = Stage + 1;
            ProgressPercentage = (short)(Stage * 100 / TotalStages);
            return true;
        }

        /// <summary>
        /// One request per analog input, 36 in all. UnloadBuffer decodes and marks each channel
        /// that replies, and a dialog Cancel stops the loop at that channel.
        /// </summary>
        private bool RequestMixerAnalogInPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerAins; ++pos)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    bool reslut1 = RequestParameterPacket(0x03, pos, 0x00, 0x09);
                    if (!reslut1)
                    {
                        // The message uses the one-based channel number, matching the saved
                        // element names.
                        string msg = string.Format(requestErrorMsgBase + "analog in No. {0} settings.", pos + 1);
                        result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    }
                }
                while (result == DialogResult.Retry);

                // cancel is pressed
                if (result == DialogResult.Cancel) return false;

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Sixteen analog output requests, using packet 0x08.
        /// </summary>
        private bool RequestMixerAnalogOutPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerAouts; ++pos)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    bool reslut1 = RequestParameterPacket(0x08, pos, 0x00, 0x09);
                    if (!reslut1)
                    {
                        string msg = string.Format(requestErrorMsgBase + "analog out No. {0} settings.", pos + 1);
                        result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    }
                }
                while (result == DialogResult.Retry);

                // cancel is pressed
                if (result == DialogResult.Cancel) return false;

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Sixteen frequency input requests, using packet 0x07.
        /// </summary>
        private bool RequestMixerFrequencyInPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerFins; ++pos)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    bool reslut1 = RequestParameterPacket(0x07, pos, 0x00, 0x09);
                    if (!reslut1)
                    {
                        string msg = string.Format(requestErrorMsgBase + "frequency in No. {0} settings.", pos + 1);
                        result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    }
                }
                while (result == DialogResult.Retry);

                // cancel is pressed
                if (result == DialogResult.Cancel) return false;

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Forty digital input requests, using packet 0x04.
        /// </summary>
        private bool RequestMixerDigitalInPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerDins; ++pos)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    bool reslut1 = RequestParameterPacket(0x04, pos, 0x00, 0x09);
                    if (!reslut1)
                    {
                        string msg = string.Format(requestErrorMsgBase + "digital in No. {0} settings.", pos + 1);
                        result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    }
                }
                while (result == DialogResult.Retry);

                // cancel is pressed
                if (result == DialogResult.Cancel) return false;

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Thirty-two digital output requests, using packet 0x05.
        /// </summary>
        private bool RequestMixerDigitalOutPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerDouts; ++pos)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    bool reslut1 = RequestParameterPacket(0x05, pos, 0x00, 0x09);
                    if (!reslut1)
                    {
                        string msg = string.Format(requestErrorMsgBase + "digital out No. {0} settings.", pos + 1);
                        result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    }
                }
                while (result == DialogResult.Retry);

                // cancel is pressed
                if (result == DialogResult.Cancel) return false;

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Sixteen PID requests, using packet 0x06.
        /// </summary>
        private bool RequestMixerPidPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerPids; ++pos)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    bool reslut1 = RequestParameterPacket(0x06, pos, 0x00, 0x09);
                    if (!reslut1)
                    {
                        string msg = string.Format(requestErrorMsgBase + "PID No. {0} settings.", pos + 1);
                        result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    }
                }
                while (result == DialogResult.Retry);

                // cancel is pressed
                if (result == DialogResult.Cancel) return false;

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Chemical settings requests with packet 0x0e. Each chemical that replies gets its
        /// AvailableChemicals bit.
        /// </summary>
        private bool RequestMixerChemicalPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerChems; ++pos)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    bool reslut1 = RequestParameterPacket(0x0e, pos, 0x00, 0x09);
                    if (!reslut1)
                    {
                        string msg = string.Format(requestErrorMsgBase + "mixer chemical No. {0} settings.", pos + 1);
                        result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    }
                }
                while (result == DialogResult.Retry);

                // cancel is pressed
                if (result == DialogResult.Cancel) return false;

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Name requests with packet 0x0d. An empty reply still succeeds and leaves the old name.
        /// </summary>
        private bool RequestMixerChemicalNamePackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerChems; ++pos)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    bool reslut1 = RequestParameterPacket(0x0d, pos, 0x00, 0x09);
                    if (!reslut1)
                    {
                        string msg = string.Format(requestErrorMsgBase + "mixer chemical name No. {0} settings.", pos + 1);
                        result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    }
                }
                while (result == DialogResult.Retry);

                // cancel is pressed
                if (result == DialogResult.Cancel) return false;

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// job takes 0, 2, 4 and 6. Each 0x0c request returns two stages, so four requests cover
        /// all eight and take four progress steps.
        /// </summary>
        private bool RequestMixerJobSetupPackets(CancellationToken token)
        {
            for (byte job = 0; job < MaxMixerChems; job += 2)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    bool reslut1 = RequestParameterPacket(0x0c, job, 0x00, 0x09);
                    if (!reslut1)
                    {
                        // The message names both jobs of the pair; for example, job 4 gives No. 5
                        // and No. 6.
                        string msg = string.Format(requestErrorMsgBase + "mixer job No. {0} and No. {1} settings.",
                            job + 1, job + 2);
                        result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    }
                }
                while (result == DialogResult.Retry);

                // cancel is pressed
                if (result == DialogResult.Cancel) return false;

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Reads block ProtBuffChem of packet 0x3F, which UnloadBuffer decodes into
        /// maxCtrlCommands.
        /// </summary>
        private bool RequestMixerMaxChemCmdsPacket(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.None;
                bool reslut1 = GetParameterPacket(0x3f, ProtBuffChem, 0x00, 0x09);
                if (!reslut1)
                {
                    string msg = string.Format(requestErrorMsgBase + "chem step control commands.");
                    result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                }
            }
            while (result == DialogResult.Retry);

            // cancel is pressed
            if (result == DialogResult.Cancel) return false;

            token.ThrowIfCancellationRequested();
            Stage = Stage + 1;
            ProgressPercentage = (short)(Stage * 100 / TotalStages);
            return true;
        }

        /// <summary>
        /// Requests packet 0x11, whose reply UnloadBuffer decodes into the eight ChemicalFlows.
        /// resetTotalsFlag is not touched.
        /// </summary>
        private bool RequestResetTotalFlag(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.None;
                bool reslut1 = RequestParameterPacket(0x11, 0x00, 0x00, 0x09);
                if (!reslut1)
                {
                    string msg = string.Format(requestErrorMsgBase + "reset total flag.");
                    result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                }
            }
            while (result == DialogResult.Retry);

            // Here the token check and the progress step run even after Cancel, and the result is
            // returned last, so a Cancel still advances the bar once before returning false.
            token.ThrowIfCancellationRequested();
            Stage = Stage + 1;
            ProgressPercentage = (short)(Stage * 100 / TotalStages);
            return result != DialogResult.Cancel;
        }

        /// <summary>
        /// Reads block ProtBuffPaddleSetpoint into mixPaddleSetpoint, with the same
        /// progress-then-return order as RequestResetTotalFlag.
        /// </summary>
        private bool RequestPaddleSetpoint(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.None;
                bool reslut1 = GetParameterPacket(0x3f, ProtBuffPaddleSetpoint, 0x00, 0x09);
                if (!reslut1)
                {
                    string msg = string.Format(requestErrorMsgBase + "Mixer Setpoints");
                    result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                }
            }
            while (result == DialogResult.Retry);

            token.ThrowIfCancellationRequested();
            Stage = Stage + 1;
            ProgressPercentage = (short)(Stage * 100 / TotalStages);
            return result != DialogResult.Cancel;
        }

        /// <summary>
        /// Reads the alarm block. A reply sets bit 0 of the alarm map.
        /// </summary>
        private bool RequestMixerAlarmPackets(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.None;
                bool reslut1 = GetParameterPacket(0x3f, ProtBuffMixAlarm, 0x00, 0x09);
                if (!reslut1)
                {
                    string msg = string.Format("Error requesting storagealarm packet.", 0);
                    result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                }
            }
            while (result == DialogResult.Retry);

            // cancel is pressed
            if (result == DialogResult.Cancel) return false;

            token.ThrowIfCancellationRequested();
            Stage = Stage + 1;
            ProgressPercentage = (short)(Stage * 100 / TotalStages);
            return true;
        }

        /// <summary>
        /// Asks for ProtBuffMixMaxCmd, the same block number that RequestMixerMaxChemCmdsPacket
        /// already read, so the reply is decoded into maxCtrlCommands again.
        /// </summary>
        private bool RequestMixerMaxCtrlCmdsPackets(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.None;
                bool reslut1 = GetParameterPacket(0x3f, ProtBuffMixMaxCmd, 0x00, 0x09);
                if (!reslut1)
                {
                    string msg = string.Format("Error reading max control commands parameters", 0);
                    result = XtraMessageBox.Show(msg, "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                }
            }
            while (result == DialogResult.Retry);

            if (result == DialogResult.Cancel) return false;

            token.ThrowIfCancellationRequested();
            Stage = Stage + 1;
            ProgressPercentage = (short)(Stage * 100 / TotalStages);
            return true;
        }

        #endregion

        #region Send Methods
        /// <summary>
        /// Sends packet 0x01 only when the HMI units are marked available. Either way one progress
        /// step is taken, which keeps the step count at 183.
        /// </summary>
        private bool SendMixerHmiDisplayUnitsPacket(CancellationToken token)
        {
            if (HmiDisplayUnitsAvailable)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    bool reslut1 = SendParameterPacket(0x01, 0x00, 0x00, 0x09);
                    if (!reslut1)
                    {
                        string msg = string.Format(loadErrorMsgBase + "HMI display units settings.");
                        result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    }
                }
                while (result == DialogResult.Retry);

                // cancel is pressed
                if (result == DialogResult.Cancel) return false;
            }
            token.ThrowIfCancellationRequested();
            Stage = Stage + 1;
            ProgressPercentage = (short)(Stage * 100 / TotalStages);
            return true;
        }

        private bool SendMixerAnalogInPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerAins; ++pos)
            {
                // Bit test per channel: only inputs received or read from file are sent. For
                // example, map 0x9 sends channels 0 and 3.
                ulong ainMap = ((ulong)0x01 << (pos & 0x3F));
                if ((MixerAinMap & ainMap) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.None;
                        bool reslut1 = SendParameterPacket(0x03, pos, 0x00, 0x09);
                        if (!reslut1)
                        {
                            string msg = string.Format(loadErrorMsgBase + "analog in No. {0} settings.", pos + 1);
                            result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                        }
                    }
                    while (result == DialogResult.Retry);

                    // cancel is pressed
                    if (result == DialogResult.Cancel) return false;
                }

                // The step advances for skipped channels too.
                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Sends each mapped analog output with packet 0x08.
        /// </summary>
        private bool SendMixerAnalogOutPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerAouts; ++pos)
            {
                uint aoutMap = ((uint)0x01 << (pos & 0x1F));
                if ((MixerAoutMap & aoutMap) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.None;
                        bool reslut1 = SendParameterPacket(0x08, pos, 0x00, 0x09);
                        if (!reslut1)
                        {
                            string msg = string.Format(loadErrorMsgBase + "analog out No. {0} settings.", pos + 1);
                            result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                        }
                    }
                    while (result == DialogResult.Retry);

                    // cancel is pressed
                    if (result == DialogResult.Cancel) return false;
                }

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Sends each mapped frequency input with packet 0x07.
        /// </summary>
        private bool SendMixerFrequencyInPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerFins; ++pos)
            {
                uint finMap = ((uint)0x01 << (pos & 0x1F));
                if ((MixerFinMap & finMap) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.None;
                        bool reslut1 = SendParameterPacket(0x07, pos, 0x00, 0x09);
                        if (!reslut1)
                        {
                            string msg = string.Format(loadErrorMsgBase + "frequency in No. {0} settings.", pos + 1);
                            result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                        }
                    }
                    while (result == DialogResult.Retry);

                    // cancel is pressed
                    if (result == DialogResult.Cancel) return false;
                }

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Sends each mapped digital input with packet 0x04; the ulong mask covers indexes up to
        /// 39.
        /// </summary>
        private bool SendMixerDigitalInPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerDins; ++pos)
            {
                ulong dinMap = ((ulong)0x01 << (pos & 0x3F));
                if ((MixerDinMap & dinMap) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.None;
                        bool reslut1 = SendParameterPacket(0x04, pos, 0x00, 0x09);
                        if (!reslut1)
                        {
                            string msg = string.Format(loadErrorMsgBase + "digital input No. {0} settings.", pos + 1);
                            result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                        }
                    }
                    while (result == DialogResult.Retry);

                    // cancel is pressed
                    if (result == DialogResult.Cancel) return false;
                }

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        private bool SendMixerDigitalOutPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerDouts; ++pos)
            {
                // pos stays below 32, so the ulong mask tests the same bit that a uint mask would
                // in the 32-bit output map.
                ulong doutMap = ((ulong)0x01 << (pos & 0x3F));
                if ((MixerDoutMap & doutMap) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.None;
                        bool reslut1 = SendParameterPacket(0x05, pos, 0x00, 0x09);
                        if (!reslut1)
                        {
                            string msg = string.Format(loadErrorMsgBase + "digital out No. {0} settings.", pos + 1);
                            result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                        }
                    }
                    while (result == DialogResult.Retry);

                    // cancel is pressed
                    if (result == DialogResult.Cancel) return false;
                }

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Sends each mapped PID loop with packet 0x06.
        /// </summary>
        private bool SendMixerPidPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerPids; ++pos)
            {
                uint pidMap = ((uint)0x01 << (pos & 0x1F));
                if ((MixerPidMap & pidMap) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.None;
                        bool reslut1 = SendParameterPacket(0x06, pos, 0x00, 0x09);
                        if (!reslut1)
                        {
                            string msg = string.Format(loadErrorMsgBase + "PID No. {0} settings.", pos + 1);
                            result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                        }
                    }
                    while (result == DialogResult.Retry);

                    // cancel is pressed
                    if (result == DialogResult.Cancel) return false;
                }

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Sends settings for each chemical whose AvailableChemicals bit is set.
        /// </summary>
        private bool SendMixerChemicalsPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerChems; ++pos)
            {
                uint chemMap = ((uint)0x01 << (pos & 0x1F));
                if ((AvailableChemicals & chemMap) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.None;
                        bool reslut1 = SendParameterPacket(0x0e, pos, 0x00, 0x09);
                        if (!reslut1)
                        {
                            string msg = string.Format(loadErrorMsgBase + "mixer chemical No. {0} settings.", pos + 1);
                            result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                        }
                    }
                    while (result == DialogResult.Retry);

                    // cancel is pressed
                    if (result == DialogResult.Cancel) return false;
                }

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Sends names for the same chemicals. LoadBuffer caps each name at 31 bytes.
        /// </summary>
        private bool SendMixerChemicalNamesPackets(CancellationToken token)
        {
            for (byte pos = 0; pos < MaxMixerChems; ++pos)
            {
                uint chemMap = ((uint)0x01 << (pos & 0x1F));
                if ((AvailableChemicals & chemMap) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.None;
                        bool reslut1 = SendParameterPacket(0x0d, pos, 0x00, 0x09);
                        if (!reslut1)
                        {
                            string msg = string.Format(loadErrorMsgBase + "mixer chemical name No. {0} settings.", pos + 1);
                            result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                        }
                    }
                    while (result == DialogResult.Retry);

                    // cancel is pressed
                    if (result == DialogResult.Cancel) return false;
                }

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Sends all four job pairs with no bitmap check. LoadBuffer packs stages job and job + 1
        /// into each packet.
        /// </summary>
        private bool SendMixerJobSetupPackets(CancellationToken token)
        {
            for (byte job = 0; job < MaxMixerChems; job += 2)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    bool reslut1 = SendParameterPacket(0x0c, job, 0x00, 0x09);
                    if (!reslut1)
                    {
                        string msg = string.Format(loadErrorMsgBase + "mixer job No. {0} and No. {1} settings.",
                            job + 1, job + 2);
                        result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    }
                }
                while (result == DialogResult.Retry);

                // cancel is pressed
                if (result == DialogResult.Cancel) return false;

                token.ThrowIfCancellationRequested();
                Stage = Stage + 1;
                ProgressPercentage = (short)(Stage * 100 / TotalStages);
            }
            return true;
        }

        /// <summary>
        /// Always sends block ProtBuffChem, which LoadBuffer fills from maxCtrlCommands, whether or
        /// not maxCtrlCmdsAvailable is set.
        /// </summary>
        private bool SendMixerMaxChemCmdsPacket(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.None;
                bool reslut1 = SendParameterPacket(0x3f, ProtBuffChem, 0x00, 0x09);
                if (!reslut1)
                {
                    string msg = string.Format(loadErrorMsgBase + "chem step control commands.");
                    result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                }
            }
            while (result == DialogResult.Retry);

            // cancel is pressed
            if (result == DialogResult.Cancel) return false;

            token.ThrowIfCancellationRequested();
            Stage = Stage + 1;
            ProgressPercentage = (short)(Stage * 100 / TotalStages);
            return true;
        }

        /// <summary>
        /// Sends packet 0x11, which LoadBuffer fills with the eight ChemicalFlows. resetTotalsFlag
        /// is not part of the payload.
        /// </summary>
        private bool SendResetTotalFlag(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.None;
                bool reslut1 = SendParameterPacket(0x11, 0x00, 0x00, 0x09);
                if (!reslut1)
                {
                    string msg = string.Format(loadErrorMsgBase + "reset total flag.");
                    result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                }
            }
            while (result == DialogResult.Retry);

            // cancel is pressed
            if (result == DialogResult.Cancel) return false;

            token.ThrowIfCancellationRequested();
            Stage = Stage + 1;
            ProgressPercentage = (short)(Stage * 100 / TotalStages);
            return true;
        }

        /// <summary>
        /// Sends mixPaddleSetpoint as one short through block ProtBuffPaddleSetpoint.
        /// </summary>
        private bool SendPaddleSetpoint(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.None;
                bool reslut1 = SendParameterPacket(0x3f, ProtBuffPaddleSetpoint, 0x00, 0x09);
                if (!reslut1)
                {
                    string msg = string.Format(loadErrorMsgBase + "mix paddle setpoint");
                    result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                }
            }
            while (result == DialogResult.Retry);

            // cancel is pressed
            if (result == DialogResult.Cancel) return false;

            token.ThrowIfCancellationRequested();
            Stage = Stage + 1;
            ProgressPercentage = (short)(Stage * 100 / TotalStages);
            return true;
        }
        /// <summary>
        /// Sends the alarm record only when bit 0 of the alarm map is set.
        /// </summary>
        private bool SendMixerAlarmPackets(CancellationToken token)
        {
            if ((MixerAlarmMap & 0x01) != 0)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    bool reslut1 = SendParameterPacket(0x3f, ProtBuffMixAlarm, 0x00, 0x09);
                    if (!reslut1)
                    {
                        string msg = string.Format("Error loading alarmstorage.", 0);
                        result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    }
                }
                while (result == DialogResult.Retry);

                // cancel is pressed
                if (result == DialogResult.Cancel) return false;
            }

            token.ThrowIfCancellationRequested();
            Stage = Stage + 1;
            ProgressPercentage = (short)(Stage * 100 / TotalStages);
            return true;
        }

        /// <summary>
        /// Sends block ProtBuffMixMaxCmd, the same number as ProtBuffChem, only when
        /// maxCtrlCmdsAvailable is set. LoadBuffer serializes maxCtrlCommands for it, just as for
        /// SendMixerMaxChemCmdsPacket.
        /// </summary>
        private bool SendMixerMaxCtrlCmds(CancellationToken token)
        {
            if(maxCtrlCmdsAvailable)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    bool reslut1 = SendParameterPacket(0x3f, ProtBuffMixMaxCmd, 0x00, 0x09);
                    if (!reslut1)
                    {
                        string msg = string.Format(loadErrorMsgBase + " setting.");
                        result = XtraMessageBox.Show(msg, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    }
                }
                while (result == DialogResult.Retry);

                // cancel is pressed
                if (result == DialogResult.Cancel) return false;
            }
            
            // This is the final step of SetStwParameters. Stage reaches 183 of 183, so the last
            // report is 100 percent, sent as 10000.
            token.ThrowIfCancellationRequested();
            Stage = Stage + 1;
            ProgressPercentage = (short)(Stage * 100 / TotalStages);
            return true;
        }
        #endregion
    }
}
