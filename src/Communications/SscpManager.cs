/*
 * Frames SSCP requests and sends them over a PCAN channel through one CanManager at 250 kbit/s,
 * then waits for a matching reply. SendSscpQuery and SendSscpCommand write a header and CRC into
 * the shared transmit buffer. SendSscpTxBuffer then discards stale input, sends the frame and
 * hands off to CheckSscpRx. CheckSscpRx gathers reply bytes into the shared receive buffer until
 * the frame length, the CRC and IsExpectedResponse all agree, or until a one-second timer fires.
 * Callers read the reply through SearchForFracUnit or GetQueryReplyPacket, so each read must come
 * after its send and before the next send. Static helpers convert between strings, structs and
 * byte arrays.
 */
namespace ParameterLoadingUtility.Communications
{
    using Peak.Can.Basic;

    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Timers;
    using System.Windows.Forms;

    using DevExpress.LookAndFeel;
    using DevExpress.XtraEditors;
    using Timer = System.Threading.Timer;

    /// <summary>
    /// Manages Sscp Parameter Transactions
    /// </summary>
    public class SscpManager
    {
        #region Constants

        /// <summary>
        /// Frame start bytes. Senders write them after a reserved zero byte, and the receive loop
        /// stores a byte at position 0 only when it equals SscpSync and at position 1 only when it
        /// equals SscpSoh.
        /// </summary>
        private const int SscpSync = 0x16;
        private const int SscpSoh = 0x01;

        private const int Overhead = 10;
        private const int MaxLen = 244;
        private const int BufSize = 258;

        // Network and profiling packets the base unit requests (packet, channel, element, address).
        public const byte UNETWORK = 0x30;
        public const byte UMACHINE_INF = 0x31;
        public const byte UCHEMCTLR = 0x32;
        public const byte UOUTCHAN = 0x33;

        public const byte UIPADDR = 0x01;
        public const byte UIPCONFIG = 0x02;
        public const byte UMULTICAN = 0x03;
        public const byte UHMIADDR = 0x04;
        public const byte UEEKEY = 0x05;
        public const byte UPROGVER = 0x01;
        public const byte UPROF_ENABLE = 0x01;
        public const byte UPROF_FETCH_TASK = 0x02;
        public const byte UPROF_FETCH_SLOT_BOT = 0x03;
        public const byte UPROF_FETCH_SLOT_TOP = 0x04;
        public const byte UPROF_MISS_5MS = 0x05;

        public const byte PARM_REQ = 0x00;
        public const byte PARM_SET = 0x01;
        public const byte FETCH = 0x00;
        public const byte UENABLE = 0x01;

        // Blender: board ids, page addresses, packet numbers, packet sizes and file defaults.
        public const ushort BlenderTopHalf = 0x01;
        public const ushort BlenderBottomHalf = 0x02;
        public const ushort BlenderPlusTopHalf = 0x03;
        public const ushort BlenderPlusBottomHalf = 0x04;

        // Block 0 is where the base unit's fetches (address FETCH) are answered.
        public const byte Blk0PgDataAddr = FETCH;
        public const byte Pages512BytesBaseAddr = 0x02;
        public const byte BlockBasedDataBaseAddr = 0x03;

        public const byte BlenderFirmwareVer = 0x01;
        public const byte BlenderImStwIpAddressView = 0x02;
        public const byte BlenderImStwIpConfigView = 0x03;
        public const byte BlenderHmiDisplayUnitView = 0x04;
        public const byte BlenderAugerView = 0x05;
        public const byte BlenderTubLevelSetpointView = 0x06;
        public const byte BlenderTubPaddleSetpointView = 0x07;
        public const byte BlenderStageControlView = 0x08;
        public const byte BlenderAdcAnalogInView = 0x09;
        public const byte BlenderAdcAnalogOutView = 0x0A;
        public const byte BlenderAdcFrequencyInView = 0x0B;
        public const byte BlenderAdcDigitalInView = 0x0C;
        public const byte BlenderAdcDigitalOutView = 0x0D;
        public const byte BlenderAdcPidView = 0x0E;
        public const byte BlenderAdcJobSetupView = 0x0F;
        public const byte BlenderAdcAlarmView = 0x10;
        public const byte BlenderAccAnalogInView = 0x11;
        public const byte BlenderAccAnalogOutView = 0x12;
        public const byte BlenderAccFrequencyInView = 0x13;
        public const byte BlenderAccDigitalInView = 0x14;
        public const byte BlenderAccDigitalOutView = 0x15;
        public const byte BlenderAccPidView = 0x16;
        public const byte BlenderAccJobSetupView = 0x17;
        public const byte BlenderAccAlarmView = 0x18;
        public const byte BlenderChemicalNameView = 0x19;
        public const byte BlenderChemicalView = 0x1A;
        public const byte BlenderChemicalMaxCmd = 0x1B;
        public const byte BlenderSaveToEepromCmd = 0x1C;
        public const byte BlenderTaskSwitchingDataView = 0x1D;

