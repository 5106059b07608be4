/*
 * Adapts the Ipc unit to electric pumps. It keeps a pump record and 32 alarm and shutdown limit
 * slots, with a uint bitmap marking which slots hold data. Reading a parameter file fills slots
 * from the ID1 to ID32 elements and sets their bits. Saving writes only flagged slots, and sending
 * transmits only flagged slots. Requesting asks the device for all 32 slots, one packet each. Both
 * loops count every slot toward progress, so the packet totals add 32 for the limits. The Ipc PID,
 * shift and safety start steps become bare cancellation checks, and the totals subtract them.
 * ClearBitmapsAndFlags empties the slots and the bitmap so bits from an earlier file do not carry
 * into the next read.
 */
using System;
using System.Xml;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;
using ParameterLoadingUtility.Forms;
using ParameterLoadingUtility.Communications;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;

namespace ParameterLoadingUtility.BrivilixUnits
{
    public class IpcElectric : Ipc
    {
        /// <summary>
        /// Equals the bit width of the uint bitmap, so slot i maps to bit i and slots 0 to 31 each
        /// have their own bit.
        /// </summary>
        protected const int MaxAlarmShutdowns = 32;

        #region  IPC SCC Service Specific Definitions (Ipc)

        #region IPC Signal Descriptions

        private readonly string[] ainDescriptions      = { "Fluid End Pressure", "HPU Manifold Pressure", " ", " ", " ", " ", " ", " ", " ", " ", " ", " " };
        private readonly string[] aoutDescriptions     = { " ", " ", " ", " ", " ", " ", " ", " " };
        private readonly string[] finDescriptions      = { "", "", "", "", "", "", "", "" };

        private readonly string[] dinDescriptions =    { "", "Emergency Stop Pushbutton", "", "", "", "", "", "" };
        private readonly string[] doutDescriptions =   { "", "", "", "", "", "", "", "", "", "Horn", "", "", "", "", "", "" };

