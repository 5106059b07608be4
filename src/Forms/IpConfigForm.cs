/*
 * Reads and writes a controller's IP settings through the IBrivilixUnit given to the constructor.
 * On opening, and on CHECK NETW, RetrieveIpConfig asks the unit for its configuration on a worker
 * thread and shows each address in dotted form, or "-" when the request did not succeed in time.
 * Default only fills the boxes locally. SET IP CONFIG parses the three boxes into 32-bit values
 * and stores them in the unit's UnitIpConfig before calling SetStwIpConfig, since that send takes
 * no arguments. It then closes the dialog with OK. Every unit call blocks the UI thread for at
 * most five seconds.
 */
#region

using System;
using System.Threading;
using System.Windows.Forms;
using ParameterLoadingUtility.Communications;
using ParameterLoadingUtility.Interfaces;

#endregion


namespace ParameterLoadingUtility.Forms
{
  /// <summary>
  /// Edits the controller's IP configuration: host address, subnet mask, gateway and DHCP.
  /// </summary>
  public class IpConfigForm : DevExpress.XtraEditors.XtraForm {
    private readonly IBrivilixUnit connectedFracUnit;
    private readonly TextBox hostTextbox = new TextBox();
    private readonly TextBox subnetTextbox = new TextBox();
    private readonly TextBox gatewayTextbox = new TextBox();
    private readonly CheckBox dhcpCheckbox = new CheckBox { Text = "Use DHCP" };
    /// <summary>
    /// Written by the worker thread and read on the UI thread after the join; it is reset to false
    /// before each request, so a timed-out request reads as a failure.
    /// </summary>
    private bool transSuccessful;


    public IpConfigForm(IBrivilixUnit connectedFracUnit) {
      this.connectedFracUnit = connectedFracUnit;
      Text = "Controller IP Configuration";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      ClientSize = new System.Drawing.Size(330, 200);
      var top = 12;
      // Each row is 30 pixels lower than the last, so the boxes sit at tops 12, 42 and 72 and the
      // checkbox at 102.
      foreach (var pair in new[] { Tuple.Create("Host address", hostTextbox), Tuple.Create("Subnet mask", subnetTextbox), Tuple.Create("Gateway", gatewayTextbox) }) {
        Controls.Add(new Label { Text = pair.Item1, Left = 12, Top = top + 3, Width = 100 });
        pair.Item2.SetBounds(120, top, 190, 20);
        Controls.Add(pair.Item2);
        top += 30;
      }
      dhcpCheckbox.SetBounds(120, top, 190, 20);
      Controls.Add(dhcpCheckbox);
      // The buttons' left edges step by 78 pixels, each 74 pixels wide, all at top 160.
      AddButton("CHECK NETW", 12, (s, e) => RetrieveIpConfig());
      AddButton("Default", 90, ButtonDefault_Click);
      AddButton("SET IP CONFIG", 168, ButtonSet_Click);
      // As CancelButton it also responds to Escape, and its Cancel DialogResult becomes the
      // dialog's result.
      CancelButton = AddButton("CANCEL", 246, (s, e) => Close());
      ((Button)CancelButton).DialogResult = DialogResult.Cancel;
      Load += (s, e) => RetrieveIpConfig();
    }


    private Button AddButton(string text, int left, EventHandler click) {
      var button = new DevExpress.XtraEditors.SimpleButton { Text = text, Left = left, Top = 160, Width = 74 };
      button.Click += click;
      Controls.Add(button);
      return button;
    }


    private void ButtonDefault_Click(object sender, EventArgs e) {
      hostTextbox.Text = "192.168.11.99";
      subnetTextbox.Text = "255.255.255.0";
      gatewayTextbox.Text = "192.168.11.1";
      dhcpCheckbox.Checked = false;
    }


    private void ButtonSet_Click(object sender, EventArgs e) {
      uint host, subnet, gateway;
      // Each box must parse, and the check stops at the first failure, so nothing is sent unless
      // all three are valid.
      if (!TryParseIp(hostTextbox.Text, out host) || !TryParseIp(subnetTextbox.Text, out subnet) || !TryParseIp(gatewayTextbox.Text, out gateway)) {
        DevExpress.XtraEditors.XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default, "Each address needs four numbers from 0 to 255.",
                                                   "Invalid IP address", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      // UseDhcp is stored as a byte, 1 when checked and 0 otherwise.
      connectedFracUnit.UnitIpConfig = new StwIpConfig { HostIpAddr = host, SubnetMask = subnet, GatewayIpAddr = gateway, UseDhcp = (byte)(dhcpCheckbox.Checked ? 1 : 0) };
      RunOnWorker(connectedFracUnit.SetStwIpConfig);
      // RunOnWorker reports nothing back, so the dialog closes with OK whatever the outcome of the
      // send.
      DialogResult = DialogResult.OK;
      Close();
    }


    private void RetrieveIpConfig() {
      transSuccessful = false;
      // If the worker has not finished within the wait, transSuccessful is still false and the
      // boxes show "-". The worker thread itself keeps running.
      RunOnWorker(() => transSuccessful = connectedFracUnit.RequestStwIpConfig());
      var config = connectedFracUnit.UnitIpConfig;
      hostTextbox.Text = transSuccessful ? ToDotted(config.HostIpAddr) : "-";
      subnetTextbox.Text = transSuccessful ? ToDotted(config.SubnetMask) : "-";
      gatewayTextbox.Text = transSuccessful ? ToDotted(config.GatewayIpAddr) : "-";
      // The DHCP box is ticked only when the request succeeded and the unit reports a nonzero
      // flag.
      dhcpCheckbox.Checked = transSuccessful && config.UseDhcp != 0;
    }


    private static void RunOnWorker(Action work) {
      var worker = new Thread(() => work());
      worker.Start();
      // Join waits up to 5000 ms and its result, whether the thread finished, is ignored by this
      // method.
      worker.Join(5000);
    }


    private static string ToDotted(uint address) {
      // The high byte comes first. Example: 0xC0A80B63 gives 192.168.11.99.
      return string.Format("{0}.{1}.{2}.{3}", address >> 24, (address >> 16) & 0xFF, (address >> 8) & 0xFF, address & 0xFF);
    }


    private static bool TryParseIp(string text, out uint address) {
      address = 0;
      var octets = text.Split('.');
      if (octets.Length != 4) {
        return false;
      }
      foreach (var octet in octets) {
        byte value;
        if (!Byte.TryParse(octet, out value)) {
          return false;
        }
        // Shifting before each add leaves the first octet in the top 8 bits after all four passes.
        address = (address << 8) + value;
      }
      return true;
    }
  }
}
