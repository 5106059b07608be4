/*
 * Reads a saved task switching trace and draws it on a white panel as a step line of task id
 * against time. LoadFile checks the header, then parses each later non-blank line into a
 * (timestamp, task id) pair. It replaces the shown trace only when the whole file parses, so a bad
 * file leaves the previous chart in place. Chart_Paint rescales to the panel's current size on
 * every paint, and a resize forces a repaint. LoadXmlFiledir is both the dialog's start folder and
 * the folder of the last file loaded.
 */
namespace ParameterLoadingUtility.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    using DevExpress.LookAndFeel;
    using DevExpress.XtraEditors;

    /// <summary>
    /// Draws a saved task switching trace ("TimeStamp,TaskID" lines) as the task id over time.
    /// </summary>
    public class ChartFormTaskSwitching : XtraForm
    {
        private readonly Panel chart = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
        /// <summary>
        /// Starts empty so nothing is drawn before a file is loaded; LoadFile swaps in a whole new
        /// list rather than changing this one.
        /// </summary>
        private List<Tuple<long, int>> trace = new List<Tuple<long, int>>();

        public ChartFormTaskSwitching()
        {
            this.Text = "Task Switching Chart";
            this.ClientSize = new Size(800, 400);
            this.StartPosition = FormStartPosition.CenterParent;
            var openButton = new SimpleButton { Text = "Open...", Dock = DockStyle.Top };
            openButton.Click += this.ButtonOpen_Click;
            this.chart.Paint += this.Chart_Paint;
            // Both scales depend on the panel size, so a resize must repaint everything, not just
            // the newly exposed area.
            this.chart.Resize += (s, e) => this.chart.Invalidate();
            // The Fill panel is added before the Top-docked button so that WinForms docking gives
            // the button its strip first and the panel only the rest, instead of lying under the
            // button.
            this.Controls.Add(this.chart);
            this.Controls.Add(openButton);
        }

        /// <summary>
        /// The folder the file dialog starts in; after a file is opened, that file's folder.
        /// </summary>
        public string LoadXmlFiledir { get; set; }

        private void ButtonOpen_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "DAT files (*.dat)|*.dat|BIN files (*.bin)|*.bin|All files (*.*)|*.*", InitialDirectory = this.LoadXmlFiledir })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this.LoadFile(dialog.FileName);
                }
            }
        }

        public void LoadFile(string fileName)
        {
            // Points go into a local list, so a failure on any line leaves the current trace
            // untouched.
            var points = new List<Tuple<long, int>>();
            try
            {
                var lines = File.ReadAllLines(fileName);
                // The header comparison is exact and case-sensitive after trimming, and an empty
                // file fails the same way as a wrong header.
                if (lines.Length == 0 || lines[0].Trim() != "TimeStamp,TaskID")
                {
                    throw new FormatException("the first line is not \"TimeStamp,TaskID\"");
                }

                // Skip(1) drops the header; blank or whitespace-only lines are ignored rather than
                // treated as errors.
                foreach (var line in lines.Skip(1).Where(l => l.Trim().Length > 0))
                {
                    var fields = line.Split(',');
                    // Example: "1200,3" becomes (1200, 3), and "1200, 3" parses too because
                    // Integer number style allows surrounding spaces. A line with no comma throws
                    // IndexOutOfRangeException at fields[1], and fields after the second are
                    // ignored.
                    points.Add(Tuple.Create(long.Parse(fields[0], CultureInfo.InvariantCulture), int.Parse(fields[1], CultureInfo.InvariantCulture)));
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is IOException || ex is IndexOutOfRangeException || ex is OverflowException)
            {
                // Only the four filtered exception types end up here; any other exception, such as
                // UnauthorizedAccessException, propagates to the caller.
                XtraMessageBox.Show(UserLookAndFeel.Default, "Not a task switching trace file: " + ex.Message, "Task Switching Chart", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Set only after a successful parse, so a failed open keeps the previous start folder.
            this.LoadXmlFiledir = Path.GetDirectoryName(fileName);
            this.trace = points;
            this.chart.Invalidate();
        }

        private void Chart_Paint(object sender, PaintEventArgs e)
        {
            // With a single point the axes and labels are still drawn, but the segment loop does
            // not run.
            if (this.trace.Count == 0)
            {
                return;
            }

            const int Margin = 30;
            long firstTime = this.trace.Min(p => p.Item1);
            // Math.Max keeps both divisors at least 1, so a trace whose timestamps are all equal,
            // or whose ids are all 0, gives no division by zero.
            double timeSpan = Math.Max(1, this.trace.Max(p => p.Item1) - firstTime);
            int maxTask = Math.Max(1, this.trace.Max(p => p.Item2));
            // Example: on an 800 by 400 panel with times 1000 to 2000 and a highest task of 4,
            // xScale = 740 / 1000 = 0.74 and yScale = 340 / 4 = 85. The point (1500, 2) then lands
            // at x = 30 + 500 * 0.74 = 400 and y = 400 - 30 - 170 = 200.
            double xScale = (this.chart.Width - 2 * Margin) / timeSpan;
            double yScale = (this.chart.Height - 2 * Margin) / (double)maxTask;
            // Y is subtracted from the bottom margin because screen y grows downward, so higher
            // task ids appear higher on the chart.
            Func<Tuple<long, int>, PointF> toPoint = p => new PointF((float)(Margin + (p.Item1 - firstTime) * xScale), (float)(this.chart.Height - Margin - p.Item2 * yScale));

            e.Graphics.DrawLine(Pens.Gray, Margin, this.chart.Height - Margin, this.chart.Width - Margin, this.chart.Height - Margin);
            e.Graphics.DrawLine(Pens.Gray, Margin, Margin, Margin, this.chart.Height - Margin);
            for (int task = 0; task <= maxTask; task++)
            {
                // One label per integer id from 0 to maxTask, placed at x = 2; the -7 offset lifts
                // the text so it sits roughly level with its grid height.
                e.Graphics.DrawString(task.ToString(CultureInfo.InvariantCulture), this.Font, Brushes.Gray, 2, (float)(this.chart.Height - Margin - task * yScale) - 7);
            }

            for (int i = 1; i < this.trace.Count; i++)
            {
                PointF from = toPoint(this.trace[i - 1]);
                PointF to = toPoint(this.trace[i]);
                // Each step first runs flat at the previous task's height up to the new time, then
                // goes vertical to the new task, showing the task as unchanged between switches.
                // Points are joined in file order, not sorted by time.
                e.Graphics.DrawLine(Pens.Blue, from.X, from.Y, to.X, from.Y);
                e.Graphics.DrawLine(Pens.Blue, to.X, from.Y, to.X, to.Y);
            }
        }
    }
}
