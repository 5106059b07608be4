using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ParameterLoadingUtility.BrivilixUnits;
using ParameterLoadingUtility.Communications;
using Xunit;

namespace ParameterLoadingUtility.Tests
{
    public class TwinPumperTests
    {
        private const string TwinPumperRecord = "02 80 07 05: 34";

        /// <summary>
        /// A controller holding firmware 12345, display unit 3 and one channel of each kind, on the
        /// channels whose old packet numbers collided (AIN 7 = FIN 1 = 0x11, PID 0 = 0x17, DIN 0).
        /// </summary>
        private static readonly string[] ControllerRecords =
        {
            TwinPumperRecord,
            "07 00 00 F0: " + Hex(12345u),
            "09 00 00 F0: " + Hex((short)3),
            "0A 07 00 F0: " + Hex((byte)1, (byte)4, 1.5f, 2.25f, -0.5f, 0f, 20f, 4f, 0f, 0f),
            "10 01 00 F0: " + Hex((byte)2, (byte)8, 0.75f, 100f, 5f),
            "17 00 00 F0: " + Hex((ushort)900, 50f, 80f, 0.5f, (byte)1, (byte)0, (byte)0, (byte)0, 25f, 1.25f, 0.125f, 0f),
            "1A 00 00 F0: " + Hex((ushort)10, (byte)0)
        };

        private const string LoadFile =
            "<A1><IDA name=\"HMI display unit\">2</IDA>" +
            "<AnalogInSetting><Item3 name=\"a\"><Type>1</Type><Coefficient0>2.5</Coefficient0></Item3></AnalogInSetting>" +
            "<DigitalInSetting><Din16 name=\"d\"><FilterOrder>7</FilterOrder></Din16></DigitalInSetting></A1>";

        [Fact]
        public void SearchCreatesTheTwinPumperAndEnablesItsItems()
        {
            using (var driver = new MainFormDriver(TwinPumperRecord))
            {
                Assert.IsType<TwinPumper>(driver.Form.State);
                Assert.Equal("Brivilix TwinPumper controller found.", driver.LastMessage);
                Assert.Contains("Brivilix TwinPumper controller found.", driver.Results);
                Assert.StartsWith("TwinPumper", driver.StatusText);
                Assert.True(driver.Ui(() => MainFormDriver.Find<SimpleButton>(driver.Form).Single(b => b.Text == "Load").Enabled));
                Assert.False(driver.Enabled("Controller", "Controller IP Address"));
                Assert.False(driver.Enabled("Profiling", "Run Profiling"));
            }
        }

        [Fact]
        public void SearchShowsTheFirmwareVersionTheControllerHolds()
        {
            using (var driver = new MainFormDriver(ControllerRecords))
            {
                Assert.Contains("Controller 0.0.0.0: Major Version Number = 12345", driver.Results);
            }
        }

        [Fact]
        public async Task LoadSendsEachChannelOnItsPacketUntilCancelledAndMovesTheBarToTheEnd()
        {
            using (var driver = new MainFormDriver(TwinPumperRecord))
            {
                var unit = driver.Form.State;
                unit.XmlFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
                File.WriteAllText(unit.XmlFileName, LoadFile);
                Assert.True(unit.ReadParameterFile());
                Assert.True(unit.UnitTypesMatch());

                var cancelled = new CancellationTokenSource();
                cancelled.Cancel();
                await Assert.ThrowsAsync<OperationCanceledException>(() => Task.Run(() => unit.SetStwParameters(cancelled.Token)));
                Assert.Equal(new byte[] { 2, 0 }, Held(0x09, 0));
                Assert.Empty(Held(0x0a, 2));

                Assert.True(await Task.Run(() => unit.SetStwParameters(CancellationToken.None)));
                Assert.Equal(new byte[] { 1, 1 }.Concat(BitConverter.GetBytes(2.5f)), Held(0x0a, 2).Take(6));
                Assert.Equal(34, Held(0x0a, 2).Length);
                Assert.Equal(new byte[] { 7, 0, 0 }, Held(0x1a, 15));
                Assert.Equal(10000, driver.Ui(() => Convert.ToInt32(MainFormDriver.Find<ProgressBarControl>(driver.Form).Single().EditValue)));
                File.Delete(unit.XmlFileName);
            }
        }

