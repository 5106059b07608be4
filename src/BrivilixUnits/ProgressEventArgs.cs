using System;

namespace ParameterLoadingUtility.BrivilixUnits
{
  /// <summary>
  /// Progress of a transfer in hundredths of a percent (0 to 10000).
  /// </summary>
  public class ProgressEventArgs : EventArgs
  {
    public ProgressEventArgs(short percent)
    {
      Percentage = percent;
    }

    public short Percentage { get; private set; }
  }
}
