/*
 * Moves a blender unit's parameter set between an XML parameter file and the unit, using SSCP
 * query and command packets sent through SscpManager. Channel tables held here and in the
 * AbstractFracUnit base are filled either by the file readers or by UnloadBuffer as unit replies
 * arrive. Most tables carry validity masks, and most save and send sweeps handle only flagged
 * channels. Every transfer goes through GetParameterPacket or SendParameterPacket, which route by
 * page address to an ADC or an ACC encoder or decoder. After a failed transfer the user picks Yes
 * to retry, No to skip or Cancel to stop, and each step advances one shared progress count.
 */
using System;
using System.Text;
using System.Xml;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;
using System.Runtime.InteropServices;

using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using DevExpress.LookAndFeel;

using ParameterLoadingUtility.Communications;

namespace ParameterLoadingUtility.BrivilixUnits
{
    /// <summary>
    /// derived class representing Blender units
    /// </summary>
    public sealed class Blender : AbstractFracUnit
    {
        #region //Private fields
        /// <summary>
        /// Channel limits used by the file readers and savers, and by the range guards in the
        /// packet encoders and decoders. The request and send loops use their own literal counts
        /// instead. They sweep 8 analog outs and 8 frequency ins against limits of 12, and 14
        /// chemicals against a limit of 12. Channels the loops do not reach can still come from a
        /// file and be saved, but are never queried.
        /// </summary>
        private const int MaxAugers = 3;
        private const int MaxBlenderChems = 12;
        private const int MaxBlenderPids = 8;
        private const int MaxBlenderAccPids = 16;
        private const int MaxBlenderDins = 16;
        private const int MaxBlenderDouts = 4;
        private const int MaxBlenderFins = 12;
        private const int MaxBlenderAouts = 12;
        private const int MaxBlenderAins = 24;
        private const int MaxBlenderAdcAlarm = 16;
        private const int MaxBlenderAccAlarm = 16;
        /// <summary>
        /// Number of trace entries in one task-switching packet. UnloadBufferAdc multiplies a
        /// packet's position in the task sequence by this to find the trace-table index where that
        /// packet's entries begin.
        /// </summary>
        private const int TaskSwitchingDatasPerPacket = 30;

        /// <summary>
        /// Three auger records. They are read whole from the AugerController section, packed one
        /// per BlenderAugerView packet and always saved. No validity mask applies, so every auger
        /// is queried, sent and written whether or not it was read.
        /// </summary>
        private readonly Auger[] augers;
        /// <summary>
        /// ADC job stages. The file reader and saver touch only stages 0 to 2. The packet decoder
        /// and encoder step two stages per packet and reach stage 8.
        /// </summary>
        private readonly AdcStage[] adcJobStages;
        /// <summary>
        /// Channel description tables, indexed by 0-based channel. The savers write the entry for
        /// each saved channel as that element's Unit attribute. The readers never look at Unit
        /// attributes, so these texts only label the file.
        /// </summary>
        private readonly string[] ainAdcDescriptions;
        /// <summary>
        /// Holds 41 entries. SaveBlenderAccAnalogInSetting walks only MaxBlenderAins of them, so
        /// entries from index 24 onward never reach a file.
        /// </summary>
        private readonly string[] ainAccDescriptions;
        private readonly string[] aoutAdcDescriptions;
        private readonly string[] aoutAccDescriptions;
        private readonly string[] finAdcDescriptions;
        private readonly string[] finAccDescriptions;
        private readonly string[] dinAdcDescriptions;
        private readonly string[] dinAccDescriptions;
        private readonly string[] doutAdcDescriptions;
        private readonly string[] doutAccDescriptions;
        private readonly string[] pidAdcDescriptions;
        private readonly string[] pidAccDescriptions;
        /// <summary>
        /// Labels the ACC alarms. alarmAdcDescriptions below labels the ADC alarms. The two tables
        /// differ only at index 12, which is set here and null there.
        /// </summary>
        private readonly string[] alarmDescriptions;
        private readonly string[] alarmAdcDescriptions;
        /// <summary>
        /// Display-unit codes for the HMI. A unit reply replaces the whole record. The file reader
        /// changes single fields, and only when DispHmiDisplayUnit has children. The encoder always
        /// packs the whole record.
        /// </summary>
        private HmiDisplayUnits blenderDisplayUints;
        /// <summary>
        /// Tub level and paddle setpoints are one byte each, and each has an availability flag. A
        /// flag is set only when its value came from the file or from a unit reply. The flag gates
        /// both the matching send step and the TubSetting element in the saved file.
        /// </summary>
        private byte tubLevelSetpoint;
        private byte tubPaddleSetpoint;
        private bool isTubLevelSetpointAvailable;
        private bool isTubPaddleSetpointAvailable;
        /// <summary>
        /// One stage-control byte. Unlike the tub setpoints it has no availability flag, so
        /// SendBlenderStageControlPacket always sends it. It is saved as UnitIsController inside
        /// JobSetup.
        /// </summary>
        private byte stageControl;
        #endregion

        #region //Names joined to the base members
        // This file's own names for members that AbstractFracUnit holds.
        private ParameterLoadingUtility.Forms.MainForm Context { get { return Owner; } }
        /// <summary>
        /// Reads and writes the base's UnitTypeId. The constructor stores its unitType argument
        /// through this alias.
        /// </summary>
        private ushort unitType { get { return UnitTypeId; } set { UnitTypeId = value; } }
        /// <summary>
        /// The XML path used by both ReadParameterFile and SaveParameterFile. SaveParameterFile
        /// overwrites the file at this path.
        /// </summary>
        private String filePathName { get { return XmlFileName; } set { XmlFileName = value; } }
        /// <summary>
        /// sscpBuffer and DataBufffer name the same packet buffer. Each encoder and decoder reads
        /// or writes the same bytes whichever name it uses, so a load before a send and an unload
        /// after a query must not overlap.
        /// </summary>
        private Byte[] sscpBuffer { get { return DataBufffer; } set { DataBufffer = value; } }
        /// <summary>
        /// calibrationPageCreated and IsHmiDisplayUnitsAvailable both stand for
        /// DisplayUnitsAvailable. That flag gates the display-unit send and the display-unit
        /// children in the saved file.
        /// </summary>
        private bool calibrationPageCreated { get { return DisplayUnitsAvailable; } set { DisplayUnitsAvailable = value; } }
        private bool IsHmiDisplayUnitsAvailable() { return DisplayUnitsAvailable; }

        /// <summary>
        /// Count of finished packet steps in the current sweep. RequestStwParameters and
        /// SetStwParameters reset it to 0, and each step adds one, whether it was transferred,
        /// skipped by a mask, or dropped with No.
        /// </summary>
        private int sscpJobProgress { get { return PacketsFinished; } set { PacketsFinished = value; } }
        /// <summary>
        /// maxJobProgessForUnit and BGWorkerJobTotalProgress both read and write PacketsTotal. The
        /// sweeps' lines that assign one to the other therefore store the same total back.
        /// </summary>
        private int maxJobProgessForUnit { get { return PacketsTotal; } set { PacketsTotal = value; } }
        private int BGWorkerJobTotalProgress { get { return PacketsTotal; } set { PacketsTotal = value; } }
        // A percentage; the base reports hundredths.
        private int BGWorkerProgrss { set { ReportProgress((short)(value * 100)); } }

        /// <summary>
        /// ADC-side channel tables owned by the base. The index is the 0-based channel number the
        /// packets carry, and the decoders drop replies whose channel is at or above the matching
        /// Max constant.
        /// </summary>
        private Aio[] adcAios { get { return AnalogIns; } set { AnalogIns = value; } }
        private Aio[] adcAous { get { return AnalogOuts; } set { AnalogOuts = value; } }
        private Fio[] adcFios { get { return FrequencyIns; } set { FrequencyIns = value; } }
        private Dio[] adcDios { get { return DigitalIns; } set { DigitalIns = value; } }
        private Dio[] adcOdios { get { return DigitalOuts; } set { DigitalOuts = value; } }
        private Pid[] adcPids { get { return Pids; } set { Pids = value; } }
        private Alarm[] adcAlms { get { return Alarms; } set { Alarms = value; } }
        /// <summary>
        /// ACC-side counterparts of the tables above. They are filled by the packets addressed to
        /// SscpManager.BlockBasedDataBaseAddr and by the Acc sections of the file.
        /// </summary>
        private Aio[] accAios { get { return AnologInsAcc; } set { AnologInsAcc = value; } }
        private Aio[] accAous { get { return AnalogOutsAcc; } set { AnalogOutsAcc = value; } }
        private Fio[] accFios { get { return FrequencyInsAcc; } set { FrequencyInsAcc = value; } }
        private Dio[] accDios { get { return DigitalInsAcc; } set { DigitalInsAcc = value; } }
        private Dio[] accOdios { get { return DigitalOutsAcc; } set { DigitalOutsAcc = value; } }
        private Pid[] accPids { get { return PidsAcc; } set { PidsAcc = value; } }
        private Alarm[] accAlms { get { return AlarmsAcc; } set { AlarmsAcc = value; } }
        /// <summary>
        /// Two-dimensional. The first index is the slot, 0 to 15 in packets and 0 to 11 in the
        /// file. The second is the element index, which the ACC job-setup codecs step by 3 from the
        /// packet's starting task.
        /// </summary>
        private AccStage[,] accJobStages { get { return AccJobStages; } set { AccJobStages = value; } }
        private Chemical[] chemistryStages { get { return Chemicals; } set { Chemicals = value; } }
        /// <summary>
        /// Raw ASCII name bytes per chemical. A file read stores the encoded name at its exact
        /// length. A unit reply stores a fresh SscpManager.UDpMaxBytesForChemicalName-byte buffer.
        /// The length of this array, and so of the name packet, depends on where the name came
        /// from.
        /// </summary>
        private Byte[][] blenderChemicals { get { return ChemicalNames; } set { ChemicalNames = value; } }
        /// <summary>
        /// Max-command values per chemical. One BlenderChemicalMaxCmd packet carries all 12 of
        /// them, with no validity mask.
        /// </summary>
        private UInt16[] chemistryMaxCommands { get { return MaxChemicalCommand; } set { MaxChemicalCommand = value; } }

        /// <summary>
        /// Validity masks: bit n set means channel n holds data from the last file or unit read,
        /// and may be saved and sent. Digital-in and analog-in masks are 64-bit; the others are
        /// 32-bit. The bits are only ever set in this class, and clearing is left to
        /// ClearBitmapsAndFlags.
        /// </summary>
        private ulong lavalidAinBitSet { get { return BitmapAnalogIns; } set { BitmapAnalogIns = value; } }
        private UInt32 advalidAoutBitSet { get { return BitmapAnalogOuts; } set { BitmapAnalogOuts = value; } }
        private UInt32 ladfvalidFinBitSet { get { return BitmapFrequencyIn; } set { BitmapFrequencyIn = value; } }
        private ulong ldvalidDinBitSet { get { return BitmapDigitalIns; } set { BitmapDigitalIns = value; } }
        private UInt32 dvalidDoutBitSet { get { return BitmapDigitalOuts; } set { BitmapDigitalOuts = value; } }
        private UInt32 dvalidPidBitSet { get { return BitmapPids; } set { BitmapPids = value; } }
        private UInt32 dvalidAlarmBitSet { get { return BitmapAlarms; } set { BitmapAlarms = value; } }
        private ulong laavalidAinBitSet { get { return BitmapAnalogInsAcc; } set { BitmapAnalogInsAcc = value; } }
        private UInt32 laavalidAoutBitSet { get { return BitmapAnalogOutsAcc; } set { BitmapAnalogOutsAcc = value; } }
        private UInt32 lafvalidFinBitSet { get { return BitmapFrequencyInsAcc; } set { BitmapFrequencyInsAcc = value; } }
        private ulong ladvalidDinBitSet { get { return BitmapDigitalInsAcc; } set { BitmapDigitalInsAcc = value; } }
        private UInt32 advalidDoutBitSet { get { return BitmapDigitalOutsAcc; } set { BitmapDigitalOutsAcc = value; } }
        private UInt32 avalidPidBitSet { get { return BitmapPidsAcc; } set { BitmapPidsAcc = value; } }
        private UInt32 avalidAlarmBitSet { get { return BitmapAlarmsAcc; } set { BitmapAlarmsAcc = value; } }
        /// <summary>
        /// Chemical mask. It gates the chemical and chemical-name sends, the Chemical section of
        /// the saved file, and the Proppant9Loading to Proppant12Loading elements of the job setup.
        /// </summary>
        private UInt32 lvalidChBitSet { get { return BitmapChimicals; } set { BitmapChimicals = value; } }

        /// <summary>
        /// Query path: asks the unit for one packet and decodes the reply into the tables. Every
        /// Request... method calls this.
        /// </summary>
        private bool senderToHandler(byte pknum, byte chnum, byte elnum, byte addr) { return GetParameterPacket(pknum, chnum, elnum, addr); }
        /// <summary>
        /// Command path: encodes the tables into one packet and sends it to the unit. Every Send...
        /// method and the IP setters call this.
        /// </summary>
        private bool senderFromHandler(byte pknum, byte chnum, byte elenum, byte addr) { return SendParameterPacket(pknum, chnum, elenum, addr); }
        #endregion

        #region //Constructors
        /// <summary>
        /// Initializes a new instance of the Blender class.
        /// </summary>
        public Blender(ParameterLoadingUtility.Forms.MainForm context , ushort unitType ,System.Threading.SynchronizationContext uicontext)
            : base(context , uicontext)
        {
            // 24
            ainAdcDescriptions = new string[] { "Bulk Blender Pressure", "Liquid Chemical Pressure", "Liquid Chemical Flow", null, "Proppant Additive Pressure", "Proppant Additive Flow", "Blender Discharge Pressure", "Background Treating Pressure and Available Fluid", null, "Slurry Tub Level", null, null, null, null, null, "Fluid Tubs Total Level", null, null, "HTT Hydraulic Power Supply Oil Level", null, "Suction/Discharge Differential Temperature", "Suction/Discharge Differential Pressure", null, null };

            ainAccDescriptions = new string[] { "Bulk Blender Pressure", "Liquid Chemical Pressure", "Liquid Chemical Flow", null, "Proppant Additive Pressure", "Proppant Additive Flow", "Blender Discharge Pressure", "Background Treating Pressure and Available Fluid","Fluid Temperature in Blender", "Slurry Tub Level", "Blender Discharge Rate and Density", "Background Available Fluid in Blender Tubs", "Fluid Concentration in Blender Discharge", "Proppant Additive Concentration", "Background Available Fluid", "Return Carrier Fluid Rate", "Proppant Concentration Before Hydration Unit", "Suction Proppant Rate in MC120 MDS", "Dry Chemical Concentration In Fracturing Fluid", "Fluid Additive Concentration In Fracturing Fluid", "Fluid Additive Blender Discharge Concentration in PPM", "Total Fluid Additive Concentration In Fracturing Fluid", "Liquid Washdown Pressure", "Viscosity Additive Concentration In Fracturing Fluid", "Viscosity Carrier Rate", "Fluid Tubs Total Level", null, null, null, null, null, "HTT Hydraulic Power Supply Oil Level", null, "Suction/Discharge Differential Temperature", "Suction/Discharge Differential Pressure", null, null, null, null, null, "Hydraulic System Oil Level" };

            // 12
            aoutAdcDescriptions = new string[] { null, null, null, null, null, null, null, null, null, null, null, null };

            // 12
            aoutAccDescriptions = new string[] { null, null, null, null, null, null, null, null, null, null, null, null };

            // 12
            finAdcDescriptions = new string[] { "Blender Tub Volume", "PSGU Volume", "Liquid Chemical Flow", null, "Proppant Additive Flow", null, "MC120 MDS Volumetric Rate", null, null, null, null, null };

            // 12
            finAccDescriptions = new string[] { "Blender Tub Volume", "PSGU Volume", "Liquid Chemical Flow", null, "Proppant Additive Flow", "HTT Hydraulic Power Supply DC Output", "MC120 MDS Volumetric Rate", null, null, null, null, "Hydraulic Power Supply DC Output" };

            // 16
            dinAdcDescriptions = new string[] { "Hydraulic Power Supply Status Permissive Light", "Tub Low Level Panel Lights Flashing Alarm", "Low Level Alarm Silenced Light", "HTT Panel Lights Flashing Alarm", "Blender 120 Volt Power Failure Light", null, null, "HTT Power A/C #1 Power Failure Light", "HTT Power A/C #2 Power Failure Light", "Fluid Tub Rupture Disk Failure Light", "Density Notification", "Fluid Tub Common Low Level Status", "Proppant Valves Closed Notification", "HTT Pneumatic Failure Light", "Surface Line Washdown Low Wash Tank Level Alarm", "Proppant High Level Alarm" };

            // 16
            dinAccDescriptions = new string[] { "Hydraulic Power Supply Status Permissive Light", "Tub Low Level Panel Lights Flashing Alarm", "Low Level Alarm Silenced Light", "HTT Panel Lights Flashing Alarm", "Blender 120 Volt Power Failure Light", null, null, "HTT Power A/C #1 Power Failure Light", "HTT Power A/C #2 Power Failure Light", "Fluid Tub Rupture Disk Failure Light", "Density Notification", "Fluid Tub Common Low Level Status", "Proppant Valves Closed Notification", "HTT Pneumatic Failure Light", "Surface Line Washdown Low Wash Tank Level Alarm", "Proppant High Level Alarm" };

            // 4
            doutAdcDescriptions = new string[] { null, null, null, null };

            // 4
            doutAccDescriptions = new string[] { null, null, null, null };

            // 8
            pidAdcDescriptions = new string[] { null, null, null, null, null, null, null, null };

            // 16
            pidAccDescriptions = new string[] { null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };

            // 16
            alarmDescriptions = new string[] { "Slurry Tub Level", "Fluid Tubs Total Level", null, "HTT Hydraulic Power Supply Oil Level", null, "Suction/Discharge Differential Temperature", "Suction/Discharge Differential Pressure", null, null, null, null, null, "Hydraulic System Oil Level", null, null, null };

            // 16
            alarmAdcDescriptions = new string[] { "Slurry Tub Level", "Fluid Tubs Total Level", null, "HTT Hydraulic Power Supply Oil Level", null, "Suction/Discharge Differential Temperature", "Suction/Discharge Differential Pressure", null, null, null, null, null, null, null, null, null };

            // Creates the display-unit record up front, so the HMI encoder has a value to pack
            // before any file or unit read.
            blenderDisplayUints = new HmiDisplayUnits();

            // Stage and auger tables are fixed-size arrays indexed by the channel numbers used in
            // the packets. Readers and decoders guard every index against these sizes. The ADC
            // job packets 0 to 7 each carry two stages, so packet 7 ends at stage 8.
            adcJobStages = new AdcStage[9];
            augers = new Auger[3];

            // The values below seed the base-class settings.
            this.UnitTypeName = "Blender";
            // Stored through the alias into the base's UnitTypeId. UnitTypesMatch and
            // UseNewStyleIpAddressEditWindow both test this value.
            this.unitType = unitType;
        }
        #endregion

        #region //Public Methods
        /// <summary>
        /// check unit board type
        /// </summary>
        public override bool UnitTypesMatch()
        {
            // Matches only the two SscpManager Blender half-board codes. Every other code returns
            // false.
            switch (unitType)
            {
                case SscpManager.BlenderTopHalf:
                case SscpManager.BlenderBottomHalf:
                    return true;

                default:
                    return false;
            }
        }

        public override bool ProfilingEnabled()
        {
            // All four profiling queries follow the main window's Profiling menu.
            return this.Owner.AcBlenderProfiling.Enabled;
        }