        /// <summary>
        /// Has 16 entries, unlike the 32 limit slots, and is used only through the
        /// AlarmDescriptions override.
        /// </summary>
        private readonly string[] alarmDescriptions       = { "Count", "DIO", "", "Motor Winding Temp", "Cable Hot Spot Temp", "Cable Ambient Temp", "Drive Heatsink Temp", "Transformer Tank Temp", "Vibration X-Axis", "", "", "", "", "", "", "" };
        /// <summary>
        /// SaveIpcAlarmShutdownDescription reads this by slot index for every flagged slot, so an
        /// override must supply at least 32 entries or saving throws IndexOutOfRangeException.
        /// </summary>
        protected virtual string[] AlarmShutdownDescriptions { get { return alarmShutdownDescriptions; } }
        /// <summary>
        /// One label for each of the 32 slots.
        /// </summary>
        private readonly string[] alarmShutdownDescriptions = { "Motor Winding Temp", "Cable Hot Spot Temp", "Cable Ambient Temp", "Drive Heatsink Temp", "Transformer Tank Temp", "Vibration X-Axis", "", "", "", "", "", "", "", "", "", "",
                                                                "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        /// <summary>
        /// Has 16 entries, all empty.
        /// </summary>
        private readonly string[] tripDescriptions        = { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        protected override string[] AinDescriptions       { get { return ainDescriptions;    } }
        protected override string[] AoutDescriptions      { get { return aoutDescriptions;   } }
        protected override string[] FinDescriptions       { get { return finDescriptions;    } }
        protected override string[] DinDescriptions       { get { return dinDescriptions;    } }
        protected override string[] DoutDescriptions      { get { return doutDescriptions;   } }
        protected override string[] AlarmDescriptions     { get { return alarmDescriptions;  } }
        protected override string[] TripDescriptions      { get { return tripDescriptions;   } }

        #endregion

        /// <summary>
        /// Replaced as a whole when pump data is decoded from the device, and filled field by field
        /// when the EFlow2 block is read from a file.
        /// </summary>
        private ElectricPcp electricPcp;

        public IpcElectric(MainForm context, SynchronizationContext uicontext) : base(context, uicontext)
        {
            UnitTypeName = "IPC Electric";
            UnitTypeId = 1;
            XmlFileName = "Parameters_" + UnitTypeName + ".xml";
            electricPcp = new ElectricPcp();
            // The array length fixes the slot range; every loop below runs 0 to MaxAlarmShutdowns
            // - 1.
            AlarmShutdowns = new AlarmShutdown[MaxAlarmShutdowns];
            BitmapAlarmShutdowns = 0;
        }

        protected AlarmShutdown[] AlarmShutdowns { get; set; }

        /// <summary>
        /// Bit i set means slot i holds a value from a file or a device reply. The bits are only
        /// ever ORed in and are cleared only by ClearBitmapsAndFlags.
        /// </summary>
        protected uint BitmapAlarmShutdowns { get; set; }

        /// <summary>
        /// UnitTypesMatch reads UnitType from this.
        /// </summary>
        protected SccSettings SccSettings { get; set; }

        protected Common.ProductType ProductType { get; set; }

        /// <summary>
        /// The packet the ValdeNor commands go on, in the element byte; its replies are the alarm
        /// and shutdown limits.
        /// </summary>
        protected const byte SeIpcAddr = (byte) ParameterPacket.AddressAlarmshutdowns;

        /// <summary>
        /// Packets of the PCP setting.
        /// </summary>
        protected const int IpcCalibrationSettingsBitmap = 1;

        /// <summary>
        /// The element byte of a ValdeNor packet. A limit is set and asked for on the same element,
        /// because the command or query kind of the packet already tells the two apart.
        /// </summary>
        protected enum ValdeNorCommands : byte
        {
            /// <summary>
            /// Two names share 0x01, so comparing or switching on these enum values cannot tell a
            /// get from a set.
            /// </summary>
            GetAlarmShutdownCommand = 0x01,
            SetAlarmShutdownCommand = 0x01,
            SetStwIpSettingsCommand = 0x03
        }

        private static class Texts
        {
            /// <summary>
            /// {0} receives the 1-based slot number; slot index 0 shows as "#1".
            /// </summary>
            public const string GetData = "Timeout requesting Alarm/Shutdown Limit #{0} from device. " + RetrieveMsgSubString;
            public const string SendData = "Timeout writing Alarm/Shutdown Limit #{0} packet to device. " + LoadMsgSubString;
        }

        /// <summary>
        /// Limits a file leaves out of a flagged slot.
        /// </summary>
        private static class Calibration_Data
        {
            public static class AlarmShutdownLimitsCalibration
            {
                /// <summary>
                /// New float arrays hold 0, and nothing writes these, so a flagged slot with a
                /// missing limit element reads as 0.
                /// </summary>
                public static readonly float[] ShutdownDefaults = new float[MaxAlarmShutdowns];
                public static readonly float[] AlarmDefaults = new float[MaxAlarmShutdowns];
            }
        }

        #region Function Overloads

        /// <summary>
        /// Both retrievals hang on the same "Electric" feature flag.
        /// </summary>
        public override bool HmiIpAddressesRetrievalEnabled() { return IsFeatureEnabled("Electric"); }
        public override bool Eb07VersionRetrievalEnabled()    { return IsFeatureEnabled("Electric"); }

        /// <summary>
        /// A SCC unit type of 0 must pair with V805; any other value, for example 3, must pair with
        /// MJ810i.
        /// </summary>
        public override bool UnitTypesMatch()
        {
            // Check the Unit Type now. This will make sure we are not loading the Alarm Shutdown Limits if the unit type is not matched.

            UInt16 unitType = SccSettings.UnitType;

            if (unitType == 0) return (ProductType == Common.ProductType.V805);
            else               return (ProductType == Common.ProductType.MJ810i);
        }

        /// <summary>
        /// Profiling and CAN bus status retrieval are switched off for electric units.
        /// </summary>
        public override bool ProfilingEnabled()                    { return false; }
        public override bool ProfilingGetTaskSwitchingDataEnabled() { return false; }
        public override bool ProfilingGetTasksTimeEnabled()        { return false; }

        public override bool CanBusStatusRetrievalEnabled() { return false; }

        /// <summary>
        /// Runs the base reset first, then drops every limit and its flag.
        /// </summary>
        protected override void ClearBitmapsAndFlags()
        {
            base.ClearBitmapsAndFlags();

            // Alarm and Shutdown Limits

            ClearAlarmShutdownLimits();
            // Without this reset, bits ORed in by an earlier file or reply would survive and cause
            // stale slots to be saved or sent.
            BitmapAlarmShutdowns = 0;
        }

        private void ClearAlarmShutdownLimits()
        {
            // Sets every slot back to its default value while keeping the array length at 32.
            Array.Clear(AlarmShutdowns, 0, AlarmShutdowns.Length);
        }

        /// <summary>
        /// Progress reaches 10000 only when PacketsFinished equals this total. The count must
        /// therefore match the increments: one PCP packet and one per slot, 32, in place of the
        /// removed Ipc steps.
        /// </summary>
        protected override int GetTotalPacketsTobeRequested()
        {
            return (base.GetTotalPacketsTobeRequested() - ElectricUnusedPackets +   // Ipc steps
                    IpcCalibrationSettingsBitmap +      // PCP setting
                    MaxAlarmShutdowns);                 // Alarm Shutdown Limits
        }

        protected override int GetTotalPacketsTobeSent()
        {
            return (base.GetTotalPacketsTobeSent() - ElectricUnusedPackets +   // Ipc steps
                    IpcCalibrationSettingsBitmap +      // PCP setting
                    MaxAlarmShutdowns);                 // Alarm Shutdown Limits
        }

        // The Ipc PCP, PIDs, shift and safety start packets, which electric units do not use.
        private const int ElectricUnusedPackets = 1 + (int) Pid.EPid_NA + 2;

        /// <summary>
        /// Requests every slot regardless of the bitmap, passing the slot index as the element.
        /// Retry repeats the same slot, Ignore moves on, and Abort stops with false.
        /// </summary>
        protected override bool RequestIpcAlarmShutdownPackets(CancellationToken token)
        {
            for (byte i = 0; i < MaxAlarmShutdowns; i++)
            {
                DialogResult dr;
                do
                {
                    // Reset on each pass, so a retry that succeeds leaves the loop instead of
                    // reusing the last Retry answer.
                    dr = DialogResult.OK;
                    if (!GetParameterPacket(SeIpcAddr, i, (byte) ValdeNorCommands.GetAlarmShutdownCommand, 0))
                    {
                        string msg = string.Format(Texts.GetData, i + 1);
                        dr = XtraMessageBox.Show(UserLookAndFeel.Default, msg, RetrieveCaptionString, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning);
                        // Cancellation is checked only after the user answers a failure, so a run
                        // of successful requests is never interrupted here.
                        token.ThrowIfCancellationRequested();
                    }
                } while (dr == DialogResult.Retry);

                if (dr == DialogResult.Abort) return false;

                // Counted whether the slot succeeded or was ignored, so all 32 slots advance
                // progress.
                PacketsFinished = PacketsFinished + 1;
                // Integer division, in hundredths of a percent. For example, with 40 total
                // packets, 10 done gives 2500. A total of zero would throw.
                ReportProgress((short) ((PacketsFinished * 10000) / PacketsTotal));
            }
            return true;
        }

        // **** Functions Not In Use By Electric Units ****

        protected override bool RequestIpcPidPackets(CancellationToken token)
        {
            // Unused for electric units; the sequence goes on after the cancel check.
            token.ThrowIfCancellationRequested();
            return true;
        }

        protected override bool RequestIpcShiftPacket(CancellationToken token)
            {
                // Like the PID request, this step is only a cancel check, so the inherited
                // sequence continues with true.
                token.ThrowIfCancellationRequested();
                return true;
            }

        protected override bool RequestIpcSafetyStartPacket(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            return true;
        }

        // **** Send Functions ****

        protected override bool SendIpcShiftPacket(CancellationToken token)
        {
            // Shift and safety start are not sent for electric units; each step only checks for
            // cancellation.
            token.ThrowIfCancellationRequested();
            return true;
        }

        protected override bool SendIpcSafetyStartPacket(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            return true;
        }

        /// <summary>
        /// Only flagged slots are transmitted, but every slot counts toward progress. For example,
        /// a bitmap of 0x9 sends slots 0 and 3 (#1 and #4) while progress still advances 32 times.
        /// </summary>
        protected override bool SendIpcAlarmShutdownPackets(CancellationToken token)
        {
            for (byte i = 0; i < MaxAlarmShutdowns; i++)
            {
                // For slot 31, 1L << 31 is 0x80000000, which fits in a uint.
                uint btmp = (uint) (1L << (i % 32));
                if ((BitmapAlarmShutdowns & btmp) != 0)
                {
                    DialogResult dr;
                    do
                    {
                        dr = DialogResult.OK;
                        // **** Retry the set command
                        if (! SendParameterPacket(SeIpcAddr, i, (byte) ValdeNorCommands.SetAlarmShutdownCommand, 0))
                        {
                            // **** Writing or Reading of Alarm/Shutdown Limits did not succeed, so confirm with the user before aborting
                            var msg = string.Format(Texts.SendData, i + 1);
                            dr = XtraMessageBox.Show(UserLookAndFeel.Default, msg, LoadCaptionString, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
                            token.ThrowIfCancellationRequested();
                        }
                    } while (dr == DialogResult.Retry);

                    // Abort skips all remaining slots; OK and Ignore fall through to the progress
                    // update.
                    if (dr == DialogResult.Abort) return false;
                    // Ignore is implicit.
                }

                // Sits outside the bitmap test so unflagged slots still count against the total of
                // 32.
                PacketsFinished = PacketsFinished + 1;
                ReportProgress((short) ((PacketsFinished * 10000) / PacketsTotal));
            }
            return true;
        }

        // **** Functions Not In Use By Electric Units ****

        protected override bool SendIpcPidPackets(CancellationToken token)
            {
                token.ThrowIfCancellationRequested();
                return true;
            }

        #endregion

        #region Parameter File Reading and Writing

        protected override void ReadIpcExtraFeatures(XmlDocument paraDoc)
        {
            // Nothing to do here...
        }

        /// <summary>
        /// The EFlow2 block is optional. If it is missing, the current pump values and PcpAvailable
        /// are left unchanged; if it is present, each missing child falls back to a fixed default.
        /// </summary>
        protected override void ReadIpcPcpParameters(XmlDocument paraDoc)
        {
            // The leading // searches the whole document and takes the first EFlow2 element found.
            const string xmlpath = "//EFlow2";

            var collectnode = paraDoc.SelectSingleNode(xmlpath);

            // Check if the node exist.
            if (collectnode != null)
            {
                // Set as soon as the block exists, even if every child is missing. In that case
                // the defaults are 1 plunger, gear ratio 1, stroke 8, bore 5.25 and efficiency
                // 0.85.
                PcpAvailable = true;

                // If yes, read the rest of PcpSettings.
                string xpath = xmlpath + "/NumberOfPlungers";
                var xnode = paraDoc.SelectSingleNode(xpath);
                // Parse uses the current culture, as do the "0.00" formats that save these values.
                // A value that is not a number throws FormatException, and one above 255 throws
                // OverflowException, out of this method.
                electricPcp.NumberOfPlungers = xnode != null ? (byte)(Byte.Parse(xnode.InnerText)) : (byte)1;

                xpath = xmlpath + "/PumpGearRatio";
                xnode = paraDoc.SelectSingleNode(xpath);
                electricPcp.PumpGearRatio = xnode != null ? Single.Parse(xnode.InnerText) : 1;

                xpath = xmlpath + "/Stroke";
                xnode = paraDoc.SelectSingleNode(xpath);
                electricPcp.Stroke = xnode != null ? Single.Parse(xnode.InnerText) : 8;

                xpath = xmlpath + "/Bore";
                xnode = paraDoc.SelectSingleNode(xpath);
                electricPcp.Bore = xnode != null ? Single.Parse(xnode.InnerText) : 5.25F;

                xpath = xmlpath + "/PumpEfficiency";
                xnode = paraDoc.SelectSingleNode(xpath);
                electricPcp.PumpEfficiency = xnode != null ? Single.Parse(xnode.InnerText) : 0.85F;
            }
        }

        /// <summary>
        /// Slot i is read from element ID(i+1); for example, ID5 fills slot 4 and sets bit 0x10.
        /// Slots with no element keep whatever ClearBitmapsAndFlags or a device reply left.
        /// </summary>
        protected override void ReadIpcAlarmShutdownSetting(XmlDocument paraDoc)
        {
            for (byte i = 0; i < MaxAlarmShutdowns; i++)
            {
                const string xmlpath = "//AlarmAndShutdownLimits/ID";
                // InvariantCulture keeps the element name as plain digits, matching the name the
                // save path writes.
                var xpath = xmlpath + (i + 1).ToString(CultureInfo.InvariantCulture);
                var xnode = paraDoc.SelectSingleNode(xpath);

                if (xnode != null)
                {
                    // The bit is set even when both limit children are missing, so the slot is
                    // saved and sent with the default limits.
                    BitmapAlarmShutdowns |= (uint) (1 << (i % 32));

                    var subpath = xpath + "/Shutdown_Limit";
                    xnode = paraDoc.SelectSingleNode(subpath);
                    // A present element must parse as a float; otherwise Single.Parse throws and
                    // the rest of the slots are not read.
                    AlarmShutdowns[i].ShutdownLimit = xnode != null ? Single.Parse(xnode.InnerText) : Calibration_Data.AlarmShutdownLimitsCalibration.ShutdownDefaults[i];

                    subpath = xpath + "/Alarm_Limit";
                    xnode = paraDoc.SelectSingleNode(subpath);
                    AlarmShutdowns[i].AlarmLimit = xnode != null ? Single.Parse(xnode.InnerText) : Calibration_Data.AlarmShutdownLimitsCalibration.AlarmDefaults[i];
                }
            }
        }

        protected override void ReadIpcPidParameters(XmlDocument paraDoc)
        {
            // Nothing to do here...
        }

        protected override void SaveIpcExtraFeatures(XmlWriter writer)
        {
            // Nothing to do here...
        }

        /// <summary>
        /// The block is written only when pump data came from a file block or the device, so a file
        /// without EFlow2 saves without it.
        /// </summary>
        protected override void SaveIpcPcpParameters(XmlWriter writer)
        {
            if (PcpAvailable)
            {
                writer.WriteStartElement("EFlow2");

                writer.WriteElementString("NumberOfPlungers", electricPcp.NumberOfPlungers.ToString(CultureInfo.InvariantCulture));
                // "0.00" rounds to two decimals, so a bore of 5.256 is saved as 5.26 and reads
                // back as 5.26.
                writer.WriteElementString("PumpGearRatio", electricPcp.PumpGearRatio.ToString("0.00"));
                writer.WriteElementString("Stroke", electricPcp.Stroke.ToString("0.00"));
                writer.WriteElementString("Bore", electricPcp.Bore.ToString("0.00"));
                writer.WriteElementString("PumpEfficiency", electricPcp.PumpEfficiency.ToString("0.00"));

                writer.WriteEndElement();
            }
        }

        protected override void SaveIpcPidParameters(XmlWriter writer)
        {
            // Nothing to do here...
        }

        /// <summary>
        /// The container element is always written, empty when no bit is set, and reading an empty
        /// container sets no bits.
        /// </summary>
        protected override void SaveIpcAlarmShutdownSetting(XmlWriter writer)
        {
            writer.WriteStartElement("AlarmAndShutdownLimits");

            for (int i = 0; i < MaxAlarmShutdowns; i++)
            {
                uint btmp = (uint) (1 << (i % 32));

                if ((BitmapAlarmShutdowns & btmp) != 0)
                {
                    // Mirrors the read path: slot 0 becomes ID1, and slot 31 becomes ID32.
                    var xmlpath = "ID" + (i + 1).ToString(CultureInfo.InvariantCulture);
                    writer.WriteStartElement(xmlpath);

                    // Labels come through the virtual property, so a subclass's own list names the
                    // slots in its files.
                    writer.WriteAttributeString("Description", AlarmShutdownDescriptions[i]);

                    writer.WriteElementString("Shutdown_Limit", AlarmShutdowns[i].ShutdownLimit.ToString("0.00"));
                    writer.WriteElementString("Alarm_Limit", AlarmShutdowns[i].AlarmLimit.ToString("0.00"));

                    writer.WriteEndElement();
                }
            }

            // Closes AlarmAndShutdownLimits.
            writer.WriteEndElement();
        }

        #endregion

        #region Parameter Buffer Manipulation (Load and Unload Serial, Bit and Float)

        protected override int LoadPcpBuffer()
        {
            // Returns the number of bytes SscpManager writes from the pump record into
            // DataBufffer.
            return SscpManager.GetBytes(electricPcp, DataBufffer);
        }

        /// <summary>
        /// A chnum of 32 or more yields 0 bytes and leaves DataBufffer as it was.
        /// </summary>
        protected override int LoadAlarmShutdownLimitsBuffer(byte chnum)
        {
            var totalbytes = 0;
            if (chnum < MaxAlarmShutdowns)        // One packet allocated for each alarm/shutdown limit message
                totalbytes = SscpManager.GetBytes(AlarmShutdowns[chnum], DataBufffer);

            return totalbytes;
        }

        protected override void UnloadPcpBuffer()
        {
            // Decoding pump data from the board sets PcpAvailable, so the pump block is saved from
            // then on.
            electricPcp = SscpManager.FromBytes<ElectricPcp>(DataBufffer, 0);
            PcpAvailable = true;
        }

        /// <summary>
        /// An out-of-range chnum is ignored. An in-range reply replaces the slot's record and flags
        /// it, so later saves and sends include it.
        /// </summary>
        protected override void UnloadAlarmShutdownLimitsBuffer(byte chnum)
        {
            if (chnum < MaxAlarmShutdowns)        // One packet allocated for each alarm/shutdown limit message
            {
                AlarmShutdowns[chnum] = SscpManager.FromBytes<AlarmShutdown>(DataBufffer, 0);
                // For example, chnum 2 sets bit 0x4.
                BitmapAlarmShutdowns |= (uint) (1L << (chnum % 32));
            }
        }

        #endregion

        #endregion
    }
}
