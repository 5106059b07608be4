/*
 * Moves a CAS unit's parameter set between three places: an XML settings file, arrays held in the
 * AbstractFracUnit base, and the controller, which is reached by SSCP query and command packets.
 * ReadParameterFile parses each XML section into those arrays and sets one bitmap bit per item
 * found. SaveParameterFile writes the per-item sections (inputs, outputs, PIDs, chemicals, alarms)
 * back only for set bits. RequestStwParameters queries every item in a fixed order, and each reply
 * passes through GetParameterPacket to UnloadBuffer, which decodes it into the same arrays and
 * sets the same bits. SetStwParameters walks that order again, with LoadBuffer serializing each
 * item whose bit is set, so whatever was last read or requested decides what gets sent. Both
 * device passes share one step counter that drives the progress report, and both stop early when
 * the user aborts a retry dialog.
 */
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DevExpress.XtraEditors;
using ParameterLoadingUtility.Communications;
using ParameterLoadingUtility.Forms;

namespace ParameterLoadingUtility.BrivilixUnits
{
    /// <summary>
    /// Holds the CAS description tables, item counts and SSCP packet handling on top of
    /// AbstractFracUnit. The virtual description getters, and the Drygel and eductor hooks at the
    /// end, let a subclass swap tables and add packets without changing the read, save, request and
    /// send sequences themselves.
    /// </summary>
    public class Cas : AbstractFracUnit
    {
        /// <summary>
        /// Text for the description attribute of each analog input, indexed by zero-based input
        /// number, so entry 0 labels element Ain1. Its 30 entries match MaxCasAins. It only labels
        /// the saved XML; no reader looks at the attribute.
        /// </summary>
        private readonly string[] ainDescriptions = new string[]
        {
            "MVa-S510",
            "MVa-S511",
            "CSGa-S512",
            "LVa-S520",
            "LVa-S521",
            "LVa-S522",
            "Unassigned",
            "Not found",
            "MVa-S710",
            "MVa-S711",
            "Unassigned",
            "Unassigned",
            "MVa-S810",
            "MVa-S811",
            "Unassigned",
            "Unassigned",
            "MVa-S610",
            "MVa-S611",
            "SVa-S620",
            "SVa-S621",
            "Unassigned",
            "Not found",
            "Unassigned",
            "Unassigned",
            "FT-S130",
            "FT-S140",
            "PTa-S110",
            "PT-S120",
            "PT-S100",
            Branding.EmptySlot
        };

        /// <summary>
        /// Analog output labels in the same index order. The save loop stops at MaxCasAouts, so
        /// only the first 16 of these 20 entries are ever reached.
        /// </summary>
        private readonly string[] aoutDescriptions = new string[]
        {
            "MVa-C510",
            "MVa-C520",
            "CGa-C512",
            "PSa-C514",
            "MVa-C710",
            "MVa-C720",
            "PSa-C714",
            "MVa-C810",
            "MVa-C820",
            "PSa-C814",
            "MVa-C610",
            "MVa-C620",
            "STB-C700",
            "CVa-C600",
            Branding.EmptySlot,
            Branding.EmptySlot,
            Branding.EmptySlot,
            Branding.EmptySlot,
            Branding.EmptySlot,
            Branding.EmptySlot
        };

        /// <summary>
        /// Frequency input labels, one for each of the MaxCasFins (24) inputs, written as the
        /// description attribute of each FinN element.
        /// </summary>
        private readonly string[] finDescriptions = new string[]
        {
            "MV-S510",
            "MV-S511",
            "CSG-S512",
            "LV-S520",
            "LV-S521",
            "LV-S522",
            "MV-S710",
            "MV-S711",
            "MV-S810",
            "MV-S811",
            "MV-S610",
            "MV-S611",
            "Flowmeter-S130",
            "Flowmeter-S140",
            "Flowmeter-BUP",
            "LV-S600",
            "LV-S500",
            "LV-S700",
            "Unassigned",
            "Not found",
            Branding.EmptySlot,
            Branding.EmptySlot,
            Branding.EmptySlot,
            Branding.EmptySlot
        };

        /// <summary>
        /// Digital input labels. The save loop runs to MaxCasDins (24), so the last of these 25
        /// entries is not reached.
        /// </summary>
        private readonly string[] dinDescriptions = new string[]
        {
            "MV-S510",
            "MV-S511",
            "CSG-S512",
            "LV-S520",
            "LV-S521",
            "LV-S522",
            "Power On",
            "Unassigned",
            "MV-S710",
            "MV-S711",
            "Unassigned",
            "Unassigned",
            "MV-S810",
            "MV-S811",
            Branding.EmptySlot,
            "Unassigned",
            "MV-S610",
            "MV-S611",
            "SV-S620",
            "SV-S621",
            "Unassigned",
            Branding.EmptySlot,
            Branding.EmptySlot,
            Branding.EmptySlot,
            Branding.EmptySlot
        };

        /// <summary>
        /// One label per digital output; four entries to match MaxCasDouts.
        /// </summary>
        private readonly string[] doutDescriptions = new string[]
        {
            Branding.EmptySlot,
            Branding.EmptySlot,
            Branding.EmptySlot,
            Branding.EmptySlot
        };

        /// <summary>
        /// PID loop labels: 20 entries to match MaxCasPids. Index i labels element PID(i+1).
        /// </summary>
        private readonly string[] pidDescriptions = new string[]
        {
            "Fuel-CU",
            "Detergent-CU",
            "Antifoam-CU",
            "Non-Emulsifier-CU",
            "Biocide-CU",
            "Unassigned",
            "Not found",
            "Unassigned",
            "Unassigned",
            "Unassigned",
            "Unassigned",
            "Unassigned",
            "Unassigned",
            "Unassigned",
            Branding.EmptySlot,
            Branding.EmptySlot,
            Branding.EmptySlot,
            Branding.EmptySlot,
            Branding.EmptySlot,
            Branding.EmptySlot
        };

        /// <summary>
        /// Alarm labels: 16 entries to match MaxAlarms. Index i labels element Alarm(i+1).
        /// </summary>
        private readonly string[] alarmDescriptions = new string[]
        {
            "Suction Pressure",
            "Discharge Pressure",
            Branding.EmptySlot,
            "Trailer Pressure",
            Branding.EmptySlot,
            "Viscosity",
            "Not found",
            "Unassigned",
            "Unassigned",
            "Unassigned",
            "Unassigned",
            "Unassigned",
            "Unassigned",
            "Unassigned",
            "Unassigned",
            "Unassigned"
        };

        /// <summary>
        /// Item counts per kind. Each one bounds its kind's read, save, request and send loops and
        /// the channel guards in LoadBuffer and UnloadBuffer. Bits are chosen with i % 32, so any
        /// count above 32 would make two items share a bit. The twelve chemicals also size the
        /// max-commands packet: 12 ushort values, 24 bytes.
        /// </summary>
        protected const int MaxCasChems = 12;
        protected const int MaxCasPids = 20;
        protected const int MaxCasDouts = 4;
        protected const int MaxCasDins = 24;
        protected const int MaxCasFins = 24;
        protected const int MaxCasAouts = 16;
        protected const int MaxCasAins = 30;
        protected const int MaxAlarms = 16;

        /// <summary>
        /// Copy of the display units record, exchanged whole with the HmiHmiDisplayUnits packet. It
        /// counts as valid only while watchDogAvailable is true, and that flag gates both saving
        /// and sending it.
        /// </summary>
        private HmiDisplayUnits casDisplayUints = default(HmiDisplayUnits);
        /// <summary>
        /// Job mode byte. It is the one data byte of the HmiStage_Mode packet and the text of the
        /// JobSetup/JobMode element. Unlike the display units and the tank setpoint it has no
        /// availability flag, so every SetStwParameters sends it.
        /// </summary>
        private byte stageFlow;
        /// <summary>
        /// Tank level setpoint as a percentage byte. It is carried as the single data byte of the
        /// HmiTankControl packet.
        /// </summary>
        private byte tankLevelSetpoint;
        /// <summary>
        /// Set only by a TankLevelSetpoint element in the file or by an HmiTankControl reply, and
        /// cleared by ClearBitmapsAndFlags. While it is false the setpoint is neither saved nor
        /// sent, even after ReadCasTankSetting has put its default of 80 in place.
        /// </summary>
        private bool isTankLevelSetpointAvailable;

        /// <summary>
        /// Filled from an HmiDesireRate reply, which also sets the availability flag below;
        /// LoadBuffer serializes it for the same packet code. The request, send, read and save
        /// hooks for it do nothing in this class beyond counting a step.
        /// </summary>
        protected float EductorTargetWaterRate;
        protected bool EdutorTargetWaterRateAvailable;
        /// <summary>
        /// Set by the constructor from the device type. A type not listed in its switch leaves both
        /// names null.
        /// </summary>
        protected string UnitName;
        protected string AlternateUnitName;
        /// <summary>
        /// Built once in the constructor from the product name and UnitName.
        /// </summary>
        protected string FirmwareFileName;
        /// <summary>
        /// Eight module labels, filled by the constructor, with zero-based slots 3 and 4 left as
        /// empty strings.
        /// </summary>
        protected readonly string[] ModuleNames = new string[8];
        /// <summary>
        /// Payloads of the dataflow trace and multi-CAN performance replies, kept as received.
        /// </summary>
        private byte[] systemLogBytes;
        /// <summary>
        /// Receives the multi-CAN performance reply. Its size is fixed at RXDBLEN and UnloadBuffer
        /// copies no more than that, so a longer reply is cut off and a shorter one leaves the tail
        /// of the previous reply in place.
        /// </summary>
        private readonly byte[] canPerformance = new byte[ControllerSscpSww.RXDBLEN];
        #region Joined names
        // These join this file's names to the base members of AbstractFracUnit.
        private int questCount { get { return PacketsFinished; } set { PacketsFinished = value; } }
        /// <summary>
        /// Step total used as the progress denominator. RequestStwParameters and SetStwParameters
        /// each set it, through this name or PacketsTotal, before their first step.
        /// </summary>
        private int numOfSteps { get { return PacketsTotal; } set { PacketsTotal = value; } }
        /// <summary>
        /// Multiplies by 100 before reporting, so callers that pass questCount * 100 / numOfSteps
        /// land on the same 0 to 10000 scale as PacketsFinished * 10000 / PacketsTotal. Example: 31
        /// of 200 steps gives 15, which is reported as 1500, while the other form gives 1550
        /// because it truncates later.
        /// </summary>
        private int progress { set { ReportProgress((short)(value * 100)); } }
        /// <summary>
        /// The base class's single packet buffer under a second name. UnloadBuffer and LoadBuffer
        /// read and write it as dataItems and as DataBufffer interchangeably.
        /// </summary>
        private Byte[] dataItems { get { return DataBufffer; } set { DataBufffer = value; } }
        private Aio[] Ains { get { return AnalogIns; } set { AnalogIns = value; } }
        private Aio[] Aouts { get { return AnalogOuts; } set { AnalogOuts = value; } }
        private Fio[] Fins { get { return FrequencyIns; } set { FrequencyIns = value; } }
        private Dio[] Dins { get { return DigitalIns; } set { DigitalIns = value; } }
        private Dio[] Douts { get { return DigitalOuts; } set { DigitalOuts = value; } }
        private AccStage[ , ] Loadings { get { return AccJobStages; } set { AccJobStages = value; } }
        private UInt16[] ChemCyclesPerSecond { get { return MaxChemicalCommand; } set { MaxChemicalCommand = value; } }
        private Byte[][] ChemNames { get { return ChemicalNames; } set { ChemicalNames = value; } }
        /// <summary>
        /// Bit i set means analog input i+1 holds data to save or send. In this class, bits are
        /// only OR-ed in by file reads and device replies, and ClearBitmapsAndFlags resets them.
        /// </summary>
        private ulong Aus { get { return BitmapAnalogIns; } set { BitmapAnalogIns = value; } }
        private ulong Dis { get { return BitmapDigitalIns; } set { BitmapDigitalIns = value; } }
        /// <summary>
        /// These 32-bit maps play the same role for outputs, frequency inputs, digital outputs,
        /// PIDs, chemicals and alarms. For each kind, bit i matches array index i.
        /// </summary>
        private UInt32 TurnedOnAouts { get { return BitmapAnalogOuts; } set { BitmapAnalogOuts = value; } }
        private UInt32 TurnedOnFins { get { return BitmapFrequencyIn; } set { BitmapFrequencyIn = value; } }
        private UInt32 TurnedOnDouts { get { return BitmapDigitalOuts; } set { BitmapDigitalOuts = value; } }
        private UInt32 TurnedOnPids { get { return BitmapPids; } set { BitmapPids = value; } }
        private UInt32 TurnedOnChems { get { return BitmapChimicals; } set { BitmapChimicals = value; } }
        private UInt32 TurnedOnAlarms { get { return BitmapAlarms; } set { BitmapAlarms = value; } }
        /// <summary>
        /// Under this name the base flag marks the display units record as valid. It gates
        /// SaveCasHmiDisplayUnits and SendCasHmiDisplayUnitsPacket, and both ReadCasHmiDisplayUnits
        /// and the HmiHmiDisplayUnits reply set it.
        /// </summary>
        private bool watchDogAvailable { get { return DisplayUnitsAvailable; } set { DisplayUnitsAvailable = value; } }
        /// <summary>
        /// The raw device type passed to the constructor. It is compared against DrygelCas to
        /// decide whether PID records carry MaxRate in the XML.
        /// </summary>
        private ushort UnitType { get { return UnitTypeIdSaved; } set { UnitTypeIdSaved = value; } }
        /// <summary>
        /// Path used by both ReadParameterFile and SaveParameterFile.
        /// </summary>
        private String SettingFile { get { return XmlFileName; } set { XmlFileName = value; } }
        private TaskSwitchingData[] allTraceHistory { get { return ControllerTaskSwitchTrace; } set { ControllerTaskSwitchTrace = value; } }
        private TaskStatData[] taskStatList { get { return ControllerTasksStat; } set { ControllerTasksStat = value; } }
        /// <summary>
        /// Both wrappers call the virtual base methods, so they reach the GetParameterPacket and
        /// SendParameterPacket overrides below unless a subclass overrides those again.
        /// </summary>
        private bool GetStw(byte pknum, byte chnum, byte elnum, byte addr) { return GetParameterPacket(pknum, chnum, elnum, addr); }
        private bool SendPacket(byte pknum, byte chnum, byte elenum, byte addr) { return SendParameterPacket(pknum, chnum, elenum, addr); }
        #endregion
        /// <summary>
        /// Subclasses can supply their own tables here. The save methods index these arrays by item
        /// number up to each Max count, so a replacement table needs at least that many entries.
        /// </summary>
        protected virtual string[] AinDescriptions { get { return ainDescriptions; } }
        protected virtual string[] AoutDescriptions { get { return aoutDescriptions; } }
        protected virtual string[] FinDescriptions { get { return finDescriptions; } }
        protected virtual string[] DinDescriptions { get { return dinDescriptions; } }
        protected virtual string[] DoutDescriptions { get { return doutDescriptions; } }
        protected virtual string[] PidDescriptions { get { return pidDescriptions; } }
        protected virtual string[] AlarmDescriptions { get { return alarmDescriptions; } }

