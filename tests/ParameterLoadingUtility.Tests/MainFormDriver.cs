using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ParameterLoadingUtility.Communications;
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

        /// <summary>The temporary files to delete on disposal.</summary>
        private readonly List<string> files = new List<string>();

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

                return buttons == MessageBoxButtons.OKCancel ? DialogResult.OK : buttons == MessageBoxButtons.YesNo ? DialogResult.No : buttons == MessageBoxButtons.RetryCancel ? DialogResult.Cancel :
                       buttons == MessageBoxButtons.AbortRetryIgnore ? DialogResult.Abort : DialogResult.OK;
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

            // The first search's thread still clears the receive buffer after its message; a job
            // starts once it has ended.
            var search = (Thread)typeof(MainForm).GetField("workerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
            Assert.True(search == null || search.Join(20000), "the search did not end");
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

        /// <summary>Clicks a menu item that opens a modal dialog, and returns the dialog once it shows.</summary>
        public T OpenFromMenu<T>(params string[] captions) where T : Form
        {
            Ui(() => Form.BeginInvoke(new MethodInvoker(() => Click(captions))));
            WaitFor(() => Ui(() => Application.OpenForms.OfType<T>().Any(f => f.Visible)));
            return Ui(() => Application.OpenForms.OfType<T>().First(f => f.Visible));
        }

        /// <summary>The percentages the unit reports to the progress bar from now on (added on the UI thread).</summary>
        public List<short> Progress()
        {
            var progress = new List<short>();
            Form.State.AttachProgressbarHandler((s, e) => progress.Add(e.Percentage));
            return progress;
        }

        /// <summary>
        /// Runs a unit's job on a worker thread, as the main window does, then lets the UI thread
        /// take the progress the job posted.
        /// </summary>
        public T OnWorker<T>(Func<T> work)
        {
            var task = Task.Run(work);
            try
            {
                Assert.True(Task.WhenAny(task, Task.Delay(60000)).Result == task, "the unit did not finish");
                return task.GetAwaiter().GetResult();
            }
            finally
            {
                // The progress the job posted runs before this marker, posted after it.
                var taken = new ManualResetEventSlim();
                Form.uiContext.Post(state => taken.Set(), null);
                Assert.True(taken.Wait(20000), "the UI thread did not take the progress");
            }
        }

        /// <summary>Load as the main window runs it, from the given file text.</summary>
        public bool Load(string xml, CancellationToken token)
        {
            var unit = Form.State;
            unit.XmlFileName = TempFile(xml);
            Assert.True(unit.ReadParameterFile());
            return OnWorker(() => unit.SetStwParameters(token));
        }

        /// <summary>Retrieve as the main window runs it; the saved file's text comes back.</summary>
        public string Retrieve()
        {
            var unit = Form.State;
            Assert.True(OnWorker(() => unit.RequestStwParameters(CancellationToken.None)), string.Join(" | ", Messages));
            unit.XmlFileName = TempFile();
            unit.SaveParameterFile();
            return File.ReadAllText(unit.XmlFileName);
        }

        /// <summary>The task switching trace as the main window records and saves it; its lines come back.</summary>
        public string[] RetrieveTrace()
        {
            var unit = Form.State;
            Assert.True(OnWorker(() => unit.RequestTaskesSwitchingTrace(CancellationToken.None)));
            unit.XmlFileName = TempFile();
            unit.SaveTaskesSwitchingTraceFile();
            return File.ReadAllLines(unit.XmlFileName);
        }

        /// <summary>A file holding the text, deleted when the driver is disposed.</summary>
        public string TempFile(string text = "")
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            files.Add(path);
            return path;
        }

        /// <summary>A saved parameter file without its date comment.</summary>
        public static string Undated(string xml)
        {
            return Regex.Replace(xml, "<!--Generated by:.*?-->", string.Empty);
        }

        /// <summary>
        /// The values as the controller holds them: numbers little-endian, strings in UTF-8, bytes
        /// and lists of values as they are, structs marshalled.
        /// </summary>
        public static byte[] Bytes(params object[] values)
        {
            return values.SelectMany(value => value switch
            {
                byte b => new[] { b },
                sbyte b => new[] { unchecked((byte)b) },
                short n => BitConverter.GetBytes(n),
                ushort n => BitConverter.GetBytes(n),
                int n => BitConverter.GetBytes(n),
                uint n => BitConverter.GetBytes(n),
                float n => BitConverter.GetBytes(n),
                string text => Encoding.UTF8.GetBytes(text),
                IEnumerable<byte> bytes => bytes,
                object[] inner => Bytes(inner),
                _ => Marshalled(value)
            }).ToArray();
        }

        private static byte[] Marshalled(object value)
        {
            var buffer = new byte[Marshal.SizeOf(value)];
            SscpManager.GetBytes(value, buffer);
            return buffer;
        }

        /// <summary>The values' bytes in hex, e.g. "00 00 F0 40".</summary>
        public static string Hex(params object[] values)
        {
            return BitConverter.ToString(Bytes(values)).Replace('-', ' ');
        }

        /// <summary>A memory record of the PCAN stand-in: "pk ch el addr: payload", in hex.</summary>
        public static string Record(int pk, int ch, int el, int addr, params object[] values)
        {
            return string.Format("{0:X2} {1:X2} {2:X2} {3:X2}: {4}", pk, ch, el, addr, Hex(values));
        }

        /// <summary>What the PCAN stand-in holds under the key, read by a query.</summary>
        public static byte[] Stored(int pk, int ch, int el = 0, int addr = 0)
        {
            Assert.True(SscpManager.Instance.SendSscpQuery((byte)pk, (byte)ch, (byte)el, (byte)addr));
            var buffer = new byte[ControllerSscpSww.RXDBLEN];
            SscpManager.Instance.GetQueryReplyPacket(out _, out _, out _, out _, buffer, out byte len);
            return buffer.Take(len).ToArray();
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
            files.ForEach(File.Delete);
        }
    }
}
