using System;
using System.Xml;
using System.Threading;
using System.Windows.Forms;
using ParameterLoadingUtility.Forms;
using ParameterLoadingUtility.Communications;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;

namespace ParameterLoadingUtility.BrivilixUnits
{
    /// <summary>
    /// Blender variant: its own signal labels, and it also fetches version, AC line, FSL and IP
    /// data but leaves out PCP-specific request steps.
    /// </summary>
    public class BlenderMotorController : IpcElectric
    {
        #region  IPC SCC Service Specific Definitions (Ipc)

        #region IPC Signal Descriptions

        private readonly string[] ainDescriptions      = { "VFD Motor RMS Current", "VFD DC Bus Voltage", "VFD Motor RMS Torque", "Fluid End 1 Pressure",
                                                           "Fluid End 2 Pressure",  "Fluid End 3 Pressure", "HPU Manifold Pressure", "Discharge Manifold Pressure",
                                                           "APU Manifold Pressure", " ", " ", "Low Fluid Level" };
        private readonly string[] aoutDescriptions     = { " ", " ", " ", " ", " ", " ", " ", " " };
        private readonly string[] finDescriptions      = { "", "", "", "", "", "", "", "" };

        private readonly string[] dinDescriptions      = { "", "Emergency Stop Pushbutton", "E-Stop Output to EStop Box", "Isolation Transformer Fault", " ", " ", " ", " " };
        private readonly string[] doutDescriptions     = { "", "Motor Start", "Motor Start Contactor", "Motor Close Contactor", "VFD Fault Clear", "Gross Water In Oil",
                                                           "Flow Rate Stop", "Safety Stop", "", "Horn", "", "", "", "HPU IPAulic Pump Start",
                                                           "Trip And Latch" , "Emergency Stop" };


