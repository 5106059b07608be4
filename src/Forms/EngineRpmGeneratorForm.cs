/*
 * Lets the user send a simulated engine speed over CAN at a set rate from one reused dialog. The
 * static CanMan setter must be called before the form loads, because Load initializes the adapter
 * through that manager and each timer tick sends through it. Start enables the timer, and every
 * tick rebuilds one extended frame from the current engineRpm, sends it and shows the result on
 * the LED. Update checks both text boxes and only then replaces the values the next tick will use.
 * A close by the user hides the form instead of closing it, and every close stops the timer.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;
using Peak.Can.Basic;
using ParameterLoadingUtility.Communications;
using ParameterLoadingUtility.Properties;

namespace ParameterLoadingUtility.Forms
{
    public class EngineRpmGeneratorForm : XtraForm
    {
        /// <summary>
        /// Created on first use of Instance. It stays valid after the user closes the dialog,
        /// because FormClosing cancels that close and hides the form.
        /// </summary>
        private static EngineRpmGeneratorForm instance;
        // CAN manager.
        private static CanManager myCanManager;

        // Engine RPM and timing interval.
        private short engineRpm;
        private short timeInteval;

        private System.ComponentModel.IContainer components;
        private SimpleButton buttonStart;
        private SimpleButton buttonStop;
        private TextBox textBoxTime;
        private Label label1;
        private Label label2;
        private GroupBox groupBox1;
        private TextBox textBoxRpm;
        private Label label4;
        private Label label3;
        private SimpleButton buttonUpdate;
        private NationalInstruments.UI.WindowsForms.Led ledStatus;
        private GroupBox groupBox2;
        private Timer timer1;
        private SimpleButton buttonCancel;

        private EngineRpmGeneratorForm()
        {
            InitializeComponent();
            engineRpm = Constants.DefaultEngineRpm;
            timeInteval = Constants.DefaultTestFrameRateMs;
            //make sure we can also read back in the decimal notation.
            textBoxTime.Text = timeInteval.ToString(CultureInfo.InvariantCulture);
            textBoxRpm.Text = engineRpm.ToString(CultureInfo.InvariantCulture);
        }

        // Singleton pattern.
        public static EngineRpmGeneratorForm Instance
        {
            get { return instance ?? (instance = new EngineRpmGeneratorForm()); }
        }

        // Sets the CAN manager instance.
        public static CanManager CanMan
        {
            set { myCanManager = value; }
        }

        /// <summary>
        /// The first tick fires after the designer interval of 100 ms, and only that tick applies
        /// timeInteval. So the first frame goes out one interval after Start, not at once.
        /// </summary>
        private void ButtonStart_Click(object sender, EventArgs e)
        {
            timer1.Enabled = true;
        }

        private void ButtonStop_Click(object sender, EventArgs e)
        {
            StopSimulating();
        }

        private void StopSimulating()
        {
            timer1.Enabled = false;
            ledStatus.Value = false;
        }

        /// <summary>
        /// The two boxes are parsed separately, so a bad frame rate does not stop a valid engine
        /// speed from being applied. Non-numeric text, or a number outside the short range, makes
        /// Convert.ToInt16 throw; the catch shows the format message and restores the last accepted
        /// value.
        /// </summary>
        private void ButtonUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                short value = Convert.ToInt16(textBoxTime.Text);

                // The check is strict, so a value equal to TestFrameRateMsMin is rejected.
                if (value > Constants.TestFrameRateMsMin)
                {
                    timeInteval = value;
                }
                else
                {
                    DialogResult result = XtraMessageBox.Show(UserLookAndFeel.Default, Resources.msgErrorPreviewTimeRange);
                    textBoxTime.Text = timeInteval.ToString(CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                XtraMessageBox.Show(UserLookAndFeel.Default, Resources.msgErrorWrongInputFormat);
                textBoxTime.Text = timeInteval.ToString(CultureInfo.InvariantCulture);
            }
            
            try
            {
                short value = Convert.ToInt16(textBoxRpm.Text);
                // Accepts FifthGearMinRpm itself but rejects VehicleRevLimitStart and anything
                // above it.
                if ((value >= Constants.FifthGearMinRpm) && (value < Constants.VehicleRevLimitStart))
                {
                    engineRpm = value;
                }
                else
                {
                    XtraMessageBox.Show(UserLookAndFeel.Default, Resources.msgErrorEngineRpmRange);
                    textBoxRpm.Text = engineRpm.ToString(CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                XtraMessageBox.Show(UserLookAndFeel.Default, Resources.msgErrorWrongInputFormat);
                textBoxRpm.Text = engineRpm.ToString(CultureInfo.InvariantCulture);
            }
        }

        private void EngineRpmGeneratorForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only user closes are cancelled, which keeps the single instance for reuse; other
            // close reasons let the form close.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }

            // Runs for every close reason, so the timer stops whether the form is hidden or really
            // closing.
            StopSimulating();
        }

        private void Timer1_Tick(object sender, EventArgs e)
        {
            // Apply the current timer interval.
            timer1.Interval = timeInteval;
            
            int engineRpmDifference = Constants.SinceLastReading*engineRpm;
            
            var canMessage = new TPCANMsg
                                 {
                                     DATA = new byte[Constants.CanMaxLength],
                                     MSGTYPE = TPCANMessageType.PCAN_MESSAGE_EXTENDED,
                                     ID = Constants.Can29BitsFormat
                                 };
            // The fill runs before bytes 1 and 2 are written, so those two bytes hold the engine
            // value. The other entries keep the fill value or the zero of the new array.
            for (int i = 0; i < Constants.CanMaxLength; i += Constants.Increment)
                canMessage.DATA[i] = Constants.Data; // set message content to zeros.
            // The value is split by Constants.OneByte: the remainder goes to byte 1 and the
            // quotient to byte 2.
            canMessage.DATA[1] = (byte) (engineRpmDifference%Constants.OneByte);
            canMessage.DATA[2] = (byte) (engineRpmDifference/Constants.OneByte);
            canMessage.LEN = Constants.CanMaxLength;

            // The LED follows each send, so a failed send turns it off until a later tick
            // succeeds.
            ledStatus.Value = myCanManager.SendPacket(ref canMessage);
        }

        private void EngineRpmGeneratorForm_Load(object sender, EventArgs e)
        {
            Icon = Resources.Icon3;

            // Init CAN adapter.
            TPCANStatus result = myCanManager.InitializePcan((TPCANBaudrate) Constants.CanBaudRate);
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing as a user close, so this button hides the dialog and stops
            // sending.
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EngineRpmGeneratorForm));
            buttonStart = new SimpleButton();
            buttonStop = new SimpleButton();
            textBoxTime = new TextBox();
            label1 = new Label();
            label2 = new Label();
            groupBox1 = new GroupBox();
            buttonUpdate = new SimpleButton();
            textBoxRpm = new TextBox();
            label4 = new Label();
            label3 = new Label();
            ledStatus = new NationalInstruments.UI.WindowsForms.Led();
            groupBox2 = new GroupBox();
            timer1 = new Timer(components);
            buttonCancel = new SimpleButton();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(ledStatus)).BeginInit();
            groupBox2.SuspendLayout();
            SuspendLayout();
            // 
            // buttonStart
            // 
            buttonStart.Appearance.Font = new Font("", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            buttonStart.Appearance.Options.UseFont = true;
            buttonStart.Image = ((Image)(resources.GetObject("buttonStart.Image")));
            buttonStart.Location = new Point(80, 30);
            buttonStart.Name = "buttonStart";
            buttonStart.Size = new Size(85, 30);
            buttonStart.TabIndex = 1;
            buttonStart.Text = "Start";
            buttonStart.Click += new EventHandler(ButtonStart_Click);
            // 
            // buttonStop
            // 
            buttonStop.Appearance.Font = new Font("", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            buttonStop.Appearance.Options.UseFont = true;
            buttonStop.Image = ((Image)(resources.GetObject("buttonStop.Image")));
            buttonStop.Location = new Point(175, 30);
            buttonStop.Name = "buttonStop";
            buttonStop.Size = new Size(85, 30);
            buttonStop.TabIndex = 2;
            buttonStop.Text = "Stop";
            buttonStop.Click += new EventHandler(ButtonStop_Click);
            // 
            // textBoxTime
            // 
            textBoxTime.BorderStyle = BorderStyle.FixedSingle;
            textBoxTime.Font = new Font("", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            textBoxTime.Location = new Point(150, 26);
            textBoxTime.Name = "textBoxTime";
            textBoxTime.Size = new Size(60, 23);
            textBoxTime.TabIndex = 0;
            textBoxTime.TextAlign = HorizontalAlignment.Right;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label1.Location = new Point(10, 29);
            label1.Name = "label1";
            label1.Size = new Size(0, 16);
            label1.TabIndex = 1;
            label1.Text = "Frame rate";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label2.Location = new Point(216, 29);
            label2.Name = "label2";
            label2.Size = new Size(0, 16);
            label2.TabIndex = 2;
            label2.Text = "ms";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(buttonUpdate);
            groupBox1.Controls.Add(textBoxRpm);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(textBoxTime);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(label1);
            groupBox1.Font = new Font("", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            groupBox1.Location = new Point(12, 12);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(276, 125);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "Settings";
            // 
            // buttonUpdate
            // 
            buttonUpdate.Appearance.Font = new Font("", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            buttonUpdate.Appearance.Options.UseFont = true;
            buttonUpdate.Image = ((Image)(resources.GetObject("buttonUpdate.Image")));
            buttonUpdate.Location = new Point(150, 86);
            buttonUpdate.Name = "buttonUpdate";
            buttonUpdate.Size = new Size(110, 30);
            buttonUpdate.TabIndex = 6;
            buttonUpdate.Text = "Update";
            buttonUpdate.Click += new EventHandler(ButtonUpdate_Click);
            // 
            // textBoxRpm
            // 
            textBoxRpm.BorderStyle = BorderStyle.FixedSingle;
            textBoxRpm.Font = new Font("", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            textBoxRpm.Location = new Point(150, 56);
            textBoxRpm.Name = "textBoxRpm";
            textBoxRpm.Size = new Size(60, 23);
            textBoxRpm.TabIndex = 3;
            textBoxRpm.TextAlign = HorizontalAlignment.Right;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Font = new Font("", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label4.Location = new Point(216, 59);
            label4.Name = "label4";
            label4.Size = new Size(0, 16);
            label4.TabIndex = 5;
            label4.Text = "rpm";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Font = new Font("", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label3.Location = new Point(10, 59);
            label3.Name = "label3";
            label3.Size = new Size(0, 16);
            label3.TabIndex = 4;
            label3.Text = "Engine speed";
            // 
            // ledStatus
            // 
            ledStatus.LedStyle = NationalInstruments.UI.LedStyle.Round3D;
            ledStatus.Location = new Point(20, 22);
            ledStatus.Name = "ledStatus";
            ledStatus.Size = new Size(45, 45);
            ledStatus.TabIndex = 0;
            ledStatus.TabStop = false;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(ledStatus);
            groupBox2.Controls.Add(buttonStart);
            groupBox2.Controls.Add(buttonStop);
            groupBox2.Font = new Font("", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            groupBox2.Location = new Point(12, 143);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(276, 80);
            groupBox2.TabIndex = 1;
            groupBox2.TabStop = false;
            groupBox2.Text = "Sending";
            // 
            // timer1
            // 
            timer1.Interval = 100;
            timer1.Tick += new EventHandler(Timer1_Tick);
            // 
            // buttonCancel
            // 
            buttonCancel.Appearance.Font = new Font("", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            buttonCancel.Appearance.Options.UseFont = true;
            buttonCancel.Image = ((Image)(resources.GetObject("buttonCancel.Image")));
            buttonCancel.Location = new Point(188, 232);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(100, 30);
            buttonCancel.TabIndex = 2;
            buttonCancel.Text = "Close";
            buttonCancel.Click += new EventHandler(ButtonCancel_Click);
            // 
            // EngineRpmGeneratorForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(300, 274);
            Controls.Add(buttonCancel);
            Controls.Add(groupBox2);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "EngineRpmGeneratorForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Engine RPM Generator";
            FormClosing += new FormClosingEventHandler(EngineRpmGeneratorForm_FormClosing);
            Load += new EventHandler(EngineRpmGeneratorForm_Load);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(ledStatus)).EndInit();
            groupBox2.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
