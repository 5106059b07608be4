/*
 * Carries byte streams over a PCAN-Basic CAN channel. Outgoing byte arrays are split into
 * extended-ID frames of at most 8 bytes each. Incoming frames with ID 0x600 are drained from the
 * driver into a circular byte queue, which callers consume one byte at a time. Reading is lazy:
 * GetCount pulls pending frames into the queue, while GetByte only returns bytes already queued,
 * so GetCount must run before GetByte. The stored baud rate and the initialized flag are shared by
 * the init and uninit methods, which reopen the channel when the rate changes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Peak.Can.Basic;

namespace ParameterLoadingUtility.Communications
{
    public class CanManager
    {
        // Maximum buffer size.
        private const int MaxRxBufSize = 2048;
        // Default PCAN-USB channel handle.
        private const byte PcanUsb = 81;
        private readonly byte pcanHandle; // PCAN-USB handle.  Can be changed.

        // Reception Queue.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxRxBufSize)] private readonly byte[] rxBuffer;

        // Current baudrate.
        private TPCANBaudrate baudrate;

        // True = PCAN-USB is intialized.
        private bool isIntitialized;

        // Circular buffer pointers.
        private ushort readIndex; // position in buffer where next byte is to be read.
        private ushort wrtIndex; // position on buffer where next byte is to be placed.
        /// <summary>
        /// Tracking the count separately lets equal read and write indices mean either empty or
        /// full. ReadDataToRxBuffer keeps it at or below MaxRxBufSize.
        /// </summary>
        private ushort byteCount; // Bytes pending for reception; up to MaxRxBufSize.

        public CanManager(TPCANBaudrate baudRate = TPCANBaudrate.PCAN_BAUD_125K, byte canHandle = PcanUsb)
        {
            // PCAN-USB baud rate and handle.
            baudrate = baudRate;
            pcanHandle = canHandle;
            
            // Reception queue and pointers.
            rxBuffer = new byte[MaxRxBufSize];
            readIndex = 0;
            wrtIndex = 0;
            byteCount = 0;
            isIntitialized = false;
        }

        /// <summary>
        /// Only queued bytes are discarded. Frames still held by the driver arrive on the next
        /// GetCount.
        /// </summary>
        public void ClearBuffer()
        {
            readIndex = 0;
            wrtIndex = 0;
            byteCount = 0;
        }

        // Returns the amount of bytes pending to be read.
        public ushort GetCount()
        {
            // The driver is drained first so the count includes frames that arrived since the last
            // call.
            ReadDataToRxBuffer();
            return byteCount;
        }

        // Gets next byte from Rx pool.
        public byte GetByte()
        {
            // An empty queue yields 0, which looks like a real data byte, so a zero result only
            // means something after GetCount reported bytes pending.
            byte inByte = 0;
            if (byteCount > 0)
            {
                inByte = rxBuffer[readIndex];
                byteCount--;
                readIndex++;
                // The index wraps to the start, so 2047 becomes 0 rather than 2048.
                if (readIndex >= MaxRxBufSize)
                    readIndex = 0;
            }
            return inByte;
        }

        public void SetBaudRate(TPCANBaudrate baudRate)
        {
            // The rate is only stored here and takes effect on the next InitializePcan call.
            baudrate = baudRate;
        }

        public TPCANBaudrate GetBaudRate()
        {
            return baudrate;
        }

        // Retrieves version string from PCAN-USB driver.
        public TPCANStatus GetVersionInfo(ref StringBuilder versionApi, ref StringBuilder versionChannel)
        {
            // The channel version is only queried if the API version query succeeded; otherwise
            // the first failing status is returned.
            TPCANStatus status = PCANBasic.GetValue(0, TPCANParameter.PCAN_API_VERSION, versionApi, ((uint) 256));

            // Get the version of the current PCAN-Basic channel.
            if (status == TPCANStatus.PCAN_ERROR_OK)
            {
                status = PCANBasic.GetValue(pcanHandle, TPCANParameter.PCAN_CHANNEL_VERSION, versionChannel,
                                            ((uint) 256));
            }
            return status;
        }

        public TPCANStatus UninitializePcan()
        {
            // When the channel is not open, repeated calls return OK without touching the driver.
            if (!isIntitialized)
            {
                return TPCANStatus.PCAN_ERROR_OK;
            }
            
            TPCANStatus status = PCANBasic.Uninitialize(pcanHandle);
            if (status == TPCANStatus.PCAN_ERROR_OK)
            {
                isIntitialized = false;
            }

            return status;
        }

        // Reinitialize with new baudrate.
        public TPCANStatus InitializePcan(TPCANBaudrate bRate)
        {
            // The channel is only closed when the rate actually changes. The uninitialize status
            // is ignored, and the result is that of the new initialize.
            if (baudrate != bRate)
            {
                baudrate = bRate;
                TPCANStatus st = UninitializePcan();
                return InitializePcan();
            }
            return InitializePcan();
        }

        // Initializes PCAN-USB driver.
        public TPCANStatus InitializePcan()
        {
            TPCANStatus status = PCANBasic.Initialize(pcanHandle, baudrate);

            if (status == TPCANStatus.PCAN_ERROR_OK)
            {
                isIntitialized = true;
            }
            return status;
        }

        public bool SendPacket(ref TPCANMsg msgCan)
        {
            TPCANStatus status = TPCANStatus.PCAN_ERROR_UNKNOWN;
            // Sends the message.
            status = PCANBasic.Write(pcanHandle, ref msgCan);
            return (status == TPCANStatus.PCAN_ERROR_OK);
        }

        /// <summary>
        /// Every frame shares msgId and the extended type, and data must hold at least len bytes.
        /// For example, len 20 sends frames of 8, 8 and 4 bytes. With len 0 nothing is written and
        /// PCAN_ERROR_UNKNOWN is returned.
        /// </summary>
        public TPCANStatus SendData(uint msgId, byte[] data, ushort len)
        {
            TPCANStatus status = TPCANStatus.PCAN_ERROR_UNKNOWN;
            var canMessage = new TPCANMsg
            {
                DATA = new byte[8],
                MSGTYPE = TPCANMessageType.PCAN_MESSAGE_EXTENDED,
                ID = msgId
            };
            
            // Blindly slice into 8-byte chunks.
            ushort dataStart = 0;

            while (len > 0)
            {
                ushort sliceLength;
                if (len > 8)
                {
                    sliceLength = 8;
                    len -= 8;
                }
                else
                {
                    sliceLength = len;
                    len = 0;
                }

                canMessage.LEN = Convert.ToByte(sliceLength);
                for (int i = 0; i < canMessage.LEN; i += 1)
                {
                    // DATA is reused across frames, so in a short final frame only the first LEN
                    // bytes are new.
                    canMessage.DATA[i] = data[dataStart];
                    dataStart += 1;
                }
                status = PCANBasic.Write(pcanHandle, ref canMessage);
                // Sending stops at the first failed write, and frames already written stay sent.
                if (status != TPCANStatus.PCAN_ERROR_OK)
                    return status;
            }

            return status;
        }

        // Reads data from driver, keeping only messages with ID=600H.
        // Data is placed in rxBuffer.
        private void ReadDataToRxBuffer()
        {
            TPCANStatus status;

            do
            {
                // Reading stops once more than 2040 bytes are queued, so a full 8-byte frame still
                // fits and the count never exceeds 2048.
                if (byteCount > MaxRxBufSize - 8)
                    // No more room for a whole message?  Stop reading, leaving it in the driver.
                    break;

                TPCANMsg msg;
                TPCANTimestamp time;
                status = PCANBasic.Read(pcanHandle, out msg, out time);
                // Frames with other IDs are consumed and dropped. The loop ends on the first
                // non-OK status, such as an empty driver queue.
                if ((status == TPCANStatus.PCAN_ERROR_OK) && (msg.ID == 0x600))
                {
                    for (int i = 0; i < msg.LEN; i += 1)
                    {
                        rxBuffer[wrtIndex] = msg.DATA[i];
                        wrtIndex++;
                        if (wrtIndex >= MaxRxBufSize)
                            wrtIndex = 0;

                        byteCount++;
                    }
                }
            } while (status == TPCANStatus.PCAN_ERROR_OK);
        }
    }
}
