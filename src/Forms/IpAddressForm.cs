/*
 * Shows a connected unit's controller IP address as four dotted octet boxes, lets the user edit
 * it, and stores and optionally sends a changed value back to the unit. Reading and sending each
 * run on a worker thread that the UI thread waits on for up to five seconds, with mouse clicks
 * blocked by a message filter meanwhile. Each box's TextChanged handler checks its octet, caches
 * the byte and sets or clears one bit in octetsReady, and the Set button is enabled only while no
 * bit is set. The four bytes are packed high octet first into a uint, the same layout
 * RetrieveIpAddress unpacks.
 */
#region

using System;
using System.Windows.Forms;
using ParameterLoadingUtility.Interfaces;
using System.Threading;
using ParameterLoadingUtility.BrivilixUnits;

#endregion


namespace ParameterLoadingUtility.Forms
{
  public class IpAddressForm : DevExpress.XtraEditors.XtraForm {
    /// <summary>
    /// Every read, comparison and write of the address goes through this unit.
    /// </summary>
    private readonly IBrivilixUnit connectedFracUnit;


    public IpAddressForm(IBrivilixUnit connectedFracUnit = null) {
      this.connectedFracUnit = connectedFracUnit;
      InitializeComponent();
    }


    private void ButtonCancel_Click(object sender, EventArgs e) {
      DialogResult = DialogResult.Cancel;
      Close();
    }


    private void ButtonDefault_Click(object sender, EventArgs e) {
      octet1Textbox.Text = "192";
      octet2Textbox.Text = "168";
      octet3Textbox.Text = "11";
      octet4Textbox.Text = "99";
    }


