/*
 * Defines the message vocabulary for talking to unit controllers: SSCP packet types and header
 * byte offsets, unit-type ids, packet codes, and sequential structs laid out for marshalling to
 * and from raw payload bytes. Several enums renumber the same devices at different grain (UnitType
 * ids, coarser SscpType families, DeviceType and NetApp aliases), so a value from one is not
 * automatically valid in another. Most structs use Pack = 1, which makes the byte offset of every
 * field depend on the exact type and order of the fields before it. Static classes hold shared
 * constants and one piece of mutable process-wide state, FracUnitCommands.HmiProgramName.
 */
namespace ParameterLoadingUtility.Communications
{
    using System;
    using System.Runtime.InteropServices;

    #region SSCP Commands, teensy and STW messages definition

    /// <summary>
    /// Members carry implicit values Ack 0, Query 1, Reply 2 and Command 3, so inserting or
    /// reordering a member changes the number every later member stands for.
    /// </summary>
    public enum SscpPacketType
    {
        Ack,
        Query,
        Reply,
        Command
    }

    /// <summary>
    /// Each member is the byte offset of that header field in a packet: Sync is 0 and Length is 7,
    /// so the header takes 8 bytes and DataStart (8) is the first payload byte; reordering members
    /// moves where every field is read.
    /// </summary>
    public enum SscpPacketIndex
    {
        Sync,
        Sync2,
        FromAddr,
        ToAddr,
        PacketId,
        ChannelNum,
        ElementNum,
        Length,
        DataStart
    }

    /// <summary>
    /// Ids are explicit and grouped by tens digit per family (1 to 5 Ipc variants, 11 to 13
    /// blenders, 21 to 27 CAS and hydrators, 31 to 32 DAS), so declaration order carries no
    /// meaning: TwinPumper (52) is declared after Mc120Mixer (61). Every value, UnitUnknown 0xFF
    /// (255) included, fits in one byte.
    /// </summary>
    public enum UnitType
    {
        NullUnit = 0x0,
        Ipc = 0x01,
        IpcEncrypted = 0x02,
        IpcElectric = 0x03,
        IpcUnicode = 0x04,
        IpcUnicodeEncrypted = 0x05,
        Blender = 11,
        Blender12Chem = 12,
        BlenderElectric = 13,
        Cas = 21,
        DrygelHydrator = 22,
        Hydrator5Chem = 23,
        CasCx6 = 24,
        HydratorElectric = 25,
        CasCx10 = 26,
        Hydrator8Chem = 27,
        Das = 31,
        DasSuitcase = 32,
        Daqpaq = 41,
        DoNotUse = 51,
        Mc120Mixer = 61,
        TwinPumper = 52,
        StgBlender = 71,
        StgCommandCenter = 72,
        Esx = 81,
        UnitUnknown = 0xFF
    }

    /// <summary>
    /// The unit families the search result is shown as; coarser than UnitType.
    /// </summary>
    public enum SscpType
    {
        /// <summary>
        /// Implicit values run 0 to 14 and match UnitType only from NullUnit through
        /// IpcUnicodeEncrypted (0 to 5); at BlenderChem the two part ways (6 here, 11 for
        /// UnitType.Blender), so a plain cast between the enums picks the wrong member and
        /// conversion needs an explicit mapping.
        /// </summary>
        NullUnit,
        IpcDevice,
        IpcDeviceEncrypted,
        IpcElectric,
        IpcUnicode,
        IpcUnicodeEncrypted,
        BlenderChem,
        BlenderElectric,
        HydratorChem,
        HydratorElectric,
        DasChem,
        StgBlender,
        StgComman,
        Esx,
        TwinPumper
    }

    public static class ControllerSscpSww
    {
        /// <summary>
        /// Receive buffer length: the longest payload a reply's length byte can give, with room to spare.
        /// </summary>
        public const int RXDBLEN = 258;
    }

