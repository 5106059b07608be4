using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ParameterLoadingUtility.BrivilixUnits;
using ParameterLoadingUtility.Communications;
using ParameterLoadingUtility.Interfaces;
using Xunit;

namespace ParameterLoadingUtility.Tests
{
    /// <summary>
    /// The BlenderMotorController (unit type 13) as the main window creates it, on the PCAN stand-in.
    /// </summary>
    public sealed class BlenderMotorControllerTests : IDisposable
    {
        private const string Found = "02 80 07 05: 0D";

        private const string Limits = "<AlarmAndShutdownLimits><ID3><Shutdown_Limit>7.5</Shutdown_Limit></ID3>" +
                                      "<ID20><Alarm_Limit>2.5</Alarm_Limit></ID20></AlarmAndShutdownLimits>";

        private readonly string file = Path.Combine(Path.GetTempPath(), "bmc-" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void SearchFindsTheBlenderMotorControllerWithTheItemsItsSwitchesEnable()
        {
            using (var driver = new MainFormDriver(Memory()))
            {
                Assert.IsType<BlenderMotorController>(driver.Form.State);
                Assert.Equal("Brivilix BlenderElectric controller found.", driver.LastMessage);
                Assert.StartsWith("BlenderElectric", driver.StatusText);
                Assert.Contains("Controller 0.0.0.0: Major Version Number = 5.2.1", driver.Results);
                Assert.Equal(new[] { false, true, true, false }, new[] { "Controller IP Address", "HMI IP Address", "EB07 Version", "CAN Status" }
                                                                 .Select(item => driver.Enabled("Controller", item)));
                Assert.False(driver.Enabled("Profiling", "Run Profiling"));
                Assert.False(driver.Enabled("Profiling", "Task Switching Trace Recording"));
            }
        }

        [Fact]
        public void LoadSendsThePumpDataAndTheFlaggedLimitsAndTheProgressReachesTheEnd()
        {
            using (var driver = new MainFormDriver(Found))
            {
                var unit = driver.Form.State;
                var progress = new List<short>();
                unit.AttachProgressbarHandler((s, e) => progress.Add(e.Percentage));
                File.WriteAllText(file, "<CONFIG><EFlow2><NumberOfPlungers>5</NumberOfPlungers><Stroke>7.5</Stroke></EFlow2>" + Limits + "</CONFIG>");

                Assert.True(Load(unit, CancellationToken.None));

                Assert.True(unit.UnitTypesMatch());
                Assert.Equal(Hex(new byte[] { 5 }, 1f, 7.5f, 5.25f, 0.85f), Stored(0x1B, 0, 0));
                Assert.Equal(Hex(7.5f, 0f), Stored(0x1E, 2, 2));
                Assert.Equal(Hex(0f, 2.5f), Stored(0x1E, 19, 2));
                Assert.Equal(string.Empty, Stored(0x1E, 3, 2));
                MainFormDriver.WaitFor(() => driver.Ui(() => progress.LastOrDefault()) == 10000);
            }
        }

        [Fact]
        public void CancelStopsTheLoadAfterThePumpDataBeforeTheLimits()
        {
            using (var driver = new MainFormDriver(Found))
            {
                File.WriteAllText(file, "<CONFIG><EFlow2/>" + Limits + "</CONFIG>");
                var cancel = new CancellationTokenSource();
                cancel.Cancel();

                var error = Assert.Throws<AggregateException>(() => Load(driver.Form.State, cancel.Token));

                Assert.IsAssignableFrom<OperationCanceledException>(error.InnerException);
                Assert.Equal(Hex(new byte[] { 1 }, 1f, 8f, 5.25f, 0.85f), Stored(0x1B, 0, 0));
                Assert.Equal(string.Empty, Stored(0x1E, 2, 2));
            }
        }

        [Fact]
        public void RetrieveSavesAFileThatLoadAndRetrieveGiveBack()
        {
            string first;
            using (var driver = new MainFormDriver(Memory()))
            {
                var unit = driver.Form.State;
                var progress = new List<short>();
                unit.AttachProgressbarHandler((s, e) => progress.Add(e.Percentage));
                first = Retrieve(unit);
                MainFormDriver.WaitFor(() => driver.Ui(() => progress.LastOrDefault()) == 10000);
            }

            foreach (var expected in new[] { "<NumberOfPlungers>3</NumberOfPlungers>", "<PumpGearRatio>4.50</PumpGearRatio>", "<ID1 Description=\"Motor Phase A/B RMS Current\">",
                                             "<Shutdown_Limit>100.00</Shutdown_Limit>", "<ID32 Description=\"\">", "<Alarm_Limit>121.00</Alarm_Limit>", "product type: V808" })
            {
                Assert.Contains(expected, first);
            }

            using (var driver = new MainFormDriver(Found))
            {
                var unit = driver.Form.State;
                File.WriteAllText(file, first);
                Assert.True(Load(unit, CancellationToken.None));
                Assert.Equal(Undated(first), Undated(Retrieve(unit)));
                Assert.NotEqual(first.Split('\n').Length, Undated(first).Length);
            }
        }

        [Fact]
        public void ReadingAFileWithoutPumpDataTakesTheBoardsPumpData()
        {
            using (var driver = new MainFormDriver(Memory()))
            {
                var unit = driver.Form.State;
                File.WriteAllText(file, "<CONFIG/>");
                unit.XmlFileName = file;
                Assert.True(driver.Ui(() => unit.ReadParameterFile()));
                unit.SaveParameterFile();

                Assert.Contains("<Stroke>8.00</Stroke>", File.ReadAllText(file));
            }
        }

        [Fact]
        public void AFileThatIsNotABlenderMotorControllerParameterFileIsRefused()
        {
            using (var driver = new MainFormDriver(Found))
            {
                var unit = driver.Form.State;
                unit.XmlFileName = file;
                File.WriteAllText(file, "TimeStamp,TaskID\r\n1000,0\r\n");
                Assert.False(driver.Ui(() => unit.ReadParameterFile()));
                Assert.Contains("root level", driver.LastMessage);

                File.WriteAllText(file, "<CONFIG><EFlow2><Stroke>long</Stroke></EFlow2></CONFIG>");
                Assert.False(driver.Ui(() => unit.ReadParameterFile()));
            }
        }

        [Fact]
        public void ControllerItemsShowTheHmiAddressesAndTheEb07Version()
        {
            using (var driver = new MainFormDriver(Memory()))
            {
                driver.Click("Controller", "HMI IP Address");
                Assert.Equal(new[] { " 192.168.11.20", " 192.168.11.21" }, driver.Results.Where(l => l.StartsWith(" 192")));
                driver.Click("Controller", "EB07 Version");
                Assert.Contains("EB07 Version: 2.1", driver.Results);
            }
        }

        private bool Load(IBrivilixUnit unit, CancellationToken token)
        {
            unit.XmlFileName = file;
            Assert.True(unit.ReadParameterFile());
            return Task.Run(() => unit.SetStwParameters(token)).Result;
        }

        private string Retrieve(IBrivilixUnit unit)
        {
            Assert.True(Task.Run(() => unit.RequestStwParameters(CancellationToken.None)).Result);
            unit.XmlFileName = file;
            unit.SaveParameterFile();
            return File.ReadAllText(file);
        }

        private static string[] Undated(string xml)
        {
            return xml.Split('\n').Where(l => !l.Contains("Generated on:")).ToArray();
        }

        private static string Stored(int pk, int ch, int el)
        {
            Assert.True(SscpManager.Instance.SendSscpQuery((byte)pk, (byte)ch, (byte)el, 0));
            var buffer = new byte[ControllerSscpSww.RXDBLEN];
            SscpManager.Instance.GetQueryReplyPacket(out _, out _, out _, out _, buffer, out byte len);
            return BitConverter.ToString(buffer, 0, len).Replace('-', ' ');
        }

        private static string Hex(params object[] values)
        {
            var bytes = values.SelectMany(v => v is float ? BitConverter.GetBytes((float)v) : v is string ? Encoding.ASCII.GetBytes((string)v) : (byte[])v);
            return BitConverter.ToString(bytes.ToArray()).Replace('-', ' ');
        }

        private static string Record(int pk, int ch, int el, params object[] payload)
        {
            return string.Format("{0:X2} {1:X2} {2:X2} 00: {3}", pk, ch, el, Hex(payload));
        }

        /// <summary>
        /// A controller holding its version, pump data, all 32 limit slots, HMI addresses and EB07 version.
        /// </summary>
        private static string[] Memory()
        {
            return new[]
            {
                Found, Record(0x10, 0, 0, "5.2.1"), Record(0x1B, 0, 0, new byte[] { 3 }, 4.5f, 8f, 5.25f, 0.85f),
                Record(0x30, 4, 0, "192.168.11.20", new byte[35], "192.168.11.21", new byte[35]), Record(0x31, 1, 0, "Version=STWAC00xE-2.1;Date=020218"),
            }.Concat(Enumerable.Range(0, 32).Select(i => Record(0x1E, i, 1, 100f + i, 90f + i))).ToArray();
        }
    }
}
