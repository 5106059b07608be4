/*
 * Shows the status of one controller output channel chosen by number. Retrieve asks the unit
 * synchronously on the UI thread. The result is read from the unit's StwOutputChannelStatus, so
 * the request must come before that read. On failure only a message is shown.
 */
#region

using System;
using System.Windows.Forms;
using ParameterLoadingUtility.Interfaces;

#endregion


namespace ParameterLoadingUtility.Forms
{
  /// <summary>
  /// Asks the controller for the status of one output channel and shows it.
  /// </summary>
  public class XtraFormStw3XlOutChannels : DevExpress.XtraEditors.XtraForm {
    private readonly IBrivilixUnit connectedFracUnit;
    /// <summary>
    /// Maximum 255, with the default minimum of 0 and no decimals, so the byte cast in
    /// ButtonRetrieve_Click always fits.
    /// </summary>
    private readonly NumericUpDown channelUpDown = new NumericUpDown { Left = 80, Top = 12, Width = 60, Maximum = 255 };
    private readonly Label statusLabel = new Label { Left = 12, Top = 48, Width = 300, Height = 80 };


    public XtraFormStw3XlOutChannels(IBrivilixUnit connectedFracUnit) {
      this.connectedFracUnit = connectedFracUnit;
      Text = "Output Channel Status";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      StartPosition = FormStartPosition.CenterParent;
      ClientSize = new System.Drawing.Size(330, 140);
      Controls.Add(new Label { Text = "Channel", Left = 12, Top = 15, Width = 60 });
      Controls.Add(channelUpDown);
      var retrieveButton = new DevExpress.XtraEditors.SimpleButton { Text = "Retrieve", Left = 160, Top = 10, Width = 80 };
      retrieveButton.Click += ButtonRetrieve_Click;
      Controls.Add(retrieveButton);
      Controls.Add(statusLabel);
    }


    private void ButtonRetrieve_Click(object sender, EventArgs e) {
      if (!connectedFracUnit.RequestStwOutChannelStatus((byte)channelUpDown.Value)) {
        statusLabel.Text = "Output channel status could not be retrieved.";
        return;
      }

      var status = connectedFracUnit.StwOutputChannelStatus;
      // The current is labelled as milliamperes, and the other three fields are printed as the
      // status object formats them.
      statusLabel.Text = string.Format("Channel: {0}\nState: {1}\nCurrent: {2} mA\nError: {3}", status.Channel, status.State, status.Current, status.Error);
    }
  }
}