        // Stage records in one job setup packet, and the byte sizes of the job setup, max command
        // and chemical name payloads.
        public const int UDpBytesForAdcJobStage = 2;
        public const int TotalUDpBytesForAdcJobSetupView = 56;
        public const int TotalUDpBytesForAccJobSetupView = 16;
        public const int TotalUDpBytesForBlenderChemMaxCmd = 24;
        public const int UDpMaxBytesForChemicalName = 32;

        public const byte MinTubLevelSetpoint = 0;
        public const byte MinTubPaddleSetpoint = 0;
        public const byte UDpBatchController = 0;
        public const int UDpSoftMicS = 0;
        public const float Abs = 8.34515f;

        /// <summary>
        /// Each mask is 1 shifted left by the channel number: channel 8 gives 0x100 and channel 11
        /// gives 0x800.
        /// </summary>
        public const uint ValidBitSetForCh08 = 0x100;
        public const uint ValidBitSetForCh09 = 0x200;
        public const uint ValidBitSetForCh10 = 0x400;
        public const uint ValidBitSetForCh11 = 0x800;

        // Task switching trace: 232 packets, addressed as group and task within the group.
        public const ushort MinTaskNum = 0;
        public const ushort TotalTasks = 232;
        public const ushort MaxTasksInGrp = 8;

        public const ushort INVALID_UNIT = 0xFFFF;

        #endregion

        #region Static Members

