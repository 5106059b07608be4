// Stand-in for the NationalInstruments Measurement Studio LED control, written for this project:
// only the members the program uses, drawn with System.Windows.Forms as a lamp that is on or off.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NationalInstruments.UI
{
    public enum LedStyle
    {
        Round3D
    }
}

namespace NationalInstruments.UI.WindowsForms
{
    public class Led : Control, ISupportInitialize
    {
        private bool value;

        public bool Value
        {
            get { return this.value; }
            set
            {
                this.value = value;
                this.Invalidate();
            }
        }

        public LedStyle LedStyle { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (var brush = new SolidBrush(this.value ? Color.Lime : Color.DarkGreen))
            {
                e.Graphics.FillEllipse(brush, 2, 2, this.Width - 5, this.Height - 5);
            }
        }
    }
}
