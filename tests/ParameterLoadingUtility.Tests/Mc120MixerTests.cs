using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ParameterLoadingUtility.BrivilixUnits;
using ParameterLoadingUtility.Forms;
using Xunit;

namespace ParameterLoadingUtility.Tests
{
    public class Mc120MixerTests
    {
        /// <summary>A mixer controller: every packet Retrieve asks for, and the base requests' replies.</summary>
        private static List<string> Controller()
        {
            var records = new List<string> { "02 80 07 05: 3D" };
            Action<int, int, int, int, object[]> add = (pk, ch, el, addr, values) =>
                records.Add(string.Format("{0:X2} {1:X2} {2:X2} {3:X2}: ", pk, ch, el, addr) + BitConverter.ToString(Pack(values)).Replace("-", " "));
            add(0x00, 0, 0, 9, new object[] { Encoding.ASCII.GetBytes("MX1.4.2") });
            add(0x02, 0, 0, 9, new object[] { Encoding.ASCII.GetBytes("MX1.4.2") });
            add(0x01, 0, 0, 9, new object[] { (short)1, (short)2, (short)3, (short)4, (short)5, (short)6 });
            for (int ch = 0; ch < 40; ch++)
            {
                if (ch < 36) add(0x03, ch, 0, 9, new object[] { (byte)ch, (byte)2, ch + 0.5f, 1.25f, 0f, 0f, 100f + ch, -1f, 50f, 0f });
                if (ch < 16) add(0x08, ch, 0, 9, new object[] { (byte)ch, (byte)3, ch + 0.25f, 2.5f, 0f, 0f, 20f, 0f, 10f + ch, 0f });
                if (ch < 16) add(0x07, ch, 0, 9, new object[] { (byte)ch, (byte)4, 1000f + ch, 60f, 1f });
                add(0x04, ch, 0, 9, new object[] { (byte)(ch & 1), (ushort)(10 + ch) });
                if (ch < 32) add(0x05, ch, 0, 9, new object[] { (byte)0, (ushort)(20 + ch) });
                if (ch < 16) add(0x06, ch, 0, 9, new object[] { ch * 1.5f, 100f, 0f, 0.25f, 0f, 0f, 1.5f, 0.125f, 0.0625f });
                if (ch < 8) add(0x0E, ch, 0, 9, new object[] { (byte)ch, (byte)0, 8.5f + ch, 1.5f, 0.75f });
                if (ch < 8) add(0x0D, ch, 0, 9, new object[] { Encoding.Unicode.GetBytes("Chem " + (ch + 1)) });
                if (ch < 8 && ch % 2 == 0) add(0x0C, ch, 0, 9, new object[] { (short)0, Stage(ch), Stage(ch + 1) });
            }
            add(0x3F, 1, 0, 9, new object[] { (ushort)900, new byte[6] });
            add(0x11, 0, 0, 9, Enumerable.Range(1200, 8).Select(f => (object)(ushort)f).ToArray());
            add(0x3F, 2, 0, 9, new object[] { (short)350 });
            add(0x3F, 3, 0, 9, new object[] { 95.5f, 5.25f });
            add(0x30, 1, 0, 0, new object[] { 0x0A141E28u });
            add(0x30, 3, 0, 0, new object[] { 0x05000000u, new byte[12], 0x00030201u, new byte[44] });
            add(0x30, 4, 0, 0, new object[] { Encoding.ASCII.GetBytes("192.168.11.50"), new byte[35], Encoding.ASCII.GetBytes("192.168.11.51"), new byte[35] });
            add(0x31, 1, 0, 0, new object[] { Encoding.ASCII.GetBytes("#Version=STWAC00xE-2.7.1;Build 44#") });
            add(0x32, 2, 0, 0, Enumerable.Range(0, 10).SelectMany(t => new object[] { 0.5f + t, 2f + t, 1f + t, 100 + t, 0 }).ToArray());
            add(0x32, 3, 0, 0, Enumerable.Range(0, 10).SelectMany(s => new object[] { 0.1f, 0.9f, 0.5f, 1000 + s, s }).ToArray());
            add(0x32, 4, 0, 0, Enumerable.Range(0, 10).SelectMany(s => new object[] { 0.2f, 0.8f, 0.4f, 2000 + s, 0 }).ToArray());
            add(0x32, 5, 0, 0, new object[] { 123456u, 7u, 900u, 100u, 450.5f });
            add(0x33, 2, 0, 0, new object[] { (byte)2, (byte)1, (ushort)252, (byte)0 });
            for (int el = 0; el < 65; el += 13)
            {
                add(0x3F, 0, el, 9, Enumerable.Range(el, 13).SelectMany(i => new object[] { 1000u * (uint)i, (byte)(i % 7), (byte)0, (short)0 }).ToArray());
            }
            return records;
        }