        /// <summary>
        /// Lookup table for the CRC run by CalculateCrc and CheckSscpRx. Each step indexes it with
        /// the high byte of the running value XORed with the next byte, masked to 0..255, so the
        /// table must keep 256 entries.
        /// </summary>
        private static readonly ushort[] crcTable =
            {
                0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50A5, 0x60C6, 0x70E7,

                0x8108, 0x9129, 0xA14A, 0xB16B, 0xC18C, 0xD1AD, 0xE1CE, 0xF1EF,

                0x1231, 0x0210, 0x3273, 0x2252, 0x52B5, 0x4294, 0x72F7, 0x62D6,

                0x9339, 0x8318, 0xB37B, 0xA35A, 0xD3BD, 0xC39C, 0xF3FF, 0xE3DE,

                0x2462, 0x3443, 0x0420, 0x1401, 0x64E6, 0x74C7, 0x44A4, 0x5485,

                0xA56A, 0xB54B, 0x8528, 0x9509, 0xE5EE, 0xF5CF, 0xC5AC, 0xD58D,

                0x3653, 0x2672, 0x1611, 0x0630, 0x76D7, 0x66F6, 0x5695, 0x46B4,

                0xB75B, 0xA77A, 0x9719, 0x8738, 0xF7DF, 0xE7FE, 0xD79D, 0xC7BC,

                0x48C4, 0x58E5, 0x6886, 0x78A7, 0x0840, 0x1861, 0x2802, 0x3823,

                0xC9CC, 0xD9ED, 0xE98E, 0xF9AF, 0x8948, 0x9969, 0xA90A, 0xB92B,

                0x5AF5, 0x4AD4, 0x7AB7, 0x6A96, 0x1A71, 0x0A50, 0x3A33, 0x2A12,

                0xDBFD, 0xCBDC, 0xFBBF, 0xEB9E, 0x9B79, 0x8B58, 0xBB3B, 0xAB1A,

                0x6CA6, 0x7C87, 0x4CE4, 0x5CC5, 0x2C22, 0x3C03, 0x0C60, 0x1C41,

                0xEDAE, 0xFD8F, 0xCDEC, 0xDDCD, 0xAD2A, 0xBD0B, 0x8D68, 0x9D49,

                0x7E97, 0x6EB6, 0x5ED5, 0x4EF4, 0x3E13, 0x2E32, 0x1E51, 0x0E70,

                0xFF9F, 0xEFBE, 0xDFDD, 0xCFFC, 0xBF1B, 0xAF3A, 0x9F59, 0x8F78,

                0x9188, 0x81A9, 0xB1CA, 0xA1EB, 0xD10C, 0xC12D, 0xF14E, 0xE16F,

                0x1080, 0x00A1, 0x30C2, 0x20E3, 0x5004, 0x4025, 0x7046, 0x6067,

                0x83B9, 0x9398, 0xA3FB, 0xB3DA, 0xC33D, 0xD31C, 0xE37F, 0xF35E,

                0x02B1, 0x1290, 0x22F3, 0x32D2, 0x4235, 0x5214, 0x6277, 0x7256,

                0xB5EA, 0xA5CB, 0x95A8, 0x8589, 0xF56E, 0xE54F, 0xD52C, 0xC50D,

                0x34E2, 0x24C3, 0x14A0, 0x0481, 0x7466, 0x6447, 0x5424, 0x4405,

                0xA7DB, 0xB7FA, 0x8799, 0x97B8, 0xE75F, 0xF77E, 0xC71D, 0xD73C,

                0x26D3, 0x36F2, 0x0691, 0x16B0, 0x6657, 0x7676, 0x4615, 0x5634,

                0xD94C, 0xC96D, 0xF90E, 0xE92F, 0x99C8, 0x89E9, 0xB98A, 0xA9AB,

                0x5844, 0x4865, 0x7806, 0x6827, 0x18C0, 0x08E1, 0x3882, 0x28A3,

                0xCB7D, 0xDB5C, 0xEB3F, 0xFB1E, 0x8BF9, 0x9BD8, 0xABBB, 0xBB9A,

                0x4A75, 0x5A54, 0x6A37, 0x7A16, 0x0AF1, 0x1AD0, 0x2AB3, 0x3A92,

                0xFD2E, 0xED0F, 0xDD6C, 0xCD4D, 0xBDAA, 0xAD8B, 0x9DE8, 0x8DC9,

                0x7C26, 0x6C07, 0x5C64, 0x4C45, 0x3CA2, 0x2C83, 0x1CE0, 0x0CC1,

                0xEF1F, 0xFF3E, 0xCF5D, 0xDF7C, 0xAF9B, 0xBFBA, 0x8FD9, 0x9FF8,

                0x6E17, 0x7E36, 0x4E55, 0x5E74, 0x2E93, 0x3EB2, 0x0ED1, 0x1EF0
            };

        /// <summary>
        /// The static initializer creates this once, and the constructor is private, so every
        /// caller shares one CAN channel, one pair of buffers and one timer.
        /// </summary>
        private static readonly SscpManager inst = new SscpManager();

        #endregion

        #region Members

        /// <summary>
        /// Held for the whole receive loop so that two CheckSscpRx calls cannot interleave on the
        /// receive buffer, the running CRC and the timeout flag.
        /// </summary>
        private readonly object lockObj = new object();

        // Can timer
        private readonly Timer timeoutAck;
        private readonly CanManager myCanManager;
        /// <summary>
        /// Ack_Timeout sets this from the timer callback and the CheckSscpRx loop polls it. It is
        /// cleared at the start of each receive.
        /// </summary>
        private bool sscpTimeout;

        // Architecture members
        private int msgcnt = 0x08;

        /// <summary>
        /// Running CRC over the reply bytes stored so far. It is reset together with the receive
        /// count.
        /// </summary>
        private ushort rxCrc;

        // Can buffers
        private SscpBuffer sscpTxBuffer;
        private SscpBuffer sscpRxBuffer;

        /// <summary>
        /// Result of the last SearchForFracUnit call. It is UnitUnknown until a search reads a unit
        /// type.
        /// </summary>
        private UnitType foundUnit = UnitType.UnitUnknown;

        #endregion

