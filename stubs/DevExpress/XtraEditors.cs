// Stand-in for DevExpress written for this project: only the members the program calls,
// built on System.Windows.Forms.
namespace DevExpress.XtraEditors
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using DevExpress.LookAndFeel;
    using DevExpress.Utils;
    using DevExpress.Utils.Menu;

    public class XtraForm : Form
    {
        public XtraForm()
        {
            this.Appearance = new AppearanceObject(this);
        }

        public AppearanceObject Appearance { get; private set; }

        public UserLookAndFeel LookAndFeel
        {
            get { return UserLookAndFeel.Default; }
        }
    }

    public class SimpleButton : Button
    {
        public SimpleButton()
        {
            this.Appearance = new AppearanceObject(this);
            this.TextImageRelation = TextImageRelation.ImageBeforeText;
        }

        public AppearanceObject Appearance { get; private set; }
    }

    public class ListBoxControl : ListBox, ISupportInitialize
    {
        public ListBoxControl()
        {
            this.Appearance = new AppearanceObject(this);
        }

        public AppearanceObject Appearance { get; private set; }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }

    /// <summary>
    /// Range settings of a ProgressBarControl; they are the bar's own Minimum and Maximum.
    /// </summary>
    public class ProgressBarProperties : ISupportInitialize
    {
        private readonly ProgressBar owner;

        internal ProgressBarProperties(ProgressBar owner)
        {
            this.owner = owner;
        }

        public int Minimum
        {
            get { return this.owner.Minimum; }
            set { this.owner.Minimum = value; }
        }

        public int Maximum
        {
            get { return this.owner.Maximum; }
            set { this.owner.Maximum = value; }
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }

    public class ProgressBarControl : ProgressBar
    {
        private object editValue;

        public ProgressBarControl()
        {
            this.Properties = new ProgressBarProperties(this);
        }

        public IDXMenuManager MenuManager { get; set; }

        public ProgressBarProperties Properties { get; private set; }

        /// <summary>
        /// The value shown, any number (int, short, ...); the bar shows it clamped to Minimum..Maximum.
        /// </summary>
        public object EditValue
        {
            get
            {
                return this.editValue;
            }

            set
            {
                this.editValue = value;
                int number = value == null ? this.Minimum : Convert.ToInt32(value);
                this.Value = Math.Max(this.Minimum, Math.Min(this.Maximum, number));
            }
        }
    }

    /// <summary>
    /// Message box. Shows a System.Windows.Forms.MessageBox on the calling thread, like the original.
    /// </summary>
    public static class XtraMessageBox
    {
        /// <summary>
        /// Test hook: when set, it is called with (text, caption, buttons) and its result is
        /// returned instead of showing a box. Null by default; the program never sets it.
        /// </summary>
        public static Func<string, string, MessageBoxButtons, DialogResult> Answer;

        public static DialogResult Show(UserLookAndFeel lookAndFeel, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Func<string, string, MessageBoxButtons, DialogResult> answer = Answer;
            if (answer != null)
            {
                return answer(text, caption, buttons);
            }

            return MessageBox.Show(text, caption, buttons, icon);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(null, text, caption, buttons, icon);
        }

        public static DialogResult Show(UserLookAndFeel lookAndFeel, string text)
        {
            return Show(lookAndFeel, text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(UserLookAndFeel lookAndFeel, string text, string caption)
        {
            return Show(lookAndFeel, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None);
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>
    /// Border of a status bar item. Default draws a sunken border; NoBorder draws none.
    /// </summary>
    public enum BorderStyles
    {
        Default,
        NoBorder
    }
}