    private void ButtonSetIPAddress_Click(object sender, EventArgs e) {
      Byte.TryParse(octet1Textbox.Text, out octet1);
      var success2 = Byte.TryParse(octet2Textbox.Text, out octet2);
      var success3 = Byte.TryParse(octet3Textbox.Text, out octet3);
      var success4 = Byte.TryParse(octet4Textbox.Text, out octet4);
      
      uint newIpAddr32 = octet1;
      newIpAddr32 = (newIpAddr32 << 8) + octet2;
      newIpAddr32 = (newIpAddr32 << 8) + octet3;
      newIpAddr32 = (newIpAddr32 << 8) + octet4;

      // An unchanged address sends nothing and leaves the form open.
      if (connectedFracUnit.ControllerIpAddress == newIpAddr32) {
        // There's no change in the value, so there's no need to sent anything.
        return;
      }

      // The value is stored on the unit before the prompt, so choosing Cancel keeps it stored but
      // unsent and the form stays open.
      connectedFracUnit.ControllerIpAddress = newIpAddr32;
      var answer = DevExpress.XtraEditors.XtraMessageBox.Show(DevExpress.LookAndFeel.UserLookAndFeel.Default,
                                                              "Your new IP address has been stored in the network parameters. Would you like to write the network parameters to the PC to program now?",
                                                              "Question",
                                                              MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
      if (answer == DialogResult.OK) {
        SendIpAddress();

        DialogResult = DialogResult.OK;
        Close();
      }
    }


    private void IPAddressForm_Load(object sender, EventArgs e) {
      RetrieveIpAddress();
      // Focus goes to the last octet after the load has filled the boxes.
      octet4Textbox.Select();
    }


    private void RetrieveIpAddrWork(object s) {
      // Runs on the worker thread; the UI thread reads transSuccessful only after Join returns.
      transSuccessful = connectedFracUnit.RequestStwIpAddress();
    }


    private void SendIpAddrWork(object s) {
      connectedFracUnit.SetStwIpAddress();
    }


    private void DisableMouseClicks() {
      // The null check keeps repeated calls from adding a second filter; EnableMouseClicks removes
      // it and clears the field.
      if (mouseFilter == null) {
        mouseFilter = new MouseClickMessageFilter();
        Application.AddMessageFilter(mouseFilter);
      }
    }


    private void EnableMouseClicks() {
      if (mouseFilter != null) {
        Application.RemoveMessageFilter(mouseFilter);
        mouseFilter = null;
      }
    }


    private void ButtonGetIPAddress_Click(object sender, EventArgs e) {
      RetrieveIpAddress();
    }


    private void SendIpAddress() {
      DisableMouseClicks();
      myWorkerThread = new Thread(SendIpAddrWork);
      myWorkerThread.Start();
      // Blocks the UI thread for at most five seconds; if the send has not finished by then,
      // clicks are re-enabled while the thread keeps running.
      myWorkerThread.Join(5000);
      EnableMouseClicks();
    }


    private void RetrieveIpAddress() {
      DisableMouseClicks();
      // Reset first so a failed or timed-out request shows dashes rather than a stale success.
      transSuccessful = false;
      myWorkerThread = new Thread(RetrieveIpAddrWork);
      myWorkerThread.Start();
      myWorkerThread.Join(5000);
      EnableMouseClicks();

      if (transSuccessful) {
        // Unpacks in reverse: 0xC0A80B63 & 0xFF is 99, >> 8 gives 11, >> 16 gives 168, >> 24 gives
        // 192. Invariant formatting keeps the digits parseable by the TextChanged checks.
        octet4Textbox.Text = (connectedFracUnit.ControllerIpAddress & 0xFF).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
        octet3Textbox.Text = ((connectedFracUnit.ControllerIpAddress >> 8) & 0xFF).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
        octet2Textbox.Text = ((connectedFracUnit.ControllerIpAddress >> 16) & 0xFF).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
        octet1Textbox.Text = ((connectedFracUnit.ControllerIpAddress >> 24) & 0xFF).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
      } else {
        // A dash fails Int32.TryParse, so every box flags itself and the Set button turns off
        // until valid numbers are entered.
        octet4Textbox.Text = "-";
        octet3Textbox.Text = "-";
        octet2Textbox.Text = "-";
        octet1Textbox.Text = "-";
      }
    }


    private void Octet1Textbox_TextChanged(object sender, EventArgs e) {
      int octet1Dec;
      // Accepts only integers from 0 to 255. For example, "256" or an empty box selects all the
      // text so typing replaces it, and sets this octet's bit.
      if (Int32.TryParse(octet1Textbox.Text, out octet1Dec) && octet1Dec <= 255 && octet1Dec >= 0) {
        octet1 = (byte)octet1Dec;
        octetsReady &= ~OctetOutOfRange.Octet1;
      } else {
        octet1Textbox.Select();
        octet1Textbox.SelectionStart = 0;
        octet1Textbox.SelectionLength = octet1Textbox.Text.Length;
        octetsReady |= OctetOutOfRange.Octet1;
      }
      SetupSetButton();
    }


    private void Octet2Textbox_TextChanged(object sender, EventArgs e) {
      int octet2Dec;
      // Same rule as the first octet; a valid value clears its bit and returns early, and anything
      // else falls through to flag it.
      if (Int32.TryParse(octet2Textbox.Text, out octet2Dec)) {
        if (octet2Dec <= 255 && octet2Dec >= 0) {
          octet2 = (byte)octet2Dec;
          octetsReady &= ~OctetOutOfRange.Octet2;
          SetupSetButton();
          return;
        }
      }
      octet2Textbox.Select();
      octet2Textbox.SelectionStart = 0;
      octet2Textbox.SelectionLength = octet2Textbox.Text.Length;
      octetsReady |= OctetOutOfRange.Octet2;
      SetupSetButton();
    }


    private void Octet3Textbox_TextChanged(object sender, EventArgs e) {
      int octet3Dec;
      // Same 0–255 check, written as a single condition with an else branch.
      if (Int32.TryParse(octet3Textbox.Text, out octet3Dec) && octet3Dec <= 255 && octet3Dec >= 0) {
        octet3 = (byte)octet3Dec;
        octetsReady &= ~OctetOutOfRange.Octet3;
      } else {
        octet3Textbox.Select();
        octet3Textbox.SelectionStart = 0;
        octet3Textbox.SelectionLength = octet3Textbox.Text.Length;
        octetsReady |= OctetOutOfRange.Octet3;
      }
      SetupSetButton();
    }


    private void Octet4Textbox_TextChanged(object sender, EventArgs e) {
      int octet4Dec;
      // Same check split across two ifs; a negative number or one above 255 reaches the flagging
      // code below.
      if (Int32.TryParse(octet4Textbox.Text, out octet4Dec) && octet4Dec <= 255) {
        if (octet4Dec >= 0) {
          octet4 = (byte)octet4Dec;
          octetsReady &= ~OctetOutOfRange.Octet4;
          SetupSetButton();
          return;
        }
      }
      octet4Textbox.Select();
      octet4Textbox.SelectionStart = 0;
      octet4Textbox.SelectionLength = octet4Textbox.Text.Length;
      octetsReady |= OctetOutOfRange.Octet4;
      SetupSetButton();
    }


    private void SetupSetButton() {
      // True only when all four out-of-range bits are clear.
      buttonSetIPAddress.Enabled = octetsReady == 0;
    }


    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Designer generated code

    /// <summary>
    ///   Required method for Designer support - do not modify
    ///   the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      var resources = new System.ComponentModel.ComponentResourceManager(typeof(IpAddressForm));
      buttonSetIPAddress = new DevExpress.XtraEditors.SimpleButton();
      label1 = new Label();
      octet1Textbox = new TextBox();
      octet4Textbox = new TextBox();
      octet3Textbox = new TextBox();
      octet2Textbox = new TextBox();
      buttonCancel = new DevExpress.XtraEditors.SimpleButton();
      groupBox1 = new GroupBox();
      buttonDefault = new DevExpress.XtraEditors.SimpleButton();
      buttonGetIPAddress = new DevExpress.XtraEditors.SimpleButton();
      groupBox1.SuspendLayout();
      SuspendLayout();
      // 
      // buttonSetIPAddress
      // 
      buttonSetIPAddress.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point,
                                                                   0);
      buttonSetIPAddress.Appearance.Options.UseFont = true;
      buttonSetIPAddress.Image = (System.Drawing.Image)resources.GetObject("buttonSetIPAddress.Image");
      buttonSetIPAddress.Location = new System.Drawing.Point(247, 85);
      buttonSetIPAddress.Name = "buttonSetIPAddress";
      buttonSetIPAddress.Size = new System.Drawing.Size(109, 39);
      buttonSetIPAddress.TabIndex = 10;
      buttonSetIPAddress.Text = "SET IP ADDR";
      buttonSetIPAddress.Click += ButtonSetIPAddress_Click;
      // 
      // label1
      // 
      label1.AutoSize = true;
      label1.Font = new System.Drawing.Font("Tahoma", 24F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
      label1.Location = new System.Drawing.Point(153, 10);
      label1.Name = "label1";
      label1.Size = new System.Drawing.Size(69, 37);
      label1.TabIndex = 0;
      label1.Text = ".";
      // 
      // octet1Textbox
      // 
      octet1Textbox.BackColor = System.Drawing.Color.Gainsboro;
      octet1Textbox.BorderStyle = BorderStyle.None;
      octet1Textbox.Font = new System.Drawing.Font("Tahoma", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
      octet1Textbox.ForeColor = System.Drawing.Color.Black;
      octet1Textbox.Location = new System.Drawing.Point(80, 15);
      octet1Textbox.MaxLength = 3;
      octet1Textbox.Name = "octet1Textbox";
      octet1Textbox.ReadOnly = true;
      octet1Textbox.Size = new System.Drawing.Size(74, 34);
      octet1Textbox.TabIndex = 0;
      octet1Textbox.TabStop = false;
      octet1Textbox.TextAlign = HorizontalAlignment.Center;
      octet1Textbox.TextChanged += Octet1Textbox_TextChanged;
      // 
      // octet4Textbox
      // 
      octet4Textbox.BorderStyle = BorderStyle.None;
      octet4Textbox.Font = new System.Drawing.Font("Tahoma", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
      octet4Textbox.ForeColor = System.Drawing.Color.FromArgb(0, 0, 192);
      octet4Textbox.Location = new System.Drawing.Point(306, 15);
      octet4Textbox.MaxLength = 3;
      octet4Textbox.Name = "octet4Textbox";
      octet4Textbox.Size = new System.Drawing.Size(74, 34);
      octet4Textbox.TabIndex = 3;
      octet4Textbox.TextAlign = HorizontalAlignment.Center;
      octet4Textbox.TextChanged += Octet4Textbox_TextChanged;
      // 
      // octet3Textbox
      // 
      octet3Textbox.BorderStyle = BorderStyle.None;
      octet3Textbox.Font = new System.Drawing.Font("Tahoma", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
      octet3Textbox.ForeColor = System.Drawing.Color.FromArgb(0, 0, 192);
      octet3Textbox.Location = new System.Drawing.Point(233, 15);
      octet3Textbox.MaxLength = 3;
      octet3Textbox.Name = "octet3Textbox";
      octet3Textbox.Size = new System.Drawing.Size(74, 34);
      octet3Textbox.TabIndex = 2;
      octet3Textbox.TextAlign = HorizontalAlignment.Center;
      octet3Textbox.TextChanged += Octet3Textbox_TextChanged;
      // 
      // octet2Textbox
      // 
      octet2Textbox.BackColor = System.Drawing.Color.Gainsboro;
      octet2Textbox.BorderStyle = BorderStyle.None;
      octet2Textbox.Font = new System.Drawing.Font("Tahoma", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
      octet2Textbox.ForeColor = System.Drawing.Color.Black;
      octet2Textbox.Location = new System.Drawing.Point(157, 15);
      octet2Textbox.MaxLength = 3;
      octet2Textbox.Name = "octet2Textbox";
      octet2Textbox.ReadOnly = true;
      octet2Textbox.Size = new System.Drawing.Size(74, 34);
      octet2Textbox.TabIndex = 1;
      octet2Textbox.TabStop = false;
      octet2Textbox.TextAlign = HorizontalAlignment.Center;
      octet2Textbox.TextChanged += Octet2Textbox_TextChanged;
      // 
      // buttonCancel
      // 
      buttonCancel.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point,
                                                             0);
      buttonCancel.Appearance.Options.UseFont = true;
      buttonCancel.DialogResult = DialogResult.Cancel;
      buttonCancel.Image = (System.Drawing.Image)resources.GetObject("buttonCancel.Image");
      buttonCancel.Location = new System.Drawing.Point(363, 85);
      buttonCancel.Name = "buttonCancel";
      buttonCancel.Size = new System.Drawing.Size(101, 39);
      buttonCancel.TabIndex = 11;
      buttonCancel.Text = "CANCEL";
      buttonCancel.Click += ButtonCancel_Click;
      // 
      // groupBox1
      // 
      groupBox1.Controls.Add(buttonDefault);
      groupBox1.Controls.Add(label1);
      groupBox1.Controls.Add(octet4Textbox);
      groupBox1.Controls.Add(octet3Textbox);
      groupBox1.Controls.Add(octet2Textbox);
      groupBox1.Controls.Add(octet1Textbox);
      groupBox1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
      groupBox1.Location = new System.Drawing.Point(9, 9);
      groupBox1.Name = "groupBox1";
      groupBox1.Size = new System.Drawing.Size(460, 64);
      groupBox1.TabIndex = 9;
      groupBox1.TabStop = false;
      groupBox1.Text = "New Controller IP Address";
      // 
      // buttonDefault
      // 
      buttonDefault.Appearance.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point,
                                                              0);
      buttonDefault.Appearance.Options.UseFont = true;
      buttonDefault.Location = new System.Drawing.Point(19, 17);
      buttonDefault.Name = "buttonDefault";
      buttonDefault.Size = new System.Drawing.Size(48, 29);
      buttonDefault.TabIndex = 4;
      buttonDefault.Text = "Default";
      buttonDefault.Click += ButtonDefault_Click;
      // 
      // buttonGetIPAddress
      // 
      buttonGetIPAddress.Appearance.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point,
                                                                   0);
      buttonGetIPAddress.Appearance.Options.UseFont = true;
      buttonGetIPAddress.Image = (System.Drawing.Image)resources.GetObject("buttonGetIPAddress.Image");
      buttonGetIPAddress.Location = new System.Drawing.Point(9, 85);
      buttonGetIPAddress.Name = "buttonGetIPAddress";
      buttonGetIPAddress.Size = new System.Drawing.Size(131, 39);
      buttonGetIPAddress.TabIndex = 12;
      buttonGetIPAddress.Text = "CHECK NETW";
      buttonGetIPAddress.Click += ButtonGetIPAddress_Click;
      // 
      // IpAddressForm
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = buttonCancel;
      ClientSize = new System.Drawing.Size(479, 132);
      Controls.Add(buttonGetIPAddress);
      Controls.Add(buttonCancel);
      Controls.Add(buttonSetIPAddress);
      Controls.Add(groupBox1);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "IpAddressForm";
      ShowIcon = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "PLC Network";
      Load += IPAddressForm_Load;
      groupBox1.ResumeLayout(false);
      groupBox1.PerformLayout();
      ResumeLayout(false);
    }

    #endregion

    private Thread myWorkerThread;
    /// <summary>
    /// Written by the worker thread and read by the UI thread after the join.
    /// </summary>
    private bool transSuccessful;
    private MouseClickMessageFilter mouseFilter;

    private byte octet1;
    private byte octet2;
    private byte octet3;
    private byte octet4;
    /// <summary>
    /// A set bit means that octet's box holds invalid text; it starts at 0, so the button is
    /// enabled until a handler first flags something.
    /// </summary>
    OctetOutOfRange octetsReady;

    private System.ComponentModel.IContainer components;
    private DevExpress.XtraEditors.SimpleButton buttonSetIPAddress;
    private Label label1;
    private TextBox octet1Textbox;
    private TextBox octet4Textbox;
    private TextBox octet3Textbox;
    private TextBox octet2Textbox;
    private DevExpress.XtraEditors.SimpleButton buttonCancel;
    private GroupBox groupBox1;
    private DevExpress.XtraEditors.SimpleButton buttonDefault;
    private DevExpress.XtraEditors.SimpleButton buttonGetIPAddress;

    #region Nested type: OctetOutOfRange

    /// <summary>
    /// One bit per octet box, so the four validity states fit in a single value that SetupSetButton
    /// tests against zero.
    /// </summary>
    [Flags]
    public enum OctetOutOfRange
    { 
      Octet1 = 0x01, Octet2 = 0x02, Octet3 = 0x04, Octet4 = 0x08}

    #endregion
  }
}