        #region Construction

        /// <summary>
        /// The timer is created disarmed, with both times Infinite, and is armed only inside
        /// CheckSscpRx. Both buffers are BufSize bytes long.
        /// </summary>
        private SscpManager()
        {
            // initialize Sscp Rx Buffer
            this.sscpRxBuffer = new SscpBuffer { Buffer = new byte[BufSize] };
            this.sscpTxBuffer = new SscpBuffer { Buffer = new byte[BufSize] };
            this.timeoutAck = new Timer(this.Ack_Timeout, null, Timeout.Infinite, Timeout.Infinite);
            this.myCanManager = new CanManager(TPCANBaudrate.PCAN_BAUD_250K);
        }
        #endregion

        public static SscpManager Instance => inst;

        /// <summary>
        /// Gives callers the same CAN manager that the SSCP exchanges use, so everything shares one
        /// channel.
        /// </summary>
        public CanManager SscpCanManager => this.myCanManager;

        /// <summary>
        /// The unit type the last search found, UnitUnknown when it got no reply.
        /// </summary>
        public ushort UnitTypeId => (ushort)this.foundUnit;

        /// <summary>
        /// False before any search, and false after a search that stored UnitUnknown.
        /// </summary>
        public bool FoundFracUnit() => this.foundUnit != UnitType.UnitUnknown;

        public static byte[] StrToByteArray(string str)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(str);
        }

        public static bool IsValidXmlElementString(string value)
        {
            const string InvalidXmlElementCharacters = "<>&'\"";

            // True only when none of the characters < > & ' " occur. An empty string gives true.
            return value.All(c => InvalidXmlElementCharacters.Contains(c) == false);
        }

        /// <summary>
        /// Decodes bytes up to the first zero byte, or up to the smaller of the buffer length and
        /// maxLength, whichever comes first. For {0x41, 0x42, 0x00, 0x43} with maxLength 10, only
        /// two bytes are decoded. A maxLength of 0 or less gives an empty string.
        /// </summary>
        public static string ByteArrayToStr(byte[] buffer, int maxLength, Encoding targetEncoding)
        {
            var ptrZero = 0;
            var maxCount = (buffer.Length < maxLength) ? buffer.Length : maxLength;
            for (; ptrZero < maxCount; ptrZero++)
            {
                if (buffer[ptrZero] == 0)
                {
                    break;
                }
            }

            return targetEncoding.GetString(buffer, 0, ptrZero);
        }

        /// <summary> Convert the byte array to a structure </summary>
        /// <typeparam name="T"> This is the struct return that is created </typeparam>
        /// <param name="arr"> This is the array to be converted </param>
        /// <param name="offset"> Offset of the begin of structure in the array </param>
        public static T FromBytes<T>(byte[] arr, int offset) where T : new()
        {
            var result = new T();
            // The struct's unmanaged size decides how many bytes are copied, so arr must hold at
            // least offset plus that size. The bytes pass through unmanaged memory because
            // PtrToStructure reads only from a pointer.
            var structSize = Marshal.SizeOf(result);
            var ptr = Marshal.AllocHGlobal(structSize);

            Marshal.Copy(arr, offset, ptr, structSize);
            result = (T)Marshal.PtrToStructure(ptr, result.GetType());
            Marshal.FreeHGlobal(ptr);

            return result;
        }

        public static int GetBytes<T>(T structData, byte[] buffer)
        {
            // buffer must hold at least the struct's unmanaged size. Bytes are written from index
            // 0, and the return value is the number written.
            var dataSize = Marshal.SizeOf(structData);
            var ptrData = Marshal.AllocHGlobal(dataSize);
            Marshal.StructureToPtr(structData, ptrData, false);
            Marshal.Copy(ptrData, buffer, 0, dataSize);
            Marshal.FreeHGlobal(ptrData);
            return dataSize;
        }

        public TPCANStatus UninitializePcan()
        {
            return this.myCanManager.UninitializePcan();
        }

        public TPCANStatus InitializePcan()
        {
            return this.myCanManager.InitializePcan();
        }

        public TPCANStatus InitializePcan(TPCANBaudrate bRate)
        {
            return this.myCanManager.InitializePcan(bRate);
        }

