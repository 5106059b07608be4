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
    /// <summary>
    /// The CAS unit as the search creates it, on the PCAN stand-in. Records are "pk ch el addr: payload";
    /// the CAS packets go to address 0.
    /// </summary>
    public class CasTests
    {
        private const string CasRecord = "02 80 07 05: 15";

        /// <summary>Firmware version and EEPROM key, which a load does not send.</summary>
        private static readonly string[] Identity = { Rec(0x10, 0, 0, "5.2.1"), Rec(0x30, 5, 0, 123456u) };

        /// <summary>A controller holding a few parameters of every section.</summary>
        private static readonly string[] Parameters = new[]
        {
            Rec(0x11, 0, 0, (short)1, (short)2, (short)3, (short)4, (short)5, (short)6),
            Rec(0x12, 0, 0, (byte)75),
            Rec(0x13, 0, 0, (byte)1, (byte)10, 0.5f, 3.125E-5f, 0f, 0f, 5000f, 0f, 10000f, -1.25f),
            Rec(0x14, 2, 0, (byte)1, (byte)7, 1.5f, 0.15625f, 0f, 0f, 100f, 0f, 10000f, 0f),
            Rec(0x15, 3, 0, (byte)1, (byte)128, 1000f, 109f, 0.25f),
            Rec(0x16, 4, 0, (ushort)300, (byte)1),
            Rec(0x17, 1, 0, (ushort)20, (byte)0),
            Rec(0x18, 0, 0, (ushort)500, 0f, 0f, 0.75f, 0f, 0f, 1f, 0.05f, 0.01f),
            Rec(0x19, 11, 0, (byte)1, (sbyte)-5, 1.5f, 2.5f, 3.5f),
            Rec(0x1A, 11, 0, "Guar\0"),
            Rec(0x1C, 0, 0, Enumerable.Range(100, 12).Select(v => (object)(ushort)v).ToArray()),
            Rec(0x1E, 0, 0, (byte)2),
            Rec(0x1F, 3, 0, 150f, -20f)
        }.Concat(from ch in new[] { 1, 12 } from job in Enumerable.Range(0, 5)
                 select Rec(0x1B, ch, job, Enumerable.Range(0, 5).SelectMany(k => new object[] { ch + job + 5 * k + 0.5f, 10f + job + 5 * k }).ToArray())).ToArray();

        [Fact]
        public void SearchFindsTheCasAndEnablesItsItems()
        {
            using (var driver = new MainFormDriver(new[] { CasRecord }.Concat(Identity).ToArray()))
            {
                Assert.Equal("Brivilix HydratorChem controller found. Unit type: Cas", driver.LastMessage);
                Assert.IsType<Cas>(driver.Form.State);
                Assert.StartsWith("Cas", driver.StatusText);
                Assert.Contains("Controller 0.0.0.0: Major Version Number = 5.2.1", driver.Results);
                Assert.True(driver.Ui(() => MainFormDriver.Find<SimpleButton>(driver.Form).Single(b => b.Text == "Retrieve").Enabled));
                foreach (var item in new[] { "Controller IP Address", "HMI IP Address", "EB07 Version", "CAN Status" })
                {
                    Assert.True(driver.Enabled("Controller", item), item);
                }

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
            using (var driver = new MainFormDriver(new[] { CasRecord }.Concat(Identity).Concat(Parameters).ToArray()))
            {
                var progress = Progress(driver);
                var file = Retrieve(driver);

                Assert.Equal(10000, progress.Last());
                Assert.Contains("<Type>21</Type><SubTypeName /><Magician>5.2.1</Magician></Controller><EepromKey Units=\"Metric\">123456</EepromKey>", file);
                Assert.Contains("<HmiDisplayUnits><SuctionDischarge description=\"TRUE\">1</SuctionDischarge>", file);
                Assert.Contains("<TankLevelSetpoint unit=\"percentage\">75</TankLevelSetpoint>", file);
                Assert.Contains("<Ain1 description=\"MVa-S510\"><AioStatus>1</AioStatus><AvgCounts>10</AvgCounts><Coefficient0>0.5</Coefficient0>", file);
                Assert.Contains("<Aout3 description=\"CGa-C512\"><AioStatus>1</AioStatus><AvgCounts>7</AvgCounts><Coefficient0>1.5</Coefficient0><Coefficient1 description=\"Spare\">0.15625</Coefficient1>", file);
                Assert.Contains("<Fin4 description=\"LV-S520\"><AioStatus>1</AioStatus><AvgCounts>128</AvgCounts><KFactor>1000</KFactor>", file);
                Assert.Contains("<Din5 description=\"LV-S521\"><AvgCounts>300</AvgCounts><DioState>1</DioState></Din5>", file);
                Assert.Contains("<Douts><Dout2 description=\"Spare\"><AvgCounts>20</AvgCounts></Dout2></Douts>", file);
                Assert.Contains("<PID1 description=\"Fuel-CU\"><PidFeedForward>0.75</PidFeedForward><PidKp>1</PidKp><PidKi>0.05</PidKi><PidKd>0.01</PidKd></PID1>", file);
                Assert.Contains("<Chemicals><Chemical12><ChemicalName>Guar</ChemicalName><ChemicalType note=\"0:Liquid, 1:Solid\">1</ChemicalType><BaseRate note=\"percentage\">-5</BaseRate>", file);
                Assert.Contains("<LbsPerRevolution>3.5</LbsPerRevolution><RevolutionsPerSec>111</RevolutionsPerSec></Chemical12></Chemicals>", file);
                Assert.Contains("<JobSetup><JobMode note=\"stage flow mode\">2</JobMode><Job1><Sand unit=\"tons\">10</Sand><MV-S510>1.5</MV-S510><MV-S511>0</MV-S511>", file);
                Assert.Contains("<Job25><Sand unit=\"tons\">34</Sand><MV-S510>25.5</MV-S510>", file);
                Assert.Contains("<Channel12>36.5</Channel12></Job25>", file);
                Assert.Contains("<Alarms><Alarm4 description=\"Trailer Pressure\"><HighLimit>150</HighLimit><LowLimit>-20</LowLimit></Alarm4></Alarms>", file);
            }
        }

        [Fact]
        public void LoadOfARetrievedFileSendsItAllAndRetrieveGivesTheSameFileBack()
        {
            string saved;
            using (var driver = new MainFormDriver(new[] { CasRecord }.Concat(Identity).Concat(Parameters).ToArray()))
            {
                saved = Retrieve(driver);
            }

            using (var driver = new MainFormDriver(new[] { CasRecord }.Concat(Identity).ToArray()))
            {
                var progress = Progress(driver);
                Assert.True(Load(driver, saved, CancellationToken.None));
                Assert.Equal(10000, progress.Last());

                Assert.Equal(WithoutDate(saved), WithoutDate(Retrieve(driver)));
            }
        }

        [Fact]
        public void CancelStopsALoadPartWay()
        {
            string saved;
            using (var driver = new MainFormDriver(new[] { CasRecord }.Concat(Identity).Concat(Parameters).ToArray()))
            {
                saved = Retrieve(driver);
            }

            using (var driver = new MainFormDriver(new[] { CasRecord }.Concat(Identity).ToArray()))
            {
                var cancel = new CancellationTokenSource();
                var progress = Progress(driver);
                driver.Form.State.AttachProgressbarHandler((s, e) => cancel.Cancel());

                Assert.Throws<OperationCanceledException>(() => Load(driver, saved, cancel.Token));
                Assert.InRange(progress.Last(), 1, 9999);
                Assert.DoesNotContain("<Alarm4", Retrieve(driver));
            }
        }

        [Fact]
        public void LoadRefusesAnotherUnitsFileAndAFileThatIsNoXml()
        {
            using (var driver = new MainFormDriver(CasRecord))
            {
                var unit = driver.Form.State;
                unit.XmlFileName = Temp("<Blender><Controller Units=\"Metric\"><Type>11</Type></Controller></Blender>");
                Assert.True(unit.ReadParameterFile());
                Assert.False(unit.UnitTypesMatch());

                unit.XmlFileName = Temp("not a parameter file");
                driver.Messages.Clear();
                Assert.False(unit.ReadParameterFile());
                Assert.Single(driver.Messages);
            }
        }

        [Fact]
        public void SparseFileLoadsWithTheReadersDefaultsAndWithoutAbsentSections()
        {
            using (var driver = new MainFormDriver(CasRecord))
            {
                Assert.True(Load(driver, "<BriviLix3000><Controller><Type>21</Type></Controller><TankSettings /><Ains><Ain3 /></Ains><Chemicals><Chemical2><BaseRate>4</BaseRate></Chemical2></Chemicals></BriviLix3000>", CancellationToken.None));
                var file = Retrieve(driver);

                Assert.Contains("<HmiDisplayUnits /><TankSettings /><Ains><Ain3 description=\"CSGa-S512\"><AioStatus>0</AioStatus><AvgCounts>255</AvgCounts><Coefficient0>0</Coefficient0><Coefficient1>3.125E-05</Coefficient1>", file);
                Assert.Contains("<HighLimit>5000</HighLimit><LowLimit>0</LowLimit><MaximumInEngUnit>10000</MaximumInEngUnit><MinimumInEngUnit>0</MinimumInEngUnit></Ain3></Ains><Aouts />", file);
                Assert.Contains("<Chemical2><ChemicalName>Chemical1</ChemicalName><ChemicalType note=\"0:Liquid, 1:Solid\">0</ChemicalType><BaseRate note=\"percentage\">4</BaseRate>", file);
                Assert.Contains("<BulkDensity>1</BulkDensity><DeliverFactor>1</DeliverFactor><LbsPerRevolution>1</LbsPerRevolution><RevolutionsPerSec>65535</RevolutionsPerSec></Chemical2>", file);
            }
        }

        [Fact]
        public void FailedQueryPromptsAndAbortStopsWhileIgnoreGoesOn()
        {
            // A 248-byte reply is longer than the receiver takes, so the tank query times out.
            using (var driver = new MainFormDriver(new[] { CasRecord, Rec(0x12, 0, 0, new string('x', 248)), Rec(0x1E, 0, 0, (byte)3) }))
            {
                var unit = driver.Form.State;
                var driverAnswer = XtraMessageBox.Answer;
                var answers = new Queue<DialogResult>(new[] { DialogResult.Retry, DialogResult.Abort, DialogResult.Ignore });
                XtraMessageBox.Answer = (text, caption, buttons) => { driverAnswer(text, caption, buttons); return answers.Dequeue(); };
                try
                {
                    driver.Messages.Clear();
                    Assert.False(Task.Run(() => unit.RequestStwParameters(CancellationToken.None)).Result);
                    Assert.Equal(new[] { "No response from CAS to TankLevelPacket query", "No response from CAS to TankLevelPacket query" }, driver.Messages);

                    var file = Retrieve(driver);
                    Assert.Contains("<TankSettings /><Ains />", file);
                    Assert.Contains("<JobMode note=\"stage flow mode\">3</JobMode>", file);
                }
                finally
                {
                    XtraMessageBox.Answer = driverAnswer;
                }
            }
        }

        [Fact]
        public void DrygelHydratorPidsCarryTheirMaxRate()
        {
            using (var driver = new MainFormDriver("02 80 07 05: 16", Rec(0x18, 0, 0, (ushort)500, 0f, 0f, 0.75f, 0f, 0f, 1f, 0.05f, 0.01f)))
            {
                Assert.Equal("Brivilix HydratorChem controller found. Unit type: DrygelHydrator", driver.LastMessage);
                var file = Retrieve(driver);
                Assert.Contains("<Type>22</Type>", file);
                Assert.Contains("<PID1 description=\"Fuel-CU\"><MaxRate>500</MaxRate><PidFeedForward>0.75</PidFeedForward>", file);
            }
        }

        [Fact]
        public void ControllerItemsShowWhatTheControllerHolds()
        {
            using (var driver = new MainFormDriver(
                CasRecord,
                Rec(0x30, 1, 0, 0xC0A80B63u),
                Rec(0x30, 3, 0, Enumerable.Range(0, 16).Select(i => (object)(i == 0 ? 0x05000000u : i == 4 ? 0x00030201u : 0u)).ToArray()),
                Rec(0x30, 4, 0, "10.0.0.5".PadRight(48, '\0') + "10.0.0.6\0"),
                Rec(0x31, 1, 0, "Version=STWAC00xE-R7.3;Build=9")))
            {
                driver.Ui(() => driver.Form.BeginInvoke(new MethodInvoker(() => driver.Click("Controller", "Controller IP Address"))));
                MainFormDriver.WaitFor(() => driver.Ui(() => Application.OpenForms.OfType<IpAddressForm>().Any(f => f.Visible)));
                var octets = driver.Ui(() =>
                {
                    var form = Application.OpenForms.OfType<IpAddressForm>().Single();
                    var texts = MainFormDriver.Find<TextBox>(form).Select(t => t.Text).ToArray();
                    form.Close();
                    return texts;
                });
                Assert.Equal(new[] { "11", "168", "192", "99" }, octets.OrderBy(t => t));

                driver.Click("Controller", "HMI IP Address");
                Assert.Contains(" 10.0.0.5", driver.Results);
                Assert.Contains(" 10.0.0.6", driver.Results);

                driver.Click("Controller", "EB07 Version");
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
            using (var driver = new MainFormDriver(new[]
                {
                    CasRecord,
                    Rec(0x32, 2, 0, Enumerable.Range(0, 6).SelectMany(i => new object[] { (float)i, 2f * i, 1.25f * i, i + 1, 0 }).ToArray()),
                    Rec(0x32, 3, 0, Enumerable.Range(0, 10).SelectMany(i => new object[] { (float)i, i + 1f, i + 0.5f, 100 + i, i % 2 }).ToArray()),
                    Rec(0x32, 4, 0, Enumerable.Range(10, 10).SelectMany(i => new object[] { (float)i, i + 1f, i + 0.5f, 100 + i, 7 }).ToArray()),
                    Rec(0x32, 5, 0, 5000u, 3u, 900u, 120u, 450.5f)
                }.Concat(Enumerable.Range(0, 27).Select(i => Rec(0x28, i / 2, i % 2, Enumerable.Range(0, 8).SelectMany(j => new object[] { (uint)(1000 * i + j), (byte)(i % 7), (byte)0, (byte)0, (byte)0 }).ToArray()))).ToArray()))
            {
                driver.Click("Profiling", "Run Profiling");
                Assert.Contains("Run Controller Software Profiling initial start successfully", driver.Results);

                driver.Click("Profiling", "Task Time Statistics");
                Assert.Contains(driver.Results, line => Regex.IsMatch(line, @"^\s+5\s+5\s+10\s+6\.25\s+6$"));

                driver.Click("Profiling", "5ms Slot Statistics");
                Assert.Contains(driver.Results, line => Regex.IsMatch(line, @"^9\s+9\s+10\s+9\.50\s+1\s+109$"));
                Assert.Contains(driver.Results, line => Regex.IsMatch(line, @"^19\s+19\s+20\s+19\.50\s+7\s+119$"));

                driver.Click("Profiling", "5ms Task Miss Count");
                Assert.Contains(driver.Results, line => Regex.IsMatch(line, @"^5ms Task #Miss:\s+3$"));

                var unit = driver.Form.State;
                Assert.True(Task.Run(() => unit.RequestTaskesSwitchingTrace(CancellationToken.None)).Result);
                unit.XmlFileName = Temp(string.Empty);
                unit.SaveTaskesSwitchingTraceFile();
                var rows = File.ReadAllLines(unit.XmlFileName);
                Assert.Equal(new[] { "TimeStamp,TaskID", "0,0", "2,0", "4,0", "6,0", "1000,1" }, rows.Take(6));
                Assert.Equal("26006,5", rows[27 * 4]);
            }
        }

        private static string Rec(int pk, int ch, int el, params object[] values)
        {
            var bytes = new MemoryStream();
            using (var writer = new BinaryWriter(bytes))
            {
                foreach (var value in values)
                {
                    var bytes1 = value is string ? Encoding.ASCII.GetBytes((string)value) : value is byte ? new[] { (byte)value } : value is sbyte ? new[] { unchecked((byte)(sbyte)value) }
                        : value is short ? BitConverter.GetBytes((short)value) : value is ushort ? BitConverter.GetBytes((ushort)value) : value is int ? BitConverter.GetBytes((int)value)
                        : value is uint ? BitConverter.GetBytes((uint)value) : BitConverter.GetBytes((float)value);
                    writer.Write(bytes1);
                }
            }

            return string.Format("{0:X2} {1:X2} {2:X2} 00: {3}", pk, ch, el, BitConverter.ToString(bytes.ToArray()).Replace("-", " "));
        }

        private static List<short> Progress(MainFormDriver driver)
        {
            var progress = new List<short>();
            driver.Form.State.AttachProgressbarHandler((s, e) => progress.Add(e.Percentage));
            return progress;
        }

        /// <summary>As the main window's Retrieve does; the file text comes back.</summary>
        private static string Retrieve(MainFormDriver driver)
        {
            var unit = driver.Form.State;
            Assert.True(Task.Run(() => unit.RequestStwParameters(CancellationToken.None)).Result, string.Join("|", driver.Messages));
            unit.XmlFileName = Temp(string.Empty);
            unit.SaveParameterFile();
            driver.Ui(() => { });
            return File.ReadAllText(unit.XmlFileName);
        }

        /// <summary>As the main window's Load does, from the given file text.</summary>
        private static bool Load(MainFormDriver driver, string xml, CancellationToken token)
        {
            var unit = driver.Form.State;
            unit.XmlFileName = Temp(xml);
            Assert.True(unit.ReadParameterFile());
            Assert.True(unit.UnitTypesMatch());
            try
            {
                return Task.Run(() => unit.SetStwParameters(token)).Result;
            }
            catch (AggregateException e)
            {
                throw e.InnerException;
            }
            finally
            {
                driver.Ui(() => { });
            }
        }

        private static string WithoutDate(string file)
        {
            return Regex.Replace(file, "<!--Generated by:.*?-->", string.Empty);
        }

        private static string Temp(string text)
        {
            var path = Path.Combine(Path.GetTempPath(), "cas-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, text);
            return path;
        }
    }
}
