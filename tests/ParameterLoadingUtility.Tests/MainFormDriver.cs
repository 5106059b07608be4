using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ParameterLoadingUtility.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ParameterLoadingUtility.Tests
{
    /// <summary>
    /// Runs the program's main window on its own UI thread against the PCAN stand-in, whose
    /// memory file holds the given records, and answers its message boxes.
    /// </summary>
    internal sealed class MainFormDriver : IDisposable
    {
        /// <summary>
        /// One message loop for every window the tests open, as in the program.
        /// </summary>
        private static readonly Control UiThread = StartUiThread();

        private static Control StartUiThread()
        {
            Control marshal = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                marshal = new Control();
                marshal.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            return marshal;
        }

        public MainFormDriver(params string[] memoryRecords)
        {
            MemoryFile = Path.Combine(Path.GetTempPath(), "pcan-memory-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(MemoryFile, memoryRecords);
            Environment.SetEnvironmentVariable("PCAN_STANDIN_MEMORY", MemoryFile);
            XtraMessageBox.Answer = (text, caption, buttons) =>
            {
                lock (Messages)
                {
                    Messages.Add(text);
                }

                return buttons == MessageBoxButtons.OKCancel ? DialogResult.OK : buttons == MessageBoxButtons.YesNo ? DialogResult.No : buttons == MessageBoxButtons.RetryCancel ? DialogResult.Cancel : DialogResult.OK;
            };

            var shown = new ManualResetEventSlim();
            UiThread.Invoke(() =>
            {
                Form = new MainForm();
                Form.Shown += (s, e) => shown.Set();
                Form.Show();
            });
            Assert.True(shown.Wait(20000), "the main window did not open");
            WaitFor(() => Messages.Count > 0);
        }

        public string MemoryFile { get; }

        public MainForm Form { get; private set; }

        public List<string> Messages { get; } = new List<string>();

        public string LastMessage
        {
            get { lock (Messages) { return Messages.Last(); } }
        }

        public T Ui<T>(Func<T> work)
        {
            return (T)Form.Invoke(work);
        }

        public void Ui(Action work)
        {
            Form.Invoke(work);
        }

        /// <summary>The lines of the result window.</summary>
        public string[] Results
        {
            get { return Ui(() => Find<ListBoxControl>(Form).Single().Items.Cast<object>().Select(i => i.ToString()).ToArray()); }
        }

        public string StatusText
        {
            get { return Ui(() => string.Join(" | ", Find<StatusStrip>(Form).Single().Items.Cast<ToolStripItem>().Select(i => i.Text))); }
        }

        /// <summary>The menu or toolbar item reached by its captions, e.g. "PCAN USB", "Reset PCAN USB".</summary>
        public ToolStripItem Item(params string[] captions)
        {
            return Ui(() =>
            {
                IEnumerable<ToolStripItem> items = Find<ToolStrip>(Form).SelectMany(strip => strip.Items.Cast<ToolStripItem>());
                ToolStripItem item = null;
                foreach (var caption in captions)
                {
                    item = items.First(i => i.Text == caption);
                    items = (item as ToolStripDropDownItem)?.DropDownItems.Cast<ToolStripItem>();
                }

                return item;
            });
        }

        public void Click(params string[] captions)
        {
            var item = Item(captions);
            Ui(() => item.PerformClick());
        }

        public bool Enabled(params string[] captions)
        {
            var item = Item(captions);
            return Ui(() => item.Enabled);
        }

        public static IEnumerable<T> Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                {
                    yield return (T)child;
                }

                foreach (var inner in Find<T>(child))
                {
                    yield return inner;
                }
            }
        }

        public static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Ui(() => Form.Close());
            XtraMessageBox.Answer = null;
            File.Delete(MemoryFile);
        }
    }
}
