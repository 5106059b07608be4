using Peak.Can.Basic;

namespace ParameterLoadingUtility
{
  /// <summary>
  /// Fixed values of the program's tools.
  /// </summary>
  public static class Constants
  {
    // Engine rpm generator: limits, frame rate and the CAN frame that carries the rpm.
    public const short DefaultEngineRpm = 1500;
    public const short DefaultTestFrameRateMs = 100;
    public const short TestFrameRateMsMin = 10;
    public const short FifthGearMinRpm = 600;
    public const short VehicleRevLimitStart = 2200;
    public const int SinceLastReading = 8;        // 0.125 rpm per bit
    public const int OneByte = 256;
    public const int Increment = 1;
    public const byte CanMaxLength = 8;
    public const byte Data = 0;
    public const uint Can29BitsFormat = 0x0CF00400;
    public const TPCANBaudrate CanBaudRate = TPCANBaudrate.PCAN_BAUD_250K;

    // Das: the device kinds and the unit types its constructor takes. DasUnit is the search's
    // UnitType.Das; the search reports no WCU type, so the two WCU values only need to differ.
    public const string Das = "DAS";
    public const string Wcu = "WCU";
    public const ushort DasUnit = 31;
    public const ushort WcuUnit = 33;
    public const ushort Wcu2Unit = 34;

    /// <summary>
    /// Texts of the retry prompts (Yes retries, No skips the parameter, Cancel stops the job).
    /// </summary>
    public static class Text
    {
      public const string COMMUNICATIONS_FAILURE_RETRY_QUESTION = "A parameter could not be retrieved. This indicates a cabling problem, an incorrect cross-over cable or that the wrong software is being used.\n\nRetry? No skips to the next parameter, Cancel quits retrieving.";
      public const string PARA_READ_RETRY_CONFIRM_CAPTION = "Parameter Retrieve Confirm";
      public const string COMMUNICATIONS_FAILURE_CONFIRM = "A parameter could not be sent. This indicates a cabling problem, an incorrect cross-over cable or that the wrong software is being used.\n\nRetry? No skips to the next parameter, Cancel quits loading.";
      public const string COMMUNICATIONS_FAILURE_CONFIRM_WITH_INDEX = "The parameters of channel {0} could not be sent.\n\nRetry? No skips to the next parameter, Cancel quits loading.";
      public const string COMMUNICATIONS_FAILURE_CONFIRM_WITH_ID = "The job setup of task {0}, slot {1} could not be sent.\n\nRetry? No skips to the next parameter, Cancel quits loading.";
      public const string COMMUNICATIONS_FAILURE_WITH_RETRY_CONFIRM = "The job setup of stages {0} and {1} could not be sent.\n\nRetry? No skips to the next parameter, Cancel quits loading.";
    }
  }
}
