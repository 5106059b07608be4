using System;
using System.IO;
using System.Linq;
using System.Threading;
using ParameterLoadingUtility.BrivilixUnits;
using Xunit;
using static ParameterLoadingUtility.Tests.MainFormDriver;

namespace ParameterLoadingUtility.Tests
{
    /// <summary>
    /// The BlenderMotorController (unit type 13) as the main window creates it, on the PCAN stand-in.
    /// </summary>
    public sealed class BlenderMotorControllerTests
    {
        private const string Found = "02 80 07 05: 0D";

        private const string Limits = "<AlarmAndShutdownLimits><ID3><Shutdown_Limit>7.5</Shutdown_Limit></ID3>" +
                                      "<ID20><Alarm_Limit>2.5</Alarm_Limit></ID20></AlarmAndShutdownLimits>";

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
                var progress = driver.Progress();

                Assert.True(driver.Load("<CONFIG><EFlow2><NumberOfPlungers>5</NumberOfPlungers><Stroke>7.5</Stroke></EFlow2>" + Limits + "</CONFIG>", CancellationToken.None));

                Assert.True(driver.Form.State.UnitTypesMatch());
                Assert.Equal(Bytes(new byte[] { 5 }, 1f, 7.5f, 5.25f, 0.85f), Stored(0x1B, 0, 0));
                Assert.Equal(Bytes(7.5f, 0f), Stored(0x1E, 2, 1));
                Assert.Equal(Bytes(0f, 2.5f), Stored(0x1E, 19, 1));
                Assert.Empty(Stored(0x1E, 3, 1));
                Assert.Equal(10000, progress.Last());
            }
        }

        [Fact]
        public void CancelStopsTheLoadAfterThePumpDataBeforeTheLimits()
        {
            using (var driver = new MainFormDriver(Found))
            {
                Assert.ThrowsAny<OperationCanceledException>(() => driver.Load("<CONFIG><EFlow2/>" + Limits + "</CONFIG>", new CancellationToken(true)));

                Assert.Equal(Bytes(new byte[] { 1 }, 1f, 8f, 5.25f, 0.85f), Stored(0x1B, 0, 0));
                Assert.Empty(Stored(0x1E, 2, 2));
            }
        }

        [Fact]
        public void RetrieveSavesAFileWhoseEditedPumpDataAndLimitsLoadAndANewSearchAndRetrieveGiveBack()
        {
            using (var driver = new MainFormDriver(Memory()))
            {
                var progress = driver.Progress();
                var first = driver.Retrieve();
                Assert.Equal(10000, progress.Last());
                foreach (var expected in new[] { "<NumberOfPlungers>3</NumberOfPlungers>", "<PumpGearRatio>4.50</PumpGearRatio>", "<ID1 Description=\"Motor Phase A/B RMS Current\">",
                                                 "<Shutdown_Limit>102.00</Shutdown_Limit>", "<ID32 Description=\"\">", "<Alarm_Limit>121.00</Alarm_Limit>", "product type: V808" })
                {
                    Assert.Contains(expected, first);
                }

                var edited = first.Replace("<NumberOfPlungers>3<", "<NumberOfPlungers>5<").Replace("<Shutdown_Limit>102.00<", "<Shutdown_Limit>7.50<")
                                  .Replace("<Alarm_Limit>121.00<", "<Alarm_Limit>2.50<");
                Assert.True(driver.Load(edited, CancellationToken.None));
                var loaded = driver.Form.State;
                driver.Click("Search");

                Assert.NotSame(loaded, driver.Form.State);
                Assert.Equal(Undated(edited), Undated(driver.Retrieve()));
            }
        }

        [Fact]
        public void ReadingAFileWithoutPumpDataTakesTheBoardsPumpData()
        {
            using (var driver = new MainFormDriver(Memory()))
            {
                var unit = driver.Form.State;
                unit.XmlFileName = driver.TempFile("<CONFIG/>");
                Assert.True(driver.Ui(() => unit.ReadParameterFile()));
                unit.SaveParameterFile();

                Assert.Contains("<Stroke>8.00</Stroke>", File.ReadAllText(unit.XmlFileName));
            }
        }

        [Fact]
        public void AFileThatIsNotABlenderMotorControllerParameterFileIsRefused()
        {
            using (var driver = new MainFormDriver(Found))
            {
                var unit = driver.Form.State;
                unit.XmlFileName = driver.TempFile("TimeStamp,TaskID\r\n1000,0\r\n");
                Assert.False(driver.Ui(() => unit.ReadParameterFile()));
                Assert.Contains("root level", driver.LastMessage);

                File.WriteAllText(unit.XmlFileName, "<CONFIG><EFlow2><Stroke>long</Stroke></EFlow2></CONFIG>");
                Assert.False(driver.Ui(() => unit.ReadParameterFile()));
            }
        }

        [Fact]
        public void LoadDropsTheLimitsOfTheFileReadBefore()
        {
            using (var driver = new MainFormDriver(Found))
            {
                var unit = driver.Form.State;
                unit.XmlFileName = driver.TempFile("<CONFIG>" + Limits + "</CONFIG>");
                Assert.True(driver.Ui(() => unit.ReadParameterFile()));
                Assert.True(driver.Load("<CONFIG><AlarmAndShutdownLimits><ID20><Alarm_Limit>2.5</Alarm_Limit></ID20></AlarmAndShutdownLimits></CONFIG>", CancellationToken.None));
                Assert.Empty(Stored(0x1E, 2, 1));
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

        /// <summary>
        /// A controller holding its version, pump data, all 32 limit slots, HMI addresses and EB07 version.
        /// </summary>
        private static string[] Memory()
        {
            return new[]
            {
                Found, Record(0x10, 0, 0, 0, "5.2.1"), Record(0x1B, 0, 0, 0, new byte[] { 3 }, 4.5f, 8f, 5.25f, 0.85f),
                Record(0x30, 4, 0, 0, "192.168.11.20", new byte[35], "192.168.11.21", new byte[35]), Record(0x31, 1, 0, 0, "Version=STWAC00xE-2.1;Date=020218"),
            }.Concat(Enumerable.Range(0, 32).Select(i => Record(0x1E, i, 1, 0, 100f + i, 90f + i))).ToArray();
        }
    }
}