        private static object[] Stage(int job)
        {
            return Enumerable.Range(1, 16).Select(j => (object)(j * 0.5f + job)).Concat(new object[] { 10f + job }).ToArray();
        }

        private static byte[] Pack(object[] values)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            foreach (var value in values)
            {
                if (value is object[]) writer.Write(Pack((object[])value));
                else if (value is byte[]) writer.Write((byte[])value);
                else if (value is byte) writer.Write((byte)value);
                else if (value is short) writer.Write((short)value);
                else if (value is ushort) writer.Write((ushort)value);
                else if (value is int) writer.Write((int)value);
                else if (value is uint) writer.Write((uint)value);
                else writer.Write((float)value);
            }

            return stream.ToArray();
        }

        private static T OnWorker<T>(Func<T> work)
        {
            var task = Task.Run(work);
            Assert.True(task.Wait(60000), "the unit did not finish");
            return task.Result;
        }

        private static string TempXml()
        {
            return Path.Combine(Path.GetTempPath(), "mixer-" + Guid.NewGuid().ToString("N") + ".xml");
        }

        /// <summary>Retrieve as the main window does it: request on a worker, then save to a file.</summary>
        private static string[] Retrieve(Mixer unit)
        {
            Assert.True(OnWorker(() => unit.Unit.RequestStwParameters(CancellationToken.None)));
            unit.Unit.XmlFileName = TempXml();
            unit.Unit.SaveParameterFile();
            var lines = File.ReadAllLines(unit.Unit.XmlFileName);
            File.Delete(unit.Unit.XmlFileName);
            return lines;
        }

        /// <summary>Load as the main window does it: read the file, check the type, send on a worker.</summary>
        private static bool Load(Mixer unit, string[] lines, CancellationToken token)
        {
            unit.Unit.XmlFileName = TempXml();
            File.WriteAllLines(unit.Unit.XmlFileName, lines);
            Assert.True(unit.Unit.ReadParameterFile());
            Assert.True(unit.Unit.UnitTypesMatch());
            return OnWorker(() => unit.Unit.SetStwParameters(token));
        }

        private sealed class Mixer
        {
            public Mixer(MainFormDriver driver)
            {
                Unit = Assert.IsType<Mc120Mixer>(driver.Form.State);
                Unit.AttachProgressbarHandler((s, e) => Progress.Add(e.Percentage));
            }

            public Mc120Mixer Unit { get; }

            /// <summary>The values reported to the progress bar (read on the UI thread).</summary>
            public List<short> Progress { get; } = new List<short>();
        }

        private static string Element(string[] lines, string start)
        {
            return lines.First(l => l.TrimStart().StartsWith(start)).Trim();
        }

        [Fact]
        public void SearchFindsTheMixerShowsItsFirmwareAndEnablesItsItems()
        {
            using (var driver = new MainFormDriver(Controller().ToArray()))
            {
                Assert.Equal("Brivilix BlenderChem controller found. Unit type: Mc120Mixer", driver.LastMessage);
                Assert.Contains("Controller 0.0.0.0: Major Version Number = MX1.4.2", driver.Results);
                Assert.StartsWith("Mc120Mixer", driver.StatusText);
                Assert.True(driver.Ui(() => MainFormDriver.Find<SimpleButton>(driver.Form).Single(b => b.Text == "Retrieve").Enabled));
                foreach (var item in new[] { "Controller IP Address", "HMI IP Address", "EB07 Version", "CAN Status", "Retrieve Output Channels" })
                {
                    Assert.True(driver.Enabled("Controller", item), item);
                }

                foreach (var item in new[] { "Run Profiling", "Task Switching Trace Recording", "Task Time Statistics", "5ms Slot Statistics", "5ms Task Miss Count" })
                {
                    Assert.True(driver.Enabled("Profiling", item), item);
                }
            }
        }

