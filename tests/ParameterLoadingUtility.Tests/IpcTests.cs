/*
 * Drives the main window through MainFormDriver against a simulated controller whose memory is a
 * list of text records, one per readable or writable item. Each test builds the window on such a
 * record list, uses menus, Search, Load and Retrieve as a user would, then checks messages,
 * enabled items and the bytes written back through Stored. Memory assembles a full controller for
 * one unit type, while the load tests start from just the search reply so that everything Stored
 * returns was written by the load itself. Hex turns stored bytes into spaced hex for comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ParameterLoadingUtility.Communications;
using ParameterLoadingUtility.Forms;
using Xunit;
using static ParameterLoadingUtility.Tests.MainFormDriver;

namespace ParameterLoadingUtility.Tests
{
    /// <summary>
    /// The Ipc family (unit types 1 to 5) as the main window creates it, on the PCAN stand-in.
    /// </summary>
    public class IpcTests
    {
        /// <summary>
        /// Columns are the unit type, the name in the found message, and the expected enabled state
        /// of the IP, HMI, EB07, CAN and trace items, in the order of the array built below.
        /// </summary>
        [Theory]
        [InlineData(1, "IpcDevice", false, false, false, true, false)]
        [InlineData(2, "IpcDeviceEncrypted", true, true, true, true, true)]
        [InlineData(3, "IpcElectric", false, true, true, false, false)]
        [InlineData(4, "IpcUnicode", true, true, false, false, false)]
        [InlineData(5, "IpcUnicodeEncrypted", true, true, true, true, true)]
        public void SearchFindsTheUnitWithTheItemsItsSwitchesEnable(int type, string name, bool ip, bool hmi, bool eb07, bool can, bool trace)
        {
            // Building the driver on Memory(type) runs the search, so the found message and status
            // text are already set when the asserts run.
            using (var driver = new MainFormDriver(Memory(type)))
            {
                Assert.Equal("Brivilix " + name + " controller found.", driver.LastMessage);
                // The status bar text starts with the UnitType enum name for the type number, for
                // example 3 gives the name of UnitType value 3.
                Assert.StartsWith(((UnitType)type).ToString(), driver.StatusText);
                Assert.Contains("Controller 0.0.0.0: Major Version Number = 5.2.1", driver.Results);
                // The sixth expected value is always true: the parameters group box is enabled for
                // every type.
                Assert.Equal(new[] { ip, hmi, eb07, can, trace, true }, new[]
                {
                    driver.Enabled("Controller", "Controller IP Address"), driver.Enabled("Controller", "HMI IP Address"),
                    driver.Enabled("Controller", "EB07 Version"), driver.Enabled("Controller", "CAN Status"),
                    driver.Enabled("Profiling", "Task Switching Trace Recording"), driver.Ui(() => driver.Form.Controls.Find("groupBoxParameters", true).Single().Enabled)
                });
                // Run Profiling stays disabled for every unit type.
                Assert.False(driver.Enabled("Profiling", "Run Profiling"));
            }
        }

        /// <summary>
        /// Columns are the type, the expected UnitTypesMatch result, the type-specific XML, then
        /// the key, channel and element whose stored bytes must equal the payload.
        /// </summary>
        [Theory]
        [InlineData(1, true, "<pumpid>PUMP-09</pumpid><pumpcontrolparams><numberofplungers>5</numberofplungers></pumpcontrolparams><pids><pid8><kp>2.5</kp></pid8></pids>", 0x1F, 7, 0, "00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 20 40 00 00 00 00 00 00 00 00")]
        [InlineData(3, true, "<pumpid>PUMP-09</pumpid><EFlow2><Stroke>7.5</Stroke></EFlow2><AlarmAndShutdownLimits><ID20><Shutdown_Limit>7.5</Shutdown_Limit></ID20></AlarmAndShutdownLimits>", 0x1E, 19, 1, "00 00 F0 40 00 00 00 00")]
        [InlineData(4, true, "<PumpId>Q9-é</PumpId><pumpcontrolparams/>", 0x20, 0, 0, "51 00 39 00 2D 00 E9 00 00")]
        [InlineData(5, false, "<PumpID>Q9-é</PumpID><pumpcontrolparams/>", 0x20, 0, 0, "51 00 39 00 2D 00 E9 00 00")]
        public void LoadSendsTheFileAndEndsWithTheEepromSave(int type, bool typesMatch, string own, int pk, int ch, int el, string payload)
        {
            // Memory holds only the search reply, so every record checked afterwards was written
            // by this load.
            using (var driver = new MainFormDriver("02 80 07 05: 0" + type))
            {
                // Progress is captured before the load so that its last reported value can be
                // checked afterwards.
                var progress = driver.Progress();

                Assert.True(driver.Load("<ipcparameters><pumpAddress>9</pumpAddress><pumpidutf8>Pumpe-ö</pumpidutf8><opttriphabled>5</opttriphabled>" +
                                        "<tripshutdownlimits><trip16>7.5</trip16></tripshutdownlimits>" + own + "</ipcparameters>", CancellationToken.None));

                // For type 5 the file spells its pump id element PumpID, and the data expects
                // UnitTypesMatch to be false for it.
                Assert.Equal(typesMatch, driver.Form.State.UnitTypesMatch());
                // Worked case for type 4: "Q9-é" in UTF-16 little-endian is 51 00 39 00 2D 00 E9
                // 00, followed by one zero byte.
                Assert.Equal(payload, Hex(Stored(pk, ch, el)));
                // The shared trip limit 7.5 is written as the little-endian float 00 00 F0 40 at
                // key 0x13, element 15, for every type.
                Assert.Equal("00 00 F0 40", Hex(Stored(0x13, 15)));
                // The UTF-8 pump id "Pumpe-ö" is written with ö as C3 B6 and a trailing zero byte.
                Assert.Equal("50 75 6D 70 65 2D C3 B6 00", Hex(Stored(0x21, 0)));
                // Exactly one write goes to key 0x22 channel 1; this is the save that ends the
                // load.
                Assert.Single(Stored(0x22, 1));
                // Progress is scaled so that a finished load reports 10000.
                Assert.Equal(10000, progress.Last());
            }
        }

        /// <summary>
        /// A token that is already cancelled shows how far the load gets before it checks for
        /// cancellation.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void CancelStopsTheLoadPartWayBeforeTheEepromSave(int type)
        {
            using (var driver = new MainFormDriver("02 80 07 05: 0" + type))
            {
                Assert.ThrowsAny<OperationCanceledException>(() => driver.Load("<ipcparameters><pumpAddress>9</pumpAddress><pumpid>PUMP-09</pumpid></ipcparameters>", new CancellationToken(true)));

                // The pump address 9 is still written as a little-endian int before the
                // cancellation stops the load.
                Assert.Equal("09 00 00 00", Hex(Stored(0x12, 0)));
                // Neither the pump id nor the save at 0x22 is written once the load has been
                // cancelled.
                Assert.Empty(Stored(0x20, 0));
                Assert.Empty(Stored(0x22, 1));
            }
        }

        /// <summary>
        /// Checks that a cancelled load leaves nothing behind that a later load would send.
        /// </summary>
        [Fact]
        public void LoadSendsTheSafetyStartAndNoUtf8PumpIdOfAnEarlierFile()
        {
            using (var driver = new MainFormDriver("02 80 07 05: 01"))
            {
                Assert.ThrowsAny<OperationCanceledException>(() => driver.Load("<ipcparameters><pumpidutf8>Pumpe-ö</pumpidutf8></ipcparameters>", new CancellationToken(true)));

                // The second file carries only the safety start setting and must succeed.
                Assert.True(driver.Load("<ipcparameters><safetystartconfig><safetystartenabled>1</safetystartenabled></safetystartconfig></ipcparameters>", CancellationToken.None));

                Assert.Equal(1, Stored(0x1D, 0)[0]);
                // The UTF-8 pump id from the cancelled file must not be sent by the second load.
                Assert.Empty(Stored(0x21, 0));
            }
        }

        /// <summary>
        /// Columns are the type, a fragment the retrieved file must contain, the pump id held in
        /// Memory and the id that replaces it.
        /// </summary>
        [Theory]
        [InlineData(1, "<pumpid>PUMP-07</pumpid>", "PUMP-07", "PUMP-09")]
        [InlineData(3, "<Stroke>8.00</Stroke>", "PUMP-07", "PUMP-09")]
        [InlineData(4, "<PumpId>P7-ü</PumpId>", "P7-ü", "Q9-é")]
        [InlineData(5, "<PumpID>P7-ü</PumpID>", "P7-ü", "Q9-é")]
        public void RetrieveSavesAFileThatLoadAndRetrieveGiveBack(int type, string saved, string pumpId, string newPumpId)
        {
            using (var driver = new MainFormDriver(Memory(type)))
            {
                var progress = driver.Progress();
                var first = driver.Retrieve();
                Assert.Contains(saved, first);
                Assert.Equal(10000, progress.Last());

                // The IpcElectric file also gets two limits edited.
                var edited = first.Replace(pumpId, newPumpId).Replace("<Shutdown_Limit>102.00<", "<Shutdown_Limit>7.50<").Replace("<Alarm_Limit>121.00<", "<Alarm_Limit>2.50<");
                // Only the type 3 file holds these limits. Memory sets shutdown 100+i and alarm
                // 90+i, so channel 2 gives 102 and channel 31 gives 121, and for other types the
                // replacements change nothing.
                Assert.Equal(type == 3, edited.Contains("<Shutdown_Limit>7.50<") && edited.Contains("<Alarm_Limit>2.50<"));
                Assert.True(driver.Load(edited, CancellationToken.None));
                var loaded = driver.Form.State;
                // Search must build a new state object, so the second retrieve reads the
                // controller again instead of returning what was loaded.
                driver.Click("Search");

                Assert.NotSame(loaded, driver.Form.State);
                // Undated is applied to both files so that only the parameter content is compared.
                Assert.Equal(Undated(edited), Undated(driver.Retrieve()));
            }
        }

        [Fact]
        public void RetrieveFailsWhenTheControllerHasNoPumpControlParameters()
        {
            // Removing the records whose text starts with 1B leaves the controller with no answer
            // to that request.
            using (var driver = new MainFormDriver(Memory(1).Where(r => !r.StartsWith("1B")).ToArray()))
            {
                // The request runs on the worker thread and must return false without throwing.
                Assert.False(driver.OnWorker(() => driver.Form.State.RequestStwParameters(CancellationToken.None)));
                Assert.Equal("Timeout requesting PCP from device.", driver.LastMessage);
            }
        }

        [Fact]
        public void LoadRefusesAFileOfAnotherKindOrAValueOutOfRange()
        {
            using (var driver = new MainFormDriver("02 80 07 05: 01"))
            {
                var unit = driver.Form.State;
                // Comma-separated text is not XML, so the parse fails and the message reports the
                // root level.
                unit.XmlFileName = driver.TempFile("TimeStamp,TaskID\r\n1000,0\r\n");
                Assert.False(unit.ReadParameterFile());
                Assert.Contains("root level", driver.LastMessage);

                // A pump address of 300 is rejected by the range check with a "too large" message.
                unit.XmlFileName = driver.TempFile("<ipcparameters><pumpAddress>300</pumpAddress></ipcparameters>");
                Assert.False(unit.ReadParameterFile());
                Assert.Contains("too large", driver.LastMessage);
            }
        }

        [Fact]
        public void ControllerItemsShowAndSetWhatTheControllerHolds()
        {
            using (var driver = new MainFormDriver(Memory(2)))
            {
                driver.Click("Controller", "HMI IP Address");
                // The two HMI addresses are written into the results as two lines that each start
                // with a space.
                Assert.Equal(new[] { " 192.168.11.20", " 192.168.11.21" }, driver.Results.Where(l => l.StartsWith(" 192")));
                driver.Click("Controller", "EB07 Version");
                Assert.Contains("EB07 Version: 2.1", driver.Results);
                driver.Click("Controller", "CAN Status");
                Assert.Contains("BrivilixUnit Total Frame Count: 22\t\tFrames with APDU Error  : ??", driver.Results);

                var form = driver.OpenFromMenu<IpAddressForm>("Controller", "Controller IP Address");
                var octets = driver.Ui(() =>
                {
                    // Sorting the boxes by their Left position puts the four octet boxes in
                    // left-to-right order.
                    var boxes = Find<TextBox>(form).OrderBy(b => b.Left).ToArray();
                    var shown = boxes.Select(b => b.Text).ToArray();
                    boxes[3].Text = "42";
                    // The click is queued with BeginInvoke, so this delegate returns the octets it
                    // read before the button handler runs.
                    form.BeginInvoke(new MethodInvoker(() => Find<SimpleButton>(form).Single(b => b.Text == "SET IP ADDR").PerformClick()));
                    return shown;
                });
                // The stored int 0xC0A80B63 is shown as 192.168.11.99.
                Assert.Equal(new[] { "192", "168", "11", "99" }, octets);
                // The button handler runs asynchronously, so the test waits for its success line
                // before reading the stored bytes.
                WaitFor(() => driver.Results.Contains("Controller IP Address successfully reconfigured"));
                // Entering 42 (0x2A) replaces 0x63, giving 0xC0A80B2A, which is stored
                // little-endian as 2A 0B A8 C0.
                Assert.Equal("2A 0B A8 C0", Hex(Stored(0x30, 1)));
            }
        }

        [Fact]
        public void TaskSwitchingTraceIsRetrievedAndSaved()
        {
            using (var driver = new MainFormDriver(Memory(2)))
            {
                // The two trace packets are stored at key 0x23 and start at timestamps 1000 and
                // 6000.
                var lines = driver.RetrieveTrace();
                Assert.Equal(new[] { "TimeStamp,TaskID", "1000,0", "1020,2" }, lines.Take(3));
                Assert.Equal(new[] { "6000,0", "6020,2" }, lines.Skip(271).Take(2));
                Assert.Equal(new[] { "6280,3", "0,0" }, lines.Skip(285).Take(2));
                // The expected line count includes the header line.
                Assert.Equal(4001, lines.Length);
            }
        }

        /// <summary>
        /// A controller of the given type holding one channel of each kind (the last one), the
        /// controller items and two trace packets.
        /// </summary>
        private static string[] Memory(int type)
        {
            // Each packet is 30 entries whose timestamps run from start in steps of 10, with i % 5
            // followed by three zero bytes as the data after each timestamp.
            Func<int, IEnumerable<byte>> trace = start => Enumerable.Range(0, 30).SelectMany(i => Bytes(start + 10 * i, new byte[] { (byte)(i % 5), 0, 0, 0 }));
            // The first record is the search reply, and its last digit is the unit type.
            var records = new List<string>
            {
                "02 80 07 05: 0" + type, Record(0x10, 0, 0, 0, "5.2.1"), Record(0x11, 0, 0, 0, (short)3), Record(0x12, 0, 0, 0, 7),
                Record(0x13, 15, 0, 0, 101.5f), Record(0x14, 15, 0, 0, 200f, 10f), Record(0x15, 0, 0, 0, (short)0x1234),
                Record(0x16, 15, 0, 0, (short)10, new byte[1]), Record(0x17, 7, 0, 0, (short)20, new byte[1]),
                Record(0x18, 7, 0, 0, new byte[] { 0, 3 }, 1.25f, 500f, 5f), Record(0x19, 7, 0, 0, new byte[] { 0, 2 }, 0.5f, 1.5f, 0f, 0f, 20f, 4f, 100f, 0f),
                Record(0x1A, 11, 0, 0, new byte[] { 0, 4 }, 0.25f, 2f, 0f, 0f, 20f, 4f, 1000f, 0f),
                Record(0x20, 0, 0, 0, type >= 4 ? Bytes(Encoding.Unicode.GetBytes("P7-ü"), new byte[1]) : Bytes("PUMP-07\0")), Record(0x21, 0, 0, 0, "Pumpe-ä\0"),
                Record(0x30, 1, 0, 0, unchecked((int)0xC0A80B63)), Record(0x30, 3, 0, 0, 0x05000000, new byte[60]),
                Record(0x30, 4, 0, 0, "192.168.11.20", new byte[35], "192.168.11.21", new byte[35]), Record(0x31, 1, 0, 0, "Version=STWAC00xE-2.1;Date=020218"),
                Record(0x23, 0, 0, 0, trace(1000)), Record(0x23, 2, 30, 0, trace(6000)),
            };
            // Type 3 gets a shorter 0x1B record and 32 records at key 0x1E, whose first two values
            // for channel i are 100+i and 90+i.
            if (type == 3)
            {
                records.AddRange(new[] { Record(0x1B, 0, 0, 0, new byte[] { 3 }, 4.5f, 8f, 5.25f, 0.85f) });
                records.AddRange(Enumerable.Range(0, 32).Select(i => Record(0x1E, i, 1, 0, 100f + i, 90f + i)));
            }
            else
            {
                // All other types get the longer 0x1B record and the 0x1C, 0x1D and 0x1F records
                // instead.
                records.AddRange(new[]
                {
                    Record(0x1B, 0, 0, 0, new byte[] { 1, 2, 3, 0, 0, 0, 0, 0x28, 0x23, 5, 0, 0, 0 }, new byte[28], 4.5f, 8f, 5.25f, 0.85f),
                    Record(0x1C, 0, 0, 0, new byte[] { 1 }, new byte[7]), Record(0x1D, 0, 0, 0, new byte[] { 1 }, new byte[7]),
                    Record(0x1F, 7, 0, 0, (short)0, 0f, 0f, 0.75f, 0f, 0f, 1.5f, 0.25f, 0.125f),
                });
            }

            return records.ToArray();
        }
    }
}