        public TPCANStatus GetPcanVersion(ref StringBuilder strVerApi, ref StringBuilder strVerChannelDriver)
        {
            return this.myCanManager.GetVersionInfo(ref strVerApi, ref strVerChannelDriver);
        }
        
        /// <summary>
        /// Resets the receive count and discards bytes already queued in the CAN manager, so a
        /// reply is parsed only from bytes that arrive after this point. The running CRC is left as
        /// it is.
        /// </summary>
        public void ClearRxBuffer()
        {
            this.sscpRxBuffer.Count = 0;

            if (this.myCanManager.GetCount() > 0)
            {
                this.myCanManager.ClearBuffer();
            }
        }

        /// <summary>
        /// Unlike ClearRxBuffer, this keeps bytes already queued in the CAN manager and also zeroes
        /// the running CRC. CheckSscpRx uses it to restart a frame.
        /// </summary>
        public void ClearRxBufferCount()
        {
            this.sscpRxBuffer.Count = 0;
            this.rxCrc = 0;
        }

        /// <summary>  Sends an SSCP query message out and returns whether a matching reply was received </summary>
        public bool SendSscpQuery(byte pknum, byte chnum, byte elnum, byte addr)
        {
            this.sscpTxBuffer.Buffer[0] = 0;    // byte 1 (always reserved)
            this.sscpTxBuffer.Buffer[1] = SscpSync;    // byte/ 2
            this.sscpTxBuffer.Buffer[2] = SscpSoh;    // byte 3
            this.sscpTxBuffer.Buffer[3] = addr;   // byte 4 address
            this.sscpTxBuffer.Buffer[4] = pknum; // byte 5
            this.sscpTxBuffer.Buffer[4] &= 0x3f; // byte 5 - mask upper 2 bits
            this.sscpTxBuffer.Buffer[4] |= 0x40; // byte 5 - sscp query
            this.sscpTxBuffer.Buffer[5] = chnum; // byte 6
            this.sscpTxBuffer.Buffer[6] = elnum; // byte 7
            this.sscpTxBuffer.Buffer[7] = 0;    // byte 8 - lad

            // The CRC covers indices 0 to 7 and is written at indices 8 and 9, high byte first,
            // which is why Count is 10.
            this.CalculateCrc(ref this.sscpTxBuffer.Buffer, 8);
            this.sscpTxBuffer.Count = 10;

            // 0xf00000 is passed as the CAN message id. The call returns only after CheckSscpRx
            // accepts a reply, rejects a full frame or times out.
            return this.SendSscpTxBuffer(0xf00000);
        }

        public bool SendSscpCommand(byte pknum, byte chnum, byte elnum, byte addr, byte[] load, byte len)
        {
            this.sscpTxBuffer.Buffer[0] = 0;    // byte 1 (always reserved)
            this.sscpTxBuffer.Buffer[1] = SscpSync;
            this.sscpTxBuffer.Buffer[2] = SscpSoh;
            this.sscpTxBuffer.Buffer[3] = addr;
            this.sscpTxBuffer.Buffer[4] = pknum;
            // Unlike the query, pknum's upper two bits are not masked before the 0x80 kind bit is
            // set.
            this.sscpTxBuffer.Buffer[4] |= 0x80;
            this.sscpTxBuffer.Buffer[5] = chnum;
            this.sscpTxBuffer.Buffer[6] = elnum;
            this.sscpTxBuffer.Count = 8;

            // load must hold at least len bytes, and 8 + len + 2 bytes must fit in the transmit
            // buffer.
            for (var i = 0; i < len; i++)
            {
                this.sscpTxBuffer.Buffer[i + 8] = load[i];
            }

            this.sscpTxBuffer.Buffer[7] = len;
            this.sscpTxBuffer.Count += len;
            // For len 4, Count is 12 here, so the CRC covers 12 bytes and lands at indices 12 and
            // 13, and Count ends at 14.
            this.CalculateCrc(ref this.sscpTxBuffer.Buffer, this.sscpTxBuffer.Count);
            this.sscpTxBuffer.Count += 2;

            return this.SendSscpTxBuffer(0xf00000);
        }

