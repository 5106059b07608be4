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
        /// Hides the base labels through the AlarmShutdownDescriptions override; the 16 entries
        /// cover slots 0 to 15.
        /// </summary>
        private readonly string[] alarmShutdownDescriptions = { "Motor Phase A/B RMS Current", "DC Bus Voltage", "Motor RMS Torque", "Fluid End 1 Pressure Drop",
                                                                "Fluid End 2 Pressure Drop", "Fluid End 3 Pressure Drop", "HPU Manifold Pressure Drop", "Discharge Manifold",
                                                                "APU Manifold Pressure Drop", "", "", "", "", "", "", ""  };

        protected override string[] AinDescriptions        { get { return ainDescriptions;              } }
        protected override string[] AoutDescriptions       { get { return aoutDescriptions;             } }
        protected override string[] FinDescriptions        { get { return finDescriptions;              } }
        protected override string[] DinDescriptions        { get { return dinDescriptions;              } }
        protected override string[] DoutDescriptions       { get { return doutDescriptions;             } }
        protected override string[] AlarmShutdownDescriptions { get { return alarmShutdownDescriptions; } }

        #endregion

        public BlenderMotorController(MainForm context, SynchronizationContext uicontext) : base(context, uicontext)
        {
            UnitName = "Blender Motor Controller";
            UnitTypeCode = 2;
            // The file name includes UnitName, giving "Blender_Blender Motor Controller.xml".
            DefaultParaFileName = "Blender_" + UnitName + ".xml";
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
        /// Returns true on success. A load failure returns the user's OK or Cancel choice converted
        /// to bool, and any exception while reading a section returns the converted Cancel value.
        /// </summary>
        public override bool ReadParameterFile()
        {
            const string sCaption = "Warning";
            // DialogResult.Cancel is non-zero, so this and the catch return value both convert to
            // true.
            var response = Convert.ToBoolean(DialogResult.Cancel);
            var paraDoc = new XmlDocument();

            // Load the xml file
            try
            {
                paraDoc.Load(ParaFileName);
            }
            catch (Exception e)
            {
                var dr = XtraMessageBox.Show(UserLookAndFeel.Default, e.Message, sCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                return Convert.ToBoolean(dr);
            }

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
                // existing bitmap and does not clear it first.
                ReadIpcPcpParameters(paraDoc);
                ReadIpcPidParameters(paraDoc);
                ReadIpcAlarmShutdownSetting(paraDoc);
                ReadIpcSimulatedSettings(paraDoc);
            }
            catch
            {
                return Convert.ToBoolean(DialogResult.Cancel);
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
            using (var writer = XmlWriter.Create(ParaFileName, settings))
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
        /// Resets the receiving counters, but the version, AC line, FSL and IP requests shown here
        /// do not request the PCP or alarm limit packets that the total includes.
        /// </summary>
        public override bool RequestStwParameters(CancellationToken token)
        {
            WorkerParameters.CurrentReceiving_Packet_Count = 0;                       // Re-initialize packet count
            WorkerParameters.Total_Receiving_Packets = GetTotalPacketsTobeRequested();   // Re-define sending packet number

            // ** PCP **
            InitializePcpValues();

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

            // ** END OF REQUESTS **

            return true;
        }

        /// <summary>
        /// The total includes CAN and the alarm limit packets, but neither is sent here, so
        /// progress can stop short of 100.
        /// </summary>
        public override bool SetStwParameters(CancellationToken token)
        {
            WorkerParameters.CurrentSending_Packet_Count = 0;                       // Re-initialize packet count
            WorkerParameters.Total_Sending_Packets = GetTotalPacketsTobeSent();        // Re-define sending packet number

            // Send Pcp configuration
            if (!SetPcpParameters(token)) return false;

            // Send FSL configuration
            if (!SendIpcFslPackets(token)) return false;

            // Send IP configuration
            if (!SendIpcIpPackets(token)) return false;

            return true;
        }

        /// <summary>
        /// The result is deliberately ignored; a failed sync is not reported to the user.
        /// </summary>
        public override void SetStwIpConfig()
        {
            // Send command to sync new IP config
            bool ret = SetIpcData(SeIpcAddr, 0, (byte) ValdeNorCommands.SetStwIpSettingsCommand, 0);
            // Ignore all errors now since it doesn't matter that much...
        }

        protected override int GetTotalPacketsTobeRequested()
        {
            // Must equal the number of packets the request sequence counts. The alarm term divides
            // by 64 and rounds up by one; for example, 10 alarms give 1 packet.
            return (CanBusStatusPacket                          +    // CAN stack
                    IpcFslSettingsBitmap                        +    // FSL configuration
                    IpcIpSettingsBitmap                         +    // IP setting, UUID
                    NumberOfAin + NumberOfFin                   +    // HPU PSI in PSI sent as 2 bytes;
                    NumberOfAout                                +    // HPU voltage, sent in 2 bytes;
                    NumberOfDin                                 +    // DIN
                    ((int) (NumberOfAlarms / 64) + 1)           +    // Numbers of alarm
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

        #endregion
    }
}