        [Fact]
        public void RetrieveSavesTheControllerAndLoadingThatFileIntoAnotherGivesItBack()
        {
            string[] first;
            using (var driver = new MainFormDriver(Controller().ToArray()))
            {
                var unit = new Mixer(driver);
                first = Retrieve(unit);
                driver.Ui(() => { });
                Assert.Equal(10000, unit.Progress.Max());
            }

            Assert.Equal("<Magician>MX1.4.2</Magician>", Element(first, "<Magician>"));
            Assert.Equal("<Name>Chem 8</Name>", first.Where(l => l.Contains("<Name>")).Last().Trim());
            Assert.Equal("<slot2>1.0000000000000000E+000</slot2>", Element(first, "<slot2>"));
            Assert.Equal("<paddleCmd>900</paddleCmd>", Element(first, "<paddleCmd>"));
            Assert.Equal("<HighLimit>95.5</HighLimit>", Element(first, "<HighLimit>95"));
            Assert.Equal(36, first.Count(l => l.Contains("<aininfo0")));

            // A controller holding zeros of the same lengths gets the file and gives it back.
            var zeroed = Controller().Select(r => r.Contains(" 09:") && !r.StartsWith("00 ") && !r.StartsWith("02 ") ? Regex.Replace(r, @"(?<=: .*)[0-9A-F]{2}", "00") : r);
            using (var driver = new MainFormDriver(zeroed.ToArray()))
            {
                var unit = new Mixer(driver);
                Assert.NotEqual(first.Skip(3), Retrieve(unit).Skip(3));
                driver.Ui(() => unit.Progress.Clear());
                Assert.True(Load(unit, first, CancellationToken.None));
                driver.Ui(() => { });
                Assert.Equal(10000, unit.Progress.Max());
                var second = Retrieve(unit);
                Func<string[], string[]> butDate = lines => lines.Where(l => !l.Contains("Generated on:")).ToArray();
                Assert.Equal(butDate(first), butDate(second));
            }
        }

        [Fact]
        public void LoadStopsAfterThePacketInProgressWhenCancelled()
        {
            using (var driver = new MainFormDriver(Controller().ToArray()))
            {
                var unit = new Mixer(driver);
                var edited = Retrieve(unit).Select(l => l.Replace(">350<", ">420<").Replace("\"kPa\">1<", "\"kPa\">9<")).ToArray();
                driver.Ui(() => unit.Progress.Clear());
                var thrown = Assert.Throws<AggregateException>(() => Load(unit, edited, new CancellationToken(true)));
                Assert.IsAssignableFrom<OperationCanceledException>(thrown.InnerException);
                driver.Ui(() => { });
                Assert.Empty(unit.Progress);
                var loaded = Retrieve(unit).Select(l => l.Trim()).ToArray();
                Assert.Contains("<suctionDischarge name=\"kPa\">9</suctionDischarge>", loaded);
                Assert.Contains("<mixPaddleSetpoint unit=\"RPM\">350</mixPaddleSetpoint>", loaded);
            }
        }

        [Fact]
        public void LoadRefusesAFileThatIsNotAMixerParameterFile()
        {
            using (var driver = new MainFormDriver(Controller().ToArray()))
            {
                var unit = new Mixer(driver).Unit;
                unit.XmlFileName = TempXml();
                File.WriteAllText(unit.XmlFileName, "not a parameter file");
                Assert.False(driver.Ui(() => unit.ReadParameterFile()));
                Assert.StartsWith("Data at the root level is invalid.", driver.LastMessage);

                File.WriteAllText(unit.XmlFileName, "<BlenderParameterFile><Controller><Type>11</Type></Controller></BlenderParameterFile>");
                Assert.True(unit.ReadParameterFile());
                Assert.False(unit.UnitTypesMatch());

                File.Delete(unit.XmlFileName);
            }
        }

        [Fact]
        public void AFileWithoutDisplayUnitsReadsAndSavesBackWithoutThem()
        {
            using (var driver = new MainFormDriver(Controller().ToArray()))
            {
                var unit = new Mixer(driver).Unit;
                unit.XmlFileName = TempXml();
                File.WriteAllText(unit.XmlFileName, "<BriviLixParameters><Controller><Type>61</Type></Controller><maxCtrlCmd /></BriviLixParameters>");
                Assert.True(unit.ReadParameterFile());
                Assert.True(unit.UnitTypesMatch());
                unit.SaveParameterFile();
                var saved = File.ReadAllText(unit.XmlFileName);
                File.Delete(unit.XmlFileName);
                Assert.DoesNotContain("<hmiDisplayUnits", saved);
                Assert.Contains("<paddleCmd>0</paddleCmd>", saved);
            }
        }