        public override bool ProfilingGet5msSlotsTimeEnabled()
        {
            return this.Owner.AcBlenderProfiling.Enabled;
        }

        public override bool ProfilingGetTaskSwitchingDataEnabled()
        {
            return this.Owner.AcBlenderProfiling.Enabled;
        }

        public override bool ProfilingGetTasksTimeEnabled()
        {
            return this.Owner.AcBlenderProfiling.Enabled;
        }
        

        public override bool ControllerIpAddressConfigEnabled()
        {
            // IP configuration, EB07 version retrieval and CAN bus status all follow the enabled
            // state of the main window's Controller menu.
            return ((ParameterLoadingUtility.Forms.MainForm)this.Context).AcBlenderCfgIpAddress.Enabled;
        }

        /// <summary>
        /// Blender units never offer HMI IP address retrieval, whatever the menu state.
        /// </summary>
        public override bool HmiIpAddressesRetrievalEnabled()
        {
            return false;
        }

        /// <summary>
        /// Check if to retrieve FW version in CAN Bus Status
        /// </summary>
        /// <returns></returns>
        public override bool Eb07VersionRetrievalEnabled()
        {
            return ((ParameterLoadingUtility.Forms.MainForm)this.Context).AcBlenderCfgIpAddress.Enabled;
        }
        public override bool CanBusStatusRetrievalEnabled()
        {
            return ((ParameterLoadingUtility.Forms.MainForm)this.Context).AcBlenderCfgIpAddress.Enabled;
        }

        /// <summary>
        /// Read the a parameter file for this unit type
        /// </summary>
        /// <returns>true for okay, false for failure</returns>
        public override bool ReadParameterFile()
        {
            XmlDocument paraDoc = new XmlDocument();
            // With no resolver set, the loader fetches no external DTD or entity that the file
            // names.
            paraDoc.XmlResolver = null;

            try
            {
                // A missing file or malformed XML goes to the catch below before anything is
                // cleared. The method then returns false with every table, mask and flag as it
                // was.
                paraDoc.Load(this.filePathName);
            }
            catch (Exception e)
            {
                DialogResult answer = XtraMessageBox.Show(UserLookAndFeel.Default, e.Message, "XML Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Every validity mask and flag is cleared from here on. If a parse below throws, the
            // message is shown and the method returns false with the set partly filled.
            this.ClearBitmapsAndFlags();

            try
            {
                // The readers run in the same section order the saver writes. Each one looks up
                // its own elements by absolute XPath, so the order matters only if a parse throws.
                // In that case the sections read before the throw keep their new values and mask
                // bits, and the later sections keep their old values and stay unflagged.
                ReadBlenderHmiDisplayUnits(paraDoc);

				ReadBlenderAugerSetting(paraDoc);
				ReadBlenderTubSetting(paraDoc);

				ReadBlenderAdcAnalogInSetting(paraDoc);
				ReadBlenderAdcAnalogOutSetting(paraDoc);
				ReadBlenderAdcFrequencyInSetting(paraDoc);
				ReadBlenderAdcDigitalInSetting(paraDoc);
				ReadBlenderAdcDigitalOutSetting(paraDoc);
				ReadBlenderAdcPidParameters(paraDoc);
				ReadBlenderAdcAlarm(paraDoc);

				ReadBlenderAccAnalogInSetting(paraDoc);
				ReadBlenderAccAnalogOutSetting(paraDoc);
				ReadBlenderAccFrequencyInSetting(paraDoc);
				ReadBlenderAccDigitalInSetting(paraDoc);
				ReadBlenderAccDigitalOutSetting(paraDoc);
				ReadBlenderAccPidParameters(paraDoc);
				ReadBlenderChemicalSetting(paraDoc);
				ReadBlenderStageControlParameter(paraDoc);
				ReadBlenderAccAlarm(paraDoc);
                
				// Job setup runs last. It reads stages 1 to 3 and each chemical's proppant loading
				// into both stage tables.
				ReadBlenderJobSetup(paraDoc);


            }
            catch (Exception e)
            {
                // A Parse call throws FormatException or OverflowException on unreadable or
                // out-of-range element text. Either exception stops the read here.
                XtraMessageBox.Show(UserLookAndFeel.Default, e.Message, "XML Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        public override void SaveParameterFile()
        {
            // Uses a two-space indent and CRLF line ends. NewLineHandling.Replace also turns line
            // breaks inside written text into CRLF.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "  ";
            settings.NewLineChars = "\r\n";
            settings.NewLineHandling = NewLineHandling.Replace;

            // XmlWriter.Create replaces any file at this path. Nothing is caught here, so an I/O
            // or writer error reaches the caller, and the using block still disposes the writer.
            using (XmlWriter writer = XmlWriter.Create(this.filePathName, settings))
            {
                writer.WriteStartDocument();
                // Runs after the XML declaration and before the root element is opened.
                SaveAuthorInfoAndDate(writer);
                writer.WriteStartElement("BlenderParameterFile");

                // Section order matches ReadParameterFile with one exception: stage control has no
                // section of its own. SaveBlenderJobSetup writes it as UnitIsController, which
                // ReadBlenderStageControlParameter reads back.
                SaveBlenderHmiDisplayUnit(writer);

				SaveBlenderAugerSetting(writer);
				SaveBlenderTubSetting(writer);

				SaveBlenderAdcAnalogInSetting(writer);
				SaveBlenderAdcAnalogOutSetting(writer);
				SaveBlenderAdcFrequencyInSetting(writer);
				SaveBlenderAdcDigitalInSetting(writer);
				SaveBlenderAdcDigitalOutSetting(writer);
				SaveBlenderAdcPidParameters(writer);
				SaveBlenderAdcAlarm(writer);

				SaveBlenderAccAnalogInSetting(writer);
				SaveBlenderAccAnalogOutSetting(writer);
				SaveBlenderAccFrequencyInSetting(writer);
				SaveBlenderAccDigitalInSetting(writer);
				SaveBlenderAccDigitalOutSetting(writer);
				SaveBlenderAccPidParameters(writer);
				SaveBlenderChemicalSetting(writer);
				SaveBlenderAccAlarm(writer);

				SaveBlenderJobSetup(writer);

                writer.WriteEndElement();
                writer.WriteEndDocument();

                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Retrieve the stw parameters
        /// </summary>
        /// <returns>true = success, false = failure</returns>
        public override bool RequestStwParameters(CancellationToken token)
        {

            // 452 packets are requested below, each counted once.
            sscpJobProgress = 0;
            // How the 452 adds up: 92 for the grouped ADC pass and 92 for the grouped ACC pass; 1
            // max-command packet; 48 ACC job-setup packets; 14 name and 14 chemical packets; 92
            // for the second ACC pass and 92 for the second ADC pass, both one group at a time;
            // then 3 augers plus one packet each for tub level, tub paddle, stage control and
            // display units.
            BGWorkerJobTotalProgress = 452;

            // Starts from cleared masks and flags, so only channels that answer set their valid
            // bits.
            ClearBitmapsAndFlags();

            // A step returns false only when the user picks Cancel in a retry prompt. A cancel on
            // the token throws OperationCanceledException out of this method instead. A step
            // dropped with No counts as done, and the sweep moves on.
            if (!RequestBlenderAdcPackets(token))
            {
                return false;
            }

			// After these grouped calls, the same ADC and ACC groups are requested again one by
			// one further down, so every channel is queried twice. The second reply overwrites the
			// first and sets the same mask bits.
			if (!RequestBlenderAccPackets(token))
			{
				return false;
			}

			// One packet carries every max-command value. UnloadBufferAcc's BlenderChemicalMaxCmd
			// case decodes it.
			if (!RequestBlenderChemMaxCmdPacket(token))
			{
				return false;
			}

			// 48 packets in all: 16 slots for each of 3 tasks.
			if (!RequestBlenderAccJobSetupPackets(token))
			{
				return false;
			}

            // Names are requested before the chemical records. Both sweeps cover 14 channel
            // numbers, but UnloadBufferAcc stores only channels below MaxBlenderChems.
            if (!RequestBlenderChemicalNamePackets(token))
            {
                return false;
            }

			if (!RequestBlenderChemicalPackets(token))
            {
                return false;
            }

			if (!RequestBlenderAccPidPackets(token))
			{
				return false;
			}

			if (!RequestBlenderAccDigitalOutPackets(token))
			{
				return false;
			}

			if (!RequestBlenderAccDigitalInPackets(token))
			{
				return false;
			}

			if (!RequestBlenderAccFrequencyInPackets(token))
			{
				return false;
			}

			if (!RequestBlenderAccAnalogOutPackets(token))
			{
				return false;
			}

			if (!RequestBlenderAccAnalogInPackets(token))
			{
				return false;
			}

			if (!RequestBlenderAccAlarmPackets(token))
			{
				return false;
			}

            if (!RequestBlenderAdcJobSetupPackets(token))
			{
				return false;
			}

			if (!RequestBlenderAdcPidPackets(token))
			{
				return false;
			}

            if (!RequestBlenderAdcDigitalOutPackets(token))
            {
                return false;
            }

            if (!RequestBlenderAdcDigitalInPackets(token))
            {
                return false;
            }

            if (!RequestBlenderAdcFrequencyInPackets(token))
            {
                return false;
            }

            if (!RequestBlenderAdcAnalogOutPackets(token))
            {
                return false;
            }

            if (!RequestBlenderAdcAnalogInPackets(token))
            {
                return false;
            }
            if (!RequestBlenderAdcAlarmPackets(token))
            {
                return false;
            }

			// Augers, the two tub setpoints, stage control and display units come last, one
			// request each.
			if (!RequestBlenderAugerPackets(token))
			{
				return false;
			}

			if (!RequestBlenderTubLevelPacket(token))
			{
				return false;
			}

			if (!RequestBlenderTubPaddlePacket(token))
			{
				return false;
			}

			if (!RequestBlenderStageControlPacket(token))
			{
				return false;
			}
			// This reply sets DisplayUnitsAvailable, which lets SetStwParameters send the display
			// units and SaveParameterFile write them.
			if (!RequestBlenderHmiDisplayUnitPacket(token))
			{
				return false;
			}

            return true;
        }


        /// <summary>
        /// Write the stw parameters
        /// </summary>
        /// <returns>true = success, false = failure</returns>
        public override bool SetStwParameters(CancellationToken token)
        {
            // 528 packet steps follow, each counted once, whether the packet is sent or skipped.
            sscpJobProgress = 0;
            // How the 528 adds up: 90 steps in SendBlenderAllAdcPackets, 169 in
            // SendBlenderAllAccPackets, and 269 in the sequence below. That sequence repeats every
            // ACC and ADC group and adds the ADC job setup, the BlenderSaveToEepromCmd packet and
            // the display units.
            BGWorkerJobTotalProgress = 528;

			// The two grouped sends cover every ADC and ACC group except the ADC job setup. The
			// sequence that follows sends those groups a second time, together with the ADC job
			// setup, the EEPROM command and the display units.
			if (!SendBlenderAllAdcPackets(token))
			{
				return false;
			}

			if (!SendBlenderAllAccPackets(token))
			{
				return false;
			}

			if (!SendBlenderChemicalMaxCommandPacket(token))
			{
				return false;
			}

			if (!SendBlenderAccJobSetupPackets(token))
			{
				return false;
			}

            if (!SendBlenderChemicalNamePackets(token))
            {
                return false;
            }

			if (!SendBlenderChemicalPackets(token))
            {
                return false;
            }

			if (!SendBlenderAccPidPackets(token))
			{
				return false;
			}

			if (!SendBlenderAccDigitalOutPackets(token))
			{
				return false;
			}

			if (!SendBlenderAccDigitalInPackets(token))
			{
				return false;
			}

			if (!SendBlenderAccFrequencyInPackets(token))
			{
				return false;
			}

			if (!SendBlenderAccAnalogOutPackets(token))
			{
				return false;
			}

			if (!SendBlenderAccAnalogInPackets(token))
			{
				return false;
			}

			// The order of this list is the order on the wire. The EEPROM command goes out after
			// the second pass's ACC channel packets and before its ACC alarm, ADC, auger, tub,
			// stage-control and display-unit packets.
			if (!SendBlenderSaveToEepromCommand(token))
			{
				return false;
			}
			
            if (!SendBlenderAccAlarmPackets(token))
			{
				return false;
			}

            if (!SendBlenderAdcJobSetupPackets(token))
			{
				return false;
			}

			if (!SendBlenderAdcPidPackets(token))
			{
				return false;
			}

            if (!SendBlenderAdcDigitalOutPackets(token))
            {
                return false;
            }

            if (!SendBlenderAdcDigitalInPackets(token))
            {
                return false;
            }

            if (!SendBlenderAdcFrequencyInPackets(token))
            {
                return false;
            }

            if (!SendBlenderAdcAnalogOutPackets(token))
            {
                return false;
            }

            if (!SendBlenderAdcAnalogInPackets(token))
            {
                return false;
            }
            if (!SendBlenderAdcAlarmPackets(token))
            {
                return false;
            }

			if (!SendBlenderAugerPackets(token))
			{
				return false;
			}

			if (!SendBlenderTubLevelPacket(token))
			{
				return false;
			}

			if (!SendBlenderTubPaddlePacket(token))
			{
				return false;
			}

			if (!SendBlenderStageControlPacket(token))
			{
				return false;
			}
			// Last step. The display units are sent only when DisplayUnitsAvailable is set;
			// otherwise the step is only counted.
			if (!SendBlenderHmiUnitPacket(token))
			{
				return false;
			}

            return true;
        }

        /// <summary>
        /// set ip address send SetIpAddress command packet to Stw
        /// </summary>
        public override void SetStwIpAddress()
        {
            // LoadBufferAdc packs the base's UnitIpAddress into the packet, which is sent once. No
            // retry prompt follows, and the result is kept only in a local.
            bool result = senderFromHandler(SscpManager.BlenderImStwIpAddressView, (byte)0, (byte)0, SscpManager.Pages512BytesBaseAddr);
        }

        /// <summary>
        /// set ip configuration send SetIpConfig command packet to Stw
        /// </summary>
        public override void SetStwIpConfig()
        {
            // The same single send, with the base's UnitIpConfig packed as a StwIpConfig record.
            bool result = senderFromHandler(SscpManager.BlenderImStwIpConfigView, (byte)0, (byte)0, SscpManager.Pages512BytesBaseAddr);
        }


        /// <summary>
        /// Request the firmware version
        /// </summary>
        public override bool RequestFirmwareVer()
        {
            // Uses the overload without a token. That overload retries when the user asks and
            // reports no progress. Its reply is copied into the base's FirmwareVer.
            return RequestBlenderFirmwareVersionPacket();
        }


        /// <summary>
        /// Blender+ units use the new-style dialog box for editing IP address
        /// </summary>
        /// <returns></returns>
        public override bool UseNewStyleIpAddressEditWindow()
        {
            // True only for the two BlenderPlus half-board codes.
            if(unitType == SscpManager.BlenderPlusTopHalf || unitType == SscpManager.BlenderPlusBottomHalf)
                return true;
            else
                return false;
        }

        public override bool RequestTaskesSwitchingTrace(CancellationToken token)
        {
            // progInc is in hundredths of a step. It starts at one step, grows by one step per
            // task, and each report scales it by 100 / 233. After the first task progInc is 200,
            // so ReportProgress gets 200 × 100 / 233 = 85 by integer division.
            short progInc = 1 * 100;

            // Covers tasks from SscpManager.MinTaskNum up to, but not including,
            // SscpManager.TotalTasks.
            for (ushort task = SscpManager.MinTaskNum; task < SscpManager.TotalTasks; ++task)
            {
                progInc += 1 * 100;
                // Splits the task number into a group and a position in that group, which travel
                // as channel and element. With a group size of 4, task 9 is group 2, position 1,
                // and the decoder stores that packet's entries from (2 × 4 + 1) × 30 = 270 onward.
                byte tskGrp = (byte)(task / SscpManager.MaxTasksInGrp);
                byte tskInGrp = (byte)(task % SscpManager.MaxTasksInGrp);

                // Any failed query ends the trace with false at once, with no retry prompt.
                // Entries already stored stay in the trace table.
                if (!GetParameterPacket(SscpManager.BlenderTaskSwitchingDataView, tskGrp, tskInGrp, SscpManager.Pages512BytesBaseAddr))
                {
                    return false;
                }

                // Checked after each packet, so a cancel throws OperationCanceledException once
                // the current query has finished.
                token.ThrowIfCancellationRequested();
                ReportProgress((short)(progInc * 100/233));
            }

            return true;
        }
        #endregion

        #region //Protected methods

        protected override void ClearBitmapsAndFlags()
        {
            // Clears the validity masks, then the tub availability flags. Without that, a
            // setpoint from an earlier file or unit read would still be sent.
            base.ClearBitmapsAndFlags();
            this.isTubPaddleSetpointAvailable = false;
            this.isTubLevelSetpointAvailable = false;
        }

        /// <summary>
        /// Create and send a parameter packet
        /// overriden in the derived class
        /// </summary>
        /// <param name="pknum"></param>
        /// <param name="chnum"></param>
        /// <param name="elenum"></param>
        /// <param name="addr"></param>
        /// <returns>true for okay, false for failure</returns>
        protected override bool SendParameterPacket(byte pknum, byte chnum, byte elenum, byte addr)
        {
            // LoadBuffer fills DataBufffer and returns the payload size, which is narrowed to a
            // byte for SendSscpCommand. An unknown packet number, an unknown address or a channel
            // past its guard gives 0, and the packet goes out with an empty payload.
            byte length = (byte)LoadBuffer(pknum, chnum, elenum, addr);
            return SscpManager.SendSscpCommand(pknum, chnum, elenum, addr, this.DataBufffer, length);
        }

        /// <summary>
        /// Get a parameter packet
        /// overriden in the derived class
        /// </summary>
        /// <param name="pknum"></param>
        /// <param name="chnum"></param>
        /// <param name="elnum"></param>
        /// <param name="addr"></param>
        /// <returns>true for okay, false for failure</returns>
        protected override bool GetParameterPacket(byte pknum, byte chnum, byte elnum, byte addr)
        {
            // A failed query returns false before any reply is read, so no table or mask changes.
            if (!SscpManager.SendSscpQuery(pknum, chnum, elnum, addr))
            {
                return false;
            }

            byte length;
            // The out arguments replace the request's header values with the reply's own. Decoding
            // therefore follows the packet number, channel, element and address the reply carries.
            SscpManager.GetQueryReplyPacket(out pknum, out chnum, out elnum, out addr, this.DataBufffer, out length);
            // Only a return of 0 from UnloadBuffer counts as failure here.
            return (UnloadBuffer(pknum, chnum, elnum, length, addr) == 0) ? false : true;
        }
        #endregion

        #region //Private methods
        /// <summary>
        /// for retrieving firmware version in deviceid
        /// </summary>
        /// <returns></returns>
        private bool RequestBlenderFirmwareVersionPacket()
        {
            DialogResult result;
            // The retry pattern used by every request and send step. result is reset to No on each
            // try, so a success leaves the loop with No. After a failure the user's answer
            // decides: Yes tries again, No ends the loop as though the query had worked, and
            // Cancel ends it with failure.
            do
            {
                result = DialogResult.No;
                bool answer = senderToHandler
                    ( SscpManager.BlenderFirmwareVer
                    , (byte)0
                    , (byte)0
                    , SscpManager.Pages512BytesBaseAddr );

                if (!answer)
                {
                    string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                    result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                , title
                                                , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                , MessageBoxButtons.YesNoCancel
                                                , MessageBoxIcon.Question );
                }

            } while (result == DialogResult.Yes);

            // A success and a No after failure both return true; only Cancel returns false. A No
            // leaves FirmwareVer as it was.
            return (result == DialogResult.No) ? true : false;
        }

        /// <summary>
        /// for retrieving firmware version in deviceid
        /// </summary>
        /// <returns></returns>
        private bool RequestBlenderFirmwareVersionPacket(CancellationToken token)
        {
            // The same retry loop as the overload above, plus token checks and progress. The token
            // is checked after every try, including one that showed a prompt. A cancel during a
            // run of retries therefore throws instead of trying again.
            DialogResult result;
            do
            {
                result = DialogResult.No;
                bool answer = senderToHandler
                    ( SscpManager.BlenderFirmwareVer
                    , (byte)0
                    , (byte)0
                    , SscpManager.Pages512BytesBaseAddr );

                if (!answer)
                {
                    string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                    result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                , title
                                                , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                , MessageBoxButtons.YesNoCancel
                                                , MessageBoxIcon.Question );
                } 
                token.ThrowIfCancellationRequested();
            } while (result == DialogResult.Yes);

            if (result == DialogResult.Cancel)
            {
                return false;   
            }
            else
            {
                // Counted after a success or a No. At 10 of 452 steps the percentage is 10 × 100 /
                // 452 = 2 by integer division, and the BGWorkerProgrss setter then reports 200
                // hundredths.
                ++sscpJobProgress;
                BGWorkerJobTotalProgress = maxJobProgessForUnit;
                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                return true;
            }
        }

        /// <summary>
        /// Request all ADC parameter packets
        /// </summary>
        /// <returns>true for okay, false for failure</returns>
        private bool RequestBlenderAdcPackets(CancellationToken token)
        {
            // Requests the eight ADC groups in this order: job setup (8), analog ins (24), analog
            // outs (8), frequency ins (8), digital outs (4), digital ins (16), PIDs (8), alarms
            // (16). That is 92 packets. The first Cancel skips the rest.
            if (!RequestBlenderAdcJobSetupPackets(token))
            {
                return false;
            }

            if (!RequestBlenderAdcAnalogInPackets(token))
            {
                return false;
            }

            if (!RequestBlenderAdcAnalogOutPackets(token))
            {
                return false;
            }

            if (!RequestBlenderAdcFrequencyInPackets(token))
            {
                return false;
            }

            if (!RequestBlenderAdcDigitalOutPackets(token))
            {
                return false;
            }

            if (!RequestBlenderAdcDigitalInPackets(token))
            {
                return false;
            }

            if (!RequestBlenderAdcPidPackets(token))
            {
                return false;
            }

            if (!RequestBlenderAdcAlarmPackets(token))
            {
                return false;
            }

            return true;
        }

		private bool RequestBlenderAccPackets(CancellationToken token)
		{
			// Requests seven ACC groups, 92 packets in all: 24 analog ins, 8 analog outs, 8
			// frequency ins, 4 digital outs, 16 digital ins, 16 PIDs and 16 alarms. The ACC job
			// setup is not part of this group; RequestStwParameters requests it separately.
			if (!RequestBlenderAccAnalogInPackets(token))
			{
				return false;
			}

			if (!RequestBlenderAccAnalogOutPackets(token))
			{
				return false;
			}

			if (!RequestBlenderAccFrequencyInPackets(token))
			{
				return false;
			}

			if (!RequestBlenderAccDigitalOutPackets(token))
			{
				return false;
			}

			if (!RequestBlenderAccDigitalInPackets(token))
			{
				return false;
			}

			if (!RequestBlenderAccPidPackets(token))
			{
				return false;
			}

			if (!RequestBlenderAccAlarmPackets(token))
			{
				return false;
			}

            return true;
		}

		private bool RequestBlenderChemMaxCmdPacket(CancellationToken token)
		{
            DialogResult result;
            do
            {
                result = DialogResult.No;
                // Sent to the block-based address, so the reply goes through UnloadBufferAcc.
                // Channel and element are both 0 because a single packet carries every value.
                bool answer = senderToHandler
                    ( SscpManager.BlenderChemicalMaxCmd
                    , (byte)0
                    , (byte)0
                    , SscpManager.BlockBasedDataBaseAddr );

                if (!answer)
                {
                    string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                    result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                , title
                                                , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                , MessageBoxButtons.YesNoCancel
                                                , MessageBoxIcon.Question );
                }

                token.ThrowIfCancellationRequested();
            } while (result == DialogResult.Yes);

            if (result == DialogResult.Cancel)
            {
                return false;   
            }
            else
            {
                ++sscpJobProgress;
                BGWorkerJobTotalProgress = maxJobProgessForUnit;
                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                return true;
            }
		}

		private bool RequestBlenderAccJobSetupPackets(CancellationToken token)
		{
			byte slotNum;
			byte taskNum;

			// The outer loop runs over the 3 tasks and the inner loop over 16 slots. The slot
			// travels as the channel and the task as the element, which is the order
			// UnloadBufferAcc decodes: 3 × 16 = 48 packets.
			for (taskNum = 0; taskNum <= 2; ++taskNum)
			{
				for (slotNum = 0; slotNum < 16; ++slotNum)
				{
                    DialogResult result;

                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderToHandler
                            ( SscpManager.BlenderAccJobSetupView
                            , slotNum
                            , taskNum
                            , SscpManager.BlockBasedDataBaseAddr );

                        if (!answer)
                        {
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        }

                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
                    else
                    {
                        ++sscpJobProgress;
                        BGWorkerJobTotalProgress = maxJobProgessForUnit;
                        BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                    }
                }
			}

            return true;
		}

		private bool RequestBlenderChemicalNamePackets(CancellationToken token)
		{
            byte taskNum;

            // Queries 14 channel numbers. Replies for channels 12 and 13 complete the transfer,
            // but the decoder's MaxBlenderChems guard does not store them.
            for (taskNum = 0; taskNum < 14; ++taskNum)
            {
                DialogResult result;

                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderChemicalNameView
                        , taskNum
                        , (byte)0
                        , SscpManager.BlockBasedDataBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    }
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    // Unlike most steps, this one checks the token only after the retry loop has
                    // ended. A cancel is therefore not seen until the user stops retrying or a try
                    // succeeds.
                    token.ThrowIfCancellationRequested();
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
            }

            return true;
		}

		private bool RequestBlenderChemicalPackets(CancellationToken token)
		{
            byte taskNum;

            // Each reply for a channel below MaxBlenderChems fills a Chemical record and sets that
            // channel's bit in lvalidChBitSet. The bit later gates the chemical and name sends and
            // the Chemical section of the file.
            for (taskNum = 0; taskNum < 14; ++taskNum)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderChemicalView
                        , taskNum
                        , (byte)0
                        , SscpManager.BlockBasedDataBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    }
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
            }

            return true;
		}

		private bool RequestBlenderAccPidPackets(CancellationToken token)
		{
            byte taskNum;

            // Sixteen ACC PIDs, the full MaxBlenderAccPids range, at the block-based address.
            for (taskNum = 0; taskNum < 16; ++taskNum)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAccPidView
                        , taskNum
                        , (byte)0
                        , SscpManager.BlockBasedDataBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    } 
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
            }

