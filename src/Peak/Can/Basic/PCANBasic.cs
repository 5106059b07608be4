using System;
using Peak.Can.Basic;
using System.Runtime.InteropServices;

namespace Peak.Can.Basic
{
    #region Enumerations

    /// <summary>
    /// Represents the BUS with which a PCAN-Basic Channel is associated
    /// (Value of Hex Type: TPCANDevice Value)
    /// </summary>
    public enum TPCANDevice : byte
    {
        /// <summary>
        /// Undefined
        /// </summary>
        PCAN_NONE = 0x00,

        /// <summary>
        /// PEAKCAN interface
        /// </summary>
        PCAN_PEAKCAN = 0x01,

        /// <summary>
        /// PCAN-ISA interface
        /// <remarks>Ports are assigned by Windows</remarks>
        /// </summary>
        PCAN_ISA = 0x02,

        /// <summary>
        /// PCAN-Dongle
        /// </summary>
        PCAN_DNG = 0x03,

        /// <summary>
        /// PCAN-PCI interface, Channel 1
        /// </summary>
        PCAN_PCI = 0x04,

        /// <summary>
        /// PCAN-USB interface
        /// </summary>
        PCAN_USB = 0x05,

        /// <summary>
        /// PCAN-PC Card interface
        /// </summary>
        PCAN_PCC = 0x06
    }


    /// <summary>
    /// Represents the type of a PCAN device
    /// (Value of Hex Type: TPCANType Value)
    /// </summary>
    public enum TPCANType : byte
    {
        /// <summary>
        /// PCAN-ISA 82C200
        /// </summary>
        PCAN_TYPE_ISA = 0x01,

        /// <summary>
        /// PCAN-ISA SJA1000
        /// </summary>
        PCAN_TYPE_ISA_SJA = 0x09,

        /// <summary>
        /// PCAN-ISA Phytec
        /// </summary>
        PCAN_TYPE_ISA_PHYTEC = 0x04,

        /// <summary>
        /// PCAN-Dongle 82C200
        /// </summary>
        PCAN_TYPE_DNG = 0x02,

        /// <summary>
        /// PCAN-Dongle EPP 82C200
        /// </summary>
        PCAN_TYPE_DNG_EPP = 0x03,

        /// <summary>
        /// PCAN-Dongle SJA1000
        /// </summary>
        PCAN_TYPE_DNG_SJA = 0x05,

        /// <summary>
        /// PCAN-Dongle EPP SJA1000
        /// </summary>
        PCAN_TYPE_DNG_SJA_EPP = 0x06
    }


    /// <summary>
    /// Represents the CAN ID type of a PCAN message
    /// (Value of Hex Type: TPCANMessageType Value)
    /// </summary>
    [Flags()]
    public enum TPCANMessageType : byte
    {
        /// <summary>
        /// The PCAN message is a CAN Standard frame (11-bit identifier)
        /// </summary>
        PCAN_MESSAGE_STANDARD = 0x00,

        /// <summary>
        /// The PCAN message is a CAN Remote-Transfer-Request frame (11-bit identifier)
        /// </summary>
        PCAN_MESSAGE_RTR = 0x01,

        /// <summary>
        /// The PCAN message is a CAN Extended frame (29-bit identifier)
        /// </summary>
        PCAN_MESSAGE_EXTENDED = 0x02,

        /// <summary>
        /// The PCAN message represents a PCAN status message
        /// </summary>
        PCAN_MESSAGE_STATUS = 0x80
    }


    /// <summary>
    /// Represents a PCAN Operation Mode
    /// (Value of Hex Type: TPCANMode Value)
    /// </summary>
    public enum TPCANMode : byte
    {
        /// <summary>
        /// PCAN Standard Mode (11-bit identifiers)
        /// </summary>
        PCAN_MODE_STANDARD = 0x00,

        /// <summary>
        /// PCAN Extended Mode (11 + 18 bit identifier)
        /// </summary>
        PCAN_MODE_EXTENDED = 0x02,
    }
    #endregion

    /// <summary>
    /// Describes a CAN message (Rev B)
    /// </summary>
    public struct TPCANMsg
    {
        /// <summary>
        /// 11/29-bit message identifier
        /// </summary>      
        public UInt32 ID;

        /// <summary>
        /// Type of the message
        /// </summary> 
        [MarshalAs(UnmanagedType.U1)]
        public TPCANMessageType MSGTYPE;

        /// <summary>
        /// Data Length Code of the message (0..8)
        /// </summary>
        public Byte LEN;

        /// <summary>
        /// Data of the message (DATA[0]..DATA[7])
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] DATA;
    }

    /// <summary>
    /// Describes a time stamp of a received PCAN message 
    /// </summary>
    public struct TPCANTimestamp
    {
        /// <summary>
        /// Base-value: milliseconds: 0.. 2^32-1
        /// </summary>
        public System.UInt32 millis;

        /// <summary>
        /// Roll-arounds of millis
        /// </summary>
        public UInt16 millis_overflow;

        /// <summary>
        /// Microseconds: 0..999
        /// </summary>
        public UInt16 micros;
    }
}
