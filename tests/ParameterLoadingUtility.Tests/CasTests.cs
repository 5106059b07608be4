/*
 * Drives the main window against a CAS controller whose PCAN memory file holds the records each
 * test passes to MainFormDriver, then checks what the search, retrieve, load and menu items make
 * of them. Each test builds a fresh driver. The search runs inside the driver's constructor, so
 * the found unit is already in driver.Form.State when the first assertion runs. Retrieve reads the
 * controller into the unit and saves a file; Load reads a file and sends it. Round trips move a
 * saved file from one driver to a second one and compare the texts without their dated
 * Generated-by comment. Progress reports and message boxes are seen through the driver's handler
 * list and its recorded answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// <summary>
    /// The CAS unit as the search creates it, on the PCAN stand-in. Records are "pk ch el addr: payload";
    /// the CAS packets go to address 0.
    /// </summary>
    public class CasTests
    {
        /// <summary>
        /// The type record has pk 0x02, ch 0x80, el 0x07 and addr 0x05. Its payload 0x15, which is
        /// 21 in decimal, is what the search reports as Cas and what a saved file carries as
        /// &lt;Type&gt;21&lt;/Type&gt;. The payload 0x16 gives DrygelHydrator and Type 22 instead.
        /// </summary>
        private const string CasRecord = "02 80 07 05: 15";

        /// <summary>Firmware version and EEPROM key, which a load does not send.</summary>
        private static readonly string[] Identity = { Record(0x10, 0, 0, 0, "5.2.1"), Record(0x30, 5, 0, 0, 123456u) };

        /// <summary>A controller holding a few parameters of every section.</summary>
        private static readonly string[] Parameters = new[]
        {
            Record(0x11, 0, 0, 0, (short)1, (short)2, (short)3, (short)4, (short)5, (short)6),
            Record(0x12, 0, 0, 0, (byte)75),
            Record(0x13, 0, 0, 0, (byte)1, (byte)10, 0.5f, 3.125E-5f, 0f, 0f, 5000f, 0f, 10000f, -1.25f),
            Record(0x14, 2, 0, 0, (byte)1, (byte)7, 1.5f, 0.15625f, 0f, 0f, 100f, 0f, 10000f, 0f),
            Record(0x15, 3, 0, 0, (byte)1, (byte)128, 1000f, 109f, 0.25f),
            Record(0x16, 4, 0, 0, (ushort)300, (byte)1),
            Record(0x17, 1, 0, 0, (ushort)20, (byte)0),
            Record(0x18, 0, 0, 0, (ushort)500, 0f, 0f, 0.75f, 0f, 0f, 1f, 0.05f, 0.01f),
            Record(0x19, 11, 0, 0, (byte)1, (sbyte)-5, 1.5f, 2.5f, 3.5f),
            Record(0x1A, 11, 0, 0, "Guar\0"),
            Record(0x1C, 0, 0, 0, Enumerable.Range(100, 12).Select(v => (object)(ushort)v).ToArray()),
            Record(0x1E, 0, 0, 0, (byte)2),
            Record(0x1F, 3, 0, 0, 150f, -20f)
        }.Concat(from ch in new[] { 1, 12 } from job in Enumerable.Range(0, 5)
                 select Record(0x1B, ch, job, 0, Enumerable.Range(0, 5).SelectMany(k => new object[] { ch + job + 5 * k + 0.5f, 10f + job + 5 * k }).ToArray())).ToArray();

        [Fact]
        public void SearchFindsTheCasAndEnablesItsItems()
        {
            // Only the type and identity records are given, since the search needs no parameters.
            using (var driver = new MainFormDriver(new[] { CasRecord }.Concat(Identity).ToArray()))
            {
                // The search's outcome is the last message box the driver answered.
                Assert.Equal("Brivilix HydratorChem controller found. Unit type: Cas", driver.LastMessage);
                Assert.IsType<Cas>(driver.Form.State);
                Assert.StartsWith("Cas", driver.StatusText);
                // The firmware text of record 0x10 is reported under the address 0.0.0.0.
                Assert.Contains("Controller 0.0.0.0: Major Version Number = 5.2.1", driver.Results);
                // The button belongs to the UI thread, so its Enabled state is read there.
                Assert.True(driver.Ui(() => Find<SimpleButton>(driver.Form).Single(b => b.Text == "Retrieve").Enabled));
                foreach (var item in new[] { "Controller IP Address", "HMI IP Address", "EB07 Version", "CAN Status" })
                {
                    Assert.True(driver.Enabled("Controller", item), item);
                }

                // Output channel retrieval stays off for this unit, while the other Controller
                // items are on.
                Assert.False(driver.Enabled("Controller", "Retrieve Output Channels"));
                foreach (var item in new[] { "Run Profiling", "Task Switching Trace Recording", "Task Time Statistics", "5ms Slot Statistics", "5ms Task Miss Count" })
                {
                    Assert.True(driver.Enabled("Profiling", item), item);
                }
            }
        }

        [Fact]
        public void RetrieveSavesWhatTheControllerHolds()
        {
            // With the Parameters records added, every section of the saved file has values to
            // show.
            using (var driver = new MainFormDriver(new[] { CasRecord }.Concat(Identity).Concat(Parameters).ToArray()))
            {
                var progress = driver.Progress();
                var file = driver.Retrieve();

                // The last report must be 10000, the value a finished job ends on.
                Assert.Equal(10000, progress.Last());
                // 21 comes from the type record's 0x15, 5.2.1 from record 0x10, and 123456 from
                // record 0x30 channel 5.
                Assert.Contains("<Type>21</Type><SubTypeName /><Magician>5.2.1</Magician></Controller><EepromKey Units=\"Metric\">123456</EepromKey>", file);
                // SuctionDischarge is the first of the six shorts in record 0x11, here 1.
                Assert.Contains("<HmiDisplayUnits><SuctionDischarge description=\"TRUE\">1</SuctionDischarge>", file);
                Assert.Contains("<TankLevelSetpoint unit=\"percentage\">75</TankLevelSetpoint>", file);
                // Sections number their items from 1, while record channels count from 0, so
                // record 0x13 channel 0 becomes Ain1. Its status 1 and average count 10 come
                // before the coefficient 0.5.
                Assert.Contains("<Ain1 description=\"MVa-S510\"><AioStatus>1</AioStatus><AvgCounts>10</AvgCounts><Coefficient0>0.5</Coefficient0>", file);
                // Record 0x14 channel 2 becomes Aout3, and its second coefficient 0.15625 is
                // written with a Spare description.
                Assert.Contains("<Aout3 description=\"CGa-C512\"><AioStatus>1</AioStatus><AvgCounts>7</AvgCounts><Coefficient0>1.5</Coefficient0><Coefficient1 description=\"Spare\">0.15625</Coefficient1>", file);
                Assert.Contains("<Fin4 description=\"LV-S520\"><AioStatus>1</AioStatus><AvgCounts>128</AvgCounts><KFactor>1000</KFactor>", file);
                // Record 0x16 channel 4 becomes Din5, with its ushort 300 and its byte 1.
                Assert.Contains("<Din5 description=\"LV-S521\"><AvgCounts>300</AvgCounts><DioState>1</DioState></Din5>", file);
                // Record 0x17 channel 1 becomes Dout2. Only its count 20 is written, and its byte
                // 0 appears nowhere.
                Assert.Contains("<Douts><Dout2 description=\"Spare\"><AvgCounts>20</AvgCounts></Dout2></Douts>", file);
                // For a Cas, the leading ushort 500 of record 0x18 is not written. The third,
                // sixth, seventh and eighth floats give 0.75, 1, 0.05 and 0.01.
                Assert.Contains("<PID1 description=\"Fuel-CU\"><PidFeedForward>0.75</PidFeedForward><PidKp>1</PidKp><PidKi>0.05</PidKi><PidKd>0.01</PidKd></PID1>", file);
                // Channel 11 of records 0x19 and 0x1A makes Chemical12. The name loses its
                // trailing NUL, and the sbyte -5 becomes the base rate.
                Assert.Contains("<Chemicals><Chemical12><ChemicalName>Guar</ChemicalName><ChemicalType note=\"0:Liquid, 1:Solid\">1</ChemicalType><BaseRate note=\"percentage\">-5</BaseRate>", file);
                // RevolutionsPerSec comes from the twelve ushorts 100 to 111 in record 0x1C, one
                // per chemical, so Chemical12 takes the twelfth value, 111.
                Assert.Contains("<LbsPerRevolution>3.5</LbsPerRevolution><RevolutionsPerSec>111</RevolutionsPerSec></Chemical12></Chemicals>", file);
                // Record 0x1B for channel ch and job j holds five pairs, k = 0 to 4, for job j +
                // 5k + 1. Job1 is j = 0, k = 0, giving sand 10 and 1 + 0.5 = 1.5 for channel 1.
                // Channel 2 has no record and reads 0.
                Assert.Contains("<JobSetup><JobMode note=\"stage flow mode\">2</JobMode><Job1><Sand unit=\"tons\">10</Sand><MV-S510>1.5</MV-S510><MV-S511>0</MV-S511>", file);
                // Job25 is j = 4, k = 4: sand is 10 + 4 + 20 = 34, and channel 1 gives 1 + 24 +
                // 0.5 = 25.5.
                Assert.Contains("<Job25><Sand unit=\"tons\">34</Sand><MV-S510>25.5</MV-S510>", file);
                // The same job's channel 12 gives 12 + 24 + 0.5 = 36.5 and is the job's last
                // element.
                Assert.Contains("<Channel12>36.5</Channel12></Job25>", file);
                // Record 0x1F channel 3 becomes Alarm4, with the limits 150 and -20.
                Assert.Contains("<Alarms><Alarm4 description=\"Trailer Pressure\"><HighLimit>150</HighLimit><LowLimit>-20</LowLimit></Alarm4></Alarms>", file);
            }
        }

        [Fact]
        public void LoadOfARetrievedFileSendsItAllAndRetrieveGivesTheSameFileBack()
        {
            string saved;
            // The first controller holds everything; its saved file is then loaded into a second
            // controller that holds only the type and identity records.
            using (var driver = new MainFormDriver(new[] { CasRecord }.Concat(Identity).Concat(Parameters).ToArray()))
            {
                saved = driver.Retrieve();
            }

            using (var driver = new MainFormDriver(new[] { CasRecord }.Concat(Identity).ToArray()))
            {
                var progress = driver.Progress();
                // The load must succeed, and the file must match the Cas unit type.
                Assert.True(driver.Load(saved, CancellationToken.None));
                Assert.True(driver.Form.State.UnitTypesMatch());
                Assert.Equal(10000, progress.Last());

                // Retrieving from the second controller must give the same text once the
                // Generated-by comments, which carry each save's date, are removed.
                Assert.Equal(Undated(saved), Undated(driver.Retrieve()));
            }
        }

        [Fact]
        public void CancelStopsALoadPartWay()
        {
            string saved;
            using (var driver = new MainFormDriver(new[] { CasRecord }.Concat(Identity).Concat(Parameters).ToArray()))
            {
                saved = driver.Retrieve();
            }

            // This controller starts without parameters, so whatever Retrieve finds afterwards was
            // sent by the cancelled load.
            using (var driver = new MainFormDriver(new[] { CasRecord }.Concat(Identity).ToArray()))
            {
                var cancel = new CancellationTokenSource();
                var progress = driver.Progress();
                // This second handler cancels at the first progress report, so the load stops
                // after sending its first part.
                driver.Form.State.AttachProgressbarHandler((s, e) => cancel.Cancel());

                // The load throws on cancellation instead of returning false.
                Assert.Throws<OperationCanceledException>(() => driver.Load(saved, cancel.Token));
                Assert.True(driver.Form.State.UnitTypesMatch());
                // At least one report arrived, but the final 10000 did not.
                Assert.InRange(progress.Last(), 1, 9999);
                // The alarms are in the saved file but were not sent before the cancellation took
                // effect.
                Assert.DoesNotContain("<Alarm4", driver.Retrieve());
            }
        }

        [Fact]
        public void LoadRefusesAnotherUnitsFileAndAFileThatIsNoXml()
        {
            // A controller with only the type record is enough for reading files.
            using (var driver = new MainFormDriver(CasRecord))
            {
                var unit = driver.Form.State;
                // A well-formed file with Type 11 reads, but its type does not match this unit's
                // 21.
                unit.XmlFileName = driver.TempFile("<Blender><Controller Units=\"Metric\"><Type>11</Type></Controller></Blender>");
                Assert.True(unit.ReadParameterFile());
                Assert.False(unit.UnitTypesMatch());

                unit.XmlFileName = driver.TempFile("not a parameter file");
                // Cleared so that the count below covers only this read.
                driver.Messages.Clear();
                // Text that is not XML fails to read and raises exactly one message box.
                Assert.False(unit.ReadParameterFile());
                Assert.Single(driver.Messages);
            }
        }

        [Fact]
        public void SparseFileLoadsWithTheReadersDefaultsAndWithoutAbsentSections()
        {
            using (var driver = new MainFormDriver(CasRecord))
            {
                // The file holds only the type, an empty TankSettings, an empty Ain3, and a
                // Chemical2 with just a base rate.
                Assert.True(driver.Load("<BriviLix3000><Controller><Type>21</Type></Controller><TankSettings /><Ains><Ain3 /></Ains><Chemicals><Chemical2><BaseRate>4</BaseRate></Chemical2></Chemicals></BriviLix3000>", CancellationToken.None));
                Assert.True(driver.Form.State.UnitTypesMatch());
                var file = driver.Retrieve();

                // A section absent from the file, such as HmiDisplayUnits or Aouts, is saved
                // empty. Ain3 without children takes the reader's defaults, such as AvgCounts 255
                // and the second coefficient 3.125E-05.
                Assert.Contains("<HmiDisplayUnits /><TankSettings /><Ains><Ain3 description=\"CSGa-S512\"><AioStatus>0</AioStatus><AvgCounts>255</AvgCounts><Coefficient0>0</Coefficient0><Coefficient1>3.125E-05</Coefficient1>", file);
                Assert.Contains("<HighLimit>5000</HighLimit><LowLimit>0</LowLimit><MaximumInEngUnit>10000</MaximumInEngUnit><MinimumInEngUnit>0</MinimumInEngUnit></Ain3></Ains><Aouts />", file);
                // The unread name and type of Chemical2 fall back to Chemical1 and 0, while the
                // base rate 4 comes from the file.
                Assert.Contains("<Chemical2><ChemicalName>Chemical1</ChemicalName><ChemicalType note=\"0:Liquid, 1:Solid\">0</ChemicalType><BaseRate note=\"percentage\">4</BaseRate>", file);
                // RevolutionsPerSec defaults to 65535, the largest 16-bit value.
                Assert.Contains("<BulkDensity>1</BulkDensity><DeliverFactor>1</DeliverFactor><LbsPerRevolution>1</LbsPerRevolution><RevolutionsPerSec>65535</RevolutionsPerSec></Chemical2>", file);
            }
        }

        [Fact]
        public void FailedQueryPromptsAndAbortStopsWhileIgnoreGoesOn()
        {
            // A 248-byte reply is longer than the receiver takes, so the tank query times out.
            using (var driver = new MainFormDriver(new[] { CasRecord, Record(0x12, 0, 0, 0, new string('x', 248)), Record(0x1E, 0, 0, 0, (byte)3) }))
            {
                var unit = driver.Form.State;
                // The driver's answer function is kept so that the wrapper below still records
                // each message, and so that the finally block can put it back.
                var driverAnswer = XtraMessageBox.Answer;
                // There is one answer per prompt, in order. Retry asks again, Abort ends this
                // retrieve, and Ignore is left for the retrieve further down. A fourth prompt
                // would find the queue empty, and Dequeue would throw.
                var answers = new Queue<DialogResult>(new[] { DialogResult.Retry, DialogResult.Abort, DialogResult.Ignore });
                XtraMessageBox.Answer = (text, caption, buttons) => { driverAnswer(text, caption, buttons); return answers.Dequeue(); };
                try
                {
                    driver.Messages.Clear();
                    // The retried query fails again, so the two failures give two identical
                    // messages, and Abort makes the job return false.
                    Assert.False(driver.OnWorker(() => unit.RequestStwParameters(CancellationToken.None)));
                    Assert.Equal(new[] { "No response from CAS to TankLevelPacket query", "No response from CAS to TankLevelPacket query" }, driver.Messages);

                    // This retrieve meets the same failure, takes the Ignore answer and goes on,
                    // so it succeeds.
                    var file = driver.Retrieve();
                    Assert.Contains("<TankSettings /><Ains />", file);
                    // JobMode 3 from record 0x1E shows that a section after the failed tank query
                    // was still read.
                    Assert.Contains("<JobMode note=\"stage flow mode\">3</JobMode>", file);
                }
                finally
                {
                    // XtraMessageBox.Answer is static and shared with later tests, so the driver's
                    // function is restored.
                    XtraMessageBox.Answer = driverAnswer;
                }
            }
        }

        [Fact]
        public void DrygelHydratorPidsCarryTheirMaxRate()
        {
            // Payload 0x16 instead of 0x15 makes the unit a DrygelHydrator; only the PID record is
            // given.
            using (var driver = new MainFormDriver("02 80 07 05: 16", Record(0x18, 0, 0, 0, (ushort)500, 0f, 0f, 0.75f, 0f, 0f, 1f, 0.05f, 0.01f)))
            {
                Assert.Equal("Brivilix HydratorChem controller found. Unit type: DrygelHydrator", driver.LastMessage);
                var file = driver.Retrieve();
                Assert.Contains("<Type>22</Type>", file);
                // Unlike the Cas, this unit writes the record's leading ushort 500 as MaxRate,
                // ahead of the gains.
                Assert.Contains("<PID1 description=\"Fuel-CU\"><MaxRate>500</MaxRate><PidFeedForward>0.75</PidFeedForward>", file);
            }
        }

        [Fact]
        public void ControllerItemsShowWhatTheControllerHolds()
        {
            // Record 0x30 holds the controller address in channel 1, sixteen words for the CAN
            // Status item in channel 3, and two HMI addresses in 48-byte slots in channel 4.
            // Record 0x31 channel 1 holds the EB07 version text.
            using (var driver = new MainFormDriver(
                CasRecord,
                Record(0x30, 1, 0, 0, 0xC0A80B63u),
                Record(0x30, 3, 0, 0, Enumerable.Range(0, 16).Select(i => (object)(i == 0 ? 0x05000000u : i == 4 ? 0x00030201u : 0u)).ToArray()),
                Record(0x30, 4, 0, 0, "10.0.0.5".PadRight(48, '\0') + "10.0.0.6\0"),
                Record(0x31, 1, 0, 0, "Version=STWAC00xE-R7.3;Build=9")))
            {
                // The dialog is modal, so OpenFromMenu posts the click and returns the dialog once
                // it is visible.
                var form = driver.OpenFromMenu<IpAddressForm>("Controller", "Controller IP Address");
                // The boxes are read and the dialog is closed in one UI call, which ends its modal
                // loop.
                var octets = driver.Ui(() =>
                {
                    var texts = Find<TextBox>(form).Select(t => t.Text).ToArray();
                    form.Close();
                    return texts;
                });
                // 0xC0A80B63 shows as 192, 168, 11 and 99. Sorting the texts as strings keeps the
                // order of the boxes out of the check.
                Assert.Equal(new[] { "11", "168", "192", "99" }, octets.OrderBy(t => t));

                driver.Click("Controller", "HMI IP Address");
                Assert.Contains(" 10.0.0.5", driver.Results);
                // The second address starts at byte 48, after the first address and its NUL
                // padding.
                Assert.Contains(" 10.0.0.6", driver.Results);

                driver.Click("Controller", "EB07 Version");
                // Only R7.3 is shown out of the stored version text.
                Assert.Contains("EB07 Version: R7.3", driver.Results);

                driver.Click("Controller", "CAN Status");
                Assert.Contains(driver.Results, line => line.StartsWith("BrivilixUnit Total Frame Count: 22"));
                Assert.Contains("\t1", driver.Results);
                Assert.Contains("\t3", driver.Results);
            }
        }

        [Fact]
        public void ProfilingItemsShowWhatTheControllerHolds()
        {
            // Record 0x32 channels 2 to 5 feed the task statistics, the 5ms slot statistics in two
            // halves, and the miss count. Each of the 27 records 0x28, spread over channel i / 2
            // and element i % 2, holds eight trace entries.
            using (var driver = new MainFormDriver(new[]
                {
                    CasRecord,
                    Record(0x32, 2, 0, 0, Enumerable.Range(0, 6).SelectMany(i => new object[] { (float)i, 2f * i, 1.25f * i, i + 1, 0 }).ToArray()),
                    Record(0x32, 3, 0, 0, Enumerable.Range(0, 10).SelectMany(i => new object[] { (float)i, i + 1f, i + 0.5f, 100 + i, i % 2 }).ToArray()),
                    Record(0x32, 4, 0, 0, Enumerable.Range(10, 10).SelectMany(i => new object[] { (float)i, i + 1f, i + 0.5f, 100 + i, 7 }).ToArray()),
                    Record(0x32, 5, 0, 0, 5000u, 3u, 900u, 120u, 450.5f)
                }.Concat(Enumerable.Range(0, 27).Select(i => Record(0x28, i / 2, i % 2, 0, Enumerable.Range(0, 8).SelectMany(j => new object[] { (uint)(1000 * i + j), (byte)(i % 7), (byte)0, (byte)0, (byte)0 }).ToArray()))).ToArray()))
            {
                driver.Click("Profiling", "Run Profiling");
                // Run Profiling reports its start in the result window.
                Assert.Contains("Run Controller Software Profiling initial start successfully", driver.Results);

                driver.Click("Profiling", "Task Time Statistics");
                // Entry i = 5 of channel 2 gives 5, 2 × 5 = 10 and 1.25 × 5 = 6.25, then i + 1 =
                // 6.
                Assert.Contains(driver.Results, line => Regex.IsMatch(line, @"^\s+5\s+5\s+10\s+6\.25\s+6$"));

                driver.Click("Profiling", "5ms Slot Statistics");
                // Slot 9 from channel 3 shows 9, 10 and 9.50, then i % 2 = 1 before 100 + 9 = 109,
                // so the two integers appear in reverse of their stored order.
                Assert.Contains(driver.Results, line => Regex.IsMatch(line, @"^9\s+9\s+10\s+9\.50\s+1\s+109$"));
                // Channel 4 continues at slot 10, so slot 19 shows its fixed 7 and 119.
                Assert.Contains(driver.Results, line => Regex.IsMatch(line, @"^19\s+19\s+20\s+19\.50\s+7\s+119$"));

                driver.Click("Profiling", "5ms Task Miss Count");
                // The miss count is the second word of channel 5, which is 3.
                Assert.Contains(driver.Results, line => Regex.IsMatch(line, @"^5ms Task #Miss:\s+3$"));

                var rows = driver.RetrieveTrace();
                // Each record gives four rows, for the entries j = 0, 2, 4 and 6, each with time
                // stamp 1000 i + j and task i % 7. Record 1 starts at 1000 with task 1.
                Assert.Equal(new[] { "TimeStamp,TaskID", "0,0", "2,0", "4,0", "6,0", "1000,1" }, rows.Take(6));
                // Row 27 × 4 is the last row: record 26 with j = 6 gives 26006 and task 26 % 7 =
                // 5.
                Assert.Equal("26006,5", rows[27 * 4]);
            }
        }
    }
}
