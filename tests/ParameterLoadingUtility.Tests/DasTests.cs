/*
 * Checks the DAS units through the main window: the search and its menu switches, load and
 * retrieve of the XML parameter file, and the CAN status and IP configuration items. Controller
 * lists the memory records of a populated unit, and ParameterFile is a sparse file in the writer's
 * form. Stored reads back what a load sent, keyed by packet, channel and element 5. Item names
 * number from 1 while record channels count from 0, so DAS_FIO_20 is stored under channel 19.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ParameterLoadingUtility.BrivilixUnits;
using ParameterLoadingUtility.Communications;
using ParameterLoadingUtility.Forms;
using Xunit;
using static ParameterLoadingUtility.Tests.MainFormDriver;

namespace ParameterLoadingUtility.Tests
{
    public class DasTests
    {
        /// <summary>
        /// Payload 0x1F makes the search report a Das; 0x20 gives DasSuitcase.
        /// </summary>
        private const string DasRecord = "02 80 07 05: 1F";

        // A controller holding the firmware text, analog ins 1 and 6, frequency in 3, channels 1
        // and 20, alarm 2, the IP configuration and the CAN status.
        private static readonly string[] Controller =
        {
            DasRecord,
            "08 00 05 00: 44 41 53 20 32 2E 37 2E 31 00 00 00 00 00 00 00",
            "01 00 05 00: 01 04 00 00 00 3F 00 00 A0 3F 00 00 00 C0 00 00 00 00 00 00 A0 41 00 00 80 40 00 00 C8 42 00 00 00 00",
            "01 05 05 00: 02 08 CD CC CC 3D CD CC 4C 3E 9A 99 99 3E CD CC CC 3E 00 00 28 41 00 00 C0 3F 00 00 7A 43 00 00 C8 C1",
            "03 02 05 00: 01 03 00 00 48 41 00 00 7A 44 00 00 00 00",
            "04 00 05 00: 01 02 03 04 05",
            "04 13 05 00: 09 08 07 06 01",
            "05 01 05 00: 00 00 BF 42 00 00 A8 C0",
            "30 02 00 00: 63 0B A8 C0 00 FF FF FF 01 0B A8 C0 00 00 00 00 00 00 00 00",
            "30 03 00 00: 00 00 00 05 00 00 00 00 00 00 00 00 00 00 00 00 01 02 03 00 00 00 00 00 00 00 00 00 00 00 00 00 "
            + "01 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00",
        };

        // A parameter file in the writer's form: analog ins 1 and 3, frequency in 20, channel 1 and
        // alarm 2; children left out read as 0.
        private const string ParameterFile =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><DAS_FRAC_UNIT_PARAMETER><DAS_FRAC_UNIT_AIO_CONFIG>"
            + "<DAS_AIO_1><AIO_STATUS>1</AIO_STATUS></DAS_AIO_1>"
            + "<DAS_AIO_3><AIO_STATUS>2</AIO_STATUS><AIO_AVG_COUNTS>8</AIO_AVG_COUNTS><AIO_COEFFICIENT_1>1.5</AIO_COEFFICIENT_1>"
            + "<AIO_MIN_ENG_UNIT>-25</AIO_MIN_ENG_UNIT></DAS_AIO_3></DAS_FRAC_UNIT_AIO_CONFIG>"
            + "<DAS_FRAC_UNIT_FIO_CONFIG><DAS_FIO_20><FIO_K_FACTOR>12.5</FIO_K_FACTOR></DAS_FIO_20></DAS_FRAC_UNIT_FIO_CONFIG>"
            + "<DAS_CH_CONFIG><DAS_CH_1><DAS_CH_TYPE_2>3</DAS_CH_TYPE_2><DAS_CH_OPERATION>5</DAS_CH_OPERATION></DAS_CH_1></DAS_CH_CONFIG>"
            + "<DAS_FRAC_UNIT_DIO_CONFIG><DAS_DIO_2><ALARM_HIGH_LIMIT>95.5</ALARM_HIGH_LIMIT><ALARM_LOW_LIMIT>-5.25</ALARM_LOW_LIMIT>"
            + "</DAS_DIO_2></DAS_FRAC_UNIT_DIO_CONFIG></DAS_FRAC_UNIT_PARAMETER>";

        [Theory]
        [InlineData("1F", "Das")]
        [InlineData("20", "DasSuitcase")]
        public void SearchFindsADasWithItsFirmwareAndSwitchedMenu(string type, string name)
        {
            // Controller without its first record, the Das type, with the type under test
            // appended.
            using (var driver = new MainFormDriver(Controller.Skip(1).Concat(new[] { "02 80 07 05: " + type }).ToArray()))
            {
                Assert.IsType<Das>(driver.Form.State);
                Assert.Equal("Brivilix DasChem controller found. Unit type: " + name, driver.LastMessage);
                Assert.StartsWith(name, driver.StatusText);
                // The firmware text comes from record 0x08.
                Assert.Contains("Controller 0.0.0.0: Major Version Number = DAS 2.7.1", driver.Results);
                Assert.True(driver.Enabled("Controller", "Controller IP Address"));
                // Under the current settings, the HMI address, EB07 version and profiling items
                // stay off for these units.
                Assert.False(driver.Enabled("Controller", "HMI IP Address"));
                Assert.False(driver.Enabled("Controller", "EB07 Version"));
                Assert.True(driver.Enabled("Controller", "CAN Status"));
                Assert.False(driver.Enabled("Profiling", "Run Profiling"));
            }
        }

        [Fact]
        public void ADataUnitFollowsTheDataunitSwitchesNotTheWcuOnes()
        {
            var settings = Settings.Default;
            // Settings.Default is shared and persisted, so the four switches are kept here and
            // written back and saved in the finally block.
            var saved = new[] { settings.DasDataunitCanBusStatusRetrievalEnabled, settings.DasDataunitEb07VersionRetrievalEnabled, settings.DasWcuCanBusStatusRetrievalEnabled, settings.DasWcuEb07VersionRetrievalEnabled };
            try
            {
                // The data-unit switches are set opposite to the WCU ones, so each menu state
                // shows which pair the unit follows.
                settings.DasDataunitCanBusStatusRetrievalEnabled = false;
                settings.DasDataunitEb07VersionRetrievalEnabled = true;
                settings.DasWcuCanBusStatusRetrievalEnabled = true;
                settings.DasWcuEb07VersionRetrievalEnabled = false;
                using (var driver = new MainFormDriver(DasRecord))
                {
                    Assert.False(driver.Enabled("Controller", "CAN Status"));
                    Assert.True(driver.Enabled("Controller", "EB07 Version"));
                }
            }
            finally
            {
                settings.DasDataunitCanBusStatusRetrievalEnabled = saved[0];
                settings.DasDataunitEb07VersionRetrievalEnabled = saved[1];
                settings.DasWcuCanBusStatusRetrievalEnabled = saved[2];
                settings.DasWcuEb07VersionRetrievalEnabled = saved[3];
                settings.Save();
            }
        }

        [Fact]
        public void LoadSendsTheFileWithProgressAndCancelStopsPartWay()
        {
            using (var driver = new MainFormDriver(DasRecord))
            {
                // An already-cancelled token still lets the first analog record through before the
                // load throws. AIO 1 is stored, but AIO 3 (channel 2) is not.
                Assert.Throws<OperationCanceledException>(() => driver.Load(ParameterFile, new CancellationToken(true)));
                Assert.True(driver.Form.State.UnitTypesMatch());
                Assert.Equal(1, SscpManager.FromBytes<Aio>(Stored(0x01, 0, 5), 0).AioStatus);
                Assert.Empty(Stored(0x01, 2, 5));

                var progress = driver.Progress();
                Assert.True(driver.Load(ParameterFile, CancellationToken.None));
                // A full load reports 128 times and ends at 10000.
                Assert.Equal(128, progress.Count);
                Assert.Equal(10000, progress.Last());

                var aio = SscpManager.FromBytes<Aio>(Stored(0x01, 2, 5), 0);
                // AIO 3 holds the file's status 2, count 8, coefficient 1.5 and minimum -25.
                // HighLimit is absent from the file, so it is 0.
                Assert.Equal(new object[] { (byte)2, (byte)8, 1.5f, -25f, 0f }, new object[] { aio.AioStatus, aio.AvgCounts, aio.Coefficient1, aio.MinimumInEngUnit, aio.HighLimit });
                Assert.Equal(12.5f, SscpManager.FromBytes<Fio>(Stored(0x03, 19, 5), 0).KFactor);
                // DAS_CH_1 goes to packet 4 channel 0: type 2 = 3 sits at byte 2 and operation 5
                // at byte 4, and the rest are 0.
                Assert.Equal(new byte[] { 0, 0, 3, 0, 5 }, Stored(0x04, 0, 5));
                var alarm = SscpManager.FromBytes<Alarm>(Stored(0x05, 1, 5), 0);
                // DAS_DIO_2 is stored as an alarm under packet 5 channel 1.
                Assert.Equal(new[] { 95.5f, -5.25f }, new[] { alarm.HighLimit, alarm.LowLimit });
                // FIO 1 is not in the file, and nothing is written under its key.
                Assert.Empty(Stored(0x03, 0, 5));
            }
        }

        [Fact]
        public void RetrieveSavesTheControllerAndItsFileLoadsBackToTheSameFile()
        {
            string xml;
            using (var driver = new MainFormDriver(Controller))
            {
                var progress = driver.Progress();
                xml = driver.Retrieve();
                // Retrieve reports 85 times.
                Assert.Equal(24 + 20 + 20 + 20 + 1, progress.Count);
                Assert.Equal(10000, progress.Last());
            }

            // The file is indented with CRLF line ends, and AIO 1's values come from record 01 00
            // 05 00.
            Assert.Contains("<DAS_AIO_1>\r\n            <AIO_STATUS>1</AIO_STATUS>\r\n            <AIO_AVG_COUNTS>4</AIO_AVG_COUNTS>\r\n"
                            + "            <AIO_COEFFICIENT_0>0.5</AIO_COEFFICIENT_0>\r\n            <AIO_COEFFICIENT_1>1.25</AIO_COEFFICIENT_1>", xml);
            Assert.Contains("<AIO_MIN_ENG_UNIT>-25</AIO_MIN_ENG_UNIT>", xml);
            Assert.Contains("<DAS_FIO_3>", xml);
            Assert.Contains("<FIO_K_FACTOR>12.5</FIO_K_FACTOR>", xml);
            // Record 04 13 is channel 0x13 = 19 and is saved as DAS_CH_20.
            Assert.Contains("<DAS_CH_20>\r\n            <DAS_CH_TYPE_1>9</DAS_CH_TYPE_1>", xml);
            Assert.Contains("<DAS_DIO_2>\r\n            <ALARM_HIGH_LIMIT>95.5</ALARM_HIGH_LIMIT>\r\n            <ALARM_LOW_LIMIT>-5.25</ALARM_LOW_LIMIT>", xml);
            // AIO 2 has no record in the controller, so it gets no element.
            Assert.DoesNotContain("<DAS_AIO_2>", xml);

            using (var driver = new MainFormDriver(DasRecord))
            {
                Assert.True(driver.Load(xml, CancellationToken.None));
                // Loading the saved file into an empty Das and retrieving again gives the same
                // text, apart from the Generated-by comment.
                Assert.Equal(Undated(xml), Undated(driver.Retrieve()));
            }

            // The saved file does carry that comment, so the comparison above strips something.
            Assert.NotEqual(xml, Undated(xml));
        }

        [Fact]
        public void LoadRefusesAFileThatIsNoParameterFileAndKeepsWhatWasRead()
        {
            using (var driver = new MainFormDriver(DasRecord))
            {
                var unit = (Das)driver.Form.State;
                unit.XmlFileName = driver.TempFile(ParameterFile);
                // A valid file is read first, so its values are in the unit.
                Assert.True(unit.ReadParameterFile());

                unit.XmlFileName = driver.TempFile("TimeStamp,TaskID\r\n0,1\r\n");
                driver.Messages.Clear();
                Assert.False(unit.ReadParameterFile());
                Assert.Single(driver.Messages);
                // The CSV text fails as XML, and the message carries the XmlException's text.
                Assert.Contains("Data at the root level is invalid", driver.LastMessage);
                // The failed read kept the earlier values, so sending still writes FIO 20's K
                // factor of 12.5.
                Assert.True(unit.SetStwParameters(CancellationToken.None));
                Assert.Equal(12.5f, SscpManager.FromBytes<Fio>(Stored(0x03, 19, 5), 0).KFactor);

                // An AIO status of 300 does not fit the byte the status is held in, so the read
                // fails with one message.
                unit.XmlFileName = driver.TempFile(ParameterFile.Replace("<AIO_STATUS>2</AIO_STATUS>", "<AIO_STATUS>300</AIO_STATUS>"));
                driver.Messages.Clear();
                Assert.False(unit.ReadParameterFile());
                Assert.Single(driver.Messages);
            }
        }

        [Fact]
        public void ControllerItemsShowTheCanStatusAndTheIpConfiguration()
        {
            using (var driver = new MainFormDriver(Controller))
            {
                driver.Click("Controller", "CAN Status");
                var results = driver.Results;
                // Port 1 shows six values on the lines after its header line.
                var port = Array.IndexOf(results, "\nCAN-Port 1 : ");
                Assert.Equal(new[] { "  6", "\t1", "\t2", "\t3", "\tOK", "\tYes" }, results.Skip(port + 1).Take(6));
                // The frame count line ends in ?? for frames with APDU errors.
                Assert.Contains("BrivilixUnit Total Frame Count: 22\t\tFrames with APDU Error  : ??", results);

                var form = driver.OpenFromMenu<IpConfigForm>("Controller", "Controller IP Address");
                var texts = driver.Ui(() =>
                {
                    var boxes = Find<TextBox>(form).Select(t => t.Text).ToArray();
                    form.Close();
                    return boxes;
                });
                // Record 30 02 holds three little-endian words shown as addresses with the last
                // stored byte first: 63 0B A8 C0 reads as 192.168.11.99.
                Assert.Equal(new[] { "192.168.11.99", "255.255.255.0", "192.168.11.1" }, texts);
            }
        }
    }
}
