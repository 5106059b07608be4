/*
 * Runs a mixer unit against a scripted controller. Controller builds reply records for every
 * packet a retrieve asks for. The tests use those replies to search, retrieve a parameter file,
 * load that file into a second controller and read the Controller and Profiling menu outputs. Each
 * record is a header of four two-digit hex fields, a colon and payload bytes made by
 * MainFormDriver.Record from typed values. The driver runs Retrieve and Load and collects the
 * progress values they report. The tests compare saved file lines, result lines and messages with
 * values put into the records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ParameterLoadingUtility.BrivilixUnits;
using ParameterLoadingUtility.Forms;
using Xunit;
using static ParameterLoadingUtility.Tests.MainFormDriver;

namespace ParameterLoadingUtility.Tests
{
    public class Mc120MixerTests
    {
        /// <summary>A mixer controller: every packet Retrieve asks for, and the base requests' replies.</summary>
        private static List<string> Controller()
        {
            // The reply the search reads to choose the unit; with it the unit becomes Mc120Mixer,
            // as the first test asserts.
            var records = new List<string> { "02 80 07 05: 3D" };
            // Turns a packet, channel, element and address plus typed payload values into one
            // record string and appends it to records.
            Action<int, int, int, int, object[]> add = (pk, ch, el, addr, values) => records.Add(Record(pk, ch, el, addr, values));
            add(0x00, 0, 0, 9, new object[] { Encoding.ASCII.GetBytes("MX1.4.2") });
            add(0x02, 0, 0, 9, new object[] { Encoding.ASCII.GetBytes("MX1.4.2") });
            add(0x01, 0, 0, 9, new object[] { (short)1, (short)2, (short)3, (short)4, (short)5, (short)6 });
            // One loop serves every per-channel packet. Each packet's bound (36, 32, 16, 8 or all
            // 40) decides which channels get a reply, so those are the channel counts a retrieve
            // sees.
            for (int ch = 0; ch < 40; ch++)
            {
                // Values depend on ch, so every channel's saved values differ and a mix-up between
                // channels would show in the round-trip comparison.
                if (ch < 36) add(0x03, ch, 0, 9, new object[] { (byte)ch, (byte)2, ch + 0.5f, 1.25f, 0f, 0f, 100f + ch, -1f, 50f, 0f });
                if (ch < 16) add(0x08, ch, 0, 9, new object[] { (byte)ch, (byte)3, ch + 0.25f, 2.5f, 0f, 0f, 20f, 0f, 10f + ch, 0f });
                if (ch < 16) add(0x07, ch, 0, 9, new object[] { (byte)ch, (byte)4, 1000f + ch, 60f, 1f });
                add(0x04, ch, 0, 9, new object[] { (byte)(ch & 1), (ushort)(10 + ch) });
                if (ch < 32) add(0x05, ch, 0, 9, new object[] { (byte)0, (ushort)(20 + ch) });
                if (ch < 16) add(0x06, ch, 0, 9, new object[] { ch * 1.5f, 100f, 0f, 0.25f, 0f, 0f, 1.5f, 0.125f, 0.0625f });
                if (ch < 8) add(0x0E, ch, 0, 9, new object[] { (byte)ch, (byte)0, 8.5f + ch, 1.5f, 0.75f });
                // Names are UTF-16 bytes, "Chem 1" to "Chem 8" for channels 0 to 7.
                if (ch < 8) add(0x0D, ch, 0, 9, new object[] { Encoding.Unicode.GetBytes("Chem " + (ch + 1)) });
                // Only even channels 0, 2, 4 and 6 get this packet, each carrying two stage
                // arrays: Stage(ch) and Stage(ch + 1).
                if (ch < 8 && ch % 2 == 0) add(0x0C, ch, 0, 9, new object[] { (short)0, Stage(ch), Stage(ch + 1) });
            }
            add(0x3F, 1, 0, 9, new object[] { (ushort)900, new byte[6] });
            // Eight ushort values, 1200 to 1207.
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
            // el runs 0, 13, 26, 39, 52, giving five blocks of 13 entries for elements 0 to 64.
            // Entry i holds 1000 * i and i % 7 followed by zeros. For example, i = 64 gives 64000
            // and 1, which the profiling test expects as "64000,1".
            for (int el = 0; el < 65; el += 13)
            {
                add(0x3F, 0, el, 9, Enumerable.Range(el, 13).SelectMany(i => new object[] { 1000u * (uint)i, (byte)(i % 7), (byte)0, (short)0 }).ToArray());
            }
            return records;
        }

        private static object[] Stage(int job)
        {
            // Sixteen values j * 0.5 + job for j = 1..16, then 10 + job; for job 0 that is 0.5,
            // 1.0, … 8.0 and then 10.
            return Enumerable.Range(1, 16).Select(j => (object)(j * 0.5f + job)).Concat(new object[] { 10f + job }).ToArray();
        }

        private static string Element(string[] lines, string start)
        {
            // Returns the first line whose trimmed text starts with start, trimmed; First throws
            // when nothing matches, which fails the test.
            return lines.First(l => l.TrimStart().StartsWith(start)).Trim();
        }

        [Fact]
        public void SearchFindsTheMixerShowsItsFirmwareAndEnablesItsItems()
        {
            using (var driver = new MainFormDriver(Controller().ToArray()))
            {
                // State holds the unit object the search created.
                Assert.IsType<Mc120Mixer>(driver.Form.State);
                Assert.Equal("Brivilix BlenderChem controller found. Unit type: Mc120Mixer", driver.LastMessage);
                Assert.Contains("Controller 0.0.0.0: Major Version Number = MX1.4.2", driver.Results);
                Assert.StartsWith("Mc120Mixer", driver.StatusText);
                Assert.True(driver.Ui(() => Find<SimpleButton>(driver.Form).Single(b => b.Text == "Retrieve").Enabled));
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
            string first;
            using (var driver = new MainFormDriver(Controller().ToArray()))
            {
                var progress = driver.Progress();
                first = driver.Retrieve();
                // The highest progress value reported during the retrieve must be 10000.
                Assert.Equal(10000, progress.Max());
            }

            var lines = first.Split('\n');
            // These expected values are ones placed in the records, such as 900 in packet 0x3F
            // channel 1 and 95.5 in packet 0x3F channel 3.
            Assert.Equal("<Magician>MX1.4.2</Magician>", Element(lines, "<Magician>"));
            // The last Name is Chem 8, the channel 7 string ("Chem " + (7 + 1)).
            Assert.Equal("<Name>Chem 8</Name>", lines.Where(l => l.Contains("<Name>")).Last().Trim());
            Assert.Equal("<slot2>1.0000000000000000E+000</slot2>", Element(lines, "<slot2>"));
            Assert.Equal("<paddleCmd>900</paddleCmd>", Element(lines, "<paddleCmd>"));
            Assert.Equal("<HighLimit>95.5</HighLimit>", Element(lines, "<HighLimit>95"));
            // The count 36 matches the 36 channels that receive packet 0x03.
            Assert.Equal(36, lines.Count(l => l.Contains("<aininfo0")));

            // A controller holding zeros of the same lengths gets the file and gives it back.
            var zeroed = Controller().Select(r => r.Contains(" 09:") && !r.StartsWith("00 ") && !r.StartsWith("02 ") ? Regex.Replace(r, @"(?<=: .*)[0-9A-F]{2}", "00") : r);
            using (var driver = new MainFormDriver(zeroed.ToArray()))
            {
                // The zeroed controller first retrieves a different file, so the later equality
                // shows that the load changed it; the first three lines are left out of this
                // comparison.
                Assert.NotEqual(lines.Skip(3), driver.Retrieve().Split('\n').Skip(3));
                var progress = driver.Progress();
                // Loads the first controller's file into the zeroed one, with no cancellation.
                Assert.True(driver.Load(first, CancellationToken.None));
                Assert.True(driver.Form.State.UnitTypesMatch());
                Assert.Equal(10000, progress.Max());
                // After the load, a retrieve gives back the first file, compared through Undated.
                Assert.Equal(Undated(first), Undated(driver.Retrieve()));
            }
        }

        [Fact]
        public void LoadStopsAfterThePacketInProgressWhenCancelled()
        {
            using (var driver = new MainFormDriver(Controller().ToArray()))
            {
                // The edit changes two values: 350 becomes 420 and the kPa value 1 becomes 9.
                var edited = driver.Retrieve().Replace(">350<", ">420<").Replace("\"kPa\">1<", "\"kPa\">9<");
                var progress = driver.Progress();
                // The token is already cancelled, so the load throws. The assertions below show
                // the suctionDischarge value still reached the controller, mixPaddleSetpoint kept
                // 350, and no progress was reported.
                Assert.ThrowsAny<OperationCanceledException>(() => driver.Load(edited, new CancellationToken(true)));
                Assert.True(driver.Form.State.UnitTypesMatch());
                Assert.Empty(progress);
                var loaded = driver.Retrieve().Split('\n').Select(l => l.Trim()).ToArray();
                Assert.Contains("<suctionDischarge name=\"kPa\">9</suctionDischarge>", loaded);
                Assert.Contains("<mixPaddleSetpoint unit=\"RPM\">350</mixPaddleSetpoint>", loaded);
            }
        }

        [Fact]
        public void LoadRefusesAFileThatIsNotAMixerParameterFile()
        {
            using (var driver = new MainFormDriver(Controller().ToArray()))
            {
                var unit = driver.Form.State;
                // The unit reads from XmlFileName, pointed here at a file of plain text.
                unit.XmlFileName = driver.TempFile("not a parameter file");
                Assert.False(driver.Ui(() => unit.ReadParameterFile()));
                // The XML parse error is reported as a message and ReadParameterFile returns false
                // instead of throwing.
                Assert.StartsWith("Data at the root level is invalid.", driver.LastMessage);

                File.WriteAllText(unit.XmlFileName, "<BlenderParameterFile><Controller><Type>11</Type></Controller></BlenderParameterFile>");
                // A well-formed file with another root and Type 11 reads successfully, but the
                // type check refuses it; reading and matching are separate steps.
                Assert.True(unit.ReadParameterFile());
                Assert.False(unit.UnitTypesMatch());
            }
        }

        [Fact]
        public void AFileWithoutDisplayUnitsReadsAndSavesBackWithoutThem()
        {
            using (var driver = new MainFormDriver(Controller().ToArray()))
            {
                var unit = driver.Form.State;
                // A file with only Type 61 and an empty maxCtrlCmd; Type 61 matches this mixer, as
                // asserted below.
                unit.XmlFileName = driver.TempFile("<BriviLixParameters><Controller><Type>61</Type></Controller><maxCtrlCmd /></BriviLixParameters>");
                Assert.True(unit.ReadParameterFile());
                Assert.True(unit.UnitTypesMatch());
                unit.SaveParameterFile();
                var saved = File.ReadAllText(unit.XmlFileName);
                // Saving keeps hmiDisplayUnits absent, while paddleCmd is written as 0 because the
                // file gave no value for it.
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
                // IP addresses are printed with a leading space.
                Assert.Contains(" 192.168.11.50", results);
                Assert.Contains(" 192.168.11.51", results);
                Assert.Contains("EB07 Version: 2.7.1", results);
                Assert.Contains("  6", results);
                Assert.Contains("\t3", results);
                Assert.Contains("BrivilixUnit Total Frame Count: 22\t\tFrames with APDU Error  : ??", results);

                // IpAddressString holds the address only after RequestStwIpAddress succeeds; it is
                // built from packet 0x30 channel 1's uint.
                Assert.Equal("10.20.30.40", driver.Form.State.RequestStwIpAddress() ? driver.Form.State.IpAddressString : null);

                var form = driver.OpenFromMenu<XtraFormStw3XlOutChannels>("Controller", "Retrieve Output Channels");
                var status = driver.Ui(() =>
                {
                    // Channel 2 is answered by packet 0x33 channel 2, whose values 2, 1, 252 and 0
                    // appear in the label as channel, state, current and error.
                    Find<NumericUpDown>(form).Single().Value = 2;
                    Find<SimpleButton>(form).Single().PerformClick();
                    var text = Find<Label>(form).Last().Text;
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
                // Ten task lines begin with 30 spaces and a digit and end with 100 + t from packet
                // 0x32 channel 2; t = 3 ends with 103.
                Assert.Equal(10, results.Count(l => Regex.IsMatch(l, @"^ {30}\d .*\s10\d$")));
                // Twenty slot lines end with 1000 + s or 2000 + s from packet 0x32 channels 3 and
                // 4.
                Assert.Equal(20, results.Count(l => Regex.IsMatch(l, @"^\d+ .*\s[12]00\d$")));
                // The miss count must end in 7, the value sent in packet 0x32 channel 5.
                Assert.Contains(results, l => l.StartsWith("5ms Task #Miss:") && l.TrimEnd().EndsWith(" 7"));

                var progress = driver.Progress();
                var trace = driver.RetrieveTrace();
                // The trace is CSV with a header line. trace[33] is element 64 (64000 and 64 % 7 =
                // 1), and trace[34] starts again at "0,0".
                Assert.Equal(new[] { "TimeStamp,TaskID", "0,0", "2000,2" }, trace.Take(3));
                Assert.Equal("64000,1", trace[33]);
                Assert.Equal("0,0", trace[34]);
                Assert.Equal(10000, progress.Max());
            }
        }

        [Fact]
        public void RetrieveTakesEmptyChemicalRepliesAndOverlongOnesButStopsOnAnEmptyChannel()
        {
            var records = Controller();
            // Later records replace earlier ones for the same packet and channel, as the
            // assertions show. These add empty replies for chemical channel 7 and stage channel 6,
            // an overlong name for channel 0, and a flow reply ending in an odd byte.
            records.AddRange(new[]
            {
                "0E 07 00 09:", "0D 07 00 09:", "0C 06 00 09:",
                "0D 00 00 09: " + BitConverter.ToString(Encoding.Unicode.GetBytes("Hydrochloric acid 3")).Replace("-", " "),
                "11 00 00 09: B0 04 B1 04 B2 04 B3 04 B4 04 B5 04 B6 04 B7 04 B8",
            });
            using (var driver = new MainFormDriver(records.ToArray()))
            {
                var lines = driver.Retrieve().Split('\n');
                // Channel 7's empty reply drops its settings element, leaving seven of eight, and
                // the retrieve still succeeds.
                Assert.Equal(7, lines.Count(l => l.Contains("<chemicalsettinginfo0") && !l.Contains("</")));
                // The overlong name is shortened; the saved name stops before " 3".
                Assert.Equal("<Name>Hydrochloric acid</Name>", lines.First(l => l.Contains("<Name>")).Trim());
                Assert.Equal("<FlowRate>1206</FlowRate>", lines.Last(l => l.Contains("<FlowRate>")).Trim());
                // The empty stage reply for channel 6 leaves the last wetVolume at zero.
                Assert.Equal("<wetVolume unit=\"m3\">0.0000000000000000E+000</wetVolume>", lines.Last(l => l.Contains("<wetVolume")).Trim());
            }

            // An empty reply for analog-in channel 5 is the case that does stop the retrieve.
            records.Add("03 05 00 09:");
            using (var driver = new MainFormDriver(records.ToArray()))
            {
                driver.Messages.Clear();
                // OnWorker runs the request away from the UI thread, and it returns false. The one
                // message numbers the channel from 1, so channel 5 appears as No. 6.
                Assert.False(driver.OnWorker(() => driver.Form.State.RequestStwParameters(CancellationToken.None)));
                Assert.Equal(new[] { "Error requesting mixer analog in No. 6 settings." }, driver.Messages);
            }
        }
    }
}