        /// <summary>
        /// Constructor - also defines all the friendly descriptions for all the
        /// AINs, AOUTs, FINs, DINs, DOUTs and alarms
        /// </summary>
        public Cas(MainForm context, ushort unitType, SynchronizationContext uicontext)
            : base(context, uicontext)
        {
            // Stored first so that later UnitType comparisons, such as the DrygelCas branch for
            // PID records, see the constructor argument.
            UnitType = unitType;
            // Chooses the unit names for six device types. Any other value leaves UnitName and
            // AlternateUnitName null.
            switch ((DeviceType) unitType)
            {
                case DeviceType.StasCas:
                    UnitName = "STAS_CAS";
                    // STAS_CAS is the one case with no alternate name; every other case repeats
                    // UnitName.
                    AlternateUnitName = null;
                    break;
                case DeviceType.DrygelCas:
                    UnitName = "DRYGEL_CAS";
                    AlternateUnitName = "DRYGEL_CAS";
                    break;
                case DeviceType.CemCas:
                    UnitName = "CEM_CAS";
                    AlternateUnitName = "CEM_CAS";
                    break;
                case DeviceType.StasCasV2:
                    UnitName = "STAS_CAS_V2";
                    AlternateUnitName = "STAS_CAS_V2";
                    break;
                case DeviceType.DrygelCasV2:
                    UnitName = "DRYGEL_CAS_V2";
                    AlternateUnitName = "DRYGEL_CAS_V2";
                    break;
                case DeviceType.CemCasV2:
                    UnitName = "CEM_CAS_V2";
                    AlternateUnitName = "CEM_CAS_V2";
                    break;
            }
            // Example: a UnitName of CEM_CAS gives ProductName + "_BP_CEM_CAS.ldr". With a null
            // UnitName the concatenation treats it as empty and yields ProductName + "_BP_.ldr".
            FirmwareFileName = Branding.ProductName + "_BP_" + UnitName + ".ldr";
            // Slots 3 and 4 get empty strings; each other slot is labelled with its one-based
            // position.
            ModuleNames[0] = "Module 1";
            ModuleNames[1] = "Module 2";
            ModuleNames[2] = "Module 3";
            ModuleNames[3] = string.Empty;
            ModuleNames[4] = string.Empty;
            ModuleNames[5] = "Module 6";
            ModuleNames[6] = "Module 7";
            ModuleNames[7] = "Module 8";
            // Loadings are indexed [channel, job]; a packet reaches 20 jobs past the one it starts at.
            AccJobStages = new AccStage[DeviceData.MaxChanNum, MaxStages];
        }
        /// <summary>
        /// The HmiDisplayUnits element is written into every file, but it stays empty unless the
        /// record is valid. ReadCasHmiDisplayUnits treats the element's mere presence as valid
        /// data, so an empty element read back sets the flag with all six fields 0.
        /// </summary>
        private void SaveCasHmiDisplayUnits(XmlWriter writer)
        {
            writer.WriteStartElement("HmiDisplayUnits");
            if (watchDogAvailable)
            {
                writer.WriteStartElement("SuctionDischarge");
                // Each field carries a description attribute of TRUE. The reader ignores the
                // attribute and parses only the text, as a short.
                writer.WriteAttributeString("description", "TRUE");
                writer.WriteString(casDisplayUints.SuctionDischarge.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                writer.WriteStartElement("DensityOrMc120Mds");
                writer.WriteAttributeString("description", "TRUE");
                writer.WriteString(casDisplayUints.DensityOrMc120Mds.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                writer.WriteStartElement("Pressure");
                writer.WriteAttributeString("description", "TRUE");
                writer.WriteString(casDisplayUints.Pressure.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                writer.WriteStartElement("LiquidChemical");
                writer.WriteAttributeString("description", "TRUE");
                writer.WriteString(casDisplayUints.LiquidChemical.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                writer.WriteStartElement("DryChemical");
                writer.WriteAttributeString("description", "TRUE");
                writer.WriteString(casDisplayUints.DryChemical.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                writer.WriteStartElement("ViscosityOrProppant");
                writer.WriteAttributeString("description", "TRUE");
                writer.WriteString(casDisplayUints.ViscosityOrProppant.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        private void SaveCasTankSetting(XmlWriter writer)
        {
            // TankSettings is written every time. Without a setpoint it stays empty, and on
            // reading the reader then falls back to 80 without setting the availability flag.
            writer.WriteStartElement("TankSettings");
            if (isTankLevelSetpointAvailable)
            {
                writer.WriteStartElement("TankLevelSetpoint");
                writer.WriteAttributeString("unit", "percentage");
                writer.WriteString(tankLevelSetpoint.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        private void SaveCasAnalogInSetting(XmlWriter writer)
        {
            writer.WriteStartElement("Ains");
            // i stays below 30, so i % 32 is just i and input N maps to bit N-1. That is the same
            // bit the reader and the HmiAins reply set.
            for (int i = 0; i < MaxCasAins; i++)
            {
                ulong ulValue = 1UL << (i % 32);
                if ((Aus & ulValue) != 0)
                {
                    string sKey = "Ain" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    writer.WriteStartElement(sKey);
                    // The label comes from the possibly overridden table. ReadCasAnalogInSetting
                    // never reads it back.
                    writer.WriteAttributeString("description", AinDescriptions[i]);
                    writer.WriteElementString("AioStatus", Ains[i].AioStatus.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteElementString("AvgCounts", Ains[i].AvgCounts.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    // The "R" round-trip format writes each float with enough digits for
                    // float.Parse to recover the same value on the next read.
                    writer.WriteElementString("Coefficient0", Ains[i].Coefficient0.ToString("R"));
                    writer.WriteElementString("Coefficient1", Ains[i].Coefficient1.ToString("R"));
                    writer.WriteElementString("Coefficient2", Ains[i].Coefficient2.ToString("R"));
                    writer.WriteElementString("Coefficient3", Ains[i].Coefficient3.ToString("R"));
                    writer.WriteElementString("HighLimit", Ains[i].HighLimit.ToString("R"));
                    writer.WriteElementString("LowLimit", Ains[i].LowLimit.ToString("R"));
                    writer.WriteElementString("MaximumInEngUnit", Ains[i].MaximumInEngUnit.ToString("R"));
                    writer.WriteElementString("MinimumInEngUnit", Ains[i].MinimumInEngUnit.ToString("R"));

                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
        private void SaveCasAnalogOutSetting(XmlWriter writer)
        {
            writer.WriteStartElement("Aouts");
            for (int i = 0; i < MaxCasAouts; i++)
            {
                // The shift is done on an int and then cast to uint. With i below 16 this gives
                // the same bit pattern as shifting a uint.
                uint uiValue = (uint)(1 << (i % 32));
                if ((TurnedOnAouts & uiValue) != 0)
                {
                    string sKey = "Aout" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    writer.WriteStartElement(sKey);
                    writer.WriteAttributeString("description", AoutDescriptions[i]);
                    writer.WriteElementString("AioStatus", Aouts[i].AioStatus.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteElementString("AvgCounts", Aouts[i].AvgCounts.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteElementString("Coefficient0", Aouts[i].Coefficient0.ToString("R"));
                    // Coefficient1 to Coefficient3 are written as full elements so each can carry
                    // a description attribute. That attribute holds Branding.EmptySlot and is
                    // added only when this output's own description does not contain
                    // Branding.EmptySlot. ReadCasAnalogOutSetting reads just the element text.
                    writer.WriteStartElement("Coefficient1");
                    if (!AoutDescriptions[i].Contains(Branding.EmptySlot))
                    {
                        writer.WriteAttributeString("description", Branding.EmptySlot);
                    }
                    writer.WriteString(Aouts[i].Coefficient1.ToString("R"));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Coefficient2");
                    if (!AoutDescriptions[i].Contains(Branding.EmptySlot))
                    {
                        writer.WriteAttributeString("description", Branding.EmptySlot);
                    }
                    writer.WriteString(Aouts[i].Coefficient2.ToString("R"));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Coefficient3");
                    if (!AoutDescriptions[i].Contains(Branding.EmptySlot))
                    {
                        writer.WriteAttributeString("description", Branding.EmptySlot);
                    }
                    writer.WriteString(Aouts[i].Coefficient3.ToString("R"));
                    writer.WriteEndElement();
                    writer.WriteElementString("HighLimit", Aouts[i].HighLimit.ToString("R"));
                    writer.WriteElementString("LowLimit", Aouts[i].LowLimit.ToString("R"));
                    writer.WriteElementString("MaximumInEngUnit", Aouts[i].MaximumInEngUnit.ToString("R"));
                    writer.WriteElementString("MinimumInEngUnit", Aouts[i].MinimumInEngUnit.ToString("R"));
                    writer.WriteEndElement();

                }
            }
            writer.WriteEndElement();
        }
        private void SaveCasFrequencyInSetting(XmlWriter writer)
        {
            writer.WriteStartElement("Fins");
            for (int i = 0; i < MaxCasFins; ++i)
            {
                uint uiValue = (uint)(1 << (i % 32));
                if ((TurnedOnFins & uiValue) != 0)
                {
                    string sKey = "Fin" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    writer.WriteStartElement(sKey);
                    writer.WriteAttributeString("description", FinDescriptions[i]);
                    // Frequency inputs reuse the AioStatus and AvgCounts element names for
                    // FioStatus and AverageCounts, and ReadCasFrequencyInSetting maps them back
                    // the same way.
                    writer.WriteElementString("AioStatus", Fins[i].FioStatus.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteElementString("AvgCounts", Fins[i].AverageCounts.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteElementString("KFactor", Fins[i].KFactor.ToString("R"));
                    writer.WriteElementString("HighLimit", Fins[i].HighLimit.ToString("R"));
                    writer.WriteElementString("LowLimit", Fins[i].LowLimit.ToString("R"));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
        private void SaveCasDigitalInSetting(XmlWriter writer)
        {
            writer.WriteStartElement("Dins");
            for (int i = 0; i < MaxCasDins; i++)
            {
                ulong ulValue = 1UL << (i % 32);
                if ((Dis & ulValue) != 0)
                {
                    string sKey = "Din" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    writer.WriteStartElement(sKey);
                    writer.WriteAttributeString("description", DinDescriptions[i]);
                    // The debounce count is stored under the element name AvgCounts, which is the
                    // name both digital readers look up.
                    writer.WriteElementString("AvgCounts", Dins[i].DebounceCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteElementString("DioState", Dins[i].DioState.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
        private void SaveCasDigitalOutSetting(XmlWriter writer)
        {
            writer.WriteStartElement("Douts");
            for (int i = 0; i < MaxCasDouts; i++)
            {
                uint uiValue = (uint)(1 << (i % 32));
                if ((TurnedOnDouts & uiValue) != 0)
                {
                    string sKey = "Dout" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    writer.WriteStartElement(sKey);
                    writer.WriteAttributeString("description", DoutDescriptions[i]);
                    // A digital output saves only its debounce count. The reader needs this
                    // AvgCounts child to mark the output present.
                    writer.WriteElementString("AvgCounts", Douts[i].DebounceCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
        private void SaveCasPidParameters(XmlWriter writer)
        {
            writer.WriteStartElement("PidParameters");
            for (int i = 0; i < MaxCasPids; ++i)
            {
                uint uiValue = (uint)(1 << (i % 32));
                if ((TurnedOnPids & uiValue) != 0)
                {
                    string sKey = "PID" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    writer.WriteStartElement(sKey);
                    writer.WriteAttributeString("description", PidDescriptions[i]);
                    // DrygelCas units add MaxRate ahead of the gains; other types omit it.
                    // ReadCasPidParameters makes the same choice from UnitType, so when a file is
                    // read under another device type it leaves Pids[i].MaxRate untouched.
                    if (UnitType == (ushort)DeviceType.DrygelCas)
                    {
                        writer.WriteElementString("MaxRate", Pids[i].MaxRate.ToString());
                        writer.WriteElementString("PidFeedForward", Pids[i].PidFeedForward.ToString("R"));
                        writer.WriteElementString("PidKp", Pids[i].PidKp.ToString("R"));
                        writer.WriteElementString("PidKi", Pids[i].PidKi.ToString("R"));
                        writer.WriteElementString("PidKd", Pids[i].PidKd.ToString("R"));
                        writer.WriteEndElement();
                    }
                    else
                    {
                        writer.WriteElementString("PidFeedForward", Pids[i].PidFeedForward.ToString("R"));
                        writer.WriteElementString("PidKp", Pids[i].PidKp.ToString("R"));
                        writer.WriteElementString("PidKi", Pids[i].PidKi.ToString("R"));
                        writer.WriteElementString("PidKd", Pids[i].PidKd.ToString("R"));
                        writer.WriteEndElement();
                    }
                }
            }
            writer.WriteEndElement();
        }
        private void SaveCasChemicalSetting(XmlWriter writer)
        {
            writer.WriteStartElement("Chemicals");
            for (int i = 0; i < MaxCasChems; ++i)
            {
                // i & 0x1F equals i % 32 for these non-negative indices.
                uint uiValue = (uint)(1 << (i & 0x1F));
                if ((TurnedOnChems & uiValue) != 0)
                {
                    string sKey = "Chemical" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    writer.WriteStartElement(sKey);
                    // Relies on ChemicalNames[i] holding a byte array for each set bit;
                    // ReadCasChemicalSetting and the HmiChemNames reply both fill it. The ASCII
                    // conversion is done by SscpManager.ByteArrayToStr.
                    var s = SscpManager.ByteArrayToStr(ChemicalNames[i], ChemicalNames[i].Length, Encoding.ASCII);
                    // An empty name is replaced by "Chemical" plus the zero-based index. The first
                    // chemical is therefore saved as Chemical0, and reading the file back stores
                    // that text as its real name.
                    if (!string.IsNullOrEmpty(s))
                        writer.WriteElementString("ChemicalName", s);
                    else
                        writer.WriteElementString("ChemicalName", "Chemical" + i);
                    // The type is written with a note attribute. The reader parses only the text,
                    // as a byte.
                    writer.WriteStartElement("ChemicalType");
                    writer.WriteAttributeString("note", "0:Liquid, 1:Solid");
                    writer.WriteString(Chemicals[i].Type.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                    // BaseRate is an sbyte. The reader accepts -128 to 127, and any other text
                    // makes the whole file read fail.
                    writer.WriteStartElement("BaseRate");
                    writer.WriteAttributeString("note", "percentage");
                    writer.WriteString(Chemicals[i].BaseRate.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                    writer.WriteElementString("BulkDensity", Chemicals[i].BulkDensity.ToString("R"));
                    writer.WriteElementString("DeliverFactor", Chemicals[i].DeliverFactor.ToString("R"));
                    writer.WriteElementString("LbsPerRevolution", Chemicals[i].LbsPerRevolution.ToString("R"));
                    // The cycles-per-second value comes from the separate max-commands packet, not
                    // from the Chemical record itself.
                    writer.WriteElementString("RevolutionsPerSec", ChemCyclesPerSecond[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
        private void SaveCasJobSetup(XmlWriter writer)
        {
            writer.WriteStartElement("JobSetup");
            // The stage flow byte lives in JobSetup/JobMode. ReadCasStageFlowParameter reads it
            // back separately from ReadCasJobSetup.
            writer.WriteStartElement("JobMode");
            writer.WriteAttributeString("note", "stage flow mode");
            writer.WriteString(stageFlow.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            // Every job from 1 to MaxJobNum is written, whatever the bitmaps hold.
            for (int i = 0; i < (byte)DeviceData.MaxJobNum; i++)
            {
                string jobNum = "Job" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                writer.WriteStartElement(jobNum);
                // Only channel 1's volume is written, as the job's Sand value. ReadCasJobSetup
                // copies it into the Volume of channels 1 to LastChannelIndex, so after a file
                // round trip every one of those channels holds channel 1's volume.
                writer.WriteStartElement("Sand");
                writer.WriteAttributeString("unit", "tons");
                writer.WriteString(Loadings[1, i].Volume.ToString("R"));
                writer.WriteEndElement();
                // Channels 1 to 12 are written under these names, the same list ReadCasJobSetup
                // keeps in channelNames. Channel 0 is neither written nor read.
                writer.WriteElementString("MV-S510", Loadings[1, i].Loading.ToString("R"));
                writer.WriteElementString("MV-S511", Loadings[2, i].Loading.ToString("R"));
                writer.WriteElementString("CSG-S512", Loadings[3, i].Loading.ToString("R"));
                writer.WriteElementString("MV-S710", Loadings[4, i].Loading.ToString("R"));
                writer.WriteElementString("MV-S711", Loadings[5, i].Loading.ToString("R"));
                writer.WriteElementString("MV-S810", Loadings[6, i].Loading.ToString("R"));
                writer.WriteElementString("MV-S811", Loadings[7, i].Loading.ToString("R"));
                writer.WriteElementString("MV-S610", Loadings[8, i].Loading.ToString("R"));
                writer.WriteElementString("MV-S611", Loadings[9, i].Loading.ToString("R"));
                writer.WriteElementString("Channel10", Loadings[10, i].Loading.ToString("R"));
                writer.WriteElementString("Channel11", Loadings[11, i].Loading.ToString("R"));
                writer.WriteElementString("Channel12", Loadings[12, i].Loading.ToString("R"));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void SaveCasAlarmPacket(XmlWriter writer)
        {
            writer.WriteStartElement("Alarms");
            // Alarm N maps to bit N-1 of TurnedOnAlarms, and only its two limits are saved.
            for (int i = 0; i < MaxAlarms; i++)
            {
                uint uiValue = (uint)(1 << (i % 32));
                if ((TurnedOnAlarms & uiValue) != 0)
                {
                    string sKey = "Alarm" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    writer.WriteStartElement(sKey);
                    writer.WriteAttributeString("description", AlarmDescriptions[i]);
                    writer.WriteElementString("HighLimit", Alarms[i].HighLimit.ToString("R"));
                    writer.WriteElementString("LowLimit", Alarms[i].LowLimit.ToString("R"));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
        private void ReadCasHmiDisplayUnits(XmlDocument paraDoc)
        {
            // Every path starts from the BriviLix3000 root element that SaveParameterFile writes.
            XmlNode iNode = paraDoc.SelectSingleNode("/BriviLix3000/HmiDisplayUnits");

            if (iNode != null)
            {
                // The parent element alone sets the flag, and a missing child leaves its field at
                // 0. A malformed number throws; ReadParameterFile catches the exception and
                // reports it.
                watchDogAvailable = true;

                XmlNode jNode = paraDoc.SelectSingleNode("/BriviLix3000/HmiDisplayUnits/SuctionDischarge");
                casDisplayUints.SuctionDischarge = jNode != null ? short.Parse(jNode.InnerText) : (short)0;

                jNode = paraDoc.SelectSingleNode("/BriviLix3000/HmiDisplayUnits/DensityOrMc120Mds");
                casDisplayUints.DensityOrMc120Mds = jNode != null ? short.Parse(jNode.InnerText) : (short)0;

                jNode = paraDoc.SelectSingleNode("/BriviLix3000/HmiDisplayUnits/Pressure");
                casDisplayUints.Pressure = jNode != null ? short.Parse(jNode.InnerText) : (short)0;

                jNode = paraDoc.SelectSingleNode("/BriviLix3000/HmiDisplayUnits/LiquidChemical");
                casDisplayUints.LiquidChemical = jNode != null ? short.Parse(jNode.InnerText) : (short)0;

                jNode = paraDoc.SelectSingleNode("/BriviLix3000/HmiDisplayUnits/DryChemical");
                casDisplayUints.DryChemical = jNode != null ? short.Parse(jNode.InnerText) : (short)0;

                jNode = paraDoc.SelectSingleNode("/BriviLix3000/HmiDisplayUnits/ViscosityOrProppant");
                casDisplayUints.ViscosityOrProppant = jNode != null ? short.Parse(jNode.InnerText) : (short)0;
            }
        }
        private void ReadCasTankSetting(XmlDocument paraDoc)
        {
            XmlNode iNode = paraDoc.SelectSingleNode("/BriviLix3000/TankSettings/TankLevelSetpoint");

            if (iNode != null)
            {
                // byte.Parse rejects text outside 0 to 255 with an exception, which aborts the
                // whole file read.
                tankLevelSetpoint = byte.Parse(iNode.InnerText);
                isTankLevelSetpointAvailable = true;
            }
            else
            {
                // The default of 80 only fills the field. isTankLevelSetpointAvailable stays false
                // from ClearBitmapsAndFlags, so this value is neither sent nor saved.
                tankLevelSetpoint = 80;
            }
        }
        private void ReadCasAnalogInSetting(XmlDocument paraDoc)
        {
            // An Ain element marks the input present even when all its children are missing; each
            // absent child then takes the default on its line, for example AvgCounts 255,
            // HighLimit 5000 and MaximumInEngUnit 10000. An input with no element keeps its old
            // array values but gets no bit, so save and send skip it.
            for (byte i = 0; i < MaxCasAins; ++i)
            {
                string sKey = "/BriviLix3000/Ains/Ain" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                XmlNode iNode = paraDoc.SelectSingleNode(sKey);
                if (iNode != null)
                {
                    // Bits are added onto maps that ReadParameterFile cleared just before the
                    // sections were read.
                    Aus |= (ulong)1 << (i % 32);
                    string key = sKey + "/AioStatus";
                    var node = paraDoc.SelectSingleNode(key);
                    Ains[i].AioStatus = node != null ? byte.Parse(node.InnerText) : (byte)0;
                    key = sKey + "/AvgCounts";
                    node = paraDoc.SelectSingleNode(key);
                    Ains[i].AvgCounts = node != null ? byte.Parse(node.InnerText) : (byte)255;
                    key = sKey + "/Coefficient0";
                    node = paraDoc.SelectSingleNode(key);
                    Ains[i].Coefficient0 = node != null ? float.Parse(node.InnerText) : 0;
                    key = sKey + "/Coefficient1";
                    node = paraDoc.SelectSingleNode(key);
                    Ains[i].Coefficient1 = node != null ? float.Parse(node.InnerText) : 3.125E-5f;
                    key = sKey + "/Coefficient2";
                    node = paraDoc.SelectSingleNode(key);
                    Ains[i].Coefficient2 = node != null ? float.Parse(node.InnerText) : 0;
                    key = sKey + "/Coefficient3";
                    node = paraDoc.SelectSingleNode(key);
                    Ains[i].Coefficient3 = node != null ? float.Parse(node.InnerText) : 0;
                    key = sKey + "/HighLimit";
                    node = paraDoc.SelectSingleNode(key);
                    Ains[i].HighLimit = node != null ? float.Parse(node.InnerText) : 5000;
                    key = sKey + "/LowLimit";
                    node = paraDoc.SelectSingleNode(key);
                    Ains[i].LowLimit = node != null ? float.Parse(node.InnerText) : 0;
                    key = sKey + "/MaximumInEngUnit";
                    node = paraDoc.SelectSingleNode(key);
                    Ains[i].MaximumInEngUnit = node != null ? float.Parse(node.InnerText) : 10000;
                    key = sKey + "/MinimumInEngUnit";
                    node = paraDoc.SelectSingleNode(key);
                    Ains[i].MinimumInEngUnit = node != null ? float.Parse(node.InnerText) : 0; 
                }
            }
        }
        private void ReadCasAnalogOutSetting(XmlDocument paraDoc)
        {
            // Same pattern as the analog inputs, with output defaults such as Coefficient1 0.15625
            // and HighLimit 100 for absent children.
            for (byte i = 0; i < MaxCasAouts; i++)
            {
                string sKey = "/BriviLix3000/Aouts/Aout" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                XmlNode iNode = paraDoc.SelectSingleNode(sKey);
                if (iNode != null)
                {
                    TurnedOnAouts |= (uint)1 << (i % 32);
                    string key = sKey + "/AioStatus";
                    var node = paraDoc.SelectSingleNode(key);
                    Aouts[i].AioStatus = node != null ? byte.Parse(node.InnerText) : (byte)0;
                    key = sKey + "/AvgCounts";
                    node = paraDoc.SelectSingleNode(key);
                    Aouts[i].AvgCounts = node != null ? byte.Parse(node.InnerText) : (byte)255;
                    key = sKey + "/Coefficient0";
                    node = paraDoc.SelectSingleNode(key);
                    Aouts[i].Coefficient0 = node != null ? float.Parse(node.InnerText) : 0;
                    key = sKey + "/Coefficient1";
                    node = paraDoc.SelectSingleNode(key);
                    Aouts[i].Coefficient1 = node != null ? float.Parse(node.InnerText) : 0.15625f;
                    key = sKey + "/Coefficient2";
                    node = paraDoc.SelectSingleNode(key);
                    Aouts[i].Coefficient2 = node != null ? float.Parse(node.InnerText) : 0;
                    key = sKey + "/Coefficient3";
                    node = paraDoc.SelectSingleNode(key);
                    Aouts[i].Coefficient3 = node != null ? float.Parse(node.InnerText) : 0;
                    key = sKey + "/HighLimit";
                    node = paraDoc.SelectSingleNode(key);
                    Aouts[i].HighLimit = node != null ? float.Parse(node.InnerText) : 100;
                    key = sKey + "/LowLimit";
                    node = paraDoc.SelectSingleNode(key);
                    Aouts[i].LowLimit = node != null ? float.Parse(node.InnerText) : 0;
                    key = sKey + "/MaximumInEngUnit";
                    node = paraDoc.SelectSingleNode(key);
                    Aouts[i].MaximumInEngUnit = node != null ? float.Parse(node.InnerText) : 10000;
                    key = sKey + "/MinimumInEngUnit";
                    node = paraDoc.SelectSingleNode(key);
                    Aouts[i].MinimumInEngUnit = node != null ? float.Parse(node.InnerText) : 0;
                }
            }
        }
        private void ReadCasFrequencyInSetting(XmlDocument paraDoc)
        {
            // Missing children default to status 0, 128 average counts, a KFactor of 1000 and
            // limits from 0 to 109.
            for (int i = 0; i < MaxCasFins; ++i)
            {
                string sKey = "/BriviLix3000/Fins/Fin" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                XmlNode iNode = paraDoc.SelectSingleNode(sKey);
                if (iNode != null)
                {
                    TurnedOnFins |= (uint)1 << (i % 32);
                    string key = sKey + "/AioStatus";
                    var node = paraDoc.SelectSingleNode(key);
                    Fins[i].FioStatus = node != null ? byte.Parse(node.InnerText) : (byte)0;
                    key = sKey + "/AvgCounts";
                    node = paraDoc.SelectSingleNode(key);
                    Fins[i].AverageCounts = node != null ? byte.Parse(node.InnerText) : (byte)128;
                    key = sKey + "/KFactor";
                    node = paraDoc.SelectSingleNode(key);
                    Fins[i].KFactor = node != null ? float.Parse(node.InnerText) : 1000f;
                    key = sKey + "/HighLimit";
                    node = paraDoc.SelectSingleNode(key);
                    Fins[i].HighLimit = node != null ? float.Parse(node.InnerText) : 109f;
                    key = sKey + "/LowLimit";
                    node = paraDoc.SelectSingleNode(key);
                    Fins[i].LowLimit = node != null ? float.Parse(node.InnerText) : 0f;
                }
            }
        }
        private void ReadCasDigitalInSetting(XmlDocument paraDoc)
        {
            // A Din element sets the bit. DebounceCount and DioState default to 0 when absent, and
            // a count above 65535 throws from ushort.Parse.
            for (byte i = 0; i < MaxCasDins; ++i)
            {
                string key = "/BriviLix3000/Dins/Din" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                XmlNode iNode = paraDoc.SelectSingleNode(key);
                if (iNode != null)
                {
                    Dis |= (ulong)1 << (i % 32);
                    string sKey = key + "/AvgCounts";
                    var xmlNode = paraDoc.SelectSingleNode(sKey);
                    Dins[i].DebounceCount = xmlNode != null ? ushort.Parse(xmlNode.InnerText) : (ushort)0;
                    sKey = key + "/DioState";
                    xmlNode = paraDoc.SelectSingleNode(sKey);
                    Dins[i].DioState = xmlNode != null ? byte.Parse(xmlNode.InnerText) : (byte)0;
                }
            }
        }
        private void ReadCasDigitalOutSetting(XmlDocument paraDoc)
        {
            for (byte i = 0; i < MaxCasDouts; ++i)
            {
                // The XPath ends at AvgCounts, so a Dout element without that child counts as
                // absent. In the other sections the parent element alone sets the bit.
                string key = "/BriviLix3000/Douts/Dout" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture) + "/AvgCounts";
                XmlNode iNode = paraDoc.SelectSingleNode(key);
                if (iNode != null)
                {
                    Douts[i].DebounceCount = ushort.Parse(iNode.InnerText);
                    TurnedOnDouts |= (uint)1 << (i % 32);
                }
            }
        }
        private void ReadCasPidParameters(XmlDocument paraDoc)
        {
            // The two branches differ only in MaxRate, which is read for DrygelCas with
            // ushort.MaxValue (65535) as the default. Both branches default the gains to
            // feed-forward 0, Kp 1, Ki 0.05 and Kd 0.
            for (byte i = 0; i < MaxCasPids; ++i)
            {
                string sKey = "/BriviLix3000/PidParameters/PID" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                XmlNode iNode = paraDoc.SelectSingleNode(sKey);
                if (iNode != null)
                {
                    TurnedOnPids |= (uint)1 << (i % 32);
                    if (UnitType == (ushort)DeviceType.DrygelCas)
                    {
                        string key = sKey + "/MaxRate";
                        var node = paraDoc.SelectSingleNode(key);
                        if (node != null)
                        {
                            Pids[i].MaxRate = ushort.Parse(node.InnerText);
                        }
                        else
                        {
                            Pids[i].MaxRate = ushort.MaxValue;
                        }
                        key = sKey + "/PidFeedForward";
                        node = paraDoc.SelectSingleNode(key);
                        Pids[i].PidFeedForward = node != null ? float.Parse(node.InnerText) : 0f;
                        key = sKey + "/PidKp";
                        node = paraDoc.SelectSingleNode(key);
                        Pids[i].PidKp = node != null ? float.Parse(node.InnerText) : 1f;
                        key = sKey + "/PidKi";
                        node = paraDoc.SelectSingleNode(key);
                        Pids[i].PidKi = node != null ? float.Parse(node.InnerText) : 0.05f;
                        key = sKey + "/PidKd";
                        node = paraDoc.SelectSingleNode(key);
                        Pids[i].PidKd = node != null ? float.Parse(node.InnerText) : 0f;
                    }
                    else
                    {
                        string key = sKey + "/PidFeedForward";
                        var node = paraDoc.SelectSingleNode(key);
                        Pids[i].PidFeedForward = node != null ? float.Parse(node.InnerText) : 0f;
                        key = sKey + "/PidKp";
                        node = paraDoc.SelectSingleNode(key);
                        Pids[i].PidKp = node != null ? float.Parse(node.InnerText) : 1f;
                        key = sKey + "/PidKi";
                        node = paraDoc.SelectSingleNode(key);
                        Pids[i].PidKi = node != null ? float.Parse(node.InnerText) : 0.05f;
                        key = sKey + "/PidKd";
                        node = paraDoc.SelectSingleNode(key);
                        Pids[i].PidKd = node != null ? float.Parse(node.InnerText) : 0f;
                    }
                }
            }
        }
        private void ReadCasChemicalSetting(XmlDocument paraDoc)
        {
            for (byte i = 0; i < MaxCasChems; ++i)
            {
                string sKey = "/BriviLix3000/Chemicals/Chemical" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                XmlNode iNode = paraDoc.SelectSingleNode(sKey);
                if (iNode != null)
                {
                    TurnedOnChems |= (uint)1 << (i % 32);
                    string key = sKey + "/ChemicalName";
                    var node = paraDoc.SelectSingleNode(key);
                    if (node != null)
                    {
                        // The name is stored with a NUL character appended, so the byte array ends
                        // in a terminator. An absent name becomes that terminator alone.
                        ChemicalNames[i] = SscpManager.StrToByteArray(node.InnerText + "\0");
                    }
                    else
                    {
                        ChemicalNames[i] = SscpManager.StrToByteArray("\0");
                    }
                    key = sKey + "/ChemicalType";
                    node = paraDoc.SelectSingleNode(key);
                    Chemicals[i].Type = node != null ? byte.Parse(node.InnerText) : (byte)0;
                    key = sKey + "/BaseRate";
                    node = paraDoc.SelectSingleNode(key);
                    Chemicals[i].BaseRate = node != null ? sbyte.Parse(node.InnerText) : (sbyte)0;
                    key = sKey + "/BulkDensity";
                    node = paraDoc.SelectSingleNode(key);
                    Chemicals[i].BulkDensity = node != null ? float.Parse(node.InnerText) : 1f;
                    key = sKey + "/DeliverFactor";
                    node = paraDoc.SelectSingleNode(key);
                    // DeliverFactor first falls back to an element named LbsPerRevoluton, then to
                    // 1.0. SaveCasChemicalSetting writes DeliverFactor, so the fallback matters
                    // only for files that carry that other name.
                    if (node != null)
                    {
                        Chemicals[i].DeliverFactor = float.Parse(node.InnerText);
                    }
                    else
                    {
                        key = sKey + "/LbsPerRevoluton";
                        node = paraDoc.SelectSingleNode(key);
                        Chemicals[i].DeliverFactor = node != null ? float.Parse(node.InnerText) : 1.0f;
                    }
                    key = sKey + "/LbsPerRevolution";
                    node = paraDoc.SelectSingleNode(key);
                    Chemicals[i].LbsPerRevolution = node != null ? float.Parse(node.InnerText) : 1f;
                    // RevolutionsPerSec fills this chemical's slot in the max-commands array; when
                    // absent the slot becomes ushort.MaxValue (65535). The array is sent as one
                    // packet for all chemicals, so chemicals without an element keep whatever the
                    // slot already held.
                    key = sKey + "/RevolutionsPerSec";
                    node = paraDoc.SelectSingleNode(key);
                    if (node != null)
                    {
                        ChemCyclesPerSecond[i] = ushort.Parse(node.InnerText);
                    }
                    else
                    {
                        ChemCyclesPerSecond[i] = ushort.MaxValue;
                    }
                }
            }
        }
        private void ReadCasJobSetup(XmlDocument paraDoc)
        {
            // The element names SaveCasJobSetup writes for channels 1 to 12.
            string[] channelNames = { null, "MV-S510", "MV-S511", "CSG-S512", "MV-S710", "MV-S711", "MV-S810",
                "MV-S811", "MV-S610", "MV-S611", "Channel10", "Channel11", "Channel12" };
            // Job i+1 reads its Sand volume once, defaulting to 0, and applies it to every channel
            // it reads.
            for (byte i = 0; i < (byte)DeviceData.MaxJobNum; ++i)
            {
                string node = "/BriviLix3000/JobSetup/Job" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                string xNode = node + "/Sand";
                XmlNode nNode = paraDoc.SelectSingleNode(xNode);
                float sandVolume = nNode != null ? float.Parse(nNode.InnerText) : 0f;
                const int _sand = 1;
                // j runs from 1 to LastChannelIndex and indexes channelNames, which has entries up
                // to 12, so LastChannelIndex must not exceed 12. Absent loadings become 0.
                for (int j = _sand; j <= (int)DeviceData.LastChannelIndex; ++j)
                {
                    xNode = node + "/" + channelNames[j];
                    nNode = paraDoc.SelectSingleNode(xNode);
                    Loadings[j, i].Loading = nNode != null ? float.Parse(nNode.InnerText) : 0f;
                    Loadings[j, i].Volume = sandVolume;
                }
            }

        }
        /// <summary>
        /// Reads the stage flow byte from the JobSetup/JobMode node and defaults it to 0 when
        /// absent.
        /// </summary>
        private void ReadCasStageFlowParameter(XmlDocument paraDoc)
        {
            var stageFlowNode = paraDoc.SelectSingleNode("/BriviLix3000/JobSetup/JobMode");
            stageFlow = stageFlowNode != null ? byte.Parse(stageFlowNode.InnerText) : (byte)0;
        }
        private void ReadCasAlarmPacket(XmlDocument paraDoc)
        {
            // Missing limits default to 1.0 for the high limit and 0 for the low limit.
            for (byte i = 0; i < MaxAlarms; ++i)
            {
                string sKey = "/BriviLix3000/Alarms/Alarm" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                XmlNode iNode = paraDoc.SelectSingleNode(sKey);
                if (iNode != null)
                {
                    TurnedOnAlarms |= (uint)1 << (i % 32);
                    var key = sKey + "/HighLimit";
                    var node = paraDoc.SelectSingleNode(key);
                    Alarms[i].HighLimit = node != null ? float.Parse(node.InnerText) : 1.0f;
                    key = sKey + "/LowLimit";
                    node = paraDoc.SelectSingleNode(key);
                    Alarms[i].LowLimit = node != null ? float.Parse(node.InnerText) : 0;
                }
            }
        }
        /// <summary>
        /// IsFirmwareFeatureAvailable returns true for any name, so IP configuration, EB07 version
        /// and CAN bus status retrieval are all reported as enabled, as is HMI address retrieval
        /// through IsTaskAvailable.
        /// </summary>
        public override bool ControllerIpAddressConfigEnabled() { return IsFirmwareFeatureAvailable("Eb07Version"); }
        public override bool HmiIpAddressesRetrievalEnabled()
        { return IsTaskAvailable("CasBlend4Task"); }
        public override bool Eb07VersionRetrievalEnabled() { return IsFirmwareFeatureAvailable("Eb07Version"); }
        public override bool CanBusStatusRetrievalEnabled() { return IsFirmwareFeatureAvailable("Eb07Version"); }
        /// <summary>
        /// Every CAS firmware this utility serves has the named feature and task.
        /// </summary>
        private bool IsFirmwareFeatureAvailable(string feature) { return true; }
        private bool IsTaskAvailable(string task) { return true; }
        /// <summary>
        /// Loads the XML file, resets the bitmasks and flags, then fills every section. A load
        /// failure shows the error and returns false before any state is touched. A parse failure
        /// inside a section shows the error too, and returns false after the bitmasks have been
        /// cleared and some sections already filled.
        /// </summary>
        public override bool ReadParameterFile()
        {
            // A fresh XmlDocument on each call, so nothing from an earlier file survives in the
            // DOM.
            XmlDocument paraDoc = new XmlDocument();
            try
            {
                // Load throws for a missing file or malformed XML; both cases land in the first
                // catch.
                paraDoc.Load(SettingFile);
            }
            catch (Exception e)
            {
                XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, e.Message, "File Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // Clearing here, once the file has parsed, lets each section below set bits only for
            // items this file contains.
            ClearBitmapsAndFlags();
            try
            {
                // Base-class unit info and the EEPROM key come first. The CAS sections after them
                // do not depend on each other, and the last two calls are hooks that are empty in
                // this class.
                ReadFracUnitInfo(paraDoc);
                ReadEepromKey(paraDoc);
                ReadCasHmiDisplayUnits(paraDoc);
                ReadCasTankSetting(paraDoc);
                ReadCasAnalogInSetting(paraDoc);
                ReadCasAnalogOutSetting(paraDoc);
                ReadCasFrequencyInSetting(paraDoc);
                ReadCasDigitalInSetting(paraDoc);
                ReadCasDigitalOutSetting(paraDoc);
                ReadCasPidParameters(paraDoc);
                ReadCasChemicalSetting(paraDoc);
                ReadCasJobSetup(paraDoc);
                ReadCasStageFlowParameter(paraDoc);
                ReadCasAlarmPacket(paraDoc);
                ReadDrygelVacuumAlarmSetting(paraDoc);
                ReadEductorTargetWaterRate(paraDoc);
            }
            catch (Exception e)
            {
                XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, e.Message, "File Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        public override void SaveParameterFile()
        {

            // Indent is off, so IndentChars adds nothing. NewLineHandling.Replace rewrites any
            // line breaks inside text values as CR LF.
            var xmlSettings = new XmlWriterSettings
            {
                Indent = false,
                IndentChars = "   ",
                NewLineChars = "\r\n",
                NewLineHandling = NewLineHandling.Replace
            };
            // XmlWriter.Create replaces any existing file at SettingFile. Write exceptions are not
            // caught here and reach the caller.
            using (var writer = XmlWriter.Create(SettingFile, xmlSettings))
            {
                writer.WriteStartDocument();
                // Called before the root element opens, so whatever it writes sits at document
                // level, outside BriviLix3000.
                SaveAuthorInfoAndDate(writer);
                // The root name must match the /BriviLix3000 prefix that every reader's XPath
                // starts with.
                writer.WriteStartElement("BriviLix3000");
                SaveBrivilixUnitInfo(writer);
                SaveEepromKey(writer);
                // Section order follows ReadParameterFile, except that the job mode is written
                // inside SaveCasJobSetup instead of by a step of its own.
                SaveCasHmiDisplayUnits(writer);
                SaveCasTankSetting(writer);
                SaveCasAnalogInSetting(writer);
                SaveCasAnalogOutSetting(writer);
                SaveCasFrequencyInSetting(writer);
                SaveCasDigitalInSetting(writer);
                SaveCasDigitalOutSetting(writer);
                SaveCasPidParameters(writer);
                SaveCasChemicalSetting(writer);
                SaveCasJobSetup(writer);
                SaveCasAlarmPacket(writer);
                SaveDrygelVacuumAlarmSetting(writer);
                SaveEductorTargetWaterRate(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
        }
        /// <summary>
        /// Runs the full device query in a fixed order. Each helper retries through a dialog,
        /// counts one step, and leaves decoding to GetParameterPacket and UnloadBuffer.
        /// </summary>
        public override bool RequestStwParameters(CancellationToken token)
        {
            // Step total for progress: a fixed 8, plus one step per item of each kind, two per
            // chemical (record and name), (LastJobNum + 1) times MaxChanNum steps for loadings,
            // and one per alarm. It is used only to scale the progress report.
            PacketsTotal = 8 + MaxCasAins + MaxCasAouts + MaxCasFins + MaxCasDins + MaxCasDouts + MaxCasPids + 2 * MaxCasChems
                + ((byte)DeviceData.LastJobNum + 1) * (byte)DeviceData.MaxChanNum + MaxAlarms;
            // The counter restarts at 0. Each step below adds 1 once it completes.
            questCount = 0;
            // Cleared before any query so the bitmaps and flags end up describing only what this
            // device replied with. An item whose reply is empty keeps its bit clear and is then
            // neither saved nor sent.
            ClearBitmapsAndFlags();
            // Each CAS step returns false only when the user picks Abort in its retry dialog. The
            // sequence then stops, keeping whatever earlier replies already wrote. A cancelled
            // token throws OperationCanceledException out of the method instead.
            if (!RequestUnitEepromKey(token))
                return false;
            if (!RequestCasFirmwareVersionPacket(token))
                return false;
            if (!RequestCasHmiDisplayUnitPacket(token))
                return false;
            if (!RequestCasTankLevelPacket(token))
                return false;
            if (!RequestCasAnalogInPackets(token))
                return false;
            if (!RequestCasAnalogOutPackets(token))
                return false;
            if (!RequestCasFrequencyInPackets(token))
                return false;
            if (!RequestCasDigitalInPackets(token))
                return false;
            if (!RequestCasDigitalOutPackets(token))
                return false;
            if (!RequestCasPidPackets(token))
                return false;
            if (!RequestCasChemicalPackets(token))
                return false;
            // Names are requested after the chemical records, in the same order that
            // SetStwParameters sends them.
            if (!RequestCasChemicalNamePackets(token))
                return false;
            if (!RequestCasJobSetupPackets(token))
                return false;
            // The max-commands reply fills the per-chemical cycles-per-second array, which the
            // chemical section of the file saves as RevolutionsPerSec.
            if (!RequestCasMaxCommandPacket(token))
                return false;
            if (!RequestCasStageFlowPacket(token))
                return false;
            if (!RequestCasAlarmPacket(token))
                return false;
            if (!RequestDrygelVacuumAlarmPacket(token))
                return false;
            if (!RequestEductorTargetWaterRate(token))
                return false;
            return true;
        }
        /// <summary>
        /// Sends the in-memory parameters in the same order as the request pass. Each helper
        /// decides from the bitmaps or flags whether to send, and retries through a dialog on
        /// failure.
        /// </summary>
        public override bool SetStwParameters(CancellationToken token)
        {
            // Send-side step total: a fixed 6, plus the per-item counts, plus MaxJobNum times
            // MaxChanNum loading steps to match SendCasJobSetupPackets, which loops over jobs
            // below MaxJobNum.
            numOfSteps = 6 + MaxCasAins + MaxCasAouts + MaxCasFins + MaxCasDins + MaxCasDouts + MaxCasPids + 2 * MaxCasChems
                + (byte)DeviceData.MaxJobNum * (byte)DeviceData.MaxChanNum + MaxAlarms;
            // Bitmaps are not cleared here: what gets sent is what the last file read or device
            // request left set.
            questCount = 0;
            // Display units and the tank setpoint go out only when their flags are set. Job setup,
            // max commands and stage flow go out every time, and the other sections send one
            // packet per set bit. Skipped items still count a step, so progress reaches its end.
            if (!SendCasHmiDisplayUnitsPacket(token))
                return false;
            if (!SendCasTankLevelPacket(token))
                return false;
            if (!SendCasAnalogInPackets(token))
                return false;
            if (!SendCasAnalogOutPackets(token))
                return false;
            if (!SendCasFrequencyInPackets(token))
                return false;
            if (!SendCasDigitalInPackets(token))
                return false;
            if (!SendCasDigitalOutPackets(token))
                return false;
            if (!SendCasPidPackets(token))
                return false;
            if (!SendCasChemicalsPackets(token))
                return false;
            if (!SendCasChemicalNamesPackets(token))
                return false;
            if (!SendCasJobSetupPackets(token))
                return false;
            if (!SendCasMaxCommandPacket(token))
                return false;
            if (!SendCasStageFlowPacket(token))
                return false;
            if (!SendCasAlarmPacket(token))
                return false;
            if (!SendDrygelVacuumAlarmPacket(token))
                return false;
            if (!SendEductorTargetWaterRate(token))
                return false;
            return true;
        }
        public override void SetStwIpConfig()
        {
            // LoadBuffer serializes UnitIpConfig for RootStwIpConfig, and the command is sent with
            // channel UIPCONFIG and element PARM_SET.
            var ret = SendParameterPacket((byte)SscpApplicationCode.RootStwIpConfig, SscpManager.UIPCONFIG, SscpManager.PARM_SET, (byte)Addr1.CAS);
        }
        /// <summary>
        /// Uses the version query overload without a token. It shows the same retry dialog but
        /// checks no cancellation and counts no progress step, so it can run outside the full
        /// request sequence.
        /// </summary>
        public override bool RequestFirmwareVer()
        {
            return RequestCasFirmwareVersionPacket();
        }
        public override bool RequestTaskesSwitchingTrace(CancellationToken token)
        {
            // index starts at -1 and is raised at the top of each pass, so it always equals i.
            short index = -1; //list index
            for (ushort i = 0; i < (ushort)TaskName.End; ++i)
            {
                index += 1;
                // Each query covers one task, with channel i / 2 and element i % 2. Example: i = 5
                // queries channel 2, element 1; UnloadBuffer recomputes 2 * 2 + 1 = 5 and stores
                // that reply's eight records at allTraceHistory[40..47].
                var parentTypeIndex = (byte)(i / 2);
                var taskIndex = (byte)(i % 2);
                // Unlike the parameter requests, this query has no retry dialog; the first failed
                // query ends the trace with false.
                if (!GetStw((byte)SscpApplicationCode.RootStwTaskswitchingTrace, parentTypeIndex, taskIndex, (byte)Addr1.CAS))
                {
                    return false;
                }
                token.ThrowIfCancellationRequested();
                // Progress is index * 100 / 26 before the setter's factor of 100. For index 13
                // that gives 50, reported as 5000.
                progress = (short)(index * 100 / 26);
            }
            return true;
        }
        public override bool ProfilingEnabled()
        {
            return IsTaskAvailable("CasBlend4Task");
        }
        public override bool ProfilingGet5msSlotsTimeEnabled()
        {
            return IsTaskAvailable("CasBlend4Task");
        }
        public override bool ProfilingGetTaskSwitchingDataEnabled()
        {
            return IsTaskAvailable("CasBlend4Task");
        }
        public override bool ProfilingGetTasksTimeEnabled()
        {
            return IsTaskAvailable("CasBlend4Task");
        }

        /// <summary>
        /// Used before every file read and device request so the availability state starts empty.
        /// </summary>
        protected override void ClearBitmapsAndFlags()
        {
            // The base reset runs first; this class then clears the two flags it owns.
            base.ClearBitmapsAndFlags();
            isTankLevelSetpointAvailable = false;
            EdutorTargetWaterRateAvailable = false;
        }
        /// <summary>
        /// Builds the payload for one item, then sends it as a command.
        /// </summary>
        protected override bool SendParameterPacket(byte pknum, byte chnum, byte elenum, byte addr)
        {
            // LoadBuffer returns 0 for codes or channels it does not handle. The length is passed
            // as a byte to SendSscpCommand together with DataBufffer.
            byte b = (byte)LoadBuffer(pknum, chnum, elenum);
            return SscpManager.SendSscpCommand(pknum, chnum, elenum, addr, DataBufffer, b);
        }
        /// <summary>
        /// Queries one item and hands a non-empty CAS reply to UnloadBuffer. It returns false only
        /// when the query fails or for an empty Modbus response, so callers read false as getting
        /// no usable answer.
        /// </summary>
        protected override bool GetParameterPacket(byte pknum, byte chnum, byte elnum, byte addr)
        {
            // A failed query returns false at once, and the request helpers turn that into a retry
            // dialog.
            if (!SscpManager.SendSscpQuery(pknum, chnum, elnum, addr))
                return false;
            // The reply header overwrites the four parameters. Everything below, including
            // UnloadBuffer's decoding, therefore works from the reply's packet code, channel,
            // element and address, not the query's.
            SscpManager.GetQueryReplyPacket(out pknum, out chnum, out elnum, out addr, DataBufffer, out byte length);
            if (length == 0)
            {
                byte networkType = pknum;
                // An empty Modbus response is the one empty reply treated as a failure. Other
                // empty replies fall through and return true, with nothing decoded.
                if (networkType == (byte)SscpApplicationCode.HmiModbusResponse
                    || networkType == (byte)SscpApplicationCode.RootStwModbusResponse)
                {
                    // Hmi:ModbusResponse; Pbc:ModbusResponse
                    // Modbus Response is a sscp-encapsulated reply of a Modbus request
                    // this utility does not perform Modbus request so we have no response to compare, and
                    // we don't expect a request of this utility or an external response
                    return false;
                }
            }
            // Only replies from the CAS address are decoded. A reply from any other address still
            // counts as success.
            if (addr == (byte)Addr1.CAS)
            {
                UnloadBuffer(pknum, chnum, elnum, length);
            }
            return true;
        }
        /// <summary>
        /// Queries the blend firmware version into FirmwareVer, through the HmiBlendVersion case of
        /// UnloadBuffer.
        /// </summary>
        private bool RequestCasFirmwareVersionPacket()
        {
            DialogResult result;
            do
            {
                // Reset on each pass so that a success after a retry leaves the loop. Retry
                // repeats the query, Abort returns false, and Ignore carries on as if the query
                // had succeeded, leaving FirmwareVer as it was.
                result = DialogResult.OK;
                bool fRet = GetStw((byte)SscpApplicationCode.HmiBlendVersion, 0, 0, (byte)Addr1.CAS);
                if (!fRet)
                {
                    // The database version shown in the message is the literal 0.
                    string error = string.Format("No response from {0} to {1} query, database version {2}",
                            "CAS", "BlendVersion", 0);
                    result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                }
            } while (result == DialogResult.Retry);
            if (result == DialogResult.Abort)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same query and dialog as the overload above, with a cancellation check and one progress
        /// step added for the full request sequence.
        /// </summary>
        private bool RequestCasFirmwareVersionPacket(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.OK;
                bool fRet = GetStw((byte)SscpApplicationCode.HmiBlendVersion, 0, 0, (byte)Addr1.CAS);
                if (!fRet)
                {
                    string error = string.Format("No response from {0} to {1} query, database version {2}",
                            "CAS", "BlendVersion", 0);
                    result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                }
            } while (result == DialogResult.Retry);
            if (result == DialogResult.Abort)
            {
                return false;
            }

            token.ThrowIfCancellationRequested();
            // Counts a step and reports through the base counters, which questCount and numOfSteps
            // alias.
            questCount += 1;
            ReportProgress((short)(PacketsFinished * 10000 / PacketsTotal));
            return true;
        }

        private bool RequestCasHmiDisplayUnitPacket(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.OK;
                // The reply is decoded whole into casDisplayUints, and that also sets
                // watchDogAvailable, so the units are later saved and sent.
                bool fRet = GetStw((byte)SscpApplicationCode.HmiHmiDisplayUnits, 0, 0, (byte)Addr1.CAS);
                if (!fRet)
                {
                    string error = string.Format("No response from {0} to {1} query", "CAS",
                        "HmiDisplayUnitsPacket");
                    result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                }
            } while (result == DialogResult.Retry);
            if (result == DialogResult.Abort)
            {
                return false;
            }

            token.ThrowIfCancellationRequested();
            questCount += 1;
            progress = (short)(questCount * 100 / numOfSteps);
            return true;
        }
        private bool RequestCasTankLevelPacket(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.OK;
                // A non-empty reply stores its first byte as the setpoint and marks it available.
                bool fRet = GetStw((byte)SscpApplicationCode.HmiTankControl, 0, 0, (byte)Addr1.CAS);
                if (!fRet)
                {
                    string error = string.Format("No response from {0} to {1} query", "CAS", "TankLevelPacket");
                    result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                }
            } while (result == DialogResult.Retry);
            if (result == DialogResult.Abort)
            {
                return false;
            }

            token.ThrowIfCancellationRequested();
            questCount += 1;
            progress = (short)(questCount * 100 / numOfSteps);
            return true;
        }
        private bool RequestCasAnalogInPackets(CancellationToken token)
        {
            // Queries every input from 0 to 29, with channel iLine and element 0, whatever the
            // bitmap holds. UnloadBuffer sets each bit from its reply.
            for (byte iLine = 0; iLine < MaxCasAins; ++iLine)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.OK;
                    bool fRet = GetStw((byte)SscpApplicationCode.HmiAins, iLine, 0, (byte)Addr1.CAS);
                    if (!fRet)
                    {
                        string error = $"No response from {"CAS"} to {"AinPacket"} {iLine + 1} query.";
                        result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                    }
                } while (result == DialogResult.Retry);
                if (result == DialogResult.Abort)
                {
                    return false;
                }

                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool RequestCasAnalogOutPackets(CancellationToken token)
        {
            // Same per-channel query for the 16 analog outputs, decoded into Aouts.
            for (byte iLine = 0; iLine < MaxCasAouts; ++iLine)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.OK;
                    bool fRet = GetStw((byte)SscpApplicationCode.HmiAouts, iLine, 0, (byte)Addr1.CAS);
                    if (!fRet)
                    {
                        string error = string.Format("No response from {0} to {1} query", "CAS", "AoutPacket " + (iLine + 1));
                        result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                    }
                } while (result == DialogResult.Retry);
                if (result == DialogResult.Abort)
                {
                    return false;
                }

                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool RequestCasFrequencyInPackets(CancellationToken token)
        {
            // Frequency inputs on 24 channels, decoded into Fins.
            for (byte iLine = 0; iLine < MaxCasFins; ++iLine)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.OK;
                    bool fRet = GetStw((byte)SscpApplicationCode.HmiFins, iLine, 0, (byte)Addr1.CAS);
                    if (!fRet)
                    {
                        string error = string.Format("No response from {0} to {1} query", "CAS", "FinPacket " + (iLine + 1));
                        result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                    }
                } while (result == DialogResult.Retry);
                if (result == DialogResult.Abort)
                {
                    return false;
                }

                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool RequestCasDigitalInPackets(CancellationToken token)
        {
            // Digital inputs on 24 channels, decoded into Dins.
            for (byte iLine = 0; iLine < MaxCasDins; ++iLine)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.OK;
                    bool fRet = GetStw((byte)SscpApplicationCode.HmiDins, iLine, 0, (byte)Addr1.CAS);
                    if (!fRet)
                    {
                        string error = string.Format("No response from {0} to {1} query", "CAS", "DinPacket " + (iLine + 1));
                        result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                    }
                } while (result == DialogResult.Retry);
                if (result == DialogResult.Abort)
                {
                    return false;
                }

                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool RequestCasDigitalOutPackets(CancellationToken token)
        {
            // The four digital outputs use the HmiDoutsAndStatuses code and are decoded into
            // Douts.
            for (byte iLine = 0; iLine < MaxCasDouts; ++iLine)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.OK;
                    bool fRet = GetStw((byte)SscpApplicationCode.HmiDoutsAndStatuses, iLine, 0, (byte)Addr1.CAS);
                    if (!fRet)
                    {
                        string error = string.Format("No response from {0} to {1} query", "CAS", "DoutPacket " + (iLine + 1));
                        result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                    }
                } while (result == DialogResult.Retry);
                if (result == DialogResult.Abort)
                {
                    return false;
                }

                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool RequestCasPidPackets(CancellationToken token)
        {
            // PID records for 20 channels, decoded into Pids.
            for (byte iLine = 0; iLine < MaxCasPids; ++iLine)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.OK;
                    bool fRet = GetStw((byte)SscpApplicationCode.HmiPid, iLine, 0, (byte)Addr1.CAS);
                    if (!fRet)
                    {
                        string error = string.Format("No response from {0} to {1} query", "CAS", "PidPacket " + (iLine + 1));
                        result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                    }
                } while (result == DialogResult.Retry);
                if (result == DialogResult.Abort)
                {
                    return false;
                }

                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool RequestCasChemicalPackets(CancellationToken token)
        {
            // The twelve chemical records. Their names come in a separate pass under HmiChemNames.
            for (byte iLine = 0; iLine < MaxCasChems; ++iLine)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.OK;
                    bool fRet = GetStw((byte)SscpApplicationCode.HmiChems, iLine, 0, (byte)Addr1.CAS);
                    if (!fRet)
                    {
                        string error = string.Format("No response from {0} to {1} query", "CAS", "ChemicalPacket " + (iLine + 1));
                        result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                    }
                } while (result == DialogResult.Retry);
                if (result == DialogResult.Abort)
                {
                    return false;
                }

                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool RequestCasChemicalNamePackets(CancellationToken token)
        {
            // Each name reply replaces the chemical's name buffer with a fresh MaxChemDescSize
            // array.
            for (byte iLine = 0; iLine < MaxCasChems; ++iLine)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.OK;
                    bool fRet = GetStw((byte)SscpApplicationCode.HmiChemNames, iLine, 0, (byte)Addr1.CAS);
                    if (!fRet)
                    {
                        string error = string.Format("No response from {0} to {1} query", "CAS", "ChemicalNamePacket " + (iLine + 1));
                        result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                    }
                } while (result == DialogResult.Retry);
                if (result == DialogResult.Abort)
                {
                    return false;
                }

                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool RequestCasJobSetupPackets(CancellationToken token)
        {
            // Queries every channel of each job from 0 to LastJobNum, with the channel in the
            // channel field and the job in the element field. Each reply fills several jobs of
            // that channel, stepping by 5 from the job asked for, so a later query can overwrite
            // entries an earlier one already filled.
            for (byte jobnum = 0; jobnum <= (byte)DeviceData.LastJobNum; ++jobnum)
            {
                for (byte chanum = 0; chanum < (byte)DeviceData.MaxChanNum; ++chanum)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.OK;
                        bool fRet = GetStw((byte)SscpApplicationCode.HmiResponseLoadings, chanum, jobnum, (byte)Addr1.CAS);
                        if (!fRet)
                        {
                            // The message names the job and the channel through their DeviceData
                            // enum names, with the one-based job number padded to width 2.
                            string error = string.Format("No response from {0} to {1}.{2}({3, 2}){4} query.",
                                    "CAS", "ResponseLoadings Job",
                                    ((DeviceData.JobNumber)jobnum).ToString(), jobnum + 1, ((DeviceData.ChannelNumber)chanum).ToString());
                            result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                        }
                    } while (result == DialogResult.Retry);
                    if (result == DialogResult.Abort)
                    {
                        return false;
                    }

                    token.ThrowIfCancellationRequested();
                    questCount += 1;
                    progress = (short)(questCount * 100 / numOfSteps);
                }
            }
            return true;
        }
        private bool RequestCasMaxCommandPacket(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.OK;
                // One packet covers all chemicals; the HmiMaxCommands case of UnloadBuffer spreads
                // its ushort values over the array.
                bool fRet = GetStw((byte)SscpApplicationCode.HmiMaxCommands, 0, 0, (byte)Addr1.CAS);
                if (!fRet)
                {
                    string error = string.Format("No response from {0} to {1} query", "CAS", "MaxCommandPacket");
                    result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                }
            } while (result == DialogResult.Retry);
            if (result == DialogResult.Abort)
            {
                return false;
            }

            token.ThrowIfCancellationRequested();
            questCount += 1;
            progress = (short)(questCount * 100 / numOfSteps);
            return true;
        }
        private bool RequestCasStageFlowPacket(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.OK;
                // The reply's first byte becomes stageFlow.
                bool fRet = GetStw((byte)SscpApplicationCode.HmiStage_Mode, 0, 0, (byte)Addr1.CAS);
                if (!fRet)
                {
                    string error = string.Format("No response from {0} to {1} query", "CAS", "StageFlowPacket");
                    result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                }
            } while (result == DialogResult.Retry);
            if (result == DialogResult.Abort)
            {
                return false;
            }

            token.ThrowIfCancellationRequested();
            questCount += 1;
            progress = (short)(questCount * 100 / numOfSteps);
            return true;
        }
        private bool RequestCasAlarmPacket(CancellationToken token)
        {
            // Sixteen alarm channels, decoded into Alarms.
            for (byte iLine = 0; iLine < MaxAlarms; ++iLine)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.OK;
                    bool fRet = GetStw((byte)SscpApplicationCode.HmiAlarms, iLine, 0, (byte)Addr1.CAS);
                    if (!fRet)
                    {
                        string error = string.Format("No response from {0} to {1} query", "CAS", "AlarmPacket " + (iLine + 1));
                        result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, Branding.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                    }
                } while (result == DialogResult.Retry);
                if (result == DialogResult.Abort)
                {
                    return false;
                }

                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }

        private bool SendCasHmiDisplayUnitsPacket(CancellationToken token)
        {
            // The send is skipped entirely while the display units are not valid, but the step
            // still counts.
            if (watchDogAvailable)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.OK;
                    bool fRet = SendPacket((byte)SscpApplicationCode.HmiHmiDisplayUnits, 0, 0, (byte)Addr1.CAS);
                    if (!fRet)
                    {
                        string error = string.Format("No response from {0} to {1} set.",
                                "CAS", "HmiDisplayUnits");
                        result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, "Send Error",
                            MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                    }
                } while (result == DialogResult.Retry);
                if (result == DialogResult.Abort)
                {
                    return false;
                }

            }

            token.ThrowIfCancellationRequested();
            questCount += 1;
            // Reports through the base counters directly, on the same scale as the progress setter
            // used elsewhere.
            ReportProgress((short)(PacketsFinished * 10000 / PacketsTotal));
            return true;
        }
        private bool SendCasTankLevelPacket(CancellationToken token)
        {
            // Sent only after a file setpoint or a device reply has made it available.
            if (isTankLevelSetpointAvailable)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.OK;
                    bool fRet = SendPacket((byte)SscpApplicationCode.HmiTankControl, 0, 0, (byte)Addr1.CAS);
                    if (!fRet)
                    {
                        string error = string.Format("No response from {0} to {1} set.",
                                "CAS", "TankLevelPacket");
                        result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, "Send Error",
                            MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                    }
                } while (result == DialogResult.Retry);
                if (result == DialogResult.Abort)
                {
                    return false;
                }
            }

            token.ThrowIfCancellationRequested();
            questCount += 1;
            ReportProgress((short)(PacketsFinished * 10000 / PacketsTotal));
            return true;
        }
        private bool SendCasAnalogInPackets(CancellationToken token)
        {
            for (byte iLine = 0; iLine < MaxCasAins; ++iLine)
            {
                // Input N is sent only when bit N-1 is set. Clear bits still advance the step
                // count, which keeps progress in step with numOfSteps.
                ulong ulValue = (ulong)1 << (iLine % 32);
                if ((Aus & ulValue) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.OK;
                        bool fRet = SendPacket((byte)SscpApplicationCode.HmiAins, iLine, 0, (byte)Addr1.CAS);
                        if (!fRet)
                        {
                            string error = string.Format("No response from {0} to {1} {2} set.",
                                    "CAS", "Ain", iLine + 1);
                            result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, "Send Error",
                                MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                        }
                    } while (result == DialogResult.Retry);
                    if (result == DialogResult.Abort)
                    {
                        return false;
                    }

                }
                token.ThrowIfCancellationRequested();
                questCount += 1;
                ReportProgress((short)(PacketsFinished * 10000 / PacketsTotal));
            }
            return true;
        }
        private bool SendCasAnalogOutPackets(CancellationToken token)
        {
            for (byte iLine = 0; iLine < MaxCasAouts; ++iLine)
            {
                // Same pattern for the outputs, using the uint bitmap.
                uint uiValue = (uint)(1 << (iLine % 32));
                if ((TurnedOnAouts & uiValue) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.OK;
                        bool fRet = SendPacket((byte)SscpApplicationCode.HmiAouts, iLine, 0, (byte)Addr1.CAS);
                        if (!fRet)
                        {
                            string error = string.Format("No response from {0} to {1} {2} set.", "CAS", "Aout", iLine + 1);
                            result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, "Send Error",
                                MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                        }
                    } while (result == DialogResult.Retry);
                    if (result == DialogResult.Abort)
                    {
                        return false;
                    }

                }
                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool SendCasFrequencyInPackets(CancellationToken token)
        {
            for (byte iLine = 0; iLine < MaxCasFins; ++iLine)
            {
                // Frequency inputs with a set bit are sent from Fins.
                uint uiValue = (uint)(1 << (iLine % 32));
                if ((TurnedOnFins & uiValue) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.OK;
                        bool fRet = SendPacket((byte)SscpApplicationCode.HmiFins, iLine, 0, (byte)Addr1.CAS);
                        if (!fRet)
                        {
                            string error = string.Format("No response from {0} to {1} {2} set.",
                                    "CAS", "Fin", iLine + 1);
                            result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, "Send Error",
                                MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                        }
                    } while (result == DialogResult.Retry);
                    if (result == DialogResult.Abort)
                    {
                        return false;
                    }

                }
                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool SendCasDigitalInPackets(CancellationToken token)
        {
            for (byte iLine = 0; iLine < MaxCasDins; ++iLine)
            {
                // Digital inputs use the 64-bit map, like the analog inputs.
                ulong ulValue = (ulong)1 << (iLine % 32);
                if ((Dis & ulValue) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.OK;
                        bool fRet = SendPacket((byte)SscpApplicationCode.HmiDins, iLine, 0, (byte)Addr1.CAS);
                        if (!fRet)
                        {
                            string error = string.Format("No response from {0} to {1} {2} set.",
                                    "CAS", "Din", iLine + 1);
                            result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, "Send Error",
                                MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                        }
                    } while (result == DialogResult.Retry);
                    if (result == DialogResult.Abort)
                    {
                        return false;
                    }

                }
                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool SendCasDigitalOutPackets(CancellationToken token)
        {
            for (byte iLine = 0; iLine < MaxCasDouts; ++iLine)
            {
                // Digital outputs with a set bit are sent from Douts.
                uint uiValue = (uint)(1 << (iLine % 32));
                if ((TurnedOnDouts & uiValue) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.OK;
                        bool fRet = SendPacket((byte)SscpApplicationCode.HmiDoutsAndStatuses, iLine, 0, (byte)Addr1.CAS);
                        if (!fRet)
                        {
                            string error = string.Format("No response from {0} to {1} {2} set.",
                                    "CAS", "Dout", iLine + 1);
                            result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, "Send Error",
                                MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                        }
                    } while (result == DialogResult.Retry);
                    if (result == DialogResult.Abort)
                    {
                        return false;
                    }

                }
                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool SendCasPidPackets(CancellationToken token)
        {
            for (byte iLine = 0; iLine < MaxCasPids; ++iLine)
            {
                // PID records with a set bit are sent, including MaxRate as part of the serialized
                // record.
                uint uiValue = (uint)(1 << (iLine % 32));
                if ((TurnedOnPids & uiValue) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.OK;
                        bool fRet = SendPacket((byte)SscpApplicationCode.HmiPid, iLine, 0, (byte)Addr1.CAS);
                        if (!fRet)
                        {
                            string error = string.Format("No response from {0} to {1} {2} set.",
                                    "CAS", "Pid", iLine + 1);
                            result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, "Send Error",
                                MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                        }
                    } while (result == DialogResult.Retry);
                    if (result == DialogResult.Abort)
                    {
                        return false;
                    }

                }
                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool SendCasChemicalsPackets(CancellationToken token)
        {
            for (byte iLine = 0; iLine < MaxCasChems; ++iLine)
            {
                uint uiValue = (uint)(1 << (iLine % 32));
                // Chemical records and names are sent in two passes, both gated by the same
                // TurnedOnChems bit.
                if ((TurnedOnChems & uiValue) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.OK;
                        bool fRet = SendPacket((byte)SscpApplicationCode.HmiChems, iLine, 0, (byte)Addr1.CAS);
                        if (!fRet)
                        {
                            string error = string.Format("No response from {0} to {1} {2} set.",
                                    "CAS", "Chemical", iLine + 1);
                            result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, "Send Error",
                                MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                        }
                    } while (result == DialogResult.Retry);
                    if (result == DialogResult.Abort)
                    {
                        return false;
                    }

                }
                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool SendCasChemicalNamesPackets(CancellationToken token)
        {
            for (byte iLine = 0; iLine < MaxCasChems; ++iLine)
            {
                uint uiValue = (uint)(1 << (iLine % 32));
                if ((TurnedOnChems & uiValue) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.OK;
                        // LoadBuffer sends this chemical's whole name buffer, terminator and
                        // padding included.
                        bool fRet = SendPacket((byte)SscpApplicationCode.HmiChemNames, iLine, 0, (byte)Addr1.CAS);
                        if (!fRet)
                        {
                            string error = string.Format("No response from {0} to {1} {2} set.",
                                    "CAS", "ChemicalName", iLine + 1);
                            result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, "Send Error",
                                MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                        }
                    } while (result == DialogResult.Retry);
                    if (result == DialogResult.Abort)
                    {
                        return false;
                    }

                }
                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }
        private bool SendCasJobSetupPackets(CancellationToken token)
        {
            // Loops over jobs 0 to MaxJobNum - 1 and every channel without consulting any bitmap.
            // Each packet carries that channel's records for jobs elenum, elenum + 5 and onward,
            // as LoadBuffer packs them.
            for (byte jobnum = 0; jobnum < (byte)DeviceData.MaxJobNum; ++jobnum)
            {

                for (byte chanum = 0; chanum < (byte)DeviceData.MaxChanNum; ++chanum)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.OK;
                        bool fRet = SendPacket((byte)SscpApplicationCode.HmiResponseLoadings, chanum, jobnum, (byte)Addr1.CAS);
                        if (!fRet)
                        {
                            string error = string.Format("No response from {0} to {1}.{2}({3, 2}){4} query.",
                                    "CAS", "ResponseLoadings Job",
                                    ((DeviceData.JobNumber)jobnum).ToString(), jobnum + 1, ((DeviceData.ChannelNumber)chanum).ToString());
                            result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, "Send Error",
                                MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                        }
                    } while (result == DialogResult.Retry);
                    if (result == DialogResult.Abort)
                    {
                        return false;
                    }

                    token.ThrowIfCancellationRequested();
                    questCount += 1;
                    progress = (short)(questCount * 100 / numOfSteps);
                }
            }
            return true;
        }
        private bool SendCasMaxCommandPacket(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.OK;
                // Sends all twelve cycles-per-second values as one 24-byte packet.
                bool fRet = SendPacket((byte)SscpApplicationCode.HmiMaxCommands, 0, 0, (byte)Addr1.CAS);
                if (!fRet)
                {
                    string error = string.Format("No response from {0} to {1} set.",
                            "CAS", "MaxCommandPacket");
                    result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, "Send Error",
                        MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                }
            } while (result == DialogResult.Retry);
            if (result == DialogResult.Abort)
            {
                return false;
            }

            token.ThrowIfCancellationRequested();
            questCount += 1;
            progress = (short)(questCount * 100 / numOfSteps);
            return true;
        }
        private bool SendCasStageFlowPacket(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.OK;
                // Sends the single stageFlow byte.
                bool fRet = SendPacket((byte)SscpApplicationCode.HmiStage_Mode, 0, 0, (byte)Addr1.CAS);
                if (!fRet)
                {
                    string error = string.Format("No response from {0} to {1} set.",
                            "CAS", "StageFlowPacket");
                    result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, "Send Error",
                        MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                }
            } while (result == DialogResult.Retry);
            if (result == DialogResult.Abort)
            {
                return false;
            }

            token.ThrowIfCancellationRequested();
            questCount += 1;
            progress = (short)(questCount * 100 / numOfSteps);
            return true;
        }
        private bool SendCasAlarmPacket(CancellationToken token)
        {
            for (byte iLine = 0; iLine < MaxAlarms; ++iLine)
            {
                uint uiValue = (uint)(1 << (iLine % 32));
                // Alarms with a set bit are sent; the others only count a step.
                if ((TurnedOnAlarms & uiValue) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.OK;
                        bool fRet = SendPacket((byte)SscpApplicationCode.HmiAlarms, iLine, 0, (byte)Addr1.CAS);
                        if (!fRet)
                        {
                            string error = string.Format("No response from {0} to {1} {2} set.",
                                    "CAS", "Alarm", iLine + 1);
                            result = XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, error, "Send Error",
                                MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                        }
                    } while (result == DialogResult.Retry);
                    if (result == DialogResult.Abort)
                    {
                        return false;
                    }

                }
                token.ThrowIfCancellationRequested();
                questCount += 1;
                progress = (short)(questCount * 100 / numOfSteps);
            }
            return true;
        }

        /// <summary>
        /// Decodes a reply, already in DataBufffer, into this unit's state, using the reply's own
        /// code, channel and element. For parameter packets it also sets the item's bitmap bit or
        /// flag, which is what later enables saving and sending that item.
        /// </summary>
        private void UnloadBuffer(byte pknum, byte chnum, byte elenum, byte length)
        {
            // An empty reply decodes nothing and sets no bit, so its item stays unavailable.
            if (length == 0)
            {
                // No data to process, probably means the request failed with Illegal Command or Illegal Resource
                return;
            }
            // Dispatches on the reply's packet code. Each parameter case first checks the channel
            // against its array size and ignores out-of-range replies, then decodes at offset 0.
            switch ((SscpApplicationCode)pknum)
            {
                case SscpApplicationCode.RootStwTaskswitchingTrace:
                    // The flat task index chnum * 2 + elenum must be below TaskName.End. Each
                    // reply carries 8 records, stored from 8 times that index onward.
                    if (chnum * 2 + elenum >= (byte)TaskName.End)
                        break;
                    // The record size comes from marshalling, and FromBytes reads consecutive
                    // records at multiples of it.
                    int unitSize = Marshal.SizeOf(allTraceHistory[0]);
                    for (int i = 0; i < 8; ++i)
                    {
                        allTraceHistory[i + 8 * (chnum * 2 + elenum)] = SscpManager.FromBytes<TaskSwitchingData>(dataItems, i * unitSize);
                    }
                    break;
                case SscpApplicationCode.RootStwTaskStatistics:
                    switch (chnum)
                    {
                        // A task statistics reply fills the first six entries of taskStatList.
                        case SscpManager.UPROF_FETCH_TASK:
                            int unSize1 = Marshal.SizeOf(taskStatList[0]);
                            for (int i = 0; i < 6; ++i)
                            {
                                taskStatList[i] = SscpManager.FromBytes<TaskStatData>(dataItems, i * unSize1);
                            }
                            break;
                        case SscpManager.UPROF_FETCH_SLOT_BOT:
                        case SscpManager.UPROF_FETCH_SLOT_TOP:
                            // The bottom and the top packet each carry half of the slots.
                            int unSize2 = Marshal.SizeOf(ControllerSlotsStat[0]);
                            // Each record lands at i plus MaxTaskSlots / 2 times the channel's
                            // distance from UPROF_FETCH_SLOT_BOT, so the bottom reply fills from
                            // index 0.
                            for (int i = 0; i < MaxTaskSlots / 2; ++i)
                            {
                                ControllerSlotsStat[i + MaxTaskSlots / 2 * (chnum - SscpManager.UPROF_FETCH_SLOT_BOT)] = SscpManager.FromBytes<SlotStatData>(DataBufffer, i * unSize2);
                            }
                            break;
                        case SscpManager.UPROF_MISS_5MS:
                            // One FiveMsTaskMisses record at offset 0.
                            Controller5MsTaskMisses = SscpManager.FromBytes<FiveMsTaskMisses>(DataBufffer, 0);
                            break;
                    }
                    break;
                case SscpApplicationCode.RootStw_ENABLE_DATAFLOW_TRACE:
                    // A new array sized to the reply, so systemLogBytes holds exactly the received
                    // length.
                    systemLogBytes = new Byte[length];
                    for (int i = 0; i < length; ++i)
                    {
                        systemLogBytes[i] = dataItems[i];
                    }
                    break;
                case SscpApplicationCode.RootStwIpConfig:
                    // The network packet's channel names the item.
                    switch (chnum)
                    {
                        case SscpManager.UIPADDR:
                            UnitIpAddress = SscpManager.FromBytes<uint>(DataBufffer, 0);
                            break;
                        case SscpManager.UIPCONFIG:
                            UnitIpConfig = SscpManager.FromBytes<StwIpConfig>(DataBufffer, 0);
                            break;
                        case SscpManager.UMULTICAN:
                            UnitCanStatus = SscpManager.FromBytes<MultiCanStatus>(DataBufffer, 0);
                            break;
                        case SscpManager.UHMIADDR:
                            // Zero-terminated ASCII addresses, one in each 48-byte block.
                            HmiIpsBytes = new Byte[length];
                            Array.Copy(DataBufffer, HmiIpsBytes, length);
                            break;
                        case SscpManager.UEEKEY:
                            EepromKey = SscpManager.FromBytes<uint>(DataBufffer, 0);
                            break;
                    }
                    break;
                case SscpApplicationCode.RootStw_MULTI_CAN_PERFORMANCE:
                    // The copy is bounded by both the reply length and the fixed canPerformance
                    // size.
                    for (int i = 0; i < length && i < canPerformance.Length; ++i)
                    {
                        canPerformance[i] = dataItems[i];
                    }
                    break;
                case SscpApplicationCode.RootStwEb07Version:
                    // ASCII text; a fresh buffer leaves nothing of a longer earlier reply.
                    Eb07VersionBytes = new Byte[Eb07VerLen];
                    for (int i = 0; i < length && i < Eb07VersionBytes.Length; ++i)
                    {
                        Eb07VersionBytes[i] = DataBufffer[i];
                    }
                    break;
                case SscpApplicationCode.HmiBlendVersion:
                    // A fresh FirmWareVerLen array, so bytes past a shorter reply are zero and a
                    // longer reply is cut at that length.
                    FirmwareVer = new Byte[FirmWareVerLen];
                    for (int i = 0; i < length && i < FirmwareVer.Length; ++i)
                    {
                        FirmwareVer[i] = DataBufffer[i];
                    }
                    break;
                case SscpApplicationCode.HmiHmiDisplayUnits:
                    // Receiving the record also marks it valid, which turns on its save and send.
                    casDisplayUints = SscpManager.FromBytes<HmiDisplayUnits>(dataItems, 0);
                    watchDogAvailable = true;
                    break;
                case SscpApplicationCode.HmiAlarms:
                    // Channels at or beyond MaxAlarms are ignored rather than indexed.
                    if (chnum >= (byte)MaxAlarms)
                        break;
                    Alarms[chnum] = SscpManager.FromBytes<Alarm>(dataItems, 0);
                    // chnum & 0x1F equals chnum here, because chnum is below 16.
                    TurnedOnAlarms |= (uint)(1 << (chnum & 0x1F));
                    break;
                case SscpApplicationCode.HmiTankControl:
                    tankLevelSetpoint = dataItems[0];
                    isTankLevelSetpointAvailable = true;
                    break;
                case SscpApplicationCode.HmiDesireRate:
                    // Read as a float at offset 0; the flag below marks it as received.
                    EductorTargetWaterRate = SscpManager.FromBytes<float>(dataItems, 0);
                    EdutorTargetWaterRateAvailable = true;
                    break;
                case SscpApplicationCode.HmiAins:
                    if (chnum >= (byte)MaxCasAins)
                        break;
                    Ains[chnum] = SscpManager.FromBytes<Aio>(dataItems, 0);
                    Aus |= (ulong)1 << (chnum & 0x1F);
                    break;
                case SscpApplicationCode.HmiAouts:
                    if (chnum >= (byte)MaxCasAouts)
                        break;
                    Aouts[chnum] = SscpManager.FromBytes<Aio>(dataItems, 0);
                    TurnedOnAouts |= (uint)(1 << (chnum & 0x1F));
                    break;
                case SscpApplicationCode.HmiFins:
                    if (chnum >= (byte)MaxCasFins)
                        break;
                    Fins[chnum] = SscpManager.FromBytes<Fio>(dataItems, 0);
                    TurnedOnFins |= (uint)(1 << (chnum & 0x1F));
                    break;
                case SscpApplicationCode.HmiDins:
                    if (chnum >= (byte)MaxCasDins)
                        break;
                    Dins[chnum] = SscpManager.FromBytes<Dio>(dataItems, 0);
                    Dis |= (ulong)1 << (chnum & 0x1F);
                    break;
                case SscpApplicationCode.HmiDoutsAndStatuses:
                    if (chnum >= (byte)MaxCasDouts)
                        break;
                    Douts[chnum] = SscpManager.FromBytes<Dio>(dataItems, 0);
                    TurnedOnDouts |= (uint)(1 << (chnum & 0x1F));
                    break;
                case SscpApplicationCode.HmiPid:
                    if (chnum >= (byte)MaxCasPids)
                        break;
                    Pids[chnum] = SscpManager.FromBytes<Pid>(dataItems, 0);
                    TurnedOnPids |= (uint)(1 << (chnum & 0x1F));
                    break;
                case SscpApplicationCode.HmiResponseLoadings:
                    // Rejects channels beyond the array and starting jobs past Job25.
                    if (chnum >= (byte)DeviceData.MaxChanNum || elenum > (byte)DeviceData.Job25)
                        break;
                    // The record size is measured on one array element. The loop then reads
                    // consecutive records, each for a job 5 further on. Example: a reply for job
                    // index 2 fills jobs 2, 7, 12 and onward, for as many passes as the loop bound
                    // allows.
                    var size = Marshal.SizeOf(Loadings[(uint)DeviceData.Sand, (uint)DeviceData.LastJobNum]);
                    var ptr = 0;
                    for (int i = (byte)DeviceData.Sand; i < (byte)DeviceData.JobOver / 5; ++i)
                    {
                        Loadings[chnum, elenum] = SscpManager.FromBytes<AccStage>(dataItems, ptr);
                        ptr += size;
                        elenum += 5;
                    }
                    break;
                case SscpApplicationCode.HmiChems:
                    if (chnum >= (byte)MaxCasChems)
                        break;
                    Chemicals[chnum] = SscpManager.FromBytes<Chemical>(dataItems, 0);
                    TurnedOnChems |= (uint)(1 << (chnum & 0x1F));
                    break;
                case SscpApplicationCode.HmiChemNames:
                    if (chnum >= (byte)MaxCasChems)
                        break;
                    // A fresh MaxChemDescSize buffer is assigned through ChemicalNames and filled
                    // through ChemNames, which name the same base array. Shorter names leave zero
                    // bytes after them, and longer replies are cut.
                    ChemicalNames[chnum] = new byte[MaxChemDescSize];
                    for (int i = 0; i < length && i < ChemNames[chnum].Length; ++i)
                    {
                        ChemNames[chnum][i] = (dataItems[i]);
                    }
                    break;
                case SscpApplicationCode.HmiMaxCommands:
                case SscpApplicationCode.HmiMaxChems:
                    // size1 is 2, the marshalled size of a ushort. The loop reads one value per
                    // chemical and stops once it has used up the reply length: a 24-byte reply
                    // fills all 12, while an 8-byte reply fills 4 and leaves the rest as they
                    // were.
                    var size1 = Marshal.SizeOf(ChemCyclesPerSecond[0]);
                    var index = 0;
                    for (int i = 0; i < MaxCasChems; ++i)
                    {
                        ChemCyclesPerSecond[i] = SscpManager.FromBytes<UInt16>(dataItems, index);
                        index += size1;
                        if (index == length)
                            break;
                    }
                    break;
                case SscpApplicationCode.HmiStage_Mode:
                    // The mode is the reply's first byte.
                    stageFlow = dataItems[0];
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Serializes the in-memory value for one packet code and channel into DataBufffer and
        /// returns its byte count. Codes it does not list, and out-of-range channels, return 0.
        /// </summary>
        private int LoadBuffer(byte pknum, byte chnum, byte elenum)
        {
            int dataLenth = 0;
            switch ((SscpApplicationCode)pknum)
            {
                case SscpApplicationCode.RootStw_ENABLE_DATAFLOW_TRACE:
                    {
                        // Returns a length of 1 and leaves the buffer's first byte as it was.
                        dataLenth = 1;
                    }
                    break;
                case SscpApplicationCode.RootStwIpConfig:
                    {
                        // GetBytes writes the marshalled struct into the buffer and returns its
                        // size.
                        dataLenth = SscpManager.GetBytes<StwIpConfig>(UnitIpConfig, DataBufffer);
                        break;
                    }
                case SscpApplicationCode.HmiHmiDisplayUnits:
                    {
                        dataLenth = SscpManager.GetBytes<HmiDisplayUnits>(casDisplayUints, dataItems);
                        break;
                    }
                case SscpApplicationCode.HmiTankControl:
                    {
                        // Marshal.SizeOf of a byte is 1, so the packet carries just the setpoint.
                        dataLenth = Marshal.SizeOf(tankLevelSetpoint);
                        dataItems[0] = tankLevelSetpoint;
                        break;
                    }
                case SscpApplicationCode.HmiAlarms:
                    {
                        // An out-of-range channel breaks out with a length of 0, so the command
                        // goes out with no data.
                        if (chnum >= (byte)MaxAlarms)
                            break;
                        dataLenth = SscpManager.GetBytes<Alarm>(Alarms[chnum], dataItems);

                    }
                    break;
                case SscpApplicationCode.HmiDesireRate:
                    {
                        dataLenth = SscpManager.GetBytes<float>(EductorTargetWaterRate, dataItems);

                    }
                    break;
                case SscpApplicationCode.HmiAins:
                    {
                        if (chnum >= (byte)MaxCasAins)
                            break;
                        dataLenth = SscpManager.GetBytes<Aio>(Ains[chnum], dataItems);

                    }
                    break;
                case SscpApplicationCode.HmiAouts:
                    {
                        if (chnum >= (byte)MaxCasAouts)
                            break;
                        dataLenth = SscpManager.GetBytes<Aio>(Aouts[chnum], dataItems);
                    }
                    break;
                case SscpApplicationCode.HmiFins:
                    {
                        if (chnum >= (byte)MaxCasFins)
                            break;
                        dataLenth = SscpManager.GetBytes<Fio>(Fins[chnum], dataItems);
                    }
                    break;
                case SscpApplicationCode.HmiDins:
                    {
                        if (chnum >= (byte)MaxCasDins)
                            break;
                        dataLenth = SscpManager.GetBytes<Dio>(Dins[chnum], dataItems);
                    }
                    break;
                case SscpApplicationCode.HmiDoutsAndStatuses:
                    {
                        if (chnum >= (byte)MaxCasDouts)
                            break;
                        dataLenth = SscpManager.GetBytes<Dio>(Douts[chnum], dataItems);
                    }
                    break;
                case SscpApplicationCode.HmiPid:
                    {
                        if (chnum >= (byte)MaxCasPids)
                            break;
                        dataLenth = SscpManager.GetBytes<Pid>(Pids[chnum], dataItems);
                    }
                    break;
                case SscpApplicationCode.HmiResponseLoadings:
                    {
                        // Same range check as the loadings decode in UnloadBuffer. Records are
                        // then packed back to back for jobs elenum, elenum + 5 and onward,
                        // mirroring the decode.
                        if (chnum >= (byte)DeviceData.MaxChanNum || elenum > (byte)DeviceData.Job25)
                            break;
                        // A scratch buffer of one record's size holds each serialized record
                        // before it is copied to its offset in dataItems.
                        byte[] buffer = new byte[Marshal.SizeOf(typeof(AccStage))];
                        int index = 0;
                        // The declared length is 25 records' worth of bytes.
                        dataLenth = Marshal.SizeOf(Loadings[chnum, elenum]) * 25;
                        for (int i = (byte)DeviceData.Sand; i < (byte)DeviceData.JobOver / 5; ++i)
                        {
                            var size = SscpManager.GetBytes<AccStage>(Loadings[chnum, elenum], buffer);
                            for (int j = 0; j < size; ++j)
                            {
                                dataItems[index] = (buffer[j]);
                                index++;
                            }
                            elenum += 5;
                        }
                    }
                    break;
                case SscpApplicationCode.HmiChems:
                    {
                        if (chnum >= (byte)MaxCasChems)
                            break;
                        dataLenth = SscpManager.GetBytes<Chemical>(Chemicals[chnum], dataItems);

                    }
                    break;
                case SscpApplicationCode.HmiChemNames:
                    {
                        if (chnum >= (byte)MaxCasChems)
                            break;
                        // The whole stored name buffer is sent, including the terminator and any
                        // zero padding.
                        dataLenth = ChemNames[chnum].Length;
                        for (int i = 0; i < dataLenth; ++i)
                        {
                            dataItems[i] = (ChemNames[chnum][i]);
                        }
                    }
                    break;
                case SscpApplicationCode.HmiMaxCommands:
                case SscpApplicationCode.HmiMaxChems:
                    {
                        byte[] buffer = new byte[sizeof(ushort)];
                        var index = 0;
                        // 12 values of 2 bytes each give 24 bytes. Each value is serialized in
                        // turn into the two-byte scratch buffer and appended.
                        dataLenth = Marshal.SizeOf(ChemCyclesPerSecond[0]) * MaxCasChems;
                        for (int i = 0; i < MaxCasChems; ++i)
                        {
                            var numBytes = SscpManager.GetBytes<ushort>(ChemCyclesPerSecond[i], buffer);
                            for (int j = 0; j < numBytes; ++j)
                            {
                                dataItems[index] = (buffer[j]);
                                index++;
                            }
                        }
                    }
                    break;
                case SscpApplicationCode.HmiStage_Mode:
                    {
                        // One byte for stageFlow.
                        dataLenth = Marshal.SizeOf(stageFlow);
                        dataItems[0] = stageFlow;
                        break;
                    }
                default:
                    break;
            }
            return dataLenth;
        }
        /// <summary>
        /// Placeholder step for a packet a subclass may add. It only checks cancellation and counts
        /// one step, so the request total can still be reached when no subclass adds the packet.
        /// </summary>
        protected virtual bool RequestDrygelVacuumAlarmPacket(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            questCount += 1;
            progress = (short)(questCount * 100 / numOfSteps);
            return true;
        }
        /// <summary>
        /// Same placeholder step on the send side.
        /// </summary>
        protected virtual bool SendDrygelVacuumAlarmPacket(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            questCount += 1;
            progress = (short)(questCount * 100 / numOfSteps);
            return true;
        }
        /// <summary>
        /// Empty here. SaveParameterFile and ReadParameterFile call these so a subclass can add its
        /// own XML section.
        /// </summary>
        protected virtual void SaveDrygelVacuumAlarmSetting(XmlWriter writer) { }
        protected virtual void ReadDrygelVacuumAlarmSetting(XmlDocument paraDoc) { }
        /// <summary>
        /// Placeholder request step for the eductor water rate. A subclass can query HmiDesireRate
        /// here; UnloadBuffer already decodes that reply.
        /// </summary>
        protected virtual bool RequestEductorTargetWaterRate(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            questCount += 1;
            progress = (short)(questCount * 100 / numOfSteps);
            return true;
        }
        /// <summary>
        /// Placeholder send step. LoadBuffer can already serialize EductorTargetWaterRate for
        /// HmiDesireRate.
        /// </summary>
        protected virtual bool SendEductorTargetWaterRate(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            questCount += 1;
            progress = (short)(questCount * 100 / numOfSteps);
            return true;
        }
        /// <summary>
        /// Empty here; a subclass can save and read the eductor rate in its own XML element.
        /// </summary>
        protected virtual void SaveEductorTargetWaterRate(XmlWriter writer) { }
        protected virtual void ReadEductorTargetWaterRate(XmlDocument paraDoc) { }
    }
}