        /// <summary>
        /// Hides the base labels through the AlarmShutdownDescriptions override; the 32 entries
        /// cover slots 0 to 31.
        /// </summary>
        private readonly string[] alarmShutdownDescriptions = { "Motor Phase A/B RMS Current", "DC Bus Voltage", "Motor RMS Torque", "Fluid End 1 Pressure Drop",
                                                                "Fluid End 2 Pressure Drop", "Fluid End 3 Pressure Drop", "HPU Manifold Pressure Drop", "Discharge Manifold",
                                                                "APU Manifold Pressure Drop", "", "", "", "", "", "", "",
                                                                "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        protected override string[] AinDescriptions        { get { return ainDescriptions;              } }
        protected override string[] AoutDescriptions       { get { return aoutDescriptions;             } }
        protected override string[] FinDescriptions        { get { return finDescriptions;              } }
        protected override string[] DinDescriptions        { get { return dinDescriptions;              } }
        protected override string[] DoutDescriptions       { get { return doutDescriptions;             } }
        protected override string[] AlarmShutdownDescriptions { get { return alarmShutdownDescriptions; } }

        #endregion

        public BlenderMotorController(MainForm context, SynchronizationContext uicontext) : base(context, uicontext)
        {
            UnitTypeName = "Blender Motor Controller";
            UnitTypeId = 2;
            // The file name includes UnitName, giving "Blender_Blender Motor Controller.xml".
            XmlFileName = "Blender_" + UnitTypeName + ".xml";
            // The product UnitTypesMatch asks for at SCC unit type 0; nothing else sets it.
            ProductType = Common.ProductType.V808;
        }

        #region Function Overloads

        public override bool HmiIpAddressesRetrievalEnabled() { return true; }
        public override bool Eb07VersionRetrievalEnabled()    { return true; }

        public override bool UnitTypesMatch()
        {
            // Check the Unit Type now. This will make sure we are not loading the Alarm Shutdown Limits if the unit type is not matched.

            UInt16 unitType = SccSettings.UnitType;

            if (unitType == 0) return (ProductType == Common.ProductType.V808);
            else               return (ProductType == Common.ProductType.Blender);
        }

        /// <summary>
        /// Returns true on success, and false after a load failure (once the user has seen it) or
        /// any exception while reading a section.
        /// </summary>
        public override bool ReadParameterFile()
        {
            const string sCaption = "Warning";
            // DialogResult.Cancel is non-zero, so this converts to true.
            var response = Convert.ToBoolean(DialogResult.Cancel);
            var paraDoc = new XmlDocument();

            // Load the xml file
            try
            {
                paraDoc.Load(XmlFileName);
            }
            catch (Exception e)
            {
                var dr = XtraMessageBox.Show(UserLookAndFeel.Default, e.Message, sCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                return false;
            }

            // Limits and pump data of an earlier file or read are dropped before this file is read.
            ClearBitmapsAndFlags();

            // ** Initialize default PCP values **
            //
            // If a Parameter File is opened while the tool is still connected to a PCP,
            // this will ensure that any values not contained in the file are read from
            // the Motor Controller Board, and not left blank.
            //
            InitializePcpValues();

            try
            {
                ReadIpcComDog(paraDoc);

                ReadIpcCanSettings(paraDoc);
                ReadIpcExtraFeatures(paraDoc);
                ReadIpcFsl(paraDoc);
                ReadIpcIpSettings(paraDoc);

                // Order matters only for side effects: reading the limits ORs bits into the
                // bitmap cleared above.
                ReadIpcPcpParameters(paraDoc);
                ReadIpcPidParameters(paraDoc);
                ReadIpcAlarmShutdownSetting(paraDoc);
                ReadIpcSimulatedSettings(paraDoc);
            }
            catch (Exception e)
            {
                XtraMessageBox.Show(UserLookAndFeel.Default, e.Message, sCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return Convert.ToBoolean(response);
        }

        public override void SaveParameterFile()
        {
            var settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "   ",
                NewLineChars = "\r\n",
                NewLineHandling = NewLineHandling.Replace
            };

            // An exception here, or while writing, leaves a partial file; the using block still
            // disposes the writer.
            using (var writer = XmlWriter.Create(XmlFileName, settings))
            {
                writer.WriteStartDocument();

                // **** ALERT : Save configuration parameters to XML file.
                WriteSccSettings(writer);

                // ** CONFIG **
                writer.WriteStartElement("CONFIG");

                SaveIpcComDog(writer);
                SaveIpcCanSettings(writer);
                SaveIpcExtraFeatures(writer);
                SaveIpcFsl(writer);
                SaveIpcIpSettings(writer);

                SaveIpcPcpParameters(writer);
                SaveIpcPidParameters(writer);
                SaveIpcAlarmShutdownSetting(writer);
                SaveIpcSimulatedSettings(writer);

                writer.WriteEndElement(); //</CONFIG>

                writer.WriteEndDocument();

                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Resets the receiving counters, then requests the PCP, the version, AC line, FSL and IP
        /// packets and the alarm limits, as the total counts them.
        /// </summary>
        public override bool RequestStwParameters(CancellationToken token)
        {
            PacketsFinished = 0;                       // Re-initialize packet count
            PacketsTotal = GetTotalPacketsTobeRequested();   // Re-define sending packet number

            // ** PCP **
            if (!RequestIpcPcpPacket(token)) return false;

            // Receive codes of ECB
            if (!RequestEcbVersion(token)) return false;

            // Receive codes of HPU
            if (!RequestHpuVersion(token)) return false;

            // Receive codes of MSC
            if (!RequestMscVersion(token)) return false;

            // Receive codes of MSC GFI
            if (!RequestMscGfiVersion(token)) return false;

            // Request AC Line Parameters
            if (!RequestAcLineParameters(token)) return false;

            // Request FSL Parameters
            if (!RequestIpcFslPackets(token)) return false;

            // Request IP Settings
            if (!RequestIpcIpPackets(token)) return false;

            // Request Alarm Shutdown Limits
            if (!RequestIpcAlarmShutdownPackets(token)) return false;

            // ** END OF REQUESTS **

            return true;
        }

        /// <summary>
        /// The total counts the CAN, FSL, IP and PCP packets and the alarm limits, all sent here;
        /// PCP only when there is one.
        /// </summary>
        public override bool SetStwParameters(CancellationToken token)
        {
            PacketsFinished = 0;                       // Re-initialize packet count
            PacketsTotal = GetTotalPacketsTobeSent();        // Re-define sending packet number

            // Send Pcp configuration
            if (!SendIpcPcpPacket(token)) return false;

            // Send FSL configuration
            if (!SendIpcFslPackets(token)) return false;

            // Send IP configuration
            if (!SendIpcIpPackets(token)) return false;

            // Send Alarm Shutdown Limits
            if (!SendIpcAlarmShutdownPackets(token)) return false;

            return true;
        }

        /// <summary>
        /// The result is deliberately ignored; a failed sync is not reported to the user.
        /// </summary>
        public override void SetStwIpConfig()
        {
            // Send command to sync new IP config
            bool ret = SendParameterPacket(SeIpcAddr, 0, (byte) ValdeNorCommands.SetStwIpSettingsCommand, 0);
            // Ignore all errors now since it doesn't matter that much...
        }

        protected override int GetTotalPacketsTobeRequested()
        {
            // Must equal the number of packets the request sequence counts.
            return (CanBusStatusPacket                          +    // CAN stack
                    IpcFslSettingsBitmap                        +    // FSL configuration
                    IpcIpSettingsBitmap                         +    // IP setting, UUID
                    IpcCalibrationSettingsBitmap                +     // PCP setting
                    MaxAlarmShutdowns);                              // Alarm Shutdown Limits

        }

        protected override int GetTotalPacketsTobeSent()
        {
            return (CanBusStatusPacket                          +  // CAN setting
                    IpcFslSettingsBitmap                          +  // FSL configuration
                    IpcIpSettingsBitmap                        +  // IP settings
                    IpcCalibrationSettingsBitmap               +  // PCP settings
                    MaxAlarmShutdowns);                           // Alarm Shutdown Limits
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Asks the board for its pump data; a board that does not answer leaves the values as
        /// they are.
        /// </summary>
        private void InitializePcpValues()
        {
            GetParameterPacket((byte) ParameterPacket.AddressPcp, 0x00, 0x00, 0x00);
        }

        /// <summary>
        /// Runs before the CONFIG root opens, so it writes comments only.
        /// </summary>
        private void WriteSccSettings(XmlWriter writer)
        {
            SaveAuthorInfoAndDate(writer);
            writer.WriteComment(" SCC unit type: " + SccSettings.UnitType + ", product type: " + ProductType + " ");
        }

        #endregion

        #region Sections With No Known Packet

        // No packet, payload or file element is known for the ComDog, CAN, FSL, IP and simulated
        // settings, the ECB, HPU, MSC and MSC GFI versions or the AC line parameters, so these
        // read, write, request and send nothing, and count no packets.
        private const int CanBusStatusPacket   = 0;
        private const int IpcFslSettingsBitmap = 0;
        private const int IpcIpSettingsBitmap  = 0;

        private void ReadIpcComDog(XmlDocument paraDoc)            { }
        private void ReadIpcCanSettings(XmlDocument paraDoc)       { }
        private void ReadIpcFsl(XmlDocument paraDoc)               { }
        private void ReadIpcIpSettings(XmlDocument paraDoc)        { }
        private void ReadIpcSimulatedSettings(XmlDocument paraDoc) { }

        private void SaveIpcComDog(XmlWriter writer)               { }
        private void SaveIpcCanSettings(XmlWriter writer)          { }
        private void SaveIpcFsl(XmlWriter writer)                  { }
        private void SaveIpcIpSettings(XmlWriter writer)           { }
        private void SaveIpcSimulatedSettings(XmlWriter writer)    { }

        private bool RequestEcbVersion(CancellationToken token)       { return NoPacket(token); }
        private bool RequestHpuVersion(CancellationToken token)       { return NoPacket(token); }
        private bool RequestMscVersion(CancellationToken token)       { return NoPacket(token); }
        private bool RequestMscGfiVersion(CancellationToken token)    { return NoPacket(token); }
        private bool RequestAcLineParameters(CancellationToken token) { return NoPacket(token); }
        private bool RequestIpcFslPackets(CancellationToken token)    { return NoPacket(token); }
        private bool RequestIpcIpPackets(CancellationToken token)     { return NoPacket(token); }
        private bool SendIpcFslPackets(CancellationToken token)       { return NoPacket(token); }
        private bool SendIpcIpPackets(CancellationToken token)        { return NoPacket(token); }

        private static bool NoPacket(CancellationToken token)
        {
            // As the unused electric functions: the sequence goes on after the cancel check.
            token.ThrowIfCancellationRequested();
            return true;
        }

        #endregion

        #endregion
    }
}
