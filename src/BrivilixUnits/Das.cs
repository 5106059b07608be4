/*
 * Holds the parameter records of one DAS or WCU unit: analog inputs, frequency inputs, channel
 * definitions and alarm limits, each marked present by one bit in a bitmap. The records move
 * between an XML parameter file and the unit through SSCP query and command packets.
 * ReadParameterFile and RequestStwParameters both clear the bitmaps first and then set a bit for
 * each record they fill. SaveParameterFile and SetStwParameters then write or send only the
 * records whose bits are set. Every packet exchange asks the user whether to retry on failure,
 * counts a step, and reports progress through the base class.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ParameterLoadingUtility.Communications;
using System.Threading;
using System.Globalization;
using ParameterLoadingUtility.Forms;

namespace ParameterLoadingUtility.BrivilixUnits
{
    /// <summary>
    /// Channel definitions are kept in this class; the analog, frequency and alarm arrays and their
    /// bitmaps belong to AbstractFracUnit and are reached through the joined names below.
    /// </summary>
    public sealed class Das : AbstractFracUnit
    {
        /// <summary>
        /// Sizes dasChannels, but only indexes 0 to 19 are read, saved or unloaded.
        /// </summary>
        const int MaxDasChannels = 32;

        /// <summary>
        /// Indexed by zero-based channel number; an entry only matters while its bit in
        /// bitmapDasChannels is set.
        /// </summary>
        readonly DasChannel[] dasChannels;

        /// <summary>
        /// Bit i set means channel record i was filled from the file or the unit. The send and save
        /// loops skip clear bits.
        /// </summary>
        uint bitmapDasChannels = 0x0000;

        /// <summary>
        /// Constants.Das or Constants.Wcu, as the unit type given to the constructor says.
        /// </summary>
        string DeviceType { get; set; }

        /// <summary>
        /// Null for a DAS and Constants.Wcu for either WCU type when the three-argument constructor
        /// picks one.
        /// </summary>
        string EdpSelect { get; set; }

        /// <summary>
        /// Constants.DasUnit, Constants.WcuUnit or Constants.Wcu2Unit; the switches read it.
        /// </summary>
        ushort UnitType { get; set; }

        byte UnitId { get; set; }

    #region joined names

        // These join this file's names to the base members of AbstractFracUnit.
        private Aio[] BufferAio { get { return this.AnalogIns; } set { this.AnalogIns = value; } }
        private Fio[] BufferFio { get { return this.FrequencyIns; } set { this.FrequencyIns = value; } }
        private Alarm[] BufferAlarm { get { return this.Alarms; } set { this.Alarms = value; } }
        private ulong bitmapAio { get { return this.BitmapAnalogIns; } set { this.BitmapAnalogIns = value; } }
        private uint bitmapFio { get { return this.BitmapFrequencyIn; } set { this.BitmapFrequencyIn = value; } }
        private uint bitmapAlarm { get { return this.BitmapAlarms; } set { this.BitmapAlarms = value; } }
        private byte[] bufferall { get { return this.DataBufffer; } set { this.DataBufffer = value; } }
        private string FilenameString { get { return this.XmlFileName; } set { this.XmlFileName = value; } }
        private StwIpConfig StwIpConfig { get { return this.UnitIpConfig; } set { this.UnitIpConfig = value; } }
        private void PrepareLoadingFracunitParameter() { this.ClearBitmapsAndFlags(); }
        private int VirtualPacketsPerUnit { get { return this.PacketsFinished; } set { this.PacketsFinished = value; } }
        private int TotalPackets { get { return this.PacketsTotal; } set { this.PacketsTotal = value; } }
        /// <summary>
        /// Each access builds a new wrapper over this unit, so no progress value is held in the
        /// wrapper itself.
        /// </summary>
        private SharedProgress SharedData { get { return new SharedProgress(this); } }

        // SharedData.Instance joins the shared progress values to this unit's base members; the
        // percentage is reported in hundredths, as the base counts them.
        private sealed class SharedProgress
        {
            readonly Das unit;
            public SharedProgress(Das unit) { this.unit = unit; }
            public SharedProgress Instance { get { return this; } }
            public int PacketAccumulator { get { return this.unit.PacketsFinished; } set { this.unit.PacketsFinished = value; } }
            /// <summary>
            /// Takes a whole percentage. For example, 28 is reported as 2800.
            /// </summary>
            public int ProgressPercentage { set { this.unit.ReportProgress((short)(value * 100)); } }
        }

    #endregion

        /// <summary>
        /// Always sets up a plain DAS. The three-argument constructor lets the caller choose a WCU
        /// type.
        /// </summary>
        public Das(MainForm context,SynchronizationContext uicontext)
            : base(context,uicontext)
        {
            this.DeviceType = Constants.Das;
            this.UnitType = Constants.DasUnit;
            this.dasChannels = new DasChannel[MaxDasChannels];
            context.SetUnitFoundLabel("DAS-" + this.UnitId + " Online");
        }

        /// <param name="unitType">Constants.DasUnit, Constants.WcuUnit, Constants.Wcu2Unit</param>
        public Das(MainForm context, ushort unitType, SynchronizationContext uicontext)
            : base(context,uicontext)
        {
            // The channel array is created before the switch, so it exists whatever unitType is
            // given.
            this.UnitType = unitType;
            this.dasChannels = new DasChannel[MaxDasChannels];
            // Any unitType other than the three listed leaves DeviceType and EdpSelect as the base
            // constructor set them.
            switch (unitType)
            {
                case Constants.DasUnit:
                    this.DeviceType = Constants.Das;
                    this.EdpSelect = null;
                    break;
                case Constants.WcuUnit:
                case Constants.Wcu2Unit:
                    this.DeviceType = Constants.Wcu;
                    this.EdpSelect = Constants.Wcu;
                    break;
            }
            context.SetUnitFoundLabel("DAS-" + this.UnitId + " Online");  
        }

    #region public methods

        /// <summary>
        /// Both WCU types share one setting. Every other UnitType, DAS included, reads the
        /// data-unit setting.
        /// </summary>
        public override bool ControllerIpAddressConfigEnabled()
        {
            if (UnitType == Constants.WcuUnit || UnitType == Constants.Wcu2Unit)
                return Settings.Default.DasWcuControllerIpAddressConfigEnabled;
            else
                return Settings.Default.DasDataunitControllerIpAddressConfigEnabled;
        }

        /// <summary>
        /// Unlike its neighbours, this does not depend on UnitType.
        /// </summary>
        public override bool HmiIpAddressesRetrievalEnabled()
        {
            return Settings.Default.DasCcuHmiIpAddressesRetrievalEnabled;
        }

        /// <summary>
        /// Same split as ControllerIpAddressConfigEnabled: WCU and WCU2 read one setting, and
        /// anything else reads the data-unit setting.
        /// </summary>
        public override bool Eb07VersionRetrievalEnabled()
        {
            if (UnitType == Constants.WcuUnit || UnitType == Constants.Wcu2Unit)
                return Settings.Default.DasWcuEb07VersionRetrievalEnabled;
            else
                return Settings.Default.DasDataunitEb07VersionRetrievalEnabled;
        }

        /// <summary>
        /// The IP configuration item edits the unit's StwIpConfig, which SetStwIpConfig sends.
        /// </summary>
        public override bool UseNewStyleIpAddressEditWindow()
        {
            return true;
        }

        /// <summary>
        /// Follows the same WCU-versus-data-unit split as the other retrieval switches.
        /// </summary>
        public override bool CanBusStatusRetrievalEnabled()
        {
            if (UnitType == Constants.WcuUnit || UnitType == Constants.Wcu2Unit)
                return Settings.Default.DasWcuCanBusStatusRetrievalEnabled;
            else
                return Settings.Default.DasDataunitCanBusStatusRetrievalEnabled;
        }

        /// <summary>
        /// Loads FilenameString and fills the four record groups from it. It returns false, after
        /// showing the error, if the file can't be loaded or a value can't be parsed.
        /// </summary>
        public override bool ReadParameterFile()
        {
            XmlDocument paraDoc = new XmlDocument();
            // With no resolver, external resources such as a referenced DTD are not fetched while
            // loading.
            paraDoc.XmlResolver = null;
            try
            {
                paraDoc.Load(this.FilenameString);
            }
            catch (Exception e)
            {
                DialogResult result = DevExpress.XtraEditors.XtraMessageBox.Show(
                    DevExpress.LookAndFeel.UserLookAndFeel.Default, 
                    e.Message, 
                    "Read DAS Parameter File", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Asterisk);
                // The bitmaps are not cleared when the load fails, so the records held before stay
                // as they were.
                return false;
            }

            // Clearing the bitmaps here means that afterwards only records present in this file
            // are marked. Records missing from the file are skipped by saves and sends even if
            // they were loaded before.
            this.PrepareLoadingFracunitParameter();

            // A malformed or out-of-range value throws from byte.Parse or Single.Parse and ends
            // here with its message shown and false. Groups read before the failure keep their new
            // values and bitmap bits.
            try
            {
                this.ReadAinsSettings(paraDoc);
                this.ReadFinsSettings(paraDoc);
                this.ReadDasChannelSetting(paraDoc);
                this.ReadAlarmSettings(paraDoc);
            }
            catch (Exception e)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(
                    DevExpress.LookAndFeel.UserLookAndFeel.Default,
                    e.Message,
                    "Read DAS Parameter File",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return false;
            }

            return true;
        }
    

        /// <summary>
        /// Writes a file that ReadParameterFile can read back: the same root element, group
        /// elements and child names, in the same group order. XmlWriter.Create replaces an existing
        /// file of that name.
        /// </summary>
        public override void SaveParameterFile()
        {
            XmlWriterSettings setting = new XmlWriterSettings();
            setting.Indent = true;
            setting.IndentChars = "    ";
            setting.NewLineChars = "\r\n";
            setting.NewLineHandling = NewLineHandling.Replace;
            XmlWriter writer = XmlWriter.Create(this.FilenameString, setting);
            using (writer)
            {
                writer.WriteStartDocument();
                // The program version and the date are written as comments before the root element
                // is opened.
                this.SaveAuthorInfoAndDate(writer);
                // The read methods look for records under this root name by path, so renaming it
                // here would make saved files unreadable.
                writer.WriteStartElement("DAS_FRAC_UNIT_PARAMETER");
                this.SaveDasAnalogInSetting(writer);
                this.SaveDasFrequencyInSetting(writer);
                this.SaveDasChannelSetting(writer);
                this.SaveDasAlarmSetting(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Pulls every record group from the unit in a fixed order and stops at the first group the
        /// user declines to retry. Cancellation surfaces as an OperationCanceledException thrown
        /// from the loops.
        /// </summary>
        public override bool RequestStwParameters(CancellationToken token)
        {
            // Resets PacketsFinished so the percentage starts again from zero for this pass.
            SharedData.Instance.PacketAccumulator = 0;
            // Each analog, frequency, channel and alarm index and the firmware version count one
            // step.
            this.PacketsTotal = 24 + 20 + 20 + 20 + 1;

            // Bits are set again in UnloadBuffer as each reply arrives, so after this pass the
            // bitmaps mark exactly the records that were received.
            this.PrepareLoadingFracunitParameter();

            if (this.RequestDasAnalogInPackets(token) == false)
            {
                return false;
            }

            if (this.RequestDasFrequencyInPackets(token) == false)
            {
                return false;
            }

            if (this.RequestDasChannelPackets(token) == false)
            {
                return false;
            }

            if (this.RequestDasAlarmPackets(token) == false)
            {
                return false;
            }

            if (this.RequestDasFirmwareVersionPacket(token) == false)
            {
                return false;
            }

            // The IP configuration and CAN status requests come after the last counted step.
            // Progress therefore shows 100 percent once the firmware version arrives, since 85 *
            // 100 / 85 = 100.
            if (this.RequestStwIpConfig() == false)
            {
                return false;
            }

            if (this.RequestStwMultiCanStatus() == false)
            {
                return false;
            }

            return true;
        }        

        /// <summary>
        /// Sends analog, frequency, channel and alarm records in that order, sending only the
        /// positions whose bitmap bits are set. It returns false as soon as the user declines to
        /// retry a failed send.
        /// </summary>
        public override bool SetStwParameters(CancellationToken token)
        {
            SharedData.Instance.PacketAccumulator = 0;
            // Each send loop counts all 32 positions, sent or not.
            this.PacketsTotal = 4 * 32;

            if (this.SendDasAnalogInPackets(token) == false)
            {
                return false;
            }

            if (this.SendDasFrequencyInPackets(token) == false)
            {
                return false;
            }

            if (this.SendDasChannelPackets(token) == false)
            {
                return false;
            }

            if (this.SendDasAlarmPackets(token) == false)
            {
                return false;
            }

            return true;
        }

        public override void SetStwIpConfig()
        {
            // Packet 0x06, channel 0 makes LoadBuffer serialize StwIpConfig into the data buffer
            // before the command goes out.
            this.SendParameterPacket(0x06, 0x00, 0x05, 0x00);
        }

        /// <summary>
        /// Unlike the token overload, this version counts no progress step and can't be cancelled.
        /// It returns true on success.
        /// </summary>
        public override bool RequestFirmwareVer()
        {
            return this.RequestDasFirmwareVersionPacket();
        }

        /// <summary>
        /// No packets are exchanged.
        /// </summary>
        public override bool RequestTaskesSwitchingTrace(CancellationToken token)
        {
            // Throws OperationCanceledException if cancellation was requested.
            token.ThrowIfCancellationRequested();
            return true;
        }

    #endregion

    #region protected methods

        /// <summary>
        /// The base clears its own bitmaps and flags. The channel bitmap belongs to this class, so
        /// it is cleared here as well.
        /// </summary>
        protected override void ClearBitmapsAndFlags()
        {
            base.ClearBitmapsAndFlags();
            this.bitmapDasChannels = 0x00;
        }

        /// <summary>
        /// LoadBuffer fills the shared data buffer and returns its length. Then the buffer and that
        /// length go out as a command with the given element and address bytes.
        /// </summary>
        protected override bool SendParameterPacket(byte pknum, byte chnum, byte elenum, byte addr)
        {
            // If pknum is not handled, or chnum is out of range for the group, LoadBuffer returns
            // 0 and the command is sent with an empty payload.
            byte length = (byte)this.LoadBuffer(pknum, chnum);
            return SscpManager.SendSscpCommand(
                pknum, 
                chnum, 
                elenum,
                addr,
                this.bufferall,
                length);
        }

        /// <summary>
        /// Sends a query and, on a reply, hands the payload to UnloadBuffer. It returns false if
        /// the query fails or the reply carries a nonzero address byte.
        /// </summary>
        protected override bool GetParameterPacket(byte pknum, byte chnum, byte elnum, byte addr)
        {
            if (!SscpManager.SendSscpQuery(pknum, chnum, elnum, addr))
                return false;

            byte length;
            // The out parameters replace the requested packet, channel, element and address bytes.
            // UnloadBuffer therefore stores the payload under whatever the reply names, not under
            // what was asked for.
            SscpManager.GetQueryReplyPacket(out pknum, out chnum, out elnum, out addr, this.DataBufffer, out length);
            // When the address byte is nonzero, UnloadBuffer is not called, so nothing is stored
            // and no bitmap bit is set. Callers treat this like a failed query and offer a retry.
            if (addr != 0x00)
                return false;

            this.UnloadBuffer(pknum, chnum, length );
            return true;
        }

    #endregion

    #region private methods

        /// <summary>
        /// Writes one DAS_AIO_n element for each of the 24 analog slots whose bit is set. The
        /// element number is one-based, so slot 0 becomes DAS_AIO_1.
        /// </summary>
        private void SaveDasAnalogInSetting(XmlWriter writer)
        {
            writer.WriteStartElement("DAS_FRAC_UNIT_AIO_CONFIG");
            for (int i = 0; i < 24; i++)
            {
                // For slot 5 this is 1 << 5 = 0x20. The mask keeps the shift below 32.
                ulong bit1 = (ulong)0x01 << (i & 0x1F);
                if ((this.bitmapAio & bit1) != 0)
                {
                    writer.WriteStartElement("DAS_AIO_" + (i + 1).ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("AIO_STATUS", this.BufferAio[i].AioStatus.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("AIO_AVG_COUNTS", this.BufferAio[i].AvgCounts.ToString(CultureInfo.InvariantCulture));
                    // The floating values use "G9", which gives enough digits for a float to parse
                    // back to the same value. They are formatted with the current culture, and
                    // Single.Parse in the read methods also uses the current culture.
                    writer.WriteElementString("AIO_COEFFICIENT_0", this.BufferAio[i].Coefficient0.ToString("G9"));
                    writer.WriteElementString("AIO_COEFFICIENT_1", this.BufferAio[i].Coefficient1.ToString("G9"));
                    writer.WriteElementString("AIO_COEFFICIENT_2", this.BufferAio[i].Coefficient2.ToString("G9"));
                    writer.WriteElementString("AIO_COEFFICIENT_3", this.BufferAio[i].Coefficient3.ToString("G9"));
                    writer.WriteElementString("AIO_HIGH_LIMIT", this.BufferAio[i].HighLimit.ToString("G9"));
                    writer.WriteElementString("AIO_LOW_LIMIT", this.BufferAio[i].LowLimit.ToString("G9"));
                    writer.WriteElementString("AIO_MAX_ENG_UNIT", this.BufferAio[i].MaximumInEngUnit.ToString("G9"));
                    writer.WriteElementString("AIO_MIN_ENG_UNIT", this.BufferAio[i].MinimumInEngUnit.ToString("G9"));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one DAS_FIO_n element for each of the first 20 frequency slots whose bit is set.
        /// It uses the same one-based naming and number formats as the analog group.
        /// </summary>
        private void SaveDasFrequencyInSetting(XmlWriter writer)
        {
            writer.WriteStartElement("DAS_FRAC_UNIT_FIO_CONFIG");
            for (int i = 0; i < 20; i++)
            {
                uint bit1 = (uint)(0x01 << (i & 0x1F));
                if ((this.bitmapFio & bit1) != 0)
                {
                    writer.WriteStartElement("DAS_FIO_" + (i + 1).ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("FIO_STATUS", this.BufferFio[i].FioStatus.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("FIO_AVG_COUNTS", this.BufferFio[i].AverageCounts.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("FIO_K_FACTOR", this.BufferFio[i].KFactor.ToString("G9"));
                    writer.WriteElementString("FIO_HIGH_LIMIT", this.BufferFio[i].HighLimit.ToString("G9"));
                    writer.WriteElementString("FIO_LOW_LIMIT", this.BufferFio[i].LowLimit.ToString("G9"));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Alarm records are saved under DIO element names. ReadAlarmSettings reads those same
        /// names back, so the two must change together.
        /// </summary>
        private void SaveDasAlarmSetting(XmlWriter writer)
        {
            writer.WriteStartElement("DAS_FRAC_UNIT_DIO_CONFIG");
            for (int i = 0; i < 20; i++)
            {
                uint bit1 = (uint)(0x01 << (i & 0x1F));
                if ((this.bitmapAlarm & bit1) != 0)
                {
                    string st = "DAS_DIO_" + (i + 1).ToString(CultureInfo.InvariantCulture);
                    writer.WriteStartElement(st);
                    writer.WriteElementString("ALARM_HIGH_LIMIT", this.BufferAlarm[i].HighLimit.ToString("G9"));
                    writer.WriteElementString("ALARM_LOW_LIMIT", this.BufferAlarm[i].LowLimit.ToString("G9"));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Saves each of the first 20 channel records whose bit is set. All five values are bytes
        /// written in invariant form.
        /// </summary>
        private void SaveDasChannelSetting(XmlWriter writer)
        {
            writer.WriteStartElement("DAS_CH_CONFIG");
            for (int i = 0; i < 20; i++)
            {
                uint bit1 = (uint)(0x01 << (i & 0x1F));
                if ((this.bitmapDasChannels & bit1) != 0)
                {
                    string st = "DAS_CH_" + (i + 1).ToString(CultureInfo.InvariantCulture);
                    writer.WriteStartElement(st);
                    writer.WriteElementString("DAS_CH_TYPE_1", this.dasChannels[i].Type1.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("DAS_CH_NUMBER_1", this.dasChannels[i].Chan1.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("DAS_CH_TYPE_2", this.dasChannels[i].Type2.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("DAS_CH_NUMBER_2", this.dasChannels[i].Chan2.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString("DAS_CH_OPERATION", this.dasChannels[i].Operation.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads DAS_AIO_1 to DAS_AIO_24, and for each element found sets the slot's bit and fills
        /// its fields. A slot whose element is missing keeps its old values, but its bit stays
        /// clear.
        /// </summary>
        private void ReadAinsSettings(XmlDocument paraDoc)
        {
            for (byte i = 0; i < 24; i++)
            {
                // Full paths from the root are built, so a record is found only directly under
                // DAS_FRAC_UNIT_PARAMETER/DAS_FRAC_UNIT_AIO_CONFIG.
                string nodeName = "/DAS_FRAC_UNIT_PARAMETER/DAS_FRAC_UNIT_AIO_CONFIG/DAS_AIO_" + (i + 1).ToString(CultureInfo.InvariantCulture);
                XmlNode node = paraDoc.SelectSingleNode(nodeName);
                if (node != null)
                {
                    // The bit is set before any child is parsed. A parse exception later in this
                    // slot therefore leaves the bit set with some fields updated and some not.
                    this.bitmapAio |= (ulong)0x01 << (i & 0x1F);
                    string xmlPath = nodeName + "/AIO_STATUS";
                    XmlNode childNode = paraDoc.SelectSingleNode(xmlPath);
                    // A missing child gives 0. Text that is not an integer from 0 to 255 makes
                    // byte.Parse throw, and ReadParameterFile catches that.
                    this.BufferAio[i].AioStatus = (byte)(childNode != null ? byte.Parse(childNode.InnerText) : 0);

                    xmlPath = nodeName + "/AIO_AVG_COUNTS";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferAio[i].AvgCounts = (byte)(childNode != null ? byte.Parse(childNode.InnerText) : 0);

                    xmlPath = nodeName + "/AIO_COEFFICIENT_0";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    // A missing coefficient becomes 0.0. Text that is present must parse as a
                    // float in the current culture or the whole read stops.
                    this.BufferAio[i].Coefficient0 = childNode != null ? Single.Parse(childNode.InnerText) : 0.0f;

                    xmlPath = nodeName + "/AIO_COEFFICIENT_1";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferAio[i].Coefficient1 = childNode != null ? Single.Parse(childNode.InnerText) : 0.0f;

                    xmlPath = nodeName + "/AIO_COEFFICIENT_2";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferAio[i].Coefficient2 = childNode != null ? Single.Parse(childNode.InnerText) : 0.0f;

                    xmlPath = nodeName + "/AIO_COEFFICIENT_3";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferAio[i].Coefficient3 = childNode != null ? Single.Parse(childNode.InnerText) : 0.0f;

                    xmlPath = nodeName + "/AIO_HIGH_LIMIT";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferAio[i].HighLimit = childNode != null ? Single.Parse(childNode.InnerText) : 0.0f;

                    xmlPath = nodeName + "/AIO_LOW_LIMIT";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferAio[i].LowLimit = childNode != null ? Single.Parse(childNode.InnerText) : 0.0f;

                    xmlPath = nodeName + "/AIO_MAX_ENG_UNIT";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferAio[i].MaximumInEngUnit = childNode != null ? Single.Parse(childNode.InnerText) : 0.0f;

                    xmlPath = nodeName + "/AIO_MIN_ENG_UNIT";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferAio[i].MinimumInEngUnit = childNode != null ? Single.Parse(childNode.InnerText) : 0.0f;
                }
            }
        }

        /// <summary>
        /// Reads up to 20 DAS_FIO_n elements the same way as the analog reader. Missing children
        /// default to 0, and unparsable text throws to ReadParameterFile.
        /// </summary>
        private void ReadFinsSettings(XmlDocument paraDoc)
        {
            for (byte i = 0; i < 20; i++)
            {
                string nodeName = "/DAS_FRAC_UNIT_PARAMETER/DAS_FRAC_UNIT_FIO_CONFIG/DAS_FIO_" + (i + 1).ToString(CultureInfo.InvariantCulture);
                XmlNode node = paraDoc.SelectSingleNode(nodeName);
                if (node != null)
                {
                    this.bitmapFio |= (uint)(0x01 << (i & 0x1F));
                    string xmlPath = nodeName + "/FIO_STATUS";
                    XmlNode childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferFio[i].FioStatus = (byte)(childNode != null ? byte.Parse(childNode.InnerText) : 0);

                    xmlPath = nodeName + "/FIO_AVG_COUNTS";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferFio[i].AverageCounts = (byte)(childNode != null ? byte.Parse(childNode.InnerText) : 0);

                    xmlPath = nodeName + "/FIO_K_FACTOR";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferFio[i].KFactor = childNode != null ? Single.Parse(childNode.InnerText) : 0.0f;

                    xmlPath = nodeName + "/FIO_HIGH_LIMIT";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferFio[i].HighLimit = childNode != null ? Single.Parse(childNode.InnerText) : 0.0f;

                    xmlPath = nodeName + "/FIO_LOW_LIMIT";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferFio[i].LowLimit = childNode != null ? Single.Parse(childNode.InnerText) : 0.0f;
                }
            }
        }

        /// <summary>
        /// Reads up to 20 DAS_CH_n elements. Each of the five byte fields falls back to 0 when its
        /// child element is missing.
        /// </summary>
        private void ReadDasChannelSetting(XmlDocument paraDoc)
        {
            for (byte i = 0; i < 20; i++)
            {
                string nodeName = "/DAS_FRAC_UNIT_PARAMETER/DAS_CH_CONFIG/DAS_CH_" + (i + 1).ToString(CultureInfo.InvariantCulture);
                XmlNode node = paraDoc.SelectSingleNode(nodeName);
                if (node != null)
                {
                    bitmapDasChannels |= (uint)(0x01 << (i & 0x1F));
                    string xmlPath = nodeName + "/DAS_CH_TYPE_1";
                    XmlNode childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.dasChannels[i].Type1 = (byte)(childNode != null ? byte.Parse(childNode.InnerText) : 0);

                    xmlPath = nodeName + "/DAS_CH_NUMBER_1";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.dasChannels[i].Chan1 = (byte)(childNode != null ? byte.Parse(childNode.InnerText) : 0);

                    xmlPath = nodeName + "/DAS_CH_TYPE_2";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    if (childNode != null)
                    {
                        this.dasChannels[i].Type2 = byte.Parse(childNode.InnerText);
                    }
                    else
                    {
                        this.dasChannels[i].Type2 = 0;
                    }

                    xmlPath = nodeName + "/DAS_CH_NUMBER_2";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    if (childNode != null)
                    {
                        this.dasChannels[i].Chan2 = byte.Parse(childNode.InnerText);
                    }
                    else
                    {
                        this.dasChannels[i].Chan2 = 0;
                    }

                    xmlPath = nodeName + "/DAS_CH_OPERATION";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.dasChannels[i].Operation = (byte)(childNode != null ? byte.Parse(childNode.InnerText) : 0);
                }
            }
        }

        /// <summary>
        /// Fills only the two alarm limits of each DAS_DIO_n found. Any other fields of the Alarm
        /// record keep whatever they already held.
        /// </summary>
        private void ReadAlarmSettings(XmlDocument paraDoc)
        {
            for (byte i = 0; i < 20; i++)
            {
                string nodeName = "/DAS_FRAC_UNIT_PARAMETER/DAS_FRAC_UNIT_DIO_CONFIG/DAS_DIO_" + (i + 1).ToString(CultureInfo.InvariantCulture);
                XmlNode node = paraDoc.SelectSingleNode(nodeName);
                if (node != null)
                {
                    this.bitmapAlarm |= (uint)(0x01 << (i & 0x1F));
                    string xmlPath = nodeName + "/ALARM_HIGH_LIMIT";
                    XmlNode childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferAlarm[i].HighLimit = childNode != null ? Single.Parse(childNode.InnerText) : 0.0f;

                    xmlPath = nodeName + "/ALARM_LOW_LIMIT";
                    childNode = paraDoc.SelectSingleNode(xmlPath);
                    this.BufferAlarm[i].LowLimit = childNode != null ? Single.Parse(childNode.InnerText) : 0.0f;
                }
            }
        }

        /// <summary>
        /// Queries the firmware version once per try until it succeeds or the user answers No to
        /// the retry prompt.
        /// </summary>
        private bool RequestDasFirmwareVersionPacket()
        {
            DialogResult result;
            do
            {
                // The reset is needed. Without it, a success after a Yes would leave result at Yes
                // and the loop would query again.
                result = DialogResult.None;
                var bRes = this.GetParameterPacket(0x08, 0x00, 0x05, 0x00);
                if (!bRes)
                {
                    string str = string.Format("Failed to receive DAS version, \r\nretry ?" );
                    result = DevExpress.XtraEditors.XtraMessageBox.Show(
                        DevExpress.LookAndFeel.UserLookAndFeel.Default, 
                        str, 
                        "Load", 
                        MessageBoxButtons.YesNo, 
                        MessageBoxIcon.Information);
                }
            }
            while (result == DialogResult.Yes);

            // Success leaves result at None, so this returns true. Only a No answer returns false.
            return result != DialogResult.No;
        }

        /// <summary>
        /// Same retry loop as the overload above, plus the cancellation check and the single
        /// progress step counted in RequestStwParameters.
        /// </summary>
        private bool RequestDasFirmwareVersionPacket(CancellationToken token)
        {
            DialogResult result;
            do
            {
                result = DialogResult.None;
                var bRes = this.GetParameterPacket(0x08, 0x00, 0x05, 0x00);
                if (!bRes)
                {
                    string str = string.Format("Failed to receive DAS version, \r\nretry ?");
                    result = DevExpress.XtraEditors.XtraMessageBox.Show(
                        DevExpress.LookAndFeel.UserLookAndFeel.Default,
                        str,
                        "Load",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Information);
                }
            }
            while (result == DialogResult.Yes);

            // A declined retry returns before the step is counted, so progress stays where it was.
            if (result == DialogResult.No)
                return false;

            // Cancellation is checked only between exchanges. A retry prompt already on screen
            // finishes first.
            token.ThrowIfCancellationRequested();
            ++this.PacketsFinished;
            // Integer division rounds down. For example, 24 finished of 85 gives 2400 / 85 = 28.
            SharedData.Instance.ProgressPercentage = (short)(this.VirtualPacketsPerUnit * 100 / this.TotalPackets);

            return true;
        }

        /// <summary>
        /// Queries alarm records 0 to 19 as packet 0x05. Each reply is stored by UnloadBuffer,
        /// which also sets that record's bit.
        /// </summary>
        private bool RequestDasAlarmPackets(CancellationToken token)
        {
            for (byte i = 0; i < 20; i++)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    var bRes = this.GetParameterPacket(0x05, i, 0x05, 0x00);
                    if (!bRes)
                    {
                        string str = string.Format("Failed to receive DAS alarms settings {0}, \r\nretry ?", (i + 1));
                        result = DevExpress.XtraEditors.XtraMessageBox.Show(
                            DevExpress.LookAndFeel.UserLookAndFeel.Default,
                            str,
                            "Load",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Information);
                    }
                }
                while (result == DialogResult.Yes);

                // Stops the whole request pass. Records already received stay stored with their
                // bits set.
                if (result == DialogResult.No)
                    return false;

                // A step is counted only after the packet succeeded. With 20 alarm steps, a full
                // pass through this loop adds 20 to PacketsFinished.
                token.ThrowIfCancellationRequested();
                ++this.PacketsFinished;
                SharedData.Instance.ProgressPercentage = (short)(this.VirtualPacketsPerUnit * 100 / this.TotalPackets);
                
            }
            return true;
        }

        /// <summary>
        /// Queries frequency records 0 to 19 as packet 0x03, using the same retry, cancel and count
        /// sequence as the alarm loop.
        /// </summary>
        private bool RequestDasFrequencyInPackets(CancellationToken token)
        {
            for (byte i = 0; i < 20; i++)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    var bRes = this.GetParameterPacket(0x03, i, 0x05, 0x00);
                    if (!bRes)
                    {
                        string str = string.Format("Failed to receive DAS Frequency in settings {0}, \r\nretry ?", (i + 1));
                        result = DevExpress.XtraEditors.XtraMessageBox.Show(
                            DevExpress.LookAndFeel.UserLookAndFeel.Default,
                            str,
                            "Load",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Information);
                    }
                }
                while (result == DialogResult.Yes);

                if (result == DialogResult.No)
                    return false;

                token.ThrowIfCancellationRequested();
                ++this.PacketsFinished;
                SharedData.Instance.ProgressPercentage = (short)(this.VirtualPacketsPerUnit * 100 / this.TotalPackets);            
            }
            return true;
        }

        /// <summary>
        /// Queries all 24 analog records as packet 0x01. This group supplies 24 of the 85 steps set
        /// in RequestStwParameters.
        /// </summary>
        private bool RequestDasAnalogInPackets(CancellationToken token)
        {
            for (byte i = 0; i < 24; i++)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    var bRes = this.GetParameterPacket(0x01, i, 0x05, 0x00);
                    if (!bRes)
                    {
                        string str = string.Format("Failed to receive DAS Analog in settings {0}, \r\nretry ?", (i + 1));
                        result = DevExpress.XtraEditors.XtraMessageBox.Show(
                            DevExpress.LookAndFeel.UserLookAndFeel.Default,
                            str,
                            "Load",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Information);
                    }
                }
                while (result == DialogResult.Yes);

                if (result == DialogResult.No)
                    return false;

                token.ThrowIfCancellationRequested();
                ++this.PacketsFinished;
                SharedData.Instance.ProgressPercentage = (short)(this.VirtualPacketsPerUnit * 100 / this.TotalPackets);

            }
            return true;
        }

        /// <summary>
        /// Queries channel records 0 to 19 as packet 0x04. UnloadBuffer stores them in dasChannels
        /// and sets bitmapDasChannels.
        /// </summary>
        private bool RequestDasChannelPackets(CancellationToken token)
        {
            for (byte i = 0; i < 20; i++)
            {
                DialogResult result;
                do
                {
                    result = DialogResult.None;
                    var bRes = this.GetParameterPacket(0x04, i, 0x05, 0x00);
                    if (!bRes)
                    {
                        string str = string.Format("Failed to receive Channels configuration settings {0}, \r\nretry ?", (i + 1));
                        result = DevExpress.XtraEditors.XtraMessageBox.Show(
                            DevExpress.LookAndFeel.UserLookAndFeel.Default,
                            str,
                            "Load",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Information);
                    }
                }
                while (result == DialogResult.Yes);

                if (result == DialogResult.No)
                    return false;

                token.ThrowIfCancellationRequested();
                ++this.PacketsFinished;
                SharedData.Instance.ProgressPercentage = (short)(this.VirtualPacketsPerUnit * 100 / this.TotalPackets);
            }
            return true;
        }

        /// <summary>
        /// Walks all 32 bit positions but sends only the alarm records whose bits are set. Only
        /// bits 0 to 19 are set by ReadAlarmSettings or UnloadBuffer.
        /// </summary>
        private bool SendDasAlarmPackets(CancellationToken token)
        {
            for (byte i = 0; i < 32; i++)
            {
                uint bit1 = (uint)(0x01 << (i & 0x1F));
                // A clear bit skips the send, but the step below is still counted, so each loop
                // always adds 32 steps.
                if ((this.bitmapAlarm & bit1) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.None;
                        var bRes = this.SendParameterPacket(0x05, i, 0x05, 0x00);
                        if (!bRes)
                        {
                            string str = string.Format("Failed to send DAS alarms settings {0}, \r\nretry ?", (i + 1));
                            result = DevExpress.XtraEditors.XtraMessageBox.Show(
                                DevExpress.LookAndFeel.UserLookAndFeel.Default,
                                str,
                                "Send",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Information);
                        }
                    }
                    while (result == DialogResult.Yes);

                    if (result == DialogResult.No)
                        return false;
                }
                // Runs for sent and skipped positions alike, so cancelling is noticed at most one
                // position late.
                token.ThrowIfCancellationRequested();
                ++this.PacketsFinished;
                SharedData.Instance.ProgressPercentage = (short)(this.VirtualPacketsPerUnit * 100 / this.TotalPackets);
            }
            return true;
        }

        /// <summary>
        /// Sends the marked frequency records as packet 0x03 with the same skip, retry and count
        /// rules as the alarm loop.
        /// </summary>
        private bool SendDasFrequencyInPackets(CancellationToken token)
        {
            for (byte i = 0; i < 32; i++)
            {
                uint bit1 = (uint)(0x01 << (i & 0x1F));
                if ((this.bitmapFio & bit1) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.None;
                        var bRes = this.SendParameterPacket(0x03, i, 0x05, 0x00);
                        if (!bRes)
                        {
                            string str = string.Format("Failed to send DAS Frequency in settings {0}, \r\nretry ?", (i + 1));
                            result = DevExpress.XtraEditors.XtraMessageBox.Show(
                                DevExpress.LookAndFeel.UserLookAndFeel.Default,
                                str,
                                "Send",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Information);
                        }
                    }
                    while (result == DialogResult.Yes);

                    if (result == DialogResult.No)
                        return false;
                }

                token.ThrowIfCancellationRequested();
                ++this.PacketsFinished;
                SharedData.Instance.ProgressPercentage = (short)(this.VirtualPacketsPerUnit * 100 / this.TotalPackets);
            }
            return true;
        }

        /// <summary>
        /// Sends the marked analog records as packet 0x01. Positions 24 to 31 are never marked by
        /// this file's readers, and LoadBuffer bounds analog slots at 24.
        /// </summary>
        private bool SendDasAnalogInPackets(CancellationToken token)
        {
            for (byte i = 0; i < 32; i++)
            {
                // The mask keeps the shift inside 0 to 31, so only the low 32 bits of the 64-bit
                // bitmap are tested.
                ulong bit1 = (ulong)0x01 << (i & 0x1F);
                if ((this.bitmapAio & bit1) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.None;
                        var bRes = this.SendParameterPacket(0x01, i, 0x05, 0x00);
                        if (!bRes)
                        {
                            string str = string.Format("Failed to send DAS Analog in settings {0}, \r\nretry ?", (i + 1));
                            result = DevExpress.XtraEditors.XtraMessageBox.Show(
                                DevExpress.LookAndFeel.UserLookAndFeel.Default,
                                str,
                                "Send",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Information);
                        }
                    }
                    while (result == DialogResult.Yes);

                    if (result == DialogResult.No)
                        return false;
                }

                token.ThrowIfCancellationRequested();
                ++this.PacketsFinished;
                SharedData.Instance.ProgressPercentage = (short)(this.VirtualPacketsPerUnit * 100 / this.TotalPackets);
            }
            return true;
        }

        /// <summary>
        /// Sends the marked channel records as packet 0x04, taking each one from dasChannels
        /// through LoadBuffer.
        /// </summary>
        private bool SendDasChannelPackets(CancellationToken token)
        {
            for (byte i = 0; i < 32; i++)
            {
                uint bit1 = (uint)(0x01 << (i & 0x1F));
                if ((this.bitmapDasChannels & bit1) != 0)
                {
                    DialogResult result;
                    do
                    {
                        result = DialogResult.None;
                        var bRes = this.SendParameterPacket(0x04, i, 0x05, 0x00);
                        if (!bRes)
                        {
                            string str = string.Format("Failed to send Channels configuration settings {0}, \r\nretry ?", (i + 1));
                            result = DevExpress.XtraEditors.XtraMessageBox.Show(
                                DevExpress.LookAndFeel.UserLookAndFeel.Default,
                                str,
                                "Send",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Information);
                        }
                    }
                    while (result == DialogResult.Yes);

                    if (result == DialogResult.No)
                        return false;
                }
                token.ThrowIfCancellationRequested();
                ++this.PacketsFinished;
                SharedData.Instance.ProgressPercentage = (short)(this.VirtualPacketsPerUnit * 100 / this.TotalPackets);
            }
            return true;
        }

        /// <summary>
        /// Stores a reply payload according to its packet and channel bytes, and marks indexed
        /// records as present. Unknown packet numbers store nothing.
        /// </summary>
        private void UnloadBuffer(byte pknum, byte chnum, byte length)
        {
            // An empty reply changes nothing, so no record is overwritten and no bit is set.
            if (length == 0)
                return;

            switch(pknum)
            {
                case 0x01: // Read DAS Analog In parameters
                    // Out-of-range channel numbers are dropped without error, and the bitmap keeps
                    // only valid slots.
                    if (chnum < 24)
                    {
                        // The payload starts at offset 0 of DataBufffer.
                        this.AnalogIns[chnum] = SscpManager.FromBytes<Aio>(this.DataBufffer, 0);
                        this.bitmapAio |= (ulong)0x01 << (chnum & 0x1F);
                    }
                    break;
                case 0x03: // Read DAS FIO parameters
                    if (chnum < 20)
                    {
                        this.FrequencyIns[chnum] = SscpManager.FromBytes<Fio>(this.DataBufffer, 0);
                        this.bitmapFio |= (uint)(0x01 << (chnum & 0x1F));
                    }
                    break;
                case 0x05: // Read DAS Alarm parameters
                    if (chnum < 20)
                    {
                        this.Alarms[chnum] = SscpManager.FromBytes<Alarm>(this.DataBufffer, 0);
                        this.bitmapAlarm |= (uint)(0x01 << (chnum & 0x1F));
                    }
                    break;
                case 0x04: // Read DAS channel ID's
                    if (chnum < 20)
                    {
                        this.dasChannels[chnum] = SscpManager.FromBytes<DasChannel>(this.DataBufffer, 0);
                        this.bitmapDasChannels |= (uint)(0x01 << (chnum & 0x1F));
                    }
                    break;

                // The network replies are mapped onto the 0x06 and 0x09 cases. Any other channel
                // under this packet number is ignored.
                case SscpManager.UNETWORK: // The base's network requests name the record by channel
                    if (chnum == SscpManager.UIPCONFIG)
                        goto case 0x06;
                    if (chnum == SscpManager.UMULTICAN)
                        goto case 0x09;
                    break;

                case 0x06: // Read the STW IP configuration
                    // Replaces the whole IP configuration. SetStwIpConfig later sends it back from
                    // the same property.
                    this.UnitIpConfig = SscpManager.FromBytes<StwIpConfig>(this.DataBufffer, 0);
                    break;

                case 0x07: // Read the STW Firmware Version
                case 0x08: // Read the DAS Firmware Version
                    // The firmware version text is copied raw from offset 0, like the other
                    // cases.
                    for (int i = 0; i < FirmWareVerLen; i++)
                    {
                        this.FirmwareVer[i] = this.DataBufffer[i];
                    }
                    break;

                case 0x09: // Read the Multi-Can Status
                    // Stores the CAN status record whole, with no bitmap involved.
                    this.UnitCanStatus = SscpManager.FromBytes<MultiCanStatus>(this.DataBufffer, 0);
                    break;
            }
        }

        /// <summary>
        /// Serializes the record named by packet and channel into the shared data buffer and
        /// returns the payload length, which is 0 when nothing was written.
        /// </summary>
        private int LoadBuffer(byte pknum, byte chnum)
        {
            // Stays 0 for an unhandled packet number or an out-of-range channel, and
            // SendParameterPacket still sends that empty command.
            int length = 0;

            switch(pknum)
            {
                case 0x01: // Send DAS Analog In parameters
                    if (chnum < 24)
                    {
                        length = SscpManager.GetBytes(this.BufferAio[chnum], this.bufferall);
                    }
                    break;
                case 0x03: // Send DAS Frequency In parameters
                    if (chnum < 20)
                    {
                        length = SscpManager.GetBytes(this.BufferFio[chnum], this.bufferall);
                    }
                    break;
                case 0x04: // Send DAS channel ID's
                    if (chnum < 20)
                    {
                        length = SscpManager.GetBytes(this.dasChannels[chnum], this.bufferall);
                    }
                    break;
                case 0x05: // Send DAS Alarm parameters
                    if (chnum < 20)
                    {
                        length = SscpManager.GetBytes(this.BufferAlarm[chnum], this.bufferall);
                    }
                    break;

                case 0x06: // Send the STW IP configuration
                    length = SscpManager.GetBytes(this.StwIpConfig, this.bufferall);
                    break;

                // The length is set to 1 without writing to the buffer, so whatever byte is
                // already at offset 0 goes out.
                case 0x0B:
                    length = 1;
                    break;
            
            }
            return length;
        }

    #endregion
    }
}