        public UnitType SearchForFracUnit()
        {
            UnitType fracUnit = UnitType.UnitUnknown;

            // Queries packet 2, channel 0x80, element 7 at address 5. The unit type is taken from
            // byte 8 of the reply when the status bits in byte 5 are zero and the reply carries data.
            if (this.SendSscpQuery(0x02, 0x80, 7, 5))
            {
                byte isErr = (byte)(sscpRxBuffer.Buffer[5] & 0x3f);
                if (isErr == 0 && sscpRxBuffer.Buffer[7] > 0)
                {
                    fracUnit = (UnitType)sscpRxBuffer.Buffer[8];
                }
            }

            // Stored even when the search gets no usable reply, so a failed search clears any unit
            // found before.
            this.foundUnit = fracUnit;
            return fracUnit;
        }

        /// <summary>
        /// Reads whatever reply the last send left in the receive buffer, so call it only after a
        /// send returned true. buffer must hold at least len bytes, where len is taken from byte 7
        /// of the reply, and pknum has its two kind bits masked off.
        /// </summary>
        public void GetQueryReplyPacket(out byte pknum, out byte chnum, out byte elnum, out byte addr, byte[] buffer, out byte len)
        {
            pknum = (byte)(this.sscpRxBuffer.Buffer[4] & 0x3f);
            len = this.sscpRxBuffer.Buffer[7];
            chnum = this.sscpRxBuffer.Buffer[5];
            elnum = this.sscpRxBuffer.Buffer[6];
            addr = this.sscpRxBuffer.Buffer[3];

            for (var i = 0; i < len; i++)
            {
                buffer[i] = this.sscpRxBuffer.Buffer[8 + i];
            }
        }

        #region Helper Functions

        /// <summary>
        /// Runs the table CRC over the first length bytes, starting from zero. It then writes the
        /// result high byte first at buff[length] and buff[length + 1], so buff needs two spare
        /// bytes after the data. A length of 0 writes two zero bytes at indices 0 and 1.
        /// </summary>
        private void CalculateCrc(ref byte[] buff, int length)
        {
            var i = 0;
            ushort crc = 0;

            while (length-- > 0)
            {
                crc = (ushort)((crcTable[((uint)(crc >> 8) ^ buff[i++]) & 0xff]) ^ (crc << 8));
            }

            buff[i++] = (byte)((crc >> 8) & 0xff);
            buff[i] = (byte)(crc & 0xff);
        }

        private bool SendSscpTxBuffer(uint msgid)
        {
            // Stale bytes from an earlier exchange are discarded before sending, so they cannot be
            // taken as this reply.
            this.ClearRxBuffer();

            TPCANStatus status = this.myCanManager.SendData(msgid, this.sscpTxBuffer.Buffer, this.sscpTxBuffer.Count);

            // A failed send returns false at once, without waiting for a reply.
            if (status != TPCANStatus.PCAN_ERROR_OK)
            {
                return false;
            }

            return this.CheckSscpRx();
        }

        ////   Check to see if the messages are inline
        private bool IsExpectedResponse()
        {
            // The top two bits of byte 4 carry the frame kind: the senders set 0x40 for a query
            // and 0x80 for a command.
            byte txCmd = (byte)((this.sscpTxBuffer.Buffer[4] & 0xc0) >> 6);
            byte rxCmd = (byte)((this.sscpRxBuffer.Buffer[4] & 0xc0) >> 6);

            // A reply kind of 0 or 2 must equal the request's kind. Any other reply kind passes
            // this step unchecked.
            switch (rxCmd)
            {
                case 0:
                    if (txCmd != 0)
                    {
                        return false;
                    }

                    break;
                case 2:
                    if (txCmd != 2)
                    {
                        return false;
                    }

                    break;
            }

            // The reply's packet number is in byte 4 and its channel in byte 5, one position earlier
            // than in the request, whose reserved first byte is not stored.
            bool pnPass = (bool)((uint)(sscpRxBuffer.Buffer[4] & 0x3f) == (uint)(sscpTxBuffer.Buffer[4] & 0x3f));
            var txChNum = this.sscpTxBuffer.Buffer[5];
            var rxChNum = this.sscpRxBuffer.Buffer[5];
            var chPass = (txChNum == rxChNum);
            var paramPass = pnPass && chPass;

            // On a mismatch a blocking message box appears before false is returned, so the send
            // call does not return until the user closes the box.
            if (!paramPass)
            {
                XtraMessageBox.Show(UserLookAndFeel.Default, "SSCP Packet Issue");
            }
            
            return paramPass;
        }