        [Fact]
        public void ControllerItemsShowWhatTheControllerHolds()
        {
            using (var driver = new MainFormDriver(Controller().ToArray()))
            {
                driver.Click("Controller", "HMI IP Address");
                driver.Click("Controller", "EB07 Version");
                driver.Click("Controller", "CAN Status");
                var results = driver.Results;
                Assert.Contains(" 192.168.11.50", results);
                Assert.Contains(" 192.168.11.51", results);
                Assert.Contains("EB07 Version: 2.7.1", results);
                Assert.Contains("  6", results);
                Assert.Contains("\t3", results);
                Assert.Contains("BrivilixUnit Total Frame Count: 22\t\tFrames with APDU Error  : ??", results);

                Assert.Equal("10.20.30.40", driver.Form.State.RequestStwIpAddress() ? driver.Form.State.IpAddressString : null);

                driver.Ui(() => driver.Form.BeginInvoke(new MethodInvoker(() => driver.Click("Controller", "Retrieve Output Channels"))));
                MainFormDriver.WaitFor(() => driver.Ui(() => Application.OpenForms.OfType<XtraFormStw3XlOutChannels>().Any(f => f.Visible)));
                var status = driver.Ui(() =>
                {
                    var form = Application.OpenForms.OfType<XtraFormStw3XlOutChannels>().Single();
                    MainFormDriver.Find<NumericUpDown>(form).Single().Value = 2;
                    MainFormDriver.Find<SimpleButton>(form).Single().PerformClick();
                    var text = MainFormDriver.Find<Label>(form).Last().Text;
                    form.Close();
                    return text;
                });
                Assert.Equal("Channel: 2\nState: 1\nCurrent: 252 mA\nError: 0", status);
            }
        }

        [Fact]
        public void ProfilingItemsShowWhatTheControllerHolds()
        {
            using (var driver = new MainFormDriver(Controller().ToArray()))
            {
                driver.Click("Profiling", "Run Profiling");
                driver.Click("Profiling", "Task Time Statistics");
                driver.Click("Profiling", "5ms Slot Statistics");
                driver.Click("Profiling", "5ms Task Miss Count");
                var results = driver.Results;
                Assert.Contains("Run Controller Software Profiling initial start successfully", results);
                Assert.Equal(10, results.Count(l => Regex.IsMatch(l, @"^ {30}\d .*\s10\d$")));
                Assert.Equal(20, results.Count(l => Regex.IsMatch(l, @"^\d+ .*\s[12]00\d$")));
                Assert.Contains(results, l => l.StartsWith("5ms Task #Miss:") && l.TrimEnd().EndsWith(" 7"));

                var unit = new Mixer(driver);
                Assert.True(OnWorker(() => unit.Unit.RequestTaskesSwitchingTrace(CancellationToken.None)));
                unit.Unit.XmlFileName = Path.GetTempFileName();
                unit.Unit.SaveTaskesSwitchingTraceFile();
                var trace = File.ReadAllLines(unit.Unit.XmlFileName);
                File.Delete(unit.Unit.XmlFileName);
                Assert.Equal(new[] { "TimeStamp,TaskID", "0,0", "2000,2" }, trace.Take(3));
                Assert.Equal("64000,1", trace[33]);
                Assert.Equal("0,0", trace[34]);
                driver.Ui(() => { });
                Assert.Equal(10000, unit.Progress.Max());
            }
        }

        [Fact]
        public void RetrieveTakesEmptyChemicalRepliesAndOverlongOnesButStopsOnAnEmptyChannel()
        {
            var records = Controller();
            records.AddRange(new[]
            {
                "0E 07 00 09:", "0D 07 00 09:", "0C 06 00 09:",
                "0D 00 00 09: " + BitConverter.ToString(Encoding.Unicode.GetBytes("Hydrochloric acid 3")).Replace("-", " "),
                "11 00 00 09: B0 04 B1 04 B2 04 B3 04 B4 04 B5 04 B6 04 B7 04 B8",
            });
            using (var driver = new MainFormDriver(records.ToArray()))
            {
                var unit = new Mixer(driver);
                var lines = Retrieve(unit);
                Assert.Equal(7, lines.Count(l => l.Contains("<chemicalsettinginfo0") && !l.Contains("</")));
                Assert.Equal("<Name>Hydrochloric acid</Name>", lines.First(l => l.Contains("<Name>")).Trim());
                Assert.Equal("<FlowRate>1206</FlowRate>", lines.Last(l => l.Contains("<FlowRate>")).Trim());
                Assert.Equal("<wetVolume unit=\"m3\">0.0000000000000000E+000</wetVolume>", lines.Last(l => l.Contains("<wetVolume")).Trim());
            }

            records.Add("03 05 00 09:");
            using (var driver = new MainFormDriver(records.ToArray()))
            {
                var unit = new Mixer(driver).Unit;
                driver.Messages.Clear();
                Assert.False(OnWorker(() => unit.RequestStwParameters(CancellationToken.None)));
                Assert.Equal(new[] { "Error requesting mixer analog in No. 6 settings." }, driver.Messages);
            }
        }
    }
}