            return true;
        }

		private bool RequestBlenderAccDigitalOutPackets(CancellationToken token)
		{
            byte taskNum;

            // Four ACC digital outs, the full MaxBlenderDouts range.
            for (taskNum = 0; taskNum < 4; ++taskNum)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAccDigitalOutView
                        , taskNum
                        , (byte)0
                        , SscpManager.BlockBasedDataBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    }
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
            }

            return true;
		}

		private bool RequestBlenderAccDigitalInPackets(CancellationToken token)
		{
            byte taskNum;

            // Sixteen ACC digital ins. Each stored reply sets a bit in the 64-bit ACC digital-in
            // mask.
            for (taskNum = 0; taskNum < 16; ++taskNum)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAccDigitalInView
                        , taskNum
                        , (byte)0
                        , SscpManager.BlockBasedDataBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    }
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
            }

            return true;
		}

		private bool RequestBlenderAccFrequencyInPackets(CancellationToken token)
		{
            byte taskNum;

            // Eight ACC frequency ins. Channels 8 to 11, which the file format allows, are never
            // queried, so their data and mask bits can come only from a file.
            for (taskNum = 0; taskNum < 8; ++taskNum)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAccFrequencyInView
                        , taskNum
                        , (byte)0
                        , SscpManager.BlockBasedDataBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    }
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
            }

            return true;
		}

		private bool RequestBlenderAccAnalogOutPackets(CancellationToken token)
		{
            byte taskNum;

            // Eight ACC analog outs out of the twelve the file format allows. Channels 8 to 11
            // keep whatever the file gave them.
            for (taskNum = 0; taskNum < 8; ++taskNum)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAccAnalogOutView
                        , taskNum
                        , (byte)0
                        , SscpManager.BlockBasedDataBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    }
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);
                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
            }

            return true;
		}

		private bool RequestBlenderAccAnalogInPackets(CancellationToken token)
		{
            byte taskNum;

            // All 24 ACC analog ins, matching MaxBlenderAins and the 24 bits the savers test.
            for (taskNum = 0; taskNum < 24; ++taskNum)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAccAnalogInView
                        , taskNum
                        , (byte)0
                        , SscpManager.BlockBasedDataBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    }
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);
                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
            }

            return true;
		}

		private bool RequestBlenderAccAlarmPackets(CancellationToken token)
		{
            byte taskNum;

            // Sixteen ACC alarms. Each stored reply sets the alarm's bit, which decides whether
            // SaveBlenderAccAlarm writes it.
            for (taskNum = 0; taskNum < 16; ++taskNum)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAccAlarmView
                        , taskNum
                        , (byte)0
                        , SscpManager.BlockBasedDataBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    }
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
            }

            return true;
		}

        private bool RequestBlenderAdcJobSetupPackets(CancellationToken token)
        {
            byte taskNum;

            // Queries packets 0 to 7 at the 512-byte page address. Each reply carries two stage
            // records: packet n fills stages n and n + 1. Each packet therefore overwrites the
            // second stage written by the packet before it, and after the full sweep stage 8 holds
            // packet 7's second record.
            for (taskNum = 0; taskNum <= 7; ++taskNum)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAdcJobSetupView
                        , taskNum
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        // Two extra format arguments go with the text. String.Format uses them
                        // only where the text has matching placeholders.
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION, taskNum, taskNum + 1);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    }
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
            }

            return true;
        }

        private bool RequestBlenderAdcPidPackets(CancellationToken token)
        {
			byte taskNum;

			// Eight ADC PIDs at the 512-byte page address. A stored reply sets a bit in the ADC
			// PID mask.
			for (taskNum = 0; taskNum < 8; ++taskNum)
			{
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAdcPidView
                        , taskNum
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION, taskNum);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    } 
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
			}

            return true;
        }

		private bool RequestBlenderAdcDigitalOutPackets(CancellationToken token)
		{
			byte taskNum;

			// Four ADC digital outs, the whole table.
			for (taskNum = 0; taskNum < 4; ++taskNum)
			{
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAdcDigitalOutView
                        , taskNum
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION, taskNum);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    } 
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
			}

            return true;
        }

		private bool RequestBlenderAdcDigitalInPackets(CancellationToken token)
		{
			byte taskNum;

			// Sixteen ADC digital ins. Each stored reply sets a bit in the 64-bit ADC digital-in
			// mask.
			for (taskNum = 0; taskNum < 16; ++taskNum)
			{
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAdcDigitalInView
                        , taskNum
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION, taskNum);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    } 
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
			}

            return true;
        }

		private bool RequestBlenderAdcFrequencyInPackets(CancellationToken token)
		{
			byte taskNum;

			// Eight ADC frequency ins out of MaxBlenderFins. Channels 8 to 11 are filled only from
			// a file.
			for (taskNum = 0; taskNum < 8; ++taskNum)
			{
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAdcFrequencyInView
                        , taskNum
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION, taskNum);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    } 
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
			}

            return true;
        }

		private bool RequestBlenderAdcAnalogOutPackets(CancellationToken token)
		{
			byte taskNum;

			// Eight ADC analog outs out of MaxBlenderAouts. Channels 8 to 11 are filled only from
			// a file.
			for (taskNum = 0; taskNum < 8; ++taskNum)
			{
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAdcAnalogOutView
                        , taskNum
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION, taskNum);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    } 
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);
                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
			}

            return true;
        }        

		private bool RequestBlenderAdcAnalogInPackets(CancellationToken token)
		{
			byte taskNum;

			// All 24 ADC analog ins.
			for (taskNum = 0; taskNum < 24; ++taskNum)
			{
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAdcAnalogInView
                        , taskNum
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION, taskNum);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    } 
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
			}

            return true;
        }

        private bool RequestBlenderAugerPackets(CancellationToken token)
        {
			byte taskNum;

			// Three augers, one packet each. The decoder keeps replies for channels below
			// MaxAugers.
			for (taskNum = 0; taskNum < 3; ++taskNum)
			{
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAugerView
                        , taskNum
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION, taskNum);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    } 
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
			}

            return true;
        }

		private bool RequestBlenderTubLevelPacket(CancellationToken token)
		{
            DialogResult result;
            do
            {
                result = DialogResult.No;
                // One-byte reply. The decoder stores the byte and marks the level setpoint
                // available, which lets SendBlenderTubLevelPacket send it and
                // SaveBlenderTubSetting write it.
                bool answer = senderToHandler
                    ( SscpManager.BlenderTubLevelSetpointView
                    , (byte)0
                    , (byte)0
                    , SscpManager.Pages512BytesBaseAddr );

                if (!answer)
                {
                    string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                    result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                , title
                                                , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                , MessageBoxButtons.YesNoCancel
                                                , MessageBoxIcon.Question );
                }
                token.ThrowIfCancellationRequested();
            } while (result == DialogResult.Yes);

            if (result == DialogResult.Cancel)
            {
                return false;
            }
            else
            {
                // Counted without a call to BGWorkerProgrss, so the reported percentage does not
                // move for this step.
                ++sscpJobProgress;
                BGWorkerJobTotalProgress = maxJobProgessForUnit;
                return true;
            }
        }

		private bool RequestBlenderTubPaddlePacket(CancellationToken token)
		{
            DialogResult result;
            do
            {
                result = DialogResult.No;
                // Works like the level packet, for the paddle setpoint and its availability flag.
                bool answer = senderToHandler
                    ( SscpManager.BlenderTubPaddleSetpointView
                    , (byte)0
                    , (byte)0
                    , SscpManager.Pages512BytesBaseAddr );

                if (!answer)
                {
                    string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                    result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                , title
                                                , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                , MessageBoxButtons.YesNoCancel
                                                , MessageBoxIcon.Question );
                }
                token.ThrowIfCancellationRequested();
            } while (result == DialogResult.Yes);

            if (result == DialogResult.Cancel)
            {
                return false;
            }
            else
            {
                ++sscpJobProgress;
                BGWorkerJobTotalProgress = maxJobProgessForUnit;
                return true;
            }
		}

		private bool RequestBlenderStageControlPacket(CancellationToken token)
		{
            DialogResult result;
            do
            {
                result = DialogResult.No;
                // One stage-control byte. No flag is set, because the send step sends this byte
                // every time.
                bool answer = senderToHandler
                    ( SscpManager.BlenderStageControlView
                    , (byte)0
                    , (byte)0
                    , SscpManager.Pages512BytesBaseAddr );

                if (!answer)
                {
                    string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                    result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                , title
                                                , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                , MessageBoxButtons.YesNoCancel
                                                , MessageBoxIcon.Question );
                    
                }
                token.ThrowIfCancellationRequested();
            } while (result == DialogResult.Yes);

            if (result == DialogResult.Cancel)
            {
                return false;
            }
            else
            {
                ++sscpJobProgress;
                BGWorkerJobTotalProgress = maxJobProgessForUnit;
                return true;
            }
		}

		private bool RequestBlenderHmiDisplayUnitPacket(CancellationToken token)
		{
            DialogResult result;
            do
            {
                result = DialogResult.No;
                // The reply replaces the whole display-unit record and sets DisplayUnitsAvailable.
                bool answer = senderToHandler
                    ( SscpManager.BlenderHmiDisplayUnitView
                    , (byte)0
                    , (byte)0
                    , SscpManager.Pages512BytesBaseAddr );

                if (!answer)
                {
                    string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION);
                    result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                , title
                                                , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                , MessageBoxButtons.YesNoCancel
                                                , MessageBoxIcon.Question );
                    
                }
                token.ThrowIfCancellationRequested();
            } while (result == DialogResult.Yes);

            if (result == DialogResult.Cancel)
            {
                return false;
            }
            else
            {
                ++sscpJobProgress;
                BGWorkerJobTotalProgress = maxJobProgessForUnit;
                return true;
            }
		}

		private bool RequestBlenderAdcAlarmPackets(CancellationToken token)
		{
			byte taskNum;

			// Sixteen ADC alarms at the 512-byte page address.
			for (taskNum = 0; taskNum < 16; ++taskNum)
			{
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderToHandler
                        ( SscpManager.BlenderAdcAlarmView
                        , taskNum
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_RETRY_QUESTION, taskNum);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , ParameterLoadingUtility.Constants.Text.PARA_READ_RETRY_CONFIRM_CAPTION
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    } 
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
			}

            return true;
        }
        
		private bool SendBlenderAllAdcPackets(CancellationToken token)
		{
            // Sends the ADC channel groups, then the augers, the tub setpoints and stage control:
            // 24 + 8 + 8 + 16 + 4 + 8 + 16 + 3 + 1 + 1 + 1 = 90 steps. The ADC job setup and the
            // display units are not part of this group.
            if (!SendBlenderAdcAnalogInPackets(token))
            {
                return false;
            }

			if (!SendBlenderAdcAnalogOutPackets(token))
			{
				return false;
			}

			if (!SendBlenderAdcFrequencyInPackets(token))
			{
				return false;
			}

			if (!SendBlenderAdcDigitalInPackets(token))
			{
				return false;
			}

			if (!SendBlenderAdcDigitalOutPackets(token))
			{
				return false;
			}

			if (!SendBlenderAdcPidPackets(token))
			{
				return false;
			}

            if (!SendBlenderAdcAlarmPackets(token))
			{
				return false;
			}

			if (!SendBlenderAugerPackets(token))
			{
				return false;
			}

			if (!SendBlenderTubLevelPacket(token))
			{
				return false;
			}

			if (!SendBlenderTubPaddlePacket(token))
			{
				return false;
			}

			if (!SendBlenderStageControlPacket(token))
			{
				return false;
			}

            return true;
		}

		private bool SendBlenderAllAccPackets(CancellationToken token)
		{
			// Sends the ACC channel groups, then the chemicals, the ACC job setup, the names and
			// the max commands: 24 + 8 + 8 + 16 + 4 + 16 + 16 + 14 + 48 + 14 + 1 = 169 steps.
			if (!SendBlenderAccAnalogInPackets(token))
			{
				return false;
			}

			if (!SendBlenderAccAnalogOutPackets(token))
			{
				return false;
			}

			if (!SendBlenderAccFrequencyInPackets(token))
			{
				return false;
			}

			if (!SendBlenderAccDigitalInPackets(token))
			{
				return false;
			}

			if (!SendBlenderAccDigitalOutPackets(token))
			{
				return false;
			}

			if (!SendBlenderAccPidPackets(token))
			{
				return false;
			}

            if (!SendBlenderAccAlarmPackets(token))
			{
				return false;
			}

			if (!SendBlenderChemicalPackets(token))
			{
				return false;
			}

			if (!SendBlenderAccJobSetupPackets(token))
			{
				return false;
			}

			if (!SendBlenderChemicalNamePackets(token))
			{
				return false;
			}

			if (!SendBlenderChemicalMaxCommandPacket(token))
			{
				return false;
			}
            
            return true;
		}

		private bool SendBlenderChemicalMaxCommandPacket(CancellationToken token)
		{
            DialogResult result;
            do
            {
                result = DialogResult.No;
                // Sent with no mask check. The payload is all 12 values of chemistryMaxCommands,
                // so chemicals that were never read still send whatever values the array holds.
                bool answer = senderFromHandler
                    ( SscpManager.BlenderChemicalMaxCmd
                    , (byte)0
                    , (byte)0
                    , SscpManager.BlockBasedDataBaseAddr );

                if (!answer)
                {
                    // Download prompts use the confirm texts and a fixed "Parameter Download
                    // Confirm" caption instead of the read texts. Yes, No and Cancel mean the same
                    // as in the read prompts.
                    string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM);
                    result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                , title
                                                , "Parameter Download Confirm"
                                                , MessageBoxButtons.YesNoCancel
                                                , MessageBoxIcon.Question );
                } 
                token.ThrowIfCancellationRequested();
            } while (result == DialogResult.Yes);

            if (result == DialogResult.Cancel)
            {
                return false;
            }
            else
            {
                ++sscpJobProgress;
                BGWorkerJobTotalProgress = maxJobProgessForUnit;
                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                return true;
            }
		}

		private bool SendBlenderChemicalNamePackets(CancellationToken token)
		{
			for (byte chNum = 0; chNum < 14; ++chNum)
			{
				// Tests bit chNum of lvalidChBitSet; chNum % 16 leaves 0 to 13 unchanged. For
				// chNum 3 the test mask is 0x8. This class's readers and decoder set only bits 0
				// to 11, so channels 12 and 13 are counted but not sent.
				uint usedBitSet = (uint)(0x00000001 << (chNum % 16));

				// A chemical whose bit is clear skips the transfer but still counts as one
				// progress step below, so the total does not depend on the mask.
				if ((lvalidChBitSet & usedBitSet) != 0)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderChemicalNameView
                            , chNum
                            , (byte)0
                            , SscpManager.BlockBasedDataBaseAddr );

                        if (!answer)
                        {
                            // The prompt shows the 1-based chemical number.
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        }
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
				}

                ++sscpJobProgress;
                BGWorkerJobTotalProgress = maxJobProgessForUnit;
                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
			}

            return true;
		}

		private bool SendBlenderChemicalPackets(CancellationToken token)
		{
			for (byte chNum = 0; chNum < 14; ++chNum)
			{
				// Uses the same mask test as the names, so a chemical's record and name are sent
				// or skipped together.
				uint usedBitSet = (uint)(0x00000001 << (chNum % 16));

				if ((lvalidChBitSet & usedBitSet) != 0)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderChemicalView
                            , chNum
                            , (byte)0
                            , SscpManager.BlockBasedDataBaseAddr );

                        if (!answer)
                        {
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        }
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
				}

                ++sscpJobProgress;
                BGWorkerJobTotalProgress = maxJobProgessForUnit;
                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
			}

            return true;
		}

		private bool SendBlenderAccJobSetupPackets(CancellationToken token)
		{
			// All 48 slot and task pairs are sent with no mask check, each packed by LoadBufferAcc
			// from accJobStages.
			for (byte taskNum = 0; taskNum < 3; ++taskNum)
			{
				for (byte slotNum = 0; slotNum < 16; ++slotNum)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderAccJobSetupView
                            , slotNum
                            , taskNum
                            , SscpManager.BlockBasedDataBaseAddr );

                        if (!answer)
                        {
                            // The prompt shows the 1-based task and slot.
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_ID, taskNum + 1, slotNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        }
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
                    else
                    {
                        ++sscpJobProgress;
                        BGWorkerJobTotalProgress = maxJobProgessForUnit;
                        BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                    }
				}
			}

            return true;
		}

		private bool SendBlenderAccAlarmPackets(CancellationToken token)
		{
			// Every ACC alarm is sent whether or not its mask bit is set. The mask only decides
			// what SaveBlenderAccAlarm writes.
			for (byte chNum = 0; chNum < 16; ++chNum)
			{
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderFromHandler
                        ( SscpManager.BlenderAccAlarmView
                        , chNum
                        , (byte)0
                        , SscpManager.BlockBasedDataBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , "Parameter Download Confirm"
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    }
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
			}

            return true;
		}

		private bool SendBlenderAccPidPackets(CancellationToken token)
		{
			for (byte chNum = 0; chNum < 16; ++chNum)
			{
				// Gated by the ACC PID mask. A skipped PID still counts as a step.
				uint usedBitSet = (uint)(0x00000001 << (chNum % 16));

				if ((avalidPidBitSet & usedBitSet) != 0)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderAccPidView
                            , chNum
                            , (byte)0
                            , SscpManager.BlockBasedDataBaseAddr );

                        if (!answer)
                        {
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        } 
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
				}

                ++sscpJobProgress;
                BGWorkerJobTotalProgress = maxJobProgessForUnit;
                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
			}

            return true;
		}

		private bool SendBlenderAccDigitalOutPackets(CancellationToken token)
		{
			for (byte chNum = 0; chNum < 4; ++chNum)
			{
				// Four ACC digital outs, gated by the ACC digital-out bits.
				uint usedBitSet = (uint)(0x00000001 << (chNum % 16));

				if ((advalidDoutBitSet & usedBitSet) != 0)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderAccDigitalOutView
                            , chNum
                            , (byte)0
                            , SscpManager.BlockBasedDataBaseAddr );

                        if (!answer)
                        {
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        }
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
				}

                ++sscpJobProgress;

                BGWorkerJobTotalProgress = maxJobProgessForUnit;

                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
			}

            return true;
		}

		private bool SendBlenderAccDigitalInPackets(CancellationToken token)
		{
			for (byte chNum = 0; chNum < 16; ++chNum)
			{
				// 64-bit mask test; chNum % 64 leaves 0 to 15 unchanged, so channel 15 tests bit
				// 15.
				ulong usedBitSet = (ulong)0x0000000000000001 << (chNum % 64);

				if ((ladvalidDinBitSet & usedBitSet) != 0)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderAccDigitalInView
                            , chNum
                            , (byte)0
                            , SscpManager.BlockBasedDataBaseAddr );

                        if (!answer)
                        {
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        }
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
				}

                ++sscpJobProgress;

                BGWorkerJobTotalProgress = maxJobProgessForUnit;

                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
			}

            return true;
		}

		private bool SendBlenderAccFrequencyInPackets(CancellationToken token)
		{
			for (byte chNum = 0; chNum < 8; ++chNum)
			{
				// Eight ACC frequency ins, gated by their mask. Channels 8 to 11, even when
				// flagged from a file, are not sent.
				uint usedBitSet = (uint)(0x00000001 << (chNum % 16));

				if ((lafvalidFinBitSet & usedBitSet) != 0)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderAccFrequencyInView
                            , chNum
                            , (byte)0
                            , SscpManager.BlockBasedDataBaseAddr );

                        if (!answer)
                        {
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        }
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
				}

                ++sscpJobProgress;

                BGWorkerJobTotalProgress = maxJobProgessForUnit;

                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
			}

            return true;
		}

		private bool SendBlenderAccAnalogOutPackets(CancellationToken token)
		{
			for (byte chNum = 0; chNum < 8; ++chNum)
			{
				// Eight ACC analog outs, gated by their mask. Flagged channels 8 to 11 are not
				// sent.
				uint usedBitSet = (uint)(0x00000001 << (chNum % 16));

				if ((laavalidAoutBitSet & usedBitSet) != 0)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderAccAnalogOutView
                            , chNum
                            , (byte)0
                            , SscpManager.BlockBasedDataBaseAddr );

                        if (!answer)
                        {
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        } 
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
				}

                ++sscpJobProgress;

                BGWorkerJobTotalProgress = maxJobProgessForUnit;

                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
			}

            return true;
		}

		private bool SendBlenderAccAnalogInPackets(CancellationToken token)
		{
			for (byte chNum = 0; chNum < 24; ++chNum)
			{
				// Tests bits 0 to 23 of the 64-bit ACC analog-in mask.
				ulong usedBitSet = (ulong)0x0000000000000001 << (chNum % 64);

				if ((laavalidAinBitSet & usedBitSet) != 0)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderAccAnalogInView
                            , chNum
                            , (byte)0
                            , SscpManager.BlockBasedDataBaseAddr );

                        if (!answer)
                        {
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        } 
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
				}

                ++sscpJobProgress;

                BGWorkerJobTotalProgress = maxJobProgessForUnit;

                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
			}

            return true;
		}

		private bool SendBlenderSaveToEepromCommand(CancellationToken token)
		{
            DialogResult result;
            do
            {
                result = DialogResult.No;
                // Sent once with channel and element 0 at the 512-byte page address. LoadBufferAdc
                // has no case of its own for this packet number.
                bool answer = senderFromHandler
                    ( SscpManager.BlenderSaveToEepromCmd
                    , (byte)0
                    , (byte)0
                    , SscpManager.Pages512BytesBaseAddr );

                if (!answer)
                {
                    string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM);
                    result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                , title
                                                , "Parameter Download Confirm"
                                                , MessageBoxButtons.YesNoCancel
                                                , MessageBoxIcon.Question );
                }                
                token.ThrowIfCancellationRequested();
            } while (result == DialogResult.Yes);

            if (result == DialogResult.Cancel)
            {
                return false;
            }
            else
			{
                ++sscpJobProgress;
                BGWorkerJobTotalProgress = maxJobProgessForUnit;
                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
				return true;
			}
		}

		private bool SendBlenderAdcJobSetupPackets(CancellationToken token)
		{
			byte taskNum;

            // The ADC job setup has no mask, so all eight packets are sent. LoadBufferAdc packs
            // consecutive stages starting at the packet number.
            for (taskNum = 0; taskNum <= 7; ++taskNum)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderFromHandler
                        ( SscpManager.BlenderAdcJobSetupView
                        , taskNum
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        // The prompt gets the 1-based packet number and the number after it as
                        // format arguments.
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_WITH_RETRY_CONFIRM, taskNum + 1, taskNum + 2);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                , title
                                                , "Parameter Download Confirm"
                                                , MessageBoxButtons.YesNoCancel
                                                , MessageBoxIcon.Question );
                    }
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
            }

            return true;
        }

		private bool SendBlenderAdcPidPackets(CancellationToken token)
		{
			for (byte chNum = 0; chNum < 8; ++chNum)
			{
				// Eight ADC PIDs, gated by the ADC PID mask.
				uint usedBitSet = (uint)(0x00000001 << (chNum % 16));

				if ((dvalidPidBitSet & usedBitSet) != 0)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderAdcPidView
                            , chNum
                            , (byte)0
                            , SscpManager.Pages512BytesBaseAddr );

                        if (!answer)
                        {
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        } 
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
				}

                ++sscpJobProgress;

                BGWorkerJobTotalProgress = maxJobProgessForUnit;

                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
			}

            return true;
		}

		private bool SendBlenderAdcDigitalOutPackets(CancellationToken token)
		{
			for (byte chNum = 0; chNum < 4; ++chNum)
			{
				// Four ADC digital outs, gated by their mask.
				uint usedBitSet = (uint)(0x00000001 << (chNum % 16));

				if ((dvalidDoutBitSet & usedBitSet) != 0)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderAdcDigitalOutView
                            , chNum
                            , (byte)0
                            , SscpManager.Pages512BytesBaseAddr );

                        if (!answer)
                        {
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        } 
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
				}

                ++sscpJobProgress;

                BGWorkerJobTotalProgress = maxJobProgessForUnit;

                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
			}

            return true;
		}

		private bool SendBlenderAdcDigitalInPackets(CancellationToken token)
		{
			for (byte chNum = 0; chNum < 16; ++chNum)
			{
				// Sixteen ADC digital ins, tested against the 64-bit mask.
				ulong usedBitSet = (ulong)0x0000000000000001 << (chNum % 64);

				if ((ldvalidDinBitSet & usedBitSet) != 0)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderAdcDigitalInView
                            , chNum
                            , (byte)0
                            , SscpManager.Pages512BytesBaseAddr );

                        if (!answer)
                        {
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        } 
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
				}

                ++sscpJobProgress;

                BGWorkerJobTotalProgress = maxJobProgessForUnit;

                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
			}

            return true;
		}

		private bool SendBlenderAdcFrequencyInPackets(CancellationToken token)
		{
			for (byte chNum = 0; chNum < 8; ++chNum)
			{
				// Eight ADC frequency ins, gated by their mask. Flagged channels 8 to 11 are not
				// sent.
				uint usedBitSet = (uint)(0x00000001 << (chNum % 16));

				if ((ladfvalidFinBitSet & usedBitSet) != 0)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderAdcFrequencyInView
                            , chNum
                            , (byte)0
                            , SscpManager.Pages512BytesBaseAddr );

                        if (!answer)
                        {
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        } 
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
				}

                ++sscpJobProgress;

                BGWorkerJobTotalProgress = maxJobProgessForUnit;

                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
			}

            return true;
        }

		private bool SendBlenderAdcAnalogOutPackets(CancellationToken token)
		{
			for (byte chNum = 0; chNum < 8; ++chNum)
			{
				// Eight ADC analog outs, gated by their mask. Flagged channels 8 to 11 are not
				// sent.
				uint usedBitSet = (uint)(0x00000001 << (chNum % 16));

				if ((advalidAoutBitSet & usedBitSet) != 0)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderAdcAnalogOutView
                            , chNum
                            , (byte)0
                            , SscpManager.Pages512BytesBaseAddr );

                        if (!answer)
                        {
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        } 
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
				}

                ++sscpJobProgress;

                BGWorkerJobTotalProgress = maxJobProgessForUnit;

                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
			}

            return true;
        }

		private bool SendBlenderAdcAnalogInPackets(CancellationToken token)
		{
			for (byte chNum = 0; chNum < 24; ++chNum)
			{
				// All 24 ADC analog ins, each gated by its bit in the 64-bit mask.
				ulong usedBitSet = (ulong)0x0000000000000001 << (chNum % 64);

				if ((lavalidAinBitSet & usedBitSet) != 0)
				{
                    DialogResult result;
                    do
                    {
                        result = DialogResult.No;
                        bool answer = senderFromHandler
                            ( SscpManager.BlenderAdcAnalogInView
                            , chNum
                            , (byte)0
                            , SscpManager.Pages512BytesBaseAddr );

                        if (!answer)
                        {
                            string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                            result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                        } 
                        token.ThrowIfCancellationRequested();
                    } while (result == DialogResult.Yes);

                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
				}

                ++sscpJobProgress;

                BGWorkerJobTotalProgress = maxJobProgessForUnit;

                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
			}

            return true;
		}

		private bool SendBlenderAugerPackets(CancellationToken token)
		{
			byte taskNum;

            // All three augers, with no mask.
            for (taskNum = 0; taskNum < 3; ++taskNum)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderFromHandler
                        ( SscpManager.BlenderAugerView
                        , taskNum
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, taskNum + 1);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                        , title
                                                        , "Parameter Download Confirm"
                                                        , MessageBoxButtons.YesNoCancel
                                                        , MessageBoxIcon.Question );
                    } 
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
			}

            return true;
        }

		private bool SendBlenderTubLevelPacket(CancellationToken token)
		{
            // Sent only when the setpoint came from the file or from the unit. Otherwise the step
            // is only counted, as it is for the paddle below.
            if (isTubLevelSetpointAvailable)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderFromHandler
                        ( SscpManager.BlenderTubLevelSetpointView
                        , (byte)0
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , "Parameter Download Confirm"
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    } 
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
            }

            // Reached both after a send and after a skip, so the step total stays the same either
            // way.
            ++sscpJobProgress;

            BGWorkerJobTotalProgress = maxJobProgessForUnit;

            BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
            return true;
		}

		private bool SendBlenderTubPaddlePacket(CancellationToken token)
		{
            // Sent only when the paddle setpoint came from the file or from the unit.
            if (isTubPaddleSetpointAvailable)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderFromHandler
                        ( SscpManager.BlenderTubPaddleSetpointView
                        , (byte)0
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , "Parameter Download Confirm"
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    } 
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
            }

            ++sscpJobProgress;

            BGWorkerJobTotalProgress = maxJobProgessForUnit;

            BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
            return true;
		}

		private bool SendBlenderStageControlPacket(CancellationToken token)
		{
            DialogResult result;
            do
            {
                result = DialogResult.No;
                // Always sent, even if no stage-control value was read; the byte then holds
                // whatever value the field already had.
                bool answer = senderFromHandler
                    ( SscpManager.BlenderStageControlView
                    , (byte)0
                    , (byte)0
                    , SscpManager.Pages512BytesBaseAddr );

                if (!answer)
                {
                    string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM);
                    result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                , title
                                                , "Parameter Download Confirm"
                                                , MessageBoxButtons.YesNoCancel
                                                , MessageBoxIcon.Question );
                } 
                token.ThrowIfCancellationRequested();
            } while (result == DialogResult.Yes);

            if (result == DialogResult.Cancel)
            {
                return false;
            }
            else
            {
                ++sscpJobProgress;
                BGWorkerJobTotalProgress = maxJobProgessForUnit;
                BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                return true;
            }
		}

        private bool SendBlenderHmiUnitPacket(CancellationToken token)
		{
            // DisplayUnitsAvailable is set by a display-unit reply or by a file whose
            // DispHmiDisplayUnit block has children. ClearBitmapsAndFlags runs before each full
            // read.
            if (DisplayUnitsAvailable)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderFromHandler
                        ( SscpManager.BlenderHmiDisplayUnitView
                        , (byte)0
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , "Parameter Download Confirm"
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    } 
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);


                if (result == DialogResult.Cancel)
                {
                    return false;
                }
            }

            ++sscpJobProgress;

            BGWorkerJobTotalProgress = maxJobProgessForUnit;

            BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
            return true;
		}

		private bool SendBlenderAdcAlarmPackets(CancellationToken token)
		{
			// Every ADC alarm goes out with no mask check, the same as the ACC alarms.
			for (byte chNum = 0; chNum < 16; ++chNum)
			{
                DialogResult result;
                do
                {
                    result = DialogResult.No;
                    bool answer = senderFromHandler
                        ( SscpManager.BlenderAdcAlarmView
                        , chNum
                        , (byte)0
                        , SscpManager.Pages512BytesBaseAddr );

                    if (!answer)
                    {
                        string title = string.Format(ParameterLoadingUtility.Constants.Text.COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX, chNum + 1);
                        result = XtraMessageBox.Show( UserLookAndFeel.Default
                                                    , title
                                                    , "Parameter Download Confirm"
                                                    , MessageBoxButtons.YesNoCancel
                                                    , MessageBoxIcon.Question );
                    }
                    token.ThrowIfCancellationRequested();
                } while (result == DialogResult.Yes);

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    ++sscpJobProgress;
                    BGWorkerJobTotalProgress = maxJobProgessForUnit;
                    BGWorkerProgrss = (int)(sscpJobProgress * 100 / maxJobProgessForUnit);
                }
			}

            return true;
        }

        /// <summary>
        /// Unload a buffer with the total length by copy the value from sscpBuffer[].
        /// </summary>
        /// <param name="pknum">packet number</param>
        /// <param name="chnum">channel index</param>
        /// <param name="elenum">element index</param>
        /// <param name="length">bytes to be copied</param>
        /// <param name="addr">page address</param>
        /// <returns>The total number of bytes copied for a task waiting for the exact match of the expected bytes.</returns>
        private int UnloadBuffer(byte pknum, byte chnum, byte elenum, byte length, byte addr)
        {
            // An empty reply returns -1 without decoding anything.
            if (length == 0)
            {
                return -1;
            }

            // Block 0 and the 512-byte page address both go to the ADC decoder, and the
            // block-based address goes to the ACC decoder. Any other address decodes nothing and
            // returns the length as received.
            if ((addr == SscpManager.Blk0PgDataAddr) || (addr == SscpManager.Pages512BytesBaseAddr))
            {
                // The decoders return the length they were given, so the cast back to byte does
                // not change it.
                length = (byte)UnloadBufferAdc(pknum, chnum, elenum, length);
            }
            else if (addr == SscpManager.BlockBasedDataBaseAddr)
            {
                length = (byte)UnloadBufferAcc(pknum, chnum, elenum, length);
            }

            return length;
        }

        private int UnloadBufferAdc(int pknum, int chnum, int elenum, int length)
        {
            // Switches on the packet number only. Channel and element pick the position inside a
            // table.
            switch (pknum)
			{
				case SscpManager.BlenderFirmwareVer:
					// Copies at most FirmWareVerLen bytes into the existing FirmwareVer array. If
					// the reply is shorter, the bytes beyond it keep their earlier content.
					Array.Copy(this.DataBufffer, this.FirmwareVer, Math.Min(length, FirmWareVerLen));
					break;

				case SscpManager.BlenderImStwIpConfigView:
					// Decodes one StwIpConfig record from offset 0 into the base property.
					UnitIpConfig = SscpManager.FromBytes<StwIpConfig>(this.DataBufffer, 0);
					break;

				// The base unit's fetches are answered at block 0. Each reply goes into the base
				// holder the main window reads; the IP configuration uses the decoding above.
				case SscpManager.UNETWORK:
					if (chnum == SscpManager.UIPCONFIG)
					{
						goto case SscpManager.BlenderImStwIpConfigView;
					}
					if (chnum == SscpManager.UIPADDR)
					{
						// Reads the address as a uint from offset 0.
						UnitIpAddress = SscpManager.FromBytes<uint>(this.DataBufffer, 0);
					}
					else if (chnum == SscpManager.UMULTICAN)
					{
						UnitCanStatus = SscpManager.FromBytes<MultiCanStatus>(this.DataBufffer, 0);
					}
					break;

				case SscpManager.UMACHINE_INF:
					// Allocates a fresh array every time, so a reply shorter than Eb07VerLen
					// leaves the remaining bytes zero.
					this.Eb07VersionBytes = new byte[Eb07VerLen];
					Array.Copy(this.DataBufffer, this.Eb07VersionBytes, Math.Min(length, Eb07VerLen));
					break;

				// Task times fill the task table. The slot times come in two halves, the bottom
				// half for slots 0 to 9 and the top half for slots 10 to 19.
				case SscpManager.UCHEMCTLR:
					// A single stride, the size of TaskStatData, steps through the reply for task
					// records and slot records alike. The record count is the reply length divided
					// by that stride, capped at MaxTasks.
					int statMemLen = Marshal.SizeOf(typeof(TaskStatData));
					// Top-half slot replies start at MaxTaskSlots / 2; every other reply starts at
					// 0.
					int firstSlot = (chnum == SscpManager.UPROF_FETCH_SLOT_TOP) ? MaxTaskSlots / 2 : 0;

					for (int i = 0; i < length / statMemLen && i < MaxTasks; i++)
					{
						if (chnum == SscpManager.UPROF_FETCH_TASK)
						{
							ControllerTasksStat[i] = SscpManager.FromBytes<TaskStatData>(this.DataBufffer, i * statMemLen);
						}
						else if (chnum == SscpManager.UPROF_FETCH_SLOT_BOT || chnum == SscpManager.UPROF_FETCH_SLOT_TOP)
						{
							ControllerSlotsStat[firstSlot + i] = SscpManager.FromBytes<SlotStatData>(this.DataBufffer, i * statMemLen);
						}
					}
					// The 5 ms miss record is a single struct at offset 0. For this channel the
					// loop above stores nothing, because neither of its branches matches.
					if (chnum == SscpManager.UPROF_MISS_5MS)
					{
						Controller5MsTaskMisses = SscpManager.FromBytes<FiveMsTaskMisses>(this.DataBufffer, 0);
					}
					break;

				// Trace packet (group, task in group) holds the entries from
				// (group × MaxTasksInGrp + task in group) × TaskSwitchingDatasPerPacket on.
				case SscpManager.BlenderTaskSwitchingDataView:
					int traceMemLen = Marshal.SizeOf(typeof(TaskSwitchingData));
					int firstTrace = (chnum * SscpManager.MaxTasksInGrp + elenum) * TaskSwitchingDatasPerPacket;

					// Stores length / traceMemLen whole records; a partial record at the end is
					// ignored.
					for (int i = 0; i < length / traceMemLen; i++)
					{
						ControllerTaskSwitchTrace[firstTrace + i] = SscpManager.FromBytes<TaskSwitchingData>(this.DataBufffer, i * traceMemLen);
					}
					break;

				case SscpManager.BlenderHmiDisplayUnitView:
                    // Decodes the whole record from offset 0, then marks the display units
                    // available for sending and saving.
                    blenderDisplayUints = SscpManager.FromBytes<HmiDisplayUnits>(this.sscpBuffer, 0);
                    calibrationPageCreated = true;
                    break;

                case SscpManager.BlenderAugerView:
                    // Replies for auger channels outside 0 to 2 are dropped.
                    if (chnum < MaxAugers)
                    {
                        augers[chnum] = SscpManager.FromBytes<Auger>(this.sscpBuffer, 0);
                    }
                    break;

				case SscpManager.BlenderTubLevelSetpointView:
					// Uses only the first payload byte.
					tubLevelSetpoint = this.sscpBuffer[0];
					isTubLevelSetpointAvailable = true;
					break;

				case SscpManager.BlenderTubPaddleSetpointView:
					tubPaddleSetpoint = this.sscpBuffer[0];
					isTubPaddleSetpointAvailable = true;
					break;

				case SscpManager.BlenderStageControlView:
					// Stores the byte as is; no flag is set.
					stageControl = this.sscpBuffer[0];
					break;

				case SscpManager.BlenderAdcAnalogInView:
					// A reply for channel MaxBlenderAins or higher is dropped, and the mask is
					// unchanged.
					if (chnum < MaxBlenderAins)
					{
						adcAios[chnum] = SscpManager.FromBytes<Aio>(this.sscpBuffer, 0);
						// Bits are only ever OR-ed in here. Clearing them is left to
						// ClearBitmapsAndFlags, which is called before each full read.
						lavalidAinBitSet = lavalidAinBitSet | (ulong)0x0000000000000001 << (chnum % 64);
					}
					break;

				case SscpManager.BlenderAdcAnalogOutView:
					if (chnum < MaxBlenderAouts)
					{
						adcAous[chnum] = SscpManager.FromBytes<Aio>(this.sscpBuffer, 0);
						// An int shift in C# uses only the low 5 bits of its count, and chnum is
						// below 12 here, so this sets bit chnum. Channel 5 sets 0x20.
						advalidAoutBitSet = advalidAoutBitSet | (uint)(0x00000001 << (chnum % 64));
					}
					break;

				case SscpManager.BlenderAdcFrequencyInView:
					if (chnum < MaxBlenderFins)
					{
						adcFios[chnum] = SscpManager.FromBytes<Fio>(this.sscpBuffer, 0);
						ladfvalidFinBitSet = ladfvalidFinBitSet | (uint)(0x00000001 << (chnum % 64));
					}
					break;

				case SscpManager.BlenderAdcDigitalInView:
					if (chnum < MaxBlenderDins)
					{
						adcDios[chnum] = SscpManager.FromBytes<Dio>(this.sscpBuffer, 0);
						ldvalidDinBitSet = ldvalidDinBitSet | (ulong)0x0000000000000001 << (chnum % 64);
					}
					break;

				case SscpManager.BlenderAdcDigitalOutView:
					if (chnum < MaxBlenderDouts)
					{
						adcOdios[chnum] = SscpManager.FromBytes<Dio>(this.sscpBuffer, 0);
						dvalidDoutBitSet = dvalidDoutBitSet | (uint)(0x00000001 << (chnum % 64));
					}
					break;

				case SscpManager.BlenderAdcPidView:
					if (chnum < MaxBlenderPids)
					{
						adcPids[chnum] = SscpManager.FromBytes<Pid>(this.sscpBuffer, 0);
						dvalidPidBitSet = dvalidPidBitSet | (uint)(0x00000001 << (chnum % 64));
					}
					break;

                case SscpManager.BlenderAdcJobSetupView:
                    // Accepts packets 0 to 7. The stage size comes from Marshal.SizeOf of the
                    // existing element, and record j is read at byte j × that size.
                    if (chnum <= 7)
                    {
                        int adcStageMemLen = Marshal.SizeOf(adcJobStages[chnum]);
                        for (int j = 0; j < 2; j += 1)
                        {
                            // Writes stages chnum and chnum + 1. For packet 7 that is stages 7 and
                            // 8, the last slot of the 9-entry table.
                            adcJobStages[chnum + j] = 
                                SscpManager.FromBytes<AdcStage>(this.sscpBuffer, j * adcStageMemLen);
                        }
                    }
                    break;

				case SscpManager.BlenderAdcAlarmView:
					if (chnum < MaxBlenderAdcAlarm)
					{
						adcAlms[chnum] = SscpManager.FromBytes<Alarm>(this.sscpBuffer, 0);
						dvalidAlarmBitSet = dvalidAlarmBitSet | (uint)(0x00000001 << (chnum % 64));
					}
					break;
			}

            return length;
        }

        private int UnloadBufferAcc(int pknum, int chnum, int elenum, int length)
        {
            // Handles replies addressed to SscpManager.BlockBasedDataBaseAddr. The channel guards
            // match the ADC decoder's, except that PIDs allow 16.
            switch (pknum)
			{
				case SscpManager.BlenderAccAnalogInView:
					if (chnum < MaxBlenderAins)
					{
						accAios[chnum] = SscpManager.FromBytes<Aio>(this.sscpBuffer, 0);
						laavalidAinBitSet = laavalidAinBitSet | (ulong)0x0000000000000001 << (chnum % 64);
					}
					break;

				case SscpManager.BlenderAccAnalogOutView:
					if (chnum < MaxBlenderAouts)
					{
						accAous[chnum] = SscpManager.FromBytes<Aio>(this.sscpBuffer, 0);
						laavalidAoutBitSet = laavalidAoutBitSet | (uint)(0x00000001 << (chnum % 64));
					}
					break;

				case SscpManager.BlenderAccFrequencyInView:
					if (chnum < MaxBlenderFins)
					{
						accFios[chnum] = SscpManager.FromBytes<Fio>(this.sscpBuffer, 0);
						lafvalidFinBitSet = lafvalidFinBitSet | (uint)(0x00000001 << (chnum % 64));
					}
					break;

				case SscpManager.BlenderAccDigitalInView:
					if (chnum < MaxBlenderDins)
					{
						accDios[chnum] = SscpManager.FromBytes<Dio>(this.sscpBuffer, 0);
						ladvalidDinBitSet = ladvalidDinBitSet | (ulong)0x0000000000000001 << (chnum % 64);
					}
					break;

				case SscpManager.BlenderAccDigitalOutView:
					if (chnum < MaxBlenderDouts)
					{
						accOdios[chnum] = SscpManager.FromBytes<Dio>(this.sscpBuffer, 0);
						advalidDoutBitSet = advalidDoutBitSet | (uint)(0x00000001 << (chnum % 64));
					}
					break;

				case SscpManager.BlenderAccPidView:
					if (chnum < MaxBlenderAccPids)
					{
						accPids[chnum] = SscpManager.FromBytes<Pid>(this.sscpBuffer, 0);
						avalidPidBitSet = avalidPidBitSet | (uint)(0x00000001 << (chnum % 64));
					}
					break;

				// An ACC job-setup reply carries several AccStage records for one chnum (the slot).
				// Starting from elenum (the task), each record goes to the element index three
				// higher than the one before. For elenum 1 the records fill elements 1, 4, 7, and
				// so on. The guard checks the slot (at most 15) and the starting task (below 3).
				case SscpManager.BlenderAccJobSetupView:
					if (chnum <= 15 && elenum < 3)
					{
						// The record stride is the AccStage size, and i is the byte offset of
						// record j in the reply.
						int adcStageMemLen = Marshal.SizeOf(this.accJobStages[chnum, elenum]);
						int i = 0;

						for (int j = 0; j < SscpManager.UDpBytesForAdcJobStage; j++)
						{
							// Each record overwrites one element in the slot's row. Starting at
							// elenum 0, the first two records fill elements 0 and 3.
							accJobStages[chnum, elenum] = SscpManager.FromBytes<AccStage>(this.sscpBuffer, i);
							i = i +  adcStageMemLen;
							elenum = elenum + 3;
						}
					}
					break;

				// The name buffer is reallocated at its fixed size on every reply. The copy is
				// capped by the reply length, the buffer size and DataBufffer, whichever is
				// smallest.
				case SscpManager.BlenderChemicalNameView:
					if (chnum < MaxBlenderChems)
					{
						blenderChemicals[chnum] = new byte[SscpManager.UDpMaxBytesForChemicalName];
						// For a 20-byte reply into a 32-byte buffer, nameLength is 20, and bytes
						// 0 to 19 are copied.
						int nameLength = Math.Min(length, Math.Min(blenderChemicals[chnum].Length, this.sscpBuffer.Length));

						for (int i = 0; i < nameLength; i = i + 1)
						{
							blenderChemicals[chnum][i] = this.sscpBuffer[i];
						}
					} 
					break;

				case SscpManager.BlenderChemicalView:
					if (chnum < MaxBlenderChems)
					{
						// Stores the record and sets bit chnum of lvalidChBitSet. The % 16 keeps
						// the shift inside the mask for every channel below 16.
						chemistryStages[chnum] = SscpManager.FromBytes<Chemical>(this.sscpBuffer, 0);
						this.lvalidChBitSet = this.lvalidChBitSet | (uint)(0x00000001 << (chnum % 16));
					}
					break;

                // Reads max-command values from consecutive ushort-sized offsets. It stops as soon
                // as the running offset equals the reply length, so a 24-byte reply with 2-byte
                // values stops after 12 reads. j is the byte offset, so value j / 2 is stored.
                case SscpManager.BlenderChemicalMaxCmd:
					// The stride is Marshal.SizeOf of one ushort, 2 bytes, the same as the step of
					// j.
					int delideryMemLen = Marshal.SizeOf(this.chemistryMaxCommands[0]);
					int t = 0;

					for (int j = 0; j < SscpManager.TotalUDpBytesForBlenderChemMaxCmd; j = j + 2)
					{
						// Writes to MaxChemicalCommand, the same array as chemistryMaxCommands.
						MaxChemicalCommand[j / 2] = SscpManager.FromBytes<ushort>(this.DataBufffer, t);
						t = t + delideryMemLen;
						if (t == length)
                        {
                            break;
                        }
					}

                    break;

				case SscpManager.BlenderAccAlarmView:
					if (chnum < MaxBlenderAccAlarm)
					{
						// Sets the alarm's bit in the ACC alarm mask, which SaveBlenderAccAlarm
						// reads.
						accAlms[chnum] = SscpManager.FromBytes<Alarm>(this.sscpBuffer, 0);
						avalidAlarmBitSet = avalidAlarmBitSet | (uint)(0x00000001 << (chnum % 64));
					}
					break;

            }

            return length;
        }

        private int LoadBuffer(int pknum, int chnum, int elenum, int addr)
        {
            // Any page address other than the two known ones leaves length at 0, an empty payload.
            int length = 0;

            // Blk0PgDataAddr, which UnloadBuffer accepts on replies, has no encoder here and gives
            // an empty payload.
            if (addr == SscpManager.Pages512BytesBaseAddr)
            {
                length = LoadBufferAdc(pknum, chnum);
            }
            else if (addr == SscpManager.BlockBasedDataBaseAddr)
            {
                length = LoadBufferAcc(pknum, chnum, elenum);
            }

            return length;
        }

        private int LoadBufferAdc(int pknum, int chnum)
        {
            // Returns the number of bytes written to the packet buffer. It is 0 for an unknown
            // packet number and for a channel at or above its guard.
            int length = 0;
            switch (pknum)
            {
                case SscpManager.BlenderFirmwareVer:
                    length = FirmWareVerLen;
                    // Copies exactly FirmWareVerLen bytes from FirmwareVer.
                    Array.Copy(this.FirmwareVer, this.DataBufffer, length);
                    break;

                case SscpManager.BlenderImStwIpAddressView:
                    // GetBytes marshals the value into the buffer and returns its size.
                    length = SscpManager.GetBytes<uint>(UnitIpAddress, this.DataBufffer);
                    break;

                case SscpManager.BlenderImStwIpConfigView:
                    length = SscpManager.GetBytes<StwIpConfig>(UnitIpConfig, this.DataBufffer);
                    break;

                case SscpManager.BlenderHmiDisplayUnitView:
                    // Packs the whole display-unit record, read or not. SendBlenderHmiUnitPacket
                    // checks DisplayUnitsAvailable before it gets here.
                    length = SscpManager.GetBytes<HmiDisplayUnits>(blenderDisplayUints, this.sscpBuffer);
                    break;

                case SscpManager.BlenderAugerView:
                    if (chnum < MaxAugers)
                    {
                        length = SscpManager.GetBytes<Auger>(augers[chnum], this.sscpBuffer);
                    }
                    break;

                case SscpManager.BlenderTubLevelSetpointView:
                    // Marshal.SizeOf of a boxed byte is 1, so the payload is exactly one byte; the
                    // same holds for the paddle and stage-control cases.
                    length = Marshal.SizeOf((object)tubLevelSetpoint);
                    this.sscpBuffer[0] = tubLevelSetpoint;
                    break;

                case SscpManager.BlenderTubPaddleSetpointView:
                    length = Marshal.SizeOf((object)tubPaddleSetpoint);
                    this.sscpBuffer[0] = tubPaddleSetpoint;
                    break;

                case SscpManager.BlenderStageControlView:
                    length = Marshal.SizeOf((object)stageControl);
                    this.sscpBuffer[0] = stageControl;
                    break;

                case SscpManager.BlenderAdcAnalogInView:
                    if (chnum < MaxBlenderAins)
                    {
                        length = SscpManager.GetBytes<Aio>(adcAios[chnum], this.sscpBuffer);
                    }
                    break;

                case SscpManager.BlenderAdcAnalogOutView:
                    if (chnum < MaxBlenderAouts)
                    {
                        length = SscpManager.GetBytes<Aio>(adcAous[chnum], this.sscpBuffer);
                    }
                    break;

                case SscpManager.BlenderAdcFrequencyInView:
                    if (chnum < MaxBlenderFins)
                    {
                        length = SscpManager.GetBytes<Fio>(adcFios[chnum], this.sscpBuffer);
                    }
                    break;

                case SscpManager.BlenderAdcDigitalInView:
                    if (chnum < MaxBlenderDins)
                    {
                        length = SscpManager.GetBytes<Dio>(adcDios[chnum], this.sscpBuffer);
                    }
                    break;

                case SscpManager.BlenderAdcDigitalOutView:
                    if (chnum < MaxBlenderDouts)
                    {
                        length = SscpManager.GetBytes<Dio>(adcOdios[chnum], this.sscpBuffer);
                    }
                    break;

                case SscpManager.BlenderAdcPidView:
                    if (chnum < MaxBlenderPids)
                    {
                        length = SscpManager.GetBytes<Pid>(adcPids[chnum], this.sscpBuffer);
                    }
                    break;

                // Packs SscpManager.UDpBytesForAdcJobStage consecutive AdcStage records starting
                // at slot chnum, advancing chnum once per record, as the decoder unpacks them. The
                // returned length is the record size times SscpManager.UDpBytesForAdcJobStage.
                case SscpManager.BlenderAdcJobSetupView:
                    if (chnum <= 7)
                    {
                        byte[] tempBuf = new byte[SscpManager.TotalUDpBytesForAdcJobSetupView];
                        int j = 0;
                        length = Marshal.SizeOf(this.adcJobStages[chnum]) * SscpManager.UDpBytesForAdcJobStage;

                        for (int i = 0; i < SscpManager.UDpBytesForAdcJobStage; i = i + 1)
                        {
                            // tempBuf is reused for every record; only its first l bytes, the
                            // record just marshalled, are copied out.
                            int l = SscpManager.GetBytes<AdcStage>(adcJobStages[chnum], tempBuf);

                            for (int m = 0; m < l; m = m + 1)
                            {
                                this.sscpBuffer[j++] = tempBuf[m];
                            }

                            chnum = chnum + 1;
                        }
                    }
                    break;

                case SscpManager.BlenderAdcAlarmView:
                    if (chnum < MaxBlenderAdcAlarm)
                    {
                        length = SscpManager.GetBytes<Alarm>(adcAlms[chnum], this.sscpBuffer);
                    }
                    break;
            }

            return length;
        }

        private int LoadBufferAcc(int pknum, int chnum, int elenum)
        {
            // Encoders for the block-based ACC packets, with the same channel guards as
            // UnloadBufferAcc.
            int length = 0;
            switch (pknum)
            {
                case SscpManager.BlenderAccAnalogInView:
                    if (chnum < MaxBlenderAins)
                    {
                        length = SscpManager.GetBytes<Aio>(accAios[chnum], this.sscpBuffer);
                    }
                    break;

                case SscpManager.BlenderAccAnalogOutView:
                    if (chnum < MaxBlenderAouts)
                    {
                        length = SscpManager.GetBytes<Aio>(accAous[chnum], this.sscpBuffer);
                    }
                    break;

                case SscpManager.BlenderAccFrequencyInView:
                    if (chnum < MaxBlenderFins)
                    {
                        length = SscpManager.GetBytes<Fio>(accFios[chnum], this.sscpBuffer);
                    }
                    break;

                case SscpManager.BlenderAccDigitalInView:
                    if (chnum < MaxBlenderDins)
                    {
                        length = SscpManager.GetBytes<Dio>(accDios[chnum], this.sscpBuffer);
                    }
                    break;

                case SscpManager.BlenderAccDigitalOutView:
                    if (chnum < MaxBlenderDouts)
                    {
                        length = SscpManager.GetBytes<Dio>(accOdios[chnum], this.sscpBuffer);
                    }
                    break;

                case SscpManager.BlenderAccPidView:
                    if (chnum < MaxBlenderAccPids)
                    {
                        length = SscpManager.GetBytes<Pid>(accPids[chnum], this.sscpBuffer);
                    }
                    break;

                // Mirrors the ACC job-setup unpacking: SscpManager.UDpBytesForAdcJobStage records
                // for one chnum (the slot), with elenum (the task) stepping by 3 each time.
                case SscpManager.BlenderAccJobSetupView:
                    if (chnum <= 15 && elenum < 3)
                    {
                        byte[] tempBuf = new byte[SscpManager.TotalUDpBytesForAccJobSetupView];
                        int j = 0;
                        // The length counts SscpManager.UDpBytesForAdcJobStage AccStage records.
                        length = Marshal.SizeOf(this.accJobStages[chnum, elenum]) * SscpManager.UDpBytesForAdcJobStage;

                        for (int i = 0; i < SscpManager.UDpBytesForAdcJobStage; i = i + 1)
                        {
                            // Packs elements elenum, elenum + 3 and so on from the slot's row.
                            // Starting at elenum 2, the first two records come from elements 2 and
                            // 5.
                            int l = SscpManager.GetBytes<AccStage>(accJobStages[chnum, elenum], tempBuf);

                            for (int m = 0; m < l; m = m + 1)
                            {
                                this.sscpBuffer[j++] = tempBuf[m];
                            }

                            elenum = elenum + 3;
                        }
                    }
                    break;

                case SscpManager.BlenderChemicalNameView:
                    if (chnum < MaxBlenderChems)
                    {
                        // The whole name buffer is copied into DataBufffer.
                        length = this.blenderChemicals[chnum].Length;

                        // Copies every byte of the stored name. A name read from a file goes out
                        // at its exact ASCII length; one read from the unit goes out at the full
                        // fixed size.
                        for (int i = 0; i < length; i = i + 1)
                        {
                            this.sscpBuffer[i] = this.blenderChemicals[chnum][i];
                        }
                    }
                    break;

				case SscpManager.BlenderChemicalView:
					if (chnum < MaxBlenderChems)
					{
                        length = SscpManager.GetBytes<Chemical>(chemistryStages[chnum], this.sscpBuffer);
					}
					break;

                case SscpManager.BlenderChemicalMaxCmd:
                    // Copies every byte of the 12 marshalled max-command values, the
                    // SscpManager.TotalUDpBytesForBlenderChemMaxCmd bytes the decoder reads.
                    byte[] tempBufx = new byte[SscpManager.TotalUDpBytesForBlenderChemMaxCmd];
                    int jx = 0;
                    length = SscpManager.TotalUDpBytesForBlenderChemMaxCmd;

					// Twelve values, one for each chemical index 0 to 11. Each is marshalled into
					// tempBufx and appended at the next free position in the packet buffer.
					for (int i = 0; i < 12; i = i + 1)
					{
						int l = SscpManager.GetBytes<ushort>(chemistryMaxCommands[i], tempBufx);

						for (int m = 0; m < l; m = m + 1)
						{
							this.sscpBuffer[jx++] = tempBufx[m];
						}
					}
					break;

				case SscpManager.BlenderAccAlarmView:
					if (chnum < MaxBlenderAccAlarm)
					{
						length = SscpManager.GetBytes<Alarm>(accAlms[chnum], this.sscpBuffer);
					}
					break;
			}
            return length;
        }

		private void ReadBlenderHmiDisplayUnits(XmlDocument paraDoc)
		{
			XmlNode paraNode = paraDoc.SelectSingleNode("/BlenderParameterFile/DispHmiDisplayUnit");

            // The display-unit block is optional. When it is absent or empty, as the saver writes
            // it without display units, blenderDisplayUints keeps its current values and
            // calibrationPageCreated is left unchanged.
            if (paraNode != null && paraNode.HasChildNodes)
            {
                // Set before the children are parsed, so a parse failure below still leaves the
                // display units marked available, with some fields updated.
                this.calibrationPageCreated = true;

                XmlNode unitNode = paraDoc.SelectSingleNode("/BlenderParameterFile/DispHmiDisplayUnit/SuctionDischarge");
                // A missing child gives 0, except Pressure, which falls back to 5.
                blenderDisplayUints.SuctionDischarge = (unitNode != null) ? short.Parse(unitNode.InnerText) : (short)0;

                unitNode = paraDoc.SelectSingleNode("/BlenderParameterFile/DispHmiDisplayUnit/DensityOrMc120Mds");
                blenderDisplayUints.DensityOrMc120Mds = (unitNode != null) ? short.Parse(unitNode.InnerText) : (short)0;

                unitNode = paraDoc.SelectSingleNode("/BlenderParameterFile/DispHmiDisplayUnit/Pressure");
                blenderDisplayUints.Pressure = (unitNode != null) ? short.Parse(unitNode.InnerText) : (short)5;

                unitNode = paraDoc.SelectSingleNode("/BlenderParameterFile/DispHmiDisplayUnit/LiquidChemical");
                blenderDisplayUints.LiquidChemical = (unitNode != null) ? short.Parse(unitNode.InnerText) : (short)0;

                unitNode = paraDoc.SelectSingleNode("/BlenderParameterFile/DispHmiDisplayUnit/DryChemical");
                blenderDisplayUints.DryChemical = (unitNode != null) ? short.Parse(unitNode.InnerText) : (short)0;

                unitNode = paraDoc.SelectSingleNode("/BlenderParameterFile/DispHmiDisplayUnit/ViscosityOrProppant");
                blenderDisplayUints.ViscosityOrProppant = (unitNode != null) ? short.Parse(unitNode.InnerText) : (short)0;
            }
		}

		private void ReadBlenderAugerSetting(XmlDocument paraDoc)
		{
			// All three augers are overwritten on every file read. A missing child gives 0, and a
			// missing Auger element gives 0 for every field.
			for (int augerLpNum = 0; augerLpNum < MaxAugers; augerLpNum = augerLpNum + 1)
			{
                // Auger elements are numbered from 1, so index 0 reads Auger1.
                string augerNodePath1 = "/BlenderParameterFile/AugerController/Auger" + (augerLpNum + 1).ToString(CultureInfo.InvariantCulture);
                string augerNodePath2 = augerNodePath1 + "/AugFunction";
				XmlNode adcNode = paraDoc.SelectSingleNode(augerNodePath2);
				augers[augerLpNum].Funct = (sbyte)((adcNode != null) ? sbyte.Parse(adcNode.InnerText) : (sbyte)0);

				augerNodePath2 = augerNodePath1 + "/AugerSize";
				adcNode = paraDoc.SelectSingleNode(augerNodePath2);
				augers[augerLpNum].Size = (sbyte)((adcNode != null) ? sbyte.Parse(adcNode.InnerText) : (sbyte)0);

				augerNodePath2 = augerNodePath1 + "/AugResCoef";
				adcNode = paraDoc.SelectSingleNode(augerNodePath2);
				// float.Parse uses the current culture, as does the "F4" formatting the saver uses
				// for these values.
				augers[augerLpNum].Adf = (adcNode != null) ? float.Parse(adcNode.InnerText) : 0.0F;

				augerNodePath2 = augerNodePath1 + "/RatePerRev";
				adcNode = paraDoc.SelectSingleNode(augerNodePath2);
				augers[augerLpNum].LbsPerRevolution = (adcNode != null) ? float.Parse(adcNode.InnerText) : 0.0F;

				augerNodePath2 = augerNodePath1 + "/VolumePerRev";
				adcNode = paraDoc.SelectSingleNode(augerNodePath2);
				augers[augerLpNum].VolumePerRev = (adcNode != null) ? float.Parse(adcNode.InnerText) : 0.0F;
			}
		}
        
		private void ReadBlenderTubSetting(XmlDocument paraDoc)
		{
		    XmlNode adcNode = paraDoc.SelectSingleNode("/BlenderParameterFile/TubSetting/TubLevelSetpoint");
				    
		    // If the element is present, its value is stored and flagged. If it is missing,
		    // SscpManager's minimum is stored but the flag stays clear, so the value is neither
		    // sent nor saved.
		    if (adcNode != null)
		    {
			    this.tubLevelSetpoint = byte.Parse(adcNode.InnerText);
			    this.isTubLevelSetpointAvailable = true;
		    }
		    else
		    {
			    this.tubLevelSetpoint = SscpManager.MinTubLevelSetpoint;
		    }

		    adcNode = paraDoc.SelectSingleNode("/BlenderParameterFile/TubSetting/TubPaddleSetpoint");
				    
		    if (adcNode != null)
		    {
			    this.tubPaddleSetpoint = byte.Parse(adcNode.InnerText);
			    this.isTubPaddleSetpointAvailable = true;
		    }
		    else
		    {
			    this.tubPaddleSetpoint = SscpManager.MinTubPaddleSetpoint;
		    }
		}

		private void ReadBlenderAdcAnalogInSetting(XmlDocument paraDoc)
		{
			for (int i = 0; i < MaxBlenderAins; i += 1)
			{
                // Elements are numbered from 1, so AdcAnalogIn1 is channel 0.
                string adcNodePath1 = "/BlenderParameterFile/AdcAnalogInSetting/AdcAnalogIn" + (i + 1).ToString(CultureInfo.InvariantCulture);
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					// The element's presence alone sets the channel's bit, and any missing child
					// gives 0. The bit is set before the children are parsed, so a parse error
					// leaves it set with the record partly filled.
					lavalidAinBitSet = lavalidAinBitSet | (ulong)0x0000000000000001 << (i % 64);
					string adcNodePath2 = adcNodePath1 + "/AioStatus";
					XmlNode adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAios[i].AioStatus = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) : (byte)0);		
					
					adcNodePath2 = adcNodePath1 + "/AverageCounts";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAios[i].AvgCounts = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) :(byte)0);		
					
					adcNodePath2 = adcNodePath1 + "/Coefficient0";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAios[i].Coefficient0 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		

					adcNodePath2 = adcNodePath1 + "/Coefficient1";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAios[i].Coefficient1 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/Coefficient2";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAios[i].Coefficient2 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		

					adcNodePath2 = adcNodePath1 + "/Coefficient3";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAios[i].Coefficient3 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/HighLimit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAios[i].HighLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/LowLimit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAios[i].LowLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/MaximumInEngUnit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAios[i].MaximumInEngUnit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/MinimumInEngUnit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAios[i].MinimumInEngUnit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;
				}
			}
		}

		private void ReadBlenderAdcAnalogOutSetting(XmlDocument paraDoc)
		{
			for (int i = 0; i < MaxBlenderAouts; i += 1)
			{
                string adcNodePath1 = "/BlenderParameterFile/AdcAnalogOutSetting/AdcAnalogOut" + (i + 1).ToString(CultureInfo.InvariantCulture);
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					// The same presence rule as the analog ins, for the twelve ADC analog outs.
					advalidAoutBitSet = advalidAoutBitSet | (uint)(0x00000001 << (i % 64));
					string adcNodePath2 = adcNodePath1 + "/AioStatus";
					XmlNode adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAous[i].AioStatus = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) : (byte)0);		
					
					adcNodePath2 = adcNodePath1 + "/AverageCounts";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAous[i].AvgCounts = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) : (byte)0);		
															
					adcNodePath2 = adcNodePath1 + "/Coefficient0";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAous[i].Coefficient0 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		
							
					adcNodePath2 = adcNodePath1 + "/Coefficient1";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAous[i].Coefficient1 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/Coefficient2";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAous[i].Coefficient2 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		

					adcNodePath2 = adcNodePath1 + "/Coefficient3";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAous[i].Coefficient3 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/HighLimit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAous[i].HighLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/LowLimit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAous[i].LowLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/MaximumInEngUnit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAous[i].MaximumInEngUnit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/MinimumInEngUnit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAous[i].MinimumInEngUnit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;
				}
			}
		}

		private void ReadBlenderAdcFrequencyInSetting(XmlDocument paraDoc)
		{
			for (int i = 0; i < MaxBlenderFins; i += 1)
			{
                string adcNodePath1 = "/BlenderParameterFile/AdcFrequencyInSetting/AdcFrequencyIn" + (i + 1).ToString(CultureInfo.InvariantCulture);
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					ladfvalidFinBitSet = ladfvalidFinBitSet | (uint)(0x00000001 << (i % 64));
					string adcNodePath2 = adcNodePath1 + "/AioStatus";
					XmlNode adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					// The status comes from an element named AioStatus, the same name the saver
					// writes for frequency ins.
					adcFios[i].FioStatus = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) : (byte)0);		
					
					adcNodePath2 = adcNodePath1 + "/AverageCounts";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcFios[i].AverageCounts = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) : (byte)0);		
															
					adcNodePath2 = adcNodePath1 + "/KFactor";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcFios[i].KFactor = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		
					
					adcNodePath2 = adcNodePath1 + "/HighLimit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcFios[i].HighLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/LowLimit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcFios[i].LowLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;
				}
			}
		}

		private void ReadBlenderAdcDigitalInSetting(XmlDocument paraDoc)
		{
			for (int i = 0; i < MaxBlenderDins; i += 1)
			{
                string adcNodePath1 = "/BlenderParameterFile/AdcDigitalInSetting/AdcDigitalIn" + (i + 1).ToString(CultureInfo.InvariantCulture);
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					ldvalidDinBitSet = ldvalidDinBitSet | (ulong)0x0000000000000001 << (i % 64);
					
					string adcNodePath2 = adcNodePath1 + "/AverageCounts";
					XmlNode adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					// The debounce count is stored under the name AverageCounts, both here and in
					// the saver.
					adcDios[i].DebounceCount = (ushort)((adcaNode != null) ? ushort.Parse(adcaNode.InnerText) : (ushort)0);		
					
					adcNodePath2 = adcNodePath1 + "/DioState";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcDios[i].DioState = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) : (byte)0);		
				}
			}
		}

		private void ReadBlenderAdcDigitalOutSetting(XmlDocument paraDoc)
		{
			for (int i = 0; i < MaxBlenderDouts; i += 1)
			{
                // The path goes straight to the AverageCounts child, so a DigitalOut element
                // without that child leaves the channel unflagged.
                string adcNodePath1 = "/BlenderParameterFile/AdcDigitalOutSetting/AdcDigitalOut" + (i + 1).ToString(CultureInfo.InvariantCulture) + "/AverageCounts";
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					// Parsed before the bit is set, so bad text throws with the bit still clear.
					adcOdios[i].DebounceCount = ushort.Parse(adcNode.InnerText);		
					dvalidDoutBitSet = dvalidDoutBitSet | (uint)(0x00000001 << (i % 64));
				}
			}
		}

		private void ReadBlenderAdcPidParameters(XmlDocument paraDoc)
		{
			for (int i = 0; i < MaxBlenderPids; i += 1)
			{
                string adcNodePath1 = "/BlenderParameterFile/AdcPidParameters/PidController" + (i + 1).ToString(CultureInfo.InvariantCulture);
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					// A PidController element flags the PID; a missing gain child gives 0.
					dvalidPidBitSet = dvalidPidBitSet | (uint)(0x00000001 << (i % 64));

					string adcNodePath2 = adcNodePath1 + "/PidFeedForward";
					XmlNode adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcPids[i].PidFeedForward = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		

					adcNodePath2 = adcNodePath1 + "/PidKp";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcPids[i].PidKp = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		

					adcNodePath2 = adcNodePath1 + "/PidKi";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcPids[i].PidKi = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		

					adcNodePath2 = adcNodePath1 + "/PidKd";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcPids[i].PidKd = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		
				}
			}
		}

		private void ReadBlenderAdcAlarm(XmlDocument paraDoc)
		{
			for (int i = 0; i < MaxBlenderAdcAlarm; i += 1)
			{
                string adcNodePath1 = "/BlenderParameterFile/AdcAlarm/AdcAlarm" + (i + 1).ToString(CultureInfo.InvariantCulture);
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					dvalidAlarmBitSet = dvalidAlarmBitSet | (uint)(0x00000001 << (i % 64));

					string adcNodePath2 = adcNodePath1 + "/SandThd";
					XmlNode adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					// SandThd fills HighLimit and defaults to -1 when missing. The ACC alarm
					// reader uses 0 in the same case.
					adcAlms[i].HighLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : -1.0F;		
					
					adcNodePath2 = adcNodePath1 + "/LowLimit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					adcAlms[i].LowLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		
				}
			}
		}

		private void ReadBlenderAccAnalogInSetting(XmlDocument paraDoc)
		{
			for (int i = 0; i < MaxBlenderAins; i += 1)
			{
                string adcNodePath1 = "/BlenderParameterFile/AccAnalogInSetting/AccAnalogIn" + (i + 1).ToString(CultureInfo.InvariantCulture);
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					// ACC analog ins follow the same presence rule and defaults as the ADC ones,
					// under AccAnalogInSetting.
					laavalidAinBitSet = laavalidAinBitSet | (ulong)0x0000000000000001 << (i % 64);
					string adcNodePath2 = adcNodePath1 + "/AioStatus";
					XmlNode adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAios[i].AioStatus = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) : (byte)0);		
					
					adcNodePath2 = adcNodePath1 + "/AverageCounts";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAios[i].AvgCounts = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) : (byte)0);		
															
					adcNodePath2 = adcNodePath1 + "/Coefficient0";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAios[i].Coefficient0 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		
					
					adcNodePath2 = adcNodePath1 + "/Coefficient1";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAios[i].Coefficient1 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/Coefficient2";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAios[i].Coefficient2 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		

					adcNodePath2 = adcNodePath1 + "/Coefficient3";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAios[i].Coefficient3 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/HighLimit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAios[i].HighLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;
					
					adcNodePath2 = adcNodePath1 + "/LowLimit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAios[i].LowLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		
					
					adcNodePath2 = adcNodePath1 + "/MaximumInEngUnit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAios[i].MaximumInEngUnit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;
					
					adcNodePath2 = adcNodePath1 + "/MinimumInEngUnit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAios[i].MinimumInEngUnit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;
				}
			}
		}

		private void ReadBlenderAccAnalogOutSetting(XmlDocument paraDoc)
		{
			for (int i = 0; i < MaxBlenderAouts; i += 1)
			{
                string adcNodePath1 = "/BlenderParameterFile/AccAnalogOutSetting/AccAnalogOut" + (i + 1).ToString(CultureInfo.InvariantCulture);
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					// ACC analog outs, under AccAnalogOutSetting; the element's presence sets the
					// bit.
					laavalidAoutBitSet = laavalidAoutBitSet | (uint)(0x00000001 << (i % 64));
					string adcNodePath2 = adcNodePath1 + "/AioStatus";
					XmlNode adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAous[i].AioStatus = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) : (byte)0);		
					
					adcNodePath2 = adcNodePath1 + "/AverageCounts";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAous[i].AvgCounts = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) : (byte)0);		
															
					adcNodePath2 = adcNodePath1 + "/Coefficient0";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAous[i].Coefficient0 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		
					
					adcNodePath2 = adcNodePath1 + "/Coefficient1";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAous[i].Coefficient1 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/Coefficient2";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAous[i].Coefficient2 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		
					
					adcNodePath2 = adcNodePath1 + "/Coefficient3";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAous[i].Coefficient3 = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/HighLimit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAous[i].HighLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/LowLimit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAous[i].LowLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/MaximumInEngUnit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAous[i].MaximumInEngUnit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/MinimumInEngUnit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAous[i].MinimumInEngUnit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;
				}
			}
		}

		private void ReadBlenderAccFrequencyInSetting(XmlDocument paraDoc)
		{
			for (int i = 0; i < MaxBlenderFins; i += 1)
			{
                string adcNodePath1 = "/BlenderParameterFile/AccFrequencyInSetting/AccFrequencyIn" + (i + 1).ToString(CultureInfo.InvariantCulture);
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					// ACC frequency ins; the status is read from AioStatus, as for the ADC ones.
					lafvalidFinBitSet = lafvalidFinBitSet | (uint)(0x00000001 << (i % 64));
					string adcNodePath2 = adcNodePath1 + "/AioStatus";
					XmlNode adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accFios[i].FioStatus = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) : (byte)0);		
					
					adcNodePath2 = adcNodePath1 + "/AverageCounts";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accFios[i].AverageCounts = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) : (byte)0);		
															
					adcNodePath2 = adcNodePath1 + "/KFactor";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accFios[i].KFactor = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		
					
					adcNodePath2 = adcNodePath1 + "/HighLimit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accFios[i].HighLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;

					adcNodePath2 = adcNodePath1 + "/LowLimit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accFios[i].LowLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;
				}
			}
		}

		private void ReadBlenderAccDigitalInSetting(XmlDocument paraDoc)
		{
			for (int i = 0; i < MaxBlenderDins; i += 1)
			{
                string adcNodePath1 = "/BlenderParameterFile/AccDigitalInSetting/AccDigitalIn" + (i + 1).ToString(CultureInfo.InvariantCulture);
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					// ACC digital ins; AverageCounts holds the debounce count.
					ladvalidDinBitSet = ladvalidDinBitSet | (ulong)0x0000000000000001 << (i % 64);
					
					string adcNodePath2 = adcNodePath1 + "/AverageCounts";
					XmlNode adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accDios[i].DebounceCount = (ushort)((adcaNode != null) ? ushort.Parse(adcaNode.InnerText) : (ushort)0);		
					
					adcNodePath2 = adcNodePath1 + "/DioState";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accDios[i].DioState = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) : (byte)0);		
				}
			}
		}

		private void ReadBlenderAccDigitalOutSetting(XmlDocument paraDoc)
		{
			for (int i = 0; i < MaxBlenderDouts; i += 1)
			{
                // As on the ADC side, the AverageCounts child is required for the channel to be
                // flagged.
                string adcNodePath1 = "/BlenderParameterFile/AccDigitalOutSetting/AccDigitalOut" + (i + 1).ToString(CultureInfo.InvariantCulture) + "/AverageCounts";
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					accOdios[i].DebounceCount = ushort.Parse(adcNode.InnerText);		
					advalidDoutBitSet = advalidDoutBitSet | (uint)(0x00000001 << (i % 64));
				}
			}
		}

		private void ReadBlenderAccPidParameters(XmlDocument paraDoc)
		{
			// Sixteen ACC PIDs, named PidController like the ADC ones but found under
			// AccPidParameters.
			for (int i = 0; i < MaxBlenderAccPids; i += 1)
            {
                string adcNodePath1 = "/BlenderParameterFile/AccPidParameters/PidController" + (i + 1).ToString(CultureInfo.InvariantCulture);
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					avalidPidBitSet = avalidPidBitSet | (uint)(0x00000001 << (i % 64));

					string adcNodePath2 = adcNodePath1 + "/PidFeedForward";
					XmlNode adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accPids[i].PidFeedForward = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		

					adcNodePath2 = adcNodePath1 + "/PidKp";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accPids[i].PidKp = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		

					adcNodePath2 = adcNodePath1 + "/PidKi";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accPids[i].PidKi = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		

					adcNodePath2 = adcNodePath1 + "/PidKd";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accPids[i].PidKd = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		
				}
			}
		}

		private void ReadBlenderChemicalSetting(XmlDocument paraDoc)
		{
			for (int i = 0; i < MaxBlenderChems; i = i + 1)
			{
                string adcNodePath1 = "/BlenderParameterFile/Chemical/Chemical" + (i + 1).ToString(CultureInfo.InvariantCulture);
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					// For the twelve chemicals this sets bit i, the same bit UnloadBufferAcc sets
					// for a chemical reply.
					lvalidChBitSet = lvalidChBitSet | (uint)(0x00000001 << (i % 64));

					string adcNodePath2 = adcNodePath1 + "/ChemicalName";
					XmlNode adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					if (adcaNode != null)
					{
						// ASCII encoding turns each non-ASCII character into '?'. The array is
						// exactly as long as the encoded name, with no padding.
						blenderChemicals[i] = System.Text.Encoding.ASCII.GetBytes(adcaNode.InnerText);
					}
					else
					{
						// A missing name gives an empty array, which SaveBlenderChemicalSetting
						// writes back as "CH" plus the index.
						blenderChemicals[i] = System.Text.Encoding.ASCII.GetBytes(string.Empty);
					}

					adcNodePath2 = adcNodePath1 + "/Type";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					chemistryStages[i].Type = (byte)((adcaNode != null) ? byte.Parse(adcaNode.InnerText) : (byte)0);		

					adcNodePath2 = adcNodePath1 + "/BaseRate";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					chemistryStages[i].BaseRate = (sbyte)((adcaNode != null) ? sbyte.Parse(adcaNode.InnerText) : (sbyte)0);		

					adcNodePath2 = adcNodePath1 + "/BulkDensity";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					chemistryStages[i].BulkDensity = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		

					adcNodePath2 = adcNodePath1 + "/DeliverFactor";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					// DeliverFactor takes priority. AdcfRatio is read only when DeliverFactor is
					// absent, and 0 is used when neither exists.
					if (adcaNode != null)
					{
						chemistryStages[i].DeliverFactor = float.Parse(adcaNode.InnerText);
					}
					else 
					{									
						adcNodePath2 = adcNodePath1 + "/AdcfRatio";
						adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
						chemistryStages[i].DeliverFactor = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		
					}

					adcNodePath2 = adcNodePath1 + "/LbsPerRevolution";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					chemistryStages[i].LbsPerRevolution = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		

					adcNodePath2 = adcNodePath1 + "/ImcAuger";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					if (adcaNode != null)
					{
						chemistryMaxCommands[i] = ushort.Parse(adcaNode.InnerText);
					}
					else 
					{									
                        // A missing ImcAuger falls back to SscpManager.UDpSoftMicS.
                        this.chemistryMaxCommands[i] = (ushort)SscpManager.UDpSoftMicS;
					}
				}
			}
		}

		private void ReadBlenderStageControlParameter(XmlDocument paraDoc)
		{
			XmlNode adcNode = paraDoc.SelectSingleNode("/BlenderParameterFile/StageControl");
				    
			// StageControl is parsed as hex, so "10" gives 16. The UnitIsController fallback, which
			// the saver writes, is parsed as decimal. With neither element, the value is
			// SscpManager.UDpBatchController.
			if (adcNode != null)
			{
				this.stageControl = byte.Parse(adcNode.InnerText, System.Globalization.NumberStyles.HexNumber);
			}
			else
			{
                adcNode = paraDoc.SelectSingleNode("/BlenderParameterFile/JobSetup/UnitIsController");
                this.stageControl = (byte)((adcNode != null) ? byte.Parse(adcNode.InnerText) : SscpManager.UDpBatchController);
			}
		}

		private void ReadBlenderJobSetup(XmlDocument paraDoc)
		{
			// Only stages 1 to 3 are read from the file. The other ADC stage slots keep their
			// earlier values.
			for (int taskNum = 0; taskNum <= 2; taskNum = taskNum + 1)
			{
				string adcNodePath1 = "/BlenderParameterFile/JobSetup/Stage" + (taskNum + 1).ToString(CultureInfo.InvariantCulture);
                string adcNodePath2 = adcNodePath1 + "/StageVolume";
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath2);

                // Defaults when an element is missing: volume 0.5, fluid SG 1.0, and 0 for the
                // rest. They apply even when the whole Stage element is missing.
                this.adcJobStages[taskNum].Volume = adcNode != null ? float.Parse(adcNode.InnerText) : 0.5F;
				
				adcNodePath2 = adcNodePath1 + "/FluidSG";
				adcNode = paraDoc.SelectSingleNode(adcNodePath2);
                this.adcJobStages[taskNum].FluidSG = adcNode != null ? float.Parse(adcNode.InnerText) : 1.0F;
				
				adcNodePath2 = adcNodePath1 + "/PSGU";
				adcNode = paraDoc.SelectSingleNode(adcNodePath2);
				this.adcJobStages[taskNum].Psgu = adcNode != null ? float.Parse(adcNode.InnerText) : 0.00F;
                // SandABS is derived rather than read: PSGU times SscpManager.Abs. It is not saved
                // either.
                this.adcJobStages[taskNum].SandABS = this.adcJobStages[taskNum].Psgu * SscpManager.Abs;

				adcNodePath2 = adcNodePath1 + "/SandBD";
				adcNode = paraDoc.SelectSingleNode(adcNodePath2);
				this.adcJobStages[taskNum].SandBD = adcNode != null ? float.Parse(adcNode.InnerText) : 0.0F;

				adcNodePath2 = adcNodePath1 + "/BegDens";
				adcNode = paraDoc.SelectSingleNode(adcNodePath2);
				this.adcJobStages[taskNum].BegDen = adcNode != null ? float.Parse(adcNode.InnerText) : 0.0F;
				
				adcNodePath2 = adcNodePath1 + "/EndDens";
				adcNode = paraDoc.SelectSingleNode(adcNodePath2);
				this.adcJobStages[taskNum].EndDen = adcNode != null ? float.Parse(adcNode.InnerText) : 0.0F;

                // Proppant1Loading to Proppant12Loading are read. Each copies the stage volume into
                // that ACC stage.
                for (byte chNum = 0; chNum < MaxBlenderChems; chNum += 1)
                {
                    string adcNodePath3 = adcNodePath1 + "/Proppant" + (chNum + 1).ToString(CultureInfo.InvariantCulture) + "Loading";
                    adcNode = paraDoc.SelectSingleNode(adcNodePath3);
                    // Row chNum, column taskNum. For tasks 0 to 2 the column matches the element
                    // index that the ACC job-setup packets start from.
                    this.accJobStages[chNum, taskNum].Loading = adcNode != null ? float.Parse(adcNode.InnerText) : 0.0F;
                    // Copies the volume just read for this stage, so every chemical's ACC stage
                    // follows StageVolume even when no loading is given.
                    this.accJobStages[chNum, taskNum].Volume = this.adcJobStages[taskNum].Volume;
                }
			}
		}

		private void ReadBlenderAccAlarm(XmlDocument paraDoc)
		{
			for (int i = 0; i < MaxBlenderAccAlarm; i += 1)
            {
                string adcNodePath1 = "/BlenderParameterFile/AccAlarm/AccAlarm" + (i + 1).ToString(CultureInfo.InvariantCulture);
				XmlNode adcNode = paraDoc.SelectSingleNode(adcNodePath1);
				
				if (adcNode != null)
				{
					avalidAlarmBitSet = avalidAlarmBitSet | (uint)(0x00000001 << (i % 64));

					string adcNodePath2 = adcNodePath1 + "/SandThd";
					XmlNode adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					// SandThd fills HighLimit and defaults to 0 when missing.
					accAlms[i].HighLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		
					
					adcNodePath2 = adcNodePath1 + "/LowLimit";
					adcaNode = paraDoc.SelectSingleNode(adcNodePath2);
					accAlms[i].LowLimit = (adcaNode != null) ? float.Parse(adcaNode.InnerText) : 0.0F;		
				}
			}
		}

		private void SaveBlenderHmiDisplayUnit(XmlWriter writer)
		{
			// The element is always written. Without display units it is empty, and
			// ReadBlenderHmiDisplayUnits then skips it.
			writer.WriteStartElement("DispHmiDisplayUnit");

            if (this.DisplayUnitsAvailable)
			{
				writer.WriteStartElement("SuctionDischarge");
				// The Unit attributes list the codes for whoever reads the file; the reader
				// ignores them.
				writer.WriteAttributeString("Unit", "0 = PSI, 1 = KPA, 2 = Bar");
				writer.WriteString(blenderDisplayUints.SuctionDischarge.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("DensityOrMc120Mds");
				writer.WriteAttributeString("Unit", "0 = PPG, 1 = IBS/GAL, 2 = KG/M3");
				writer.WriteString(blenderDisplayUints.DensityOrMc120Mds.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("Pressure");
				writer.WriteAttributeString("Unit", "0 = PSI, 1 = KPA, 2 = Bar");
				writer.WriteString(blenderDisplayUints.Pressure.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("LiquidChemical");
				writer.WriteAttributeString("Unit", "0 = GPM, 1 = L/M");
				writer.WriteString(blenderDisplayUints.LiquidChemical.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("DryChemical");
				writer.WriteAttributeString("Unit", "0 = LBM/MIN, 1 = KG/Min");
				writer.WriteString(blenderDisplayUints.DryChemical.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("ViscosityOrProppant");
				writer.WriteAttributeString("Unit", "0 = LBM/1000 GAL, 1 = KG/1000 LITERS");
				writer.WriteString(blenderDisplayUints.ViscosityOrProppant.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();
			}

			writer.WriteEndElement(); 
		}

		private void SaveBlenderAugerSetting(XmlWriter writer)
		{
			// All three augers, with no mask, numbered from 1 as the reader expects.
			writer.WriteStartElement("AugerController");

			for (int augerLpNum = 0; augerLpNum < MaxAugers; augerLpNum = augerLpNum + 1)
			{
                string auger = "Auger" + (augerLpNum + 1).ToString(CultureInfo.InvariantCulture);
				writer.WriteStartElement(auger);

				writer.WriteStartElement("AugFunction");
				writer.WriteAttributeString("Unit", "0 = Off, 1 = BlenderDischarge, 2 = PSGU");
				writer.WriteString(augers[augerLpNum].Funct.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteStartElement("AugerSize");
				writer.WriteAttributeString("Unit", "0 = 50, 1 = 75, 2 = 100");
				writer.WriteString(augers[augerLpNum].Size.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();

				writer.WriteElementString("AugResCoef", augers[augerLpNum].Adf.ToString("F4"));
				writer.WriteElementString("RatePerRev", augers[augerLpNum].LbsPerRevolution.ToString("F4"));
				writer.WriteElementString("VolumePerRev", augers[augerLpNum].VolumePerRev.ToString("F4"));	

				writer.WriteEndElement(); 
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderTubSetting(XmlWriter writer)
		{
			writer.WriteStartElement("TubSetting");

			// Only flagged setpoints are written, so a setpoint that is missing from a file stays
			// missing after a read and save.
			if (this.isTubLevelSetpointAvailable)
			{
				writer.WriteStartElement("TubLevelSetpoint");
				writer.WriteAttributeString("Unit", "0 = PERCENT");
				writer.WriteString(tubLevelSetpoint.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();
			}

			if (this.isTubPaddleSetpointAvailable)
			{
				writer.WriteStartElement("TubPaddleSetpoint");
				writer.WriteAttributeString("Unit", "0 = PERCENT");
				writer.WriteString(tubPaddleSetpoint.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderAdcAnalogInSetting(XmlWriter writer)
		{
			writer.WriteStartElement("AdcAnalogInSetting");

			for (byte i = 0; i < MaxBlenderAins; i += 1)
			{
                // Only channels whose bit is set are written, under the 1-based element name the
                // reader looks for.
                ulong lusedBitSet = (ulong)0x0000000000000001 << (i % 64);

                if ((lavalidAinBitSet & lusedBitSet) != (ulong)0)
				{
                    string adcNodePath1 = "AdcAnalogIn" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);
					// The Unit attribute carries this channel's text from ainAdcDescriptions.
					writer.WriteAttributeString("Unit", ainAdcDescriptions[i]);
					writer.WriteElementString("AioStatus", adcAios[i].AioStatus.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("AverageCounts", adcAios[i].AvgCounts.ToString(CultureInfo.InvariantCulture));
					// "F4" keeps four decimals, so 1.23456 is written as 1.2346 and reads back as
					// that value.
					writer.WriteElementString("Coefficient0", adcAios[i].Coefficient0.ToString("F4"));
					writer.WriteElementString("Coefficient1", adcAios[i].Coefficient1.ToString("F4"));
					writer.WriteElementString("Coefficient2", adcAios[i].Coefficient2.ToString("F4"));
					writer.WriteElementString("Coefficient3", adcAios[i].Coefficient3.ToString("F4"));
					writer.WriteElementString("HighLimit", adcAios[i].HighLimit.ToString("F4"));
					writer.WriteElementString("LowLimit", adcAios[i].LowLimit.ToString("F4"));
					writer.WriteElementString("MaximumInEngUnit", adcAios[i].MaximumInEngUnit.ToString("F4"));
					writer.WriteElementString("MinimumInEngUnit", adcAios[i].MinimumInEngUnit.ToString("F4"));
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderAdcAnalogOutSetting(XmlWriter writer)
		{
			writer.WriteStartElement("AdcAnalogOutSetting");

			for (byte i = 0; i < MaxBlenderAouts; i += 1)
			{
				uint usedBitSet = (uint)(0x00000001 << (i % 64));

				if ((advalidAoutBitSet & usedBitSet) != 0)
				{
                    string adcNodePath1 = "AdcAnalogOut" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);
					writer.WriteAttributeString("Unit", aoutAdcDescriptions[i]);
					writer.WriteElementString("AioStatus", adcAous[i].AioStatus.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("AverageCounts", adcAous[i].AvgCounts.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("Coefficient0", adcAous[i].Coefficient0.ToString("F4"));

					writer.WriteStartElement("Coefficient1");
					// Channels 0 to 7 get an empty Unit attribute on Coefficient1 to 3; channels 8
					// to 11 get none.
					if (i < 8)
					{
						writer.WriteAttributeString("Unit", "");
					}
					writer.WriteString(adcAous[i].Coefficient1.ToString("F4"));
					writer.WriteEndElement();

					writer.WriteStartElement("Coefficient2");
					if (i < 8)
					{
						writer.WriteAttributeString("Unit", "");
					}
					writer.WriteString(adcAous[i].Coefficient2.ToString("F4"));
					writer.WriteEndElement();

					writer.WriteStartElement("Coefficient3");
					if (i < 8)
					{
						writer.WriteAttributeString("Unit", "");
					}
					writer.WriteString(adcAous[i].Coefficient3.ToString("F4"));
					writer.WriteEndElement();

					writer.WriteElementString("HighLimit", adcAous[i].HighLimit.ToString("F4"));
					writer.WriteElementString("LowLimit", adcAous[i].LowLimit.ToString("F4"));
					writer.WriteElementString("MaximumInEngUnit", adcAous[i].MaximumInEngUnit.ToString("F4"));
					writer.WriteElementString("MinimumInEngUnit", adcAous[i].MinimumInEngUnit.ToString("F4"));
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderAdcFrequencyInSetting(XmlWriter writer)
		{
			writer.WriteStartElement("AdcFrequencyInSetting");

			for (byte i = 0; i < MaxBlenderFins; i += 1)
			{
				uint usedBitSet = (uint)(0x00000001 << (i % 64));

				if ((ladfvalidFinBitSet & usedBitSet) != 0)
				{
                    string adcNodePath1 = "AdcFrequencyIn" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);
					writer.WriteAttributeString("Unit", finAdcDescriptions[i]);
					// The status is written as AioStatus, the name the reader expects for
					// frequency ins.
					writer.WriteElementString("AioStatus", adcFios[i].FioStatus.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("AverageCounts", adcFios[i].AverageCounts.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("KFactor", adcFios[i].KFactor.ToString("F4"));
					writer.WriteElementString("HighLimit", adcFios[i].HighLimit.ToString("F4"));
					writer.WriteElementString("LowLimit", adcFios[i].LowLimit.ToString("F4"));
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderAdcDigitalInSetting(XmlWriter writer)
		{
			writer.WriteStartElement("AdcDigitalInSetting");

			for (byte i = 0; i < MaxBlenderDins; i += 1)
			{
                ulong lusedBitSet = (ulong)0x0000000000000001 << (i % 64);

                if ((ldvalidDinBitSet & lusedBitSet) != (ulong)0)
				{
                    string adcNodePath1 = "AdcDigitalIn" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);
					writer.WriteAttributeString("Unit", dinAdcDescriptions[i]);
					// DebounceCount is written under AverageCounts.
					writer.WriteElementString("AverageCounts", adcDios[i].DebounceCount.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("DioState", adcDios[i].DioState.ToString(CultureInfo.InvariantCulture));
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderAdcDigitalOutSetting(XmlWriter writer)
		{
			writer.WriteStartElement("AdcDigitalOutSetting");

			for (byte i = 0; i < MaxBlenderDouts; i += 1)
			{
				uint usedBitSet = (uint)(0x00000001 << (i % 64));

				if ((dvalidDoutBitSet & usedBitSet) != 0)
				{
                    string adcNodePath1 = "AdcDigitalOut" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);
					writer.WriteAttributeString("Unit", doutAdcDescriptions[i]);
					// Digital outs carry only their debounce count.
					writer.WriteElementString("AverageCounts", adcOdios[i].DebounceCount.ToString(CultureInfo.InvariantCulture));
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderAdcPidParameters(XmlWriter writer)
		{
			writer.WriteStartElement("AdcPidParameters");

			for (byte i = 0; i < MaxBlenderPids; i += 1)
			{
				uint usedBitSet = (uint)(0x00000001 << (i % 64));

				if ((dvalidPidBitSet & usedBitSet) != 0)
				{
                    string adcNodePath1 = "PidController" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);
					// The Unit text comes from pidAdcDescriptions.
					writer.WriteAttributeString("Unit", pidAdcDescriptions[i]);
					writer.WriteElementString("PidFeedForward", adcPids[i].PidFeedForward.ToString("F4"));				
					writer.WriteElementString("PidKp", adcPids[i].PidKp.ToString("F4"));
					writer.WriteElementString("PidKi", adcPids[i].PidKi.ToString("F4"));
					writer.WriteElementString("PidKd", adcPids[i].PidKd.ToString("F4"));
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderAdcAlarm(XmlWriter writer)
		{
			writer.WriteStartElement("AdcAlarm");

			for (byte i = 0; i < MaxBlenderAdcAlarm; i += 1)
			{
				uint usedBitSet = (uint)(0x00000001 << (i % 64));

				if ((dvalidAlarmBitSet & usedBitSet) != 0)
				{
                    string adcNodePath1 = "AdcAlarm" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);
					// HighLimit is written as SandThd.
					writer.WriteAttributeString("Unit", alarmAdcDescriptions[i]);
					writer.WriteElementString("SandThd", adcAlms[i].HighLimit.ToString("F4"));
					writer.WriteElementString("LowLimit", adcAlms[i].LowLimit.ToString("F4"));
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderAccAnalogInSetting(XmlWriter writer)
		{
			writer.WriteStartElement("AccAnalogInSetting");

			// Same layout as the ADC analog ins, with ACC element names and mask.
			for (byte i = 0; i < MaxBlenderAins; i += 1)
			{
                ulong lusedBitSet = (ulong)0x0000000000000001 << (i % 64);

                if ((laavalidAinBitSet & lusedBitSet) != (ulong)0)
				{
                    string adcNodePath1 = "AccAnalogIn" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);
					// Only the first 24 of the 41 ainAccDescriptions entries are reachable here.
					writer.WriteAttributeString("Unit", ainAccDescriptions[i]);
					writer.WriteElementString("AioStatus", accAios[i].AioStatus.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("AverageCounts", accAios[i].AvgCounts.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("Coefficient0", accAios[i].Coefficient0.ToString("F4"));
					writer.WriteElementString("Coefficient1", accAios[i].Coefficient1.ToString("F4"));
					writer.WriteElementString("Coefficient2", accAios[i].Coefficient2.ToString("F4"));
					writer.WriteElementString("Coefficient3", accAios[i].Coefficient3.ToString("F4"));
					writer.WriteElementString("HighLimit", accAios[i].HighLimit.ToString("F4"));
					writer.WriteElementString("LowLimit", accAios[i].LowLimit.ToString("F4"));
					writer.WriteElementString("MaximumInEngUnit", accAios[i].MaximumInEngUnit.ToString("F4"));
					writer.WriteElementString("MinimumInEngUnit", accAios[i].MinimumInEngUnit.ToString("F4"));
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderAccAnalogOutSetting(XmlWriter writer)
		{
			writer.WriteStartElement("AccAnalogOutSetting");

			// Same empty Unit attributes on Coefficient1 to 3 for channels 0 to 7 as on the ADC
			// side.
			for (byte i = 0; i < MaxBlenderAouts; i += 1)
			{
				uint usedBitSet = (uint)(0x00000001 << (i % 64));

				if ((laavalidAoutBitSet & usedBitSet) != 0)
				{
                    string adcNodePath1 = "AccAnalogOut" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);
					writer.WriteAttributeString("Unit", aoutAccDescriptions[i]);
					writer.WriteElementString("AioStatus", accAous[i].AioStatus.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("AverageCounts", accAous[i].AvgCounts.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("Coefficient0", accAous[i].Coefficient0.ToString("F4"));

					writer.WriteStartElement("Coefficient1");
					if (i < 8)
					{
						writer.WriteAttributeString("Unit", "");
					}
					writer.WriteString(accAous[i].Coefficient1.ToString("F4"));
					writer.WriteEndElement();

					writer.WriteStartElement("Coefficient2");
					if (i < 8)
					{
						writer.WriteAttributeString("Unit", "");
					}
					writer.WriteString(accAous[i].Coefficient2.ToString("F4"));
					writer.WriteEndElement();

					writer.WriteStartElement("Coefficient3");
					if (i < 8)
					{
						writer.WriteAttributeString("Unit", "");
					}
					writer.WriteString(accAous[i].Coefficient3.ToString("F4"));
					writer.WriteEndElement();

					writer.WriteElementString("HighLimit", accAous[i].HighLimit.ToString("F4"));
					writer.WriteElementString("LowLimit", accAous[i].LowLimit.ToString("F4"));
					writer.WriteElementString("MaximumInEngUnit", accAous[i].MaximumInEngUnit.ToString("F4"));
					writer.WriteElementString("MinimumInEngUnit", accAous[i].MinimumInEngUnit.ToString("F4"));
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderAccFrequencyInSetting(XmlWriter writer)
		{
			writer.WriteStartElement("AccFrequencyInSetting");

			// ACC frequency ins, one element per flagged channel.
			for (byte i = 0; i < MaxBlenderFins; i += 1)
			{
				uint usedBitSet = (uint)(0x00000001 << (i % 64));

				if ((lafvalidFinBitSet & usedBitSet) != 0)
				{
                    string adcNodePath1 = "AccFrequencyIn" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);
					writer.WriteAttributeString("Unit", finAccDescriptions[i]);
					writer.WriteElementString("AioStatus", accFios[i].FioStatus.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("AverageCounts", accFios[i].AverageCounts.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("KFactor", accFios[i].KFactor.ToString("F4"));
					writer.WriteElementString("HighLimit", accFios[i].HighLimit.ToString("F4"));
					writer.WriteElementString("LowLimit", accFios[i].LowLimit.ToString("F4"));
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderAccDigitalInSetting(XmlWriter writer)
		{
			writer.WriteStartElement("AccDigitalInSetting");

			// ACC digital ins, one element per flagged channel.
			for (byte i = 0; i < MaxBlenderDins; i += 1)
			{
                ulong lusedBitSet = (ulong)0x0000000000000001 << (i % 64);

                if ((ladvalidDinBitSet & lusedBitSet) != (ulong)0)
				{
                    string adcNodePath1 = "AccDigitalIn" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);
					writer.WriteAttributeString("Unit", dinAccDescriptions[i]);
					writer.WriteElementString("AverageCounts", accDios[i].DebounceCount.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("DioState", accDios[i].DioState.ToString(CultureInfo.InvariantCulture));
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderAccDigitalOutSetting(XmlWriter writer)
		{
			writer.WriteStartElement("AccDigitalOutSetting");

			// ACC digital outs, one element per flagged channel.
			for (byte i = 0; i < MaxBlenderDouts; i += 1)
			{
				uint usedBitSet = (uint)(0x00000001 << (i % 64));

				if ((advalidDoutBitSet & usedBitSet) != 0)
				{
                    string adcNodePath1 = "AccDigitalOut" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);
					writer.WriteAttributeString("Unit", doutAccDescriptions[i]);
					writer.WriteElementString("AverageCounts", accOdios[i].DebounceCount.ToString(CultureInfo.InvariantCulture));
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderAccPidParameters(XmlWriter writer)
		{
			writer.WriteStartElement("AccPidParameters");

			// All 16 ACC PIDs are checked against the mask.
			for (byte i = 0; i < MaxBlenderAccPids; i += 1)
			{
				uint usedBitSet = (uint)(0x00000001 << (i % 64));

				if ((avalidPidBitSet & usedBitSet) != 0)
				{
                    string adcNodePath1 = "PidController" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);
					writer.WriteAttributeString("Unit", pidAccDescriptions[i]);
					writer.WriteElementString("PidFeedForward", accPids[i].PidFeedForward.ToString("F4"));				
					writer.WriteElementString("PidKp", accPids[i].PidKp.ToString("F4"));
					writer.WriteElementString("PidKi", accPids[i].PidKi.ToString("F4"));
					writer.WriteElementString("PidKd", accPids[i].PidKd.ToString("F4"));
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderChemicalSetting(XmlWriter writer)
		{
			writer.WriteStartElement("Chemical");

			for (byte i = 0; i < MaxBlenderChems; i += 1)
			{
                // Only chemicals whose bit is set in lvalidChBitSet are written.
                uint usedBitSet = (uint)(0x00000001 << (i % 64));

                if ((lvalidChBitSet & usedBitSet) != 0)
				{
                    string adcNodePath1 = "Chemical" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);

					// The name ends at its first NUL. An empty or blank name is saved as "CH" plus the
					// 0-based index, so slot 0 becomes "CH0".
					string namme = SscpManager.ByteArrayToStr(this.ChemicalNames[i], this.ChemicalNames[i].Length, System.Text.Encoding.ASCII);

					if (string.IsNullOrWhiteSpace(namme))
					{
						writer.WriteElementString("ChemicalName", "CH" + i);
					}
					else
					{
						writer.WriteElementString("ChemicalName", namme);
					}

					writer.WriteStartElement("Type");
					writer.WriteAttributeString("Unit", "0 = A, 1 = B, 2 = C, 3 = D, 4 = E, 5 = F, 6 = G, 7 = H");
					writer.WriteString(chemistryStages[i].Type.ToString(CultureInfo.InvariantCulture));
					writer.WriteEndElement();

					writer.WriteStartElement("BaseRate");
					writer.WriteAttributeString("Unit", "0 = Liquid, 1 = Dry");
					writer.WriteString(chemistryStages[i].BaseRate.ToString(CultureInfo.InvariantCulture));
					writer.WriteEndElement();

					writer.WriteElementString("BulkDensity", chemistryStages[i].BulkDensity.ToString("F4"));
					
					writer.WriteElementString("DeliverFactor", chemistryStages[i].DeliverFactor.ToString("F4"));
					
					writer.WriteElementString("LbsPerRevolution", chemistryStages[i].LbsPerRevolution.ToString("F4"));
					
					// ushort.ToString() without a culture writes plain digits here, which
					// ushort.Parse reads back.
					writer.WriteElementString("ImcAuger", this.chemistryMaxCommands[i].ToString());
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderAccAlarm(XmlWriter writer)
		{
			writer.WriteStartElement("AccAlarm");

			for (byte i = 0; i < MaxBlenderAccAlarm; i += 1)
			{
				uint usedBitSet = (uint)(0x00000001 << (i % 64));

				if ((avalidAlarmBitSet & usedBitSet) != 0)
				{
                    string adcNodePath1 = "AccAlarm" + (i + 1).ToString(CultureInfo.InvariantCulture);
					writer.WriteStartElement(adcNodePath1);
					// The Unit text comes from alarmDescriptions, which differs from the ADC table
					// only at index 12.
					writer.WriteAttributeString("Unit", alarmDescriptions[i]);
					writer.WriteElementString("SandThd", accAlms[i].HighLimit.ToString("F4"));
					writer.WriteElementString("LowLimit", accAlms[i].LowLimit.ToString("F4"));
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		private void SaveBlenderJobSetup(XmlWriter writer)
		{
			writer.WriteStartElement("JobSetup");
			// Writes an XML comment, not an element.
			writer.WriteComment("Used only by the Blender-PLUS");

			writer.WriteStartElement("UnitIsController");
			writer.WriteAttributeString("Unit", "0 = Blender 1 = Controller");	
			// "D1" writes at least one digit: 0 becomes "0" and 16 becomes "16". The reader parses
			// this element as decimal when there is no StageControl element, so the value reads
			// back unchanged.
			writer.WriteString(this.stageControl.ToString("D1"));
			writer.WriteEndElement();

			// Stages 1 to 3 only, matching ReadBlenderJobSetup.
			for (int i = 0; i <= 2; i = i + 1)
			{
                string adcStageN = "Stage" + (i + 1).ToString(CultureInfo.InvariantCulture);
				writer.WriteStartElement(adcStageN);

				writer.WriteStartElement("StageVolume");
				writer.WriteAttributeString("Unit", "Barrels");
				writer.WriteString(adcJobStages[i].Volume.ToString("F4"));
				writer.WriteEndElement();

				writer.WriteElementString("FluidSG", this.adcJobStages[i].FluidSG.ToString("F4"));
				writer.WriteElementString("PSGU", this.adcJobStages[i].Psgu.ToString("F4"));
				writer.WriteElementString("SandBD", this.adcJobStages[i].SandBD.ToString("F4"));  
				writer.WriteElementString("BegDens", this.adcJobStages[i].BegDen.ToString("F4"));												
				writer.WriteElementString("EndDens", this.adcJobStages[i].EndDen.ToString("F4"));

                // The loadings for proppants 1 to 8 are always written.
                writer.WriteElementString("Proppant1Loading", this.accJobStages[0, i].Loading.ToString("F4"));
                writer.WriteElementString("Proppant2Loading", this.accJobStages[1, i].Loading.ToString("F4"));
                writer.WriteElementString("Proppant3Loading", this.accJobStages[2, i].Loading.ToString("F4"));
                writer.WriteElementString("Proppant4Loading", this.accJobStages[3, i].Loading.ToString("F4"));
                writer.WriteElementString("Proppant5Loading", this.accJobStages[4, i].Loading.ToString("F4"));
                writer.WriteElementString("Proppant6Loading", this.accJobStages[5, i].Loading.ToString("F4"));
                writer.WriteElementString("Proppant7Loading", this.accJobStages[6, i].Loading.ToString("F4"));
                writer.WriteElementString("Proppant8Loading", this.accJobStages[7, i].Loading.ToString("F4"));

                // Proppant 9 to 12 are written only when lvalidChBitSet shares a bit with the
                // matching SscpManager constant. The reader gives a missing loading 0.
                if ((this.lvalidChBitSet & SscpManager.ValidBitSetForCh08) != 0)
                {
                    writer.WriteElementString("Proppant9Loading", this.accJobStages[8, i].Loading.ToString("F4"));
                }
                if ((this.lvalidChBitSet & SscpManager.ValidBitSetForCh09) != 0)
                {
                    writer.WriteElementString("Proppant10Loading", this.accJobStages[9, i].Loading.ToString("F4"));
                }
                if ((this.lvalidChBitSet & SscpManager.ValidBitSetForCh10) != 0)
                {
                    writer.WriteElementString("Proppant11Loading", this.accJobStages[10, i].Loading.ToString("F4"));
                }
                if ((this.lvalidChBitSet & SscpManager.ValidBitSetForCh11) != 0)
                {
                    writer.WriteElementString("Proppant12Loading", this.accJobStages[11, i].Loading.ToString("F4"));
                }

				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}
        #endregion
    }
}