        /// <summary>
        /// Polls the CAN manager one byte at a time under lockObj and restarts the frame on a wrong
        /// sync, SOH or kind byte. This continues until a full frame arrives or the timer sets
        /// sscpTimeout. It returns true only for a frame whose CRC checks and that
        /// IsExpectedResponse accepts. A bad CRC, a rejected reply or a timeout returns false.
        /// </summary>
        private bool CheckSscpRx()
        {
            var result = false;
            byte data;

            this.ClearRxBufferCount();

            lock (this.lockObj)
            {
                var finish = false;
                this.sscpTimeout = false;

                // Start a timeout watchdog
                var reset = this.timeoutAck.Change(1000, Timeout.Infinite);

                while (!finish && !this.sscpTimeout)
                {
                    if (this.myCanManager.GetCount() > 0)
                    {
                        data = this.myCanManager.GetByte();

                        // if it's the first byte initialize crc
                        if (this.sscpRxBuffer.Count == 0 && data != SscpSync)
                        {
                            // Bytes before a sync are dropped without being stored, so the stored
                            // frame always starts with SscpSync.
                            this.rxCrc = 0;
                        }

                        // check to see if it's not the right thing
                        else if (this.sscpRxBuffer.Count == 1 && data != SscpSoh)
                        {
                            // A wrong byte after the sync drops the sync as well, and matching
                            // starts again from position 0.
                            this.ClearRxBufferCount();
                        }
                        else if (this.sscpRxBuffer.Count == 4 && (data & 0xc0) != (this.sscpTxBuffer.Buffer[4] & 0xc0))
                        {
                            // Byte 4 must carry the same two kind bits as the request. Otherwise
                            // the frame restarts.
                            this.ClearRxBufferCount();
                        }
                        else
                        {
                            // byte no 7 is message count msg = msg count + crc + sync
                            if (this.sscpRxBuffer.Count == 7)
                            {
                                // Byte 7 of the reply is the payload length, and adding the 10
                                // overhead bytes gives the full frame length. For example, a
                                // length of 4 means the frame is complete at 14 bytes.
                                this.msgcnt = data + 10;
                            }

                            // add to the buffer and keep track of how many we have
                            this.sscpRxBuffer.Buffer[this.sscpRxBuffer.Count++] = data;
                            // A count above 257 means all 258 buffer positions are filled without
                            // reaching the frame length, so the bytes are dropped and reception
                            // restarts.
                            if (this.sscpRxBuffer.Count > 257)
                            {
                                this.ClearRxBufferCount();
                            }
                            else
                            {
                                // calculate the crc
                                this.rxCrc = (ushort)(crcTable[((uint)(this.rxCrc >> 8) ^ data) & 0xff]
                                                      ^ (this.rxCrc << 8));
                                // last character - check to see if everything is okay
                                if (this.sscpRxBuffer.Count == this.msgcnt)
                                {
                                    // The running CRC includes the frame's two trailing CRC bytes.
                                    // Because they are appended high byte first, as CalculateCrc
                                    // writes them, the running value returns to zero for an intact
                                    // frame.
                                    if (this.rxCrc == 0)
                                    {
                                        if (!this.IsExpectedResponse())
                                        {
                                            // Leaving with result still false ends reception
                                            // without waiting for another frame.
                                            break;
                                        }

                                        result = true;
                                        break;
                                    }

                                    // A full frame with a bad CRC ends reception with false
                                    // instead of waiting for a retry.
                                    finish = true;
                                }
                            }
                        }
                    }
                }

                // Stop the timeout counter
                reset = this.timeoutAck.Change(Timeout.Infinite, Timeout.Infinite);
            }

            return result;
        }

        /// <summary>
        /// Runs as the timer callback on a thread-pool thread. It only raises the flag, and the
        /// receive loop sees it on its next pass.
        /// </summary>
        private void Ack_Timeout(object state)
        {
            this.sscpTimeout = true;
        }

        #endregion
    }
}
