/*
 * Declares what the GUI can ask of a connected unit: properties expose controller data (profiling
 * statistics, CAN status, IP settings, versions), a set of Enabled queries gates each feature for
 * the unit type, and Request and Set methods move data to and from the controller. Each feature's
 * Enabled query is separate from the command that performs it. Three commands take a
 * CancellationToken, and progress is reported through EventHandler<ProgressEventArgs> delegates
 * that callers attach and detach.
 */
using ParameterLoadingUtility.BrivilixUnits;
using ParameterLoadingUtility.Communications;
using System;
using System.Threading;

namespace ParameterLoadingUtility.Interfaces
{
    public interface IBrivilixUnit
    {
        // status output information
        ParameterLoadingUtility.Communications.Esx3XlOutChannelStatus StwOutputChannelStatus { get; }

        // profiling data
        string[] StwTaskNames { get; }
        /// <summary>
        /// StwTaskNames is a separate array, so nothing in this contract ties its length to
        /// StwTaskStatistics.
        /// </summary>
        ParameterLoadingUtility.Communications.TaskStatData[] StwTaskStatistics { get; }
        ParameterLoadingUtility.Communications.SlotStatData[] StwSlotStatistics { get; }
        ParameterLoadingUtility.Communications.FiveMsTaskMisses Task5MsMisses { get; }

        // misc information
        byte[] Eb07VerBytes { get; }
        byte[] HmiIpAddressesBytes { get; }
        ParameterLoadingUtility.Communications.StwIpConfig UnitIpConfig { get; set; }

        // unit information
        string DisplayInfo { get; }
        string XmlFileName { get; set; }
        string IpAddressString { get; }
        string UnitFirmwareVersion { get; }
        string UnitTypeName { get; set; }
        UInt32 UnitIpAddress { get; set; }
        ParameterLoadingUtility.Communications.MultiCanStatus UnitMultiCanStatus { get; }
        string UnitSubTypeName { get; set; }

        // the main window's and the IP dialog's own names for members above
        string LoadXmlFiledir { get; set; }
        UInt32 ControllerIpAddress { get; set; }
        string VersionName { get; }
        byte[] IpAddress { get; }
        ParameterLoadingUtility.Communications.FiveMsTaskMisses FiveMsMisses { get; }

        // main GUI access to Ifrac-TypeName tables
        bool UnitTypesMatch();

        // GUI feature enables
        bool SearchFracUnitEnabled();
        bool ReleasePcanEnabled();
        bool GetPcanInfoEnabled();
        bool UseNewStyleIpAddressEditWindow();
        bool ProfilingEnabled();
        bool ProfilingGetTaskSwitchingDataEnabled();
        bool ProfilingGet5msSlotsTimeEnabled();
        bool ProfilingGetTasksTimeEnabled();
        bool ParameterLoadingRetrievalEnabled();
        bool ControllerIpAddressConfigEnabled();
        bool HmiIpAddressesRetrievalEnabled();
        bool Eb07VersionRetrievalEnabled();
        bool CanBusStatusRetrievalEnabled();
        bool StwOutChannelRetrievalEnabled();

        // main parameter loading GUI commands
        bool ReadParameterFile();
        void SaveParameterFile();
        void SaveTaskesSwitchingTraceFile();
        bool RunProfiling();
        bool SetStwParameters(CancellationToken token);
        void SetStwIpAddress();
        void SetStwIpConfig();
        
        // main GUI request/set paramters commands
        bool RequestTaskesSwitchingTrace(CancellationToken token);
        bool RequestStwParameters(CancellationToken token);
        bool RequestTaskesRunningTimes();
        bool Request5MsSlotsRunningTimes();
        bool Request5MsTaskMissCount();
        bool RequestEb07VerStr();
        bool RequestHmiIpAddresses();
        bool RequestStwMultiCanStatus();
        bool RequestStwIpAddress();
        bool RequestStwIpConfig();
        bool RequestFirmwareVer();
        /// <summary>
        /// The channel byte selects one output, and the interface exposes a single
        /// Esx3XlOutChannelStatus rather than an array.
        /// </summary>
        bool RequestStwOutChannelStatus(byte channel);

        // device search commands
        void SearchForConnectedFracUnit();
        void AttachProgressbarHandler(EventHandler<ProgressEventArgs> handler);
        void DetachProgressbarHandler(EventHandler<ProgressEventArgs> handler);
    }
}