        [Fact]
        public async Task RetrieveSavesWhatTheControllerHoldsAndLoadingThatFileGivesItBack()
        {
            var first = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var second = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            using (var driver = new MainFormDriver(ControllerRecords))
            {
                await Retrieve(driver, first);
            }

            var saved = File.ReadAllText(first);
            Assert.Contains("<IDA name=\"HMI display unit\">3</IDA>", saved);
            Assert.Contains("<Item8 name=\"Analog input 028\">\r\n      <Type>1</Type>\r\n      <FilterOrder>4</FilterOrder>\r\n      <Coefficient0>1.5</Coefficient0>", saved.Replace(Environment.NewLine, "\r\n"));
            Assert.Contains("<KFactor>0.75</KFactor>", saved);
            Assert.Contains("<Mode name=\"Online\">1</Mode>", saved);
            Assert.Contains("<Din1 name=\"Digital input 001\">", saved);

            using (var driver = new MainFormDriver(TwinPumperRecord))
            {
                var unit = driver.Form.State;
                unit.XmlFileName = first;
                Assert.True(unit.ReadParameterFile());
                Assert.True(await Task.Run(() => unit.SetStwParameters(CancellationToken.None)));
                await Retrieve(driver, second);
            }

            Func<string, string[]> withoutDate = file => File.ReadAllLines(file).Where(line => !line.Contains("Generated on:")).ToArray();
            Assert.Equal(withoutDate(first), withoutDate(second));
            File.Delete(first);
            File.Delete(second);
        }

        [Fact]
        public void LoadRefusesAFileThatIsNotATwinPumperParameterFile()
        {
            using (var driver = new MainFormDriver(TwinPumperRecord))
            {
                var unit = driver.Form.State;
                unit.XmlFileName = Path.GetTempFileName();
                File.WriteAllText(unit.XmlFileName, "not a parameter file");
                driver.Messages.Clear();
                Assert.False(unit.ReadParameterFile());
                Assert.Single(driver.Messages);

                File.WriteAllText(unit.XmlFileName, "<A1><IDA>three</IDA></A1>");
                Assert.False(unit.ReadParameterFile());
                File.Delete(unit.XmlFileName);
            }
        }

        [Fact]
        public void AFileWithoutADisplayUnitSavesWithoutOneAndMissingValuesTakeTheirDefaults()
        {
            using (var driver = new MainFormDriver(TwinPumperRecord))
            {
                var unit = driver.Form.State;
                unit.XmlFileName = Path.GetTempFileName();
                File.WriteAllText(unit.XmlFileName, LoadFile);
                Assert.True(unit.ReadParameterFile());
                File.WriteAllText(unit.XmlFileName, "<A1><FrequencyInSetting><Item2 name=\"f\" /></FrequencyInSetting></A1>");
                Assert.True(unit.ReadParameterFile());
                unit.SaveParameterFile();

                var saved = File.ReadAllText(unit.XmlFileName);
                Assert.DoesNotContain("IDA", saved);
                Assert.DoesNotContain("Item3", saved);
                Assert.Contains("<Type>0</Type>", saved);
                Assert.Contains("<FilterOrder>1</FilterOrder>", saved);
                File.Delete(unit.XmlFileName);
            }
        }

        private static async Task Retrieve(MainFormDriver driver, string file)
        {
            var unit = driver.Form.State;
            Assert.True(await Task.Run(() => unit.RequestStwParameters(CancellationToken.None)));
            Assert.Equal(10000, driver.Ui(() => Convert.ToInt32(MainFormDriver.Find<ProgressBarControl>(driver.Form).Single().EditValue)));
            unit.XmlFileName = file;
            unit.SaveParameterFile();
        }

        /// <summary>What the controller holds for a packet's channel (element 0, address 0xf0).</summary>
        private static byte[] Held(byte pknum, byte chnum)
        {
            var sscp = SscpManager.Instance;
            Assert.True(sscp.SendSscpQuery(pknum, chnum, 0x00, 0xf0));
            var buffer = new byte[ControllerSscpSww.RXDBLEN];
            sscp.GetQueryReplyPacket(out _, out _, out _, out _, buffer, out byte len);
            return buffer.Take(len).ToArray();
        }

        private static string Hex(params object[] fields)
        {
            return string.Join(" ", fields.SelectMany(field =>
                field is byte ? new[] { (byte)field } :
                field is short ? BitConverter.GetBytes((short)field) :
                field is ushort ? BitConverter.GetBytes((ushort)field) :
                field is uint ? BitConverter.GetBytes((uint)field) :
                BitConverter.GetBytes((float)field)).Select(b => b.ToString("X2")));
        }
    }
}