    // Lanrino configuration and control structures
    #region Lanrino
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PcpLanrino
    {
        /// <summary>
        /// Packed to 57 bytes with no padding: three bytes at 0 to 2, five UInt16 at 3 to 12,
        /// GearRatio at 13 to 40, then PumpGearRatio at 41, Stroke at 45, Bore at 49 and
        /// PumpEfficiency at 53.
        /// </summary>
        public byte EngineType;             
        public byte TransType;              
        public byte NoOfPlungers;           
        public ushort ShiftTime;            
        public ushort ShiftDelay;           
        public ushort TripPressure;
        public ushort MaxNGRPM;
        public ushort ShiftDec;
        /// <summary>
        /// ByValArray with SizeConst = 7 copies 7 floats inline rather than a pointer, and
        /// unmarshalling creates a 7-element array; changing the count shifts the four floats after
        /// it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public float[] GearRatio;          
        public float PumpGearRatio;        
        public float Stroke;                                
        public float Bore;                  
        public float PumpEfficiency;        
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PcdDataLanrino
    {
        /// <summary>
        /// Packed to 114 bytes: 18 floats at 0 to 71, six UInt16 at 72 to 83 (Availability at 82),
        /// the two sbyte flags at 84 and 85, then seven floats from 86, ending with BarometerPSI at
        /// 110.
        /// </summary>
        public float EngRPM;
        public float CoolantF;
        public float CrankcasePSI;
        public float DischargeRate;
        public float DischargeTotal;
        public float DischargePSI;
        public float FuelF;
        public float FuelPSI;
        public float EngOilF;
        public float EngOilPSI;
        public float TransOilF;
        public float TransOilPSI;
        public float PumpOilF;
        public float PumpOilPSI;
        public float PumpRPM;
        public float Strain;
        public float Magnitude;
        public float PercentLoad;
        public UInt16 EngThrottleDAC;
        public UInt16 ThrottleCmd;
        public UInt16 IdleRPM;
        public UInt16 Status;
        public UInt16 Alarms;
        public UInt16 Availability;
        public sbyte ShiftInProcess;
        public sbyte LockupEngaged;
        public float EngHours;
        public float CoolantPSI;
        public float OutshaftSpeed;
        public float InshaftSpeed;
        public float FuelRate;
        public float Volts;
        public float BarometerPSI;
    };
    #endregion

    /// <summary>
    /// Same 57-byte size and field offsets as PcpLanrino. Five gear ratios plus Spare1 and Spare2
    /// fill the space of seven, and GearsUtilized takes the place of MaxNGRPM.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PumpControlParameters
    {
        public Byte EngineType;
        public Byte TransmissionType;
        public Byte NumberOfPlungers;
        public UInt16 ShiftTime;
        public UInt16 ShiftDelay;
        public UInt16 TripPressure;
        public UInt16 GearsUtilized;
        public UInt16 ShiftDec;
        /// <summary>
        /// Five floats at 13 to 32, then Spare1 at 33 and Spare2 at 37, put PumpGearRatio at 41,
        /// the offset it has in PcpLanrino.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] GearRatio;
        public float Spare1;
        public float Spare2;
        public float PumpGearRatio;
        public float Stroke;
        public float Bore;
        public float PumpEfficiency;

    };

    /// <summary>
    /// 116 bytes packed. TripStat makes it differ from PcdDataLanrino: every field from
    /// Availability on sits 2 bytes later (Availability at 84 instead of 82), so the two layouts
    /// are not interchangeable.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PumpControlData
    {
        public float EngRPM;
        public float CoolantF;
        public float CrankcasePSI;
        public float DischargeRate;
        public float DischargeTotal;
        public float DischargePSI;
        public float FuelF;
        public float FuelPSI;
        public float EngOilF;
        public float EngOilPSI;
        public float TransOilF;
        public float TransOilPSI;
        public float PumpOilF;
        public float PumpOilPSI;
        public float PumpRPM;
        public float SuctionPress;
        public float Density;
        public float PercentLoad;
        public UInt16 EngThrottleDAC;
        public UInt16 ThrottleCmd;
        public UInt16 IdleRPM;
        public UInt16 Status;
        public UInt16 Alarms;
        public UInt16 TripStat;
        public UInt16 Availability;
        public sbyte ShiftInProcess;
        public sbyte LockupEngaged;
        public float EngHours;
        public float CoolantPSI;
        public float OutshaftSpeed;
        public float InshaftSpeed;
        public float FuelRate;
        public float Volts;
        /// <summary>
        /// The trailing bytes run from InstantaneousWear at 112 through Spare2 at 115, bringing the
        /// total to 116.
        /// </summary>
        public sbyte InstantaneousWear;
        public byte IsStwController;
        public byte Spare1;
        public byte Spare2;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Requests
    {
        /// <summary>
        /// Three bytes: the signed 16-bit RPM at 0 and the gear at 2; without Pack = 1, default
        /// alignment would pad the struct to 4.
        /// </summary>
        public Int16 RequestedRpm;
        public byte RequestedGear;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Pid
    {
        /// <summary>
        /// 34 bytes; the UInt16 at 0 leaves the eight floats at offsets 2, 6, ... 30, and without
        /// Pack = 1 they would move to 4 through 32.
        /// </summary>
        public UInt16 MaxRate;
        public float PidSetPoint;
        public float PidDeltaTime;
        public float PidFeedForward;
        public float PidError;
        public float PidOut;
        public float PidKp;
        public float PidKi;
        public float PidKd;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PidVersion2
    {
        /// <summary>
        /// Also 34 bytes, the same size as Pid, with different fields: MaxCmd at 0, three floats at
        /// 2 to 13, Mode at 14, three spare bytes at 15 to 17, then Percent, Kp, Ki and Kd at 18,
        /// 22, 26 and 30. Reading one version's bytes as the other fails no size check and just
        /// yields wrong values.
        /// </summary>
        public UInt16 MaxCmd;
        public float SetPoint;
        public float MaxSetpoint;
        public float FeedForward;
        public byte Mode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Spare;
        public float Percent;
        public float Kp;
        public float Ki;
        public float Kd;
    }
    
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PidVersion3
    {
        /// <summary>
        /// Nine floats, 36 bytes, with no integer header, so every field sits at a multiple of 4.
        /// </summary>
        public float Setpoint;
        public float MaxSetpoint;
        public float MinSetpoint;
        public float FeedForward;
        public float TrackingError;
        public float PidOutput;
        public float Kp;
        public float Ki;
        public float Kd;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MaxPlus1CtrlCmds
    {
        public UInt16 MaxPaddleCmd;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public UInt16[] Spare;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MultiCanStatus
    {
        /// <summary>
        /// Four arrays of four UInt32, 64 bytes in all: ListReg[i], EcntReg[i], NsrReg[i] and
        /// Spare[i] sit at 4i, 16 + 4i, 32 + 4i and 48 + 4i.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public UInt32[] ListReg;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public UInt32[] EcntReg;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public UInt32[] NsrReg;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public UInt32[] Spare;
    }
    
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SafetyStartCfg
    {
        /// <summary>
        /// One flag byte padded with seven spares to a fixed 8-byte record; ShiftCfg below has the
        /// same layout.
        /// </summary>
        public Byte SafetyStartEnabled;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public Byte[] Spare;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ShiftCfg
    {
        public Byte SoftShiftEnabled;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public Byte[] Spare;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PumpMessage
    {
        /// <summary>
        /// A fixed 25-byte block; the marshaller copies exactly 25 bytes, so content longer than
        /// that has no room.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
        public Byte[] Mssg;
    }

    /// <summary>
    /// It has no StructLayout and holds a byte[] reference, so it is a managed count-and-array
    /// pair, not a fixed wire layout.
    /// </summary>
    public struct SscpBuffer
    {
        public UInt16 Count;
        public byte[] Buffer;
    }
    
    /// <summary>
    /// Without Pack = 1 the default layout aligns to 4 bytes, so Marshal.SizeOf reports 20 rather
    /// than 17, with three padding bytes after UseDhcp.
    /// </summary>
    public struct StwIpConfig
    {
        public UInt32 HostIpAddr;
        public UInt32 SubnetMask;
        public UInt32 GatewayIpAddr;
        public UInt32 Spare;
        public Byte UseDhcp;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Aio
    {
        /// <summary>
        /// 34 bytes: two single-byte settings, then eight floats from offset 2.
        /// </summary>
        public byte AioStatus;
        public byte AvgCounts;
        public float Coefficient0;
        public float Coefficient1;
        public float Coefficient2;
        public float Coefficient3;
        public float HighLimit;
        public float LowLimit;
        public float MaximumInEngUnit;
        public float MinimumInEngUnit;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Fio
    {
        /// <summary>
        /// 14 bytes: two single-byte settings, then three floats from offset 2.
        /// </summary>
        public byte FioStatus;
        public byte AverageCounts;
        public float KFactor;
        public float HighLimit;
        public float LowLimit;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Dio
    {
        /// <summary>
        /// 3 bytes with DebounceCount at 0 to 1 and DioState at 2; DioVersion2 stores the same
        /// fields in the opposite order.
        /// </summary>
        public UInt16 DebounceCount;
        public byte DioState;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Alarm
    {
        public float HighLimit;
        public float LowLimit;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Chemical
    {
        /// <summary>
        /// 14 bytes; BaseRate is an sbyte, so its range is -128 to 127.
        /// </summary>
        public byte Type;
        public sbyte BaseRate;
        public float BulkDensity;
        public float DeliverFactor;
        public float LbsPerRevolution;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AccStage
    {
        public float Loading;
        public float Volume;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HmiDisplayUnits
    {
        /// <summary>
        /// Six signed 16-bit selectors, 12 bytes.
        /// </summary>
        public short SuctionDischarge;
        public short DensityOrMc120Mds;
        public short Pressure;
        public short LiquidChemical;
        public short DryChemical;
        public short ViscosityOrProppant;
    }

    // status of one output channel received from stw
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Esx3XlOutChannelStatus
    {
        /// <summary>
        /// 5 bytes: Channel at 0, State at 1, the 16-bit Current at 2 to 3 and Error at 4.
        /// </summary>
        public byte Channel;
        public byte State;
        public UInt16 Current;
        public byte Error;
    }

    // 5 msec task miss counters received from stw
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FiveMsTaskMisses
    {
        /// <summary>
        /// Four UInt32 at 0 to 15 and a float average at 16, 20 bytes.
        /// </summary>
        public UInt32 TotalMeasure;
        public UInt32 MissCount;
        public UInt32 MaxMissTime;
        public UInt32 MinMissTime;
        public float AvgMissTime;
    }

    // TwinPumper: the shared program name, the unit types its UnitTypesMatch compares and the
    // number of packets one retrieval requests
    public static class FracUnitCommands
    {
        /// <summary>
        /// The property is static and settable, so one value is shared by every unit object in the
        /// process; it is null until something assigns it.
        /// </summary>
        public static string HmiProgramName { get; set; }
    }

    /// <summary>
    /// A twin pumper is configured as, and reported online as, UnitType.TwinPumper; no search here
    /// reports TwinPumperType3.
    /// </summary>
    public enum NetApp : ushort
    {
        /// <summary>
        /// TwinPumperType and ExactafracType both equal 52, so comparisons cannot tell them apart
        /// and Enum.ToString on 52 may return either name.
        /// </summary>
        TwinPumperType = (ushort)UnitType.TwinPumper,
        ExactafracType = (ushort)UnitType.TwinPumper,
        TwinPumperType3 = 53
    }

    public static class PcProgress
    {
        /// <summary>
        /// 1 firmware + 1 HMI + 8 AIN + 8 FIN + 8 PID + 16 DIN packets.
        /// </summary>
        public const int PC_TRANSFER_PROGRESS = 42;
    }

    // Das: one channel of the channel map, sent and received as packet 0x04
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DasChannel
    {
        /// <summary>
        /// 5 bytes: two type/channel byte pairs at 0 to 3 and the operation byte at 4.
        /// </summary>
        public byte Type1;
        public byte Chan1;
        public byte Type2;
        public byte Chan2;
        public byte Operation;
    }

    // Blender: ADC job stage and auger settings
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AdcStage
    {
        /// <summary>
        /// Seven floats, 28 bytes.
        /// </summary>
        public float Volume;
        public float FluidSG;
        public float Psgu;
        public float SandABS;
        public float SandBD;
        public float BegDen;
        public float EndDen;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Auger
    {
        /// <summary>
        /// Funct and Size are signed bytes at 0 and 1, followed by three floats; 14 bytes.
        /// </summary>
        public sbyte Funct;
        public sbyte Size;
        public float Adf;
        public float LbsPerRevolution;
        public float VolumePerRev;
    }

    // CAS and hydrator unit (Cas)
    public static class Branding
    {
        public const string ProductName = "Brivilix";
        /// <summary>
        /// Description of a slot that holds no device.
        /// </summary>
        public const string EmptySlot = "Spare";
    }

    /// <summary>
    /// The CAS variants, valued as the unit type ids the search reports for them.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// These resolve to StasCas 21, DrygelCas 22, CemCas 23, StasCasV2 24, DrygelCasV2 26 and
        /// CemCasV2 27; UnitType.HydratorElectric (25) has no member here, so Enum.IsDefined
        /// reports 25 cast to DeviceType as undefined.
        /// </summary>
        StasCas = UnitType.Cas,
        DrygelCas = UnitType.DrygelHydrator,
        CemCas = UnitType.Hydrator5Chem,
        StasCasV2 = UnitType.CasCx6,
        DrygelCasV2 = UnitType.CasCx10,
        CemCasV2 = UnitType.Hydrator8Chem
    }

    /// <summary>
    /// Job setup: 13 channels by 25 jobs. A loadings packet for channel c and job j carries the
    /// records of jobs j, j + 5, ... j + 20, so jobs 0 to 4 fetch them all.
    /// </summary>
    public static class DeviceData
    {
        /// <summary>
        /// MaxJobNum and MaxChanNum are counts; LastChannelIndex (12) and Job25 (24) are the
        /// zero-based last indices, and JobOver (25) is one past the last job. For example, the
        /// loadings packet for job 3 carries jobs 3, 8, 13, 18 and 23.
        /// </summary>
        public const int MaxJobNum = 25;
        public const int LastJobNum = 4;
        public const int MaxChanNum = 13;
        public const int LastChannelIndex = 12;
        public const int Sand = 0;
        public const int Job25 = 24;
        public const int JobOver = 25;

        /// <summary>
        /// Implicit values 0 to 24, so (int)JobNumber.Job25 equals DeviceData.Job25.
        /// </summary>
        public enum JobNumber
        {
            Job1, Job2, Job3, Job4, Job5, Job6, Job7, Job8, Job9, Job10, Job11, Job12, Job13,
            Job14, Job15, Job16, Job17, Job18, Job19, Job20, Job21, Job22, Job23, Job24, Job25
        }

        /// <summary>
        /// Implicit values 0 to 12, so Channel12 equals LastChannelIndex.
        /// </summary>
        public enum ChannelNumber
        {
            Channel0, Channel1, Channel2, Channel3, Channel4, Channel5, Channel6, Channel7,
            Channel8, Channel9, Channel10, Channel11, Channel12
        }
    }

    /// <summary>
    /// CAS packet numbers (6 bits). The root ones the base unit requests carry its group numbers,
    /// with the item in the channel.
    /// </summary>
    public enum SscpApplicationCode
    {
        /// <summary>
        /// Six bits allow 0x00 to 0x3F; the HMI codes run consecutively from 0x10 to 0x21 and the
        /// root codes from 0x28 to 0x2B.
        /// </summary>
        HmiBlendVersion = 0x10,
        HmiHmiDisplayUnits = 0x11,
        HmiTankControl = 0x12,
        HmiAins = 0x13,
        HmiAouts = 0x14,
        HmiFins = 0x15,
        HmiDins = 0x16,
        HmiDoutsAndStatuses = 0x17,
        HmiPid = 0x18,
        HmiChems = 0x19,
        HmiChemNames = 0x1A,
        HmiResponseLoadings = 0x1B,
        HmiMaxCommands = 0x1C,
        HmiMaxChems = 0x1D,
        HmiStage_Mode = 0x1E,
        HmiAlarms = 0x1F,
        HmiDesireRate = 0x20,
        HmiModbusResponse = 0x21,
        RootStwTaskswitchingTrace = 0x28,
        RootStw_ENABLE_DATAFLOW_TRACE = 0x29,
        RootStw_MULTI_CAN_PERFORMANCE = 0x2A,
        RootStwModbusResponse = 0x2B,
        /// <summary>
        /// These three take their values from SscpManager constants, so their numbers change with
        /// those constants and must stay within the same 6-bit range.
        /// </summary>
        RootStwIpConfig = SscpManager.UNETWORK,
        RootStwEb07Version = SscpManager.UMACHINE_INF,
        RootStwTaskStatistics = SscpManager.UCHEMCTLR
    }

    /// <summary>
    /// Address byte of the CAS packets; the base unit's requests carry SscpManager.FETCH (0) there.
    /// </summary>
    public enum Addr1 : byte
    {
        CAS = 0
    }

    /// <summary>
    /// End is the number of controller tasks whose switching trace is fetched.
    /// </summary>
    public enum TaskName
    {
        End = 27
    }

    // Ipc family (IpcElectric): pump geometry, alarm/shutdown limit slots, SCC settings and product types
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ElectricPcp
    {
        /// <summary>
        /// 17 bytes: the plunger count, then the four pump floats that close PcpLanrino, here
        /// starting at offset 1 instead of 41.
        /// </summary>
        public byte NumberOfPlungers;
        public float PumpGearRatio;
        public float Stroke;
        public float Bore;
        public float PumpEfficiency;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AlarmShutdown
    {
        /// <summary>
        /// ShutdownLimit at 0 and AlarmLimit at 4, 8 bytes.
        /// </summary>
        public float ShutdownLimit;
        public float AlarmLimit;
    }

    public struct SccSettings
    {
        /// <summary>
        /// This field is a UInt16 named like the UnitType enum; inside the struct the name refers
        /// to the field.
        /// </summary>
        public UInt16 UnitType;
    }

    public static class Common
    {
        public enum ProductType
        {
            /// <summary>
            /// Implicit values V805 0 through Blender 3.
            /// </summary>
            V805,
            MJ810i,
            V808,
            Blender
        }
    }

    // MC-120W mixer
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DioVersion2
    {
        /// <summary>
        /// The same 3 bytes as Dio with the fields swapped: DioState at 0 and DebounceCount at 1 to
        /// 2, so a Dio record read through this struct mixes the two values.
        /// </summary>
        public byte DioState;
        public UInt16 DebounceCount;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AccStageVersion2
    {
        /// <summary>
        /// Sixteen loadings take 64 bytes and Volume sits at 64, 68 bytes in all, where AccStage
        /// holds one loading and a volume in 8.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] Loading;
        public float Volume;
    }

    public struct CanDeviceInfo
    {
        public byte precisionChem;
    }

    public static class ParConstVersion2
    {
        public const int AccParaSize = 0;
    }

    // general task switching data structures
    public struct TaskSwitchingData
    {
        /// <summary>
        /// There is no Pack attribute, but a UInt32 followed by four bytes takes 8 bytes with no
        /// padding either way.
        /// </summary>
        public UInt32 TimeStamp;
        public byte TaskId;
        public byte Spare1;
        public byte Spare2;
        public byte Spare3;
    }
    // structure for storing task running times received from stw
    public struct TaskStatData
    {
        public float MinTime;
        public float MaxTime;
        public float AvgTime;
        public int MeasureCount;
        public int Spare;
    }
    // structure for storing 5 msec slots time received from stw
    public struct SlotStatData
    {
        /// <summary>
        /// The same 20-byte shape as TaskStatData; only the last int differs, TimeoutCount here
        /// against Spare there.
        /// </summary>
        public float MinTime;
        public float MaxTime;
        public float AvgTime;
        public int MeasureCount;
        public int TimeoutCount;
    }
    #endregion
}
