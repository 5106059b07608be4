/*
 * Runs the main form through MainFormDriver against simulated controller records to check how a
 * TwinPumper unit is found, loaded, retrieved and read from or saved to parameter files. Each test
 * builds its own driver in a using block, and the search result is already in place once the
 * constructor returns. TwinPumperRecord alone lets search create the unit, while ControllerRecords
 * also supplies stored channel values to retrieve. Results are checked through stored packets,
 * saved XML, messages and the progress bar.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DevExpress.XtraEditors;
using ParameterLoadingUtility.BrivilixUnits;
using Xunit;
using static ParameterLoadingUtility.Tests.MainFormDriver;

namespace ParameterLoadingUtility.Tests
{
    public class TwinPumperTests
    {
        /// <summary>
        /// On its own, this record is enough for search to create a TwinPumper with no channel
        /// data, so tests that only need the unit present use it.
        /// </summary>
        private const string TwinPumperRecord = "02 80 07 05: 34";

        /// <summary>
        /// A controller holding firmware 12345, display unit 3 and one channel of each kind, on the
        /// channels whose old packet numbers collided (AIN 7 = FIN 1 = 0x11, PID 0 = 0x17, DIN 0).
        /// </summary>
        private static readonly string[] ControllerRecords =
        {
            TwinPumperRecord,
            Record(0x07, 0, 0, 0xF0, 12345u),
            Record(0x09, 0, 0, 0xF0, (short)3),
            Record(0x0A, 7, 0, 0xF0, (byte)1, (byte)4, 1.5f, 2.25f, -0.5f, 0f, 20f, 4f, 0f, 0f),
            Record(0x10, 1, 0, 0xF0, (byte)2, (byte)8, 0.75f, 100f, 5f),
            Record(0x17, 0, 0, 0xF0, (ushort)900, 50f, 80f, 0.5f, (byte)1, (byte)0, (byte)0, (byte)0, 25f, 1.25f, 0.125f, 0f),
            Record(0x1A, 0, 0, 0xF0, (ushort)10, (byte)0)
        };

        /// <summary>
        /// Sets display unit 2, analog item 3 with type 1 and coefficient 2.5, and digital item
        /// Din16 with filter order 7. Items are numbered from one, so Item3 is stored on channel 2
        /// and Din16 on channel 15.
        /// </summary>
        private const string LoadFile =
            "<A1><IDA name=\"HMI display unit\">2</IDA>" +
            "<AnalogInSetting><Item3 name=\"a\"><Type>1</Type><Coefficient0>2.5</Coefficient0></Item3></AnalogInSetting>" +
            "<DigitalInSetting><Din16 name=\"d\"><FilterOrder>7</FilterOrder></Din16></DigitalInSetting></A1>";

        [Fact]
        public void SearchCreatesTheTwinPumperAndEnablesItsItems()
        {
            // The driver is disposed at the end of the block, so each test starts from a fresh
            // form.
            using (var driver = new MainFormDriver(TwinPumperRecord))
            {
                Assert.IsType<TwinPumper>(driver.Form.State);
                Assert.Equal("Brivilix TwinPumper controller found.", driver.LastMessage);
                Assert.Contains("Brivilix TwinPumper controller found.", driver.Results);
                Assert.StartsWith("TwinPumper", driver.StatusText);
                Assert.True(driver.Ui(() => Find<SimpleButton>(driver.Form).Single(b => b.Text == "Load").Enabled));
                // A TwinPumper leaves these menu items disabled even though Load is enabled.
                Assert.False(driver.Enabled("Controller", "Controller IP Address"));
                Assert.False(driver.Enabled("Profiling", "Run Profiling"));
            }
        }

        [Fact]
        public void SearchShowsTheFirmwareVersionTheControllerHolds()
        {
            using (var driver = new MainFormDriver(ControllerRecords))
            {
                // 12345 comes from the 0x07 record in ControllerRecords.
                Assert.Contains("Controller 0.0.0.0: Major Version Number = 12345", driver.Results);
            }
        }

        [Fact]
        public void LoadSendsEachChannelOnItsPacketUntilCancelledAndMovesTheBarToTheEnd()
        {
            using (var driver = new MainFormDriver(TwinPumperRecord))
            {
                // A token that is already cancelled still lets the display unit packet through
                // ({2, 0}, the short 2), but no analog channel is written. This shows the display
                // unit is sent before the token is checked.
                Assert.Throws<OperationCanceledException>(() => driver.Load(LoadFile, new CancellationToken(true)));
                Assert.True(driver.Form.State.UnitTypesMatch());
                Assert.Equal(new byte[] { 2, 0 }, Stored(0x09, 0, 0, 0xF0));
                Assert.Empty(Stored(0x0a, 2, 0, 0xF0));

                Assert.True(driver.Load(LoadFile, CancellationToken.None));
                // The first six bytes are type 1, filter order 1 and the float 2.5; the whole
                // packet is 34 bytes long.
                Assert.Equal(Bytes(new byte[] { 1, 1 }, 2.5f), Stored(0x0a, 2, 0, 0xF0).Take(6));
                Assert.Equal(34, Stored(0x0a, 2, 0, 0xF0).Length);
                // Filter order 7 is sent as a two-byte value followed by a zero byte, matching the
                // three-byte 0x1A record in ControllerRecords.
                Assert.Equal(new byte[] { 7, 0, 0 }, Stored(0x1a, 15, 0, 0xF0));
                Assert.Equal(10000, Bar(driver));
            }
        }

        [Fact]
        public void RetrieveSavesWhatTheControllerHoldsAndLoadingThatFileGivesItBack()
        {
            string saved;
            using (var driver = new MainFormDriver(ControllerRecords))
            {
                saved = driver.Retrieve();
                Assert.Equal(10000, Bar(driver));
            }

            Assert.Contains("<IDA name=\"HMI display unit\">3</IDA>", saved);
            // Analog channel 7 comes back as Item8. Line endings are normalised so the expected
            // text matches on any platform.
            Assert.Contains("<Item8 name=\"Analog input 028\">\r\n      <Type>1</Type>\r\n      <FilterOrder>4</FilterOrder>\r\n      <Coefficient0>1.5</Coefficient0>", saved.Replace(Environment.NewLine, "\r\n"));
            Assert.Contains("<KFactor>0.75</KFactor>", saved);
            Assert.Contains("<Mode name=\"Online\">1</Mode>", saved);
            Assert.Contains("<Din1 name=\"Digital input 001\">", saved);

            using (var driver = new MainFormDriver(TwinPumperRecord))
            {
                Assert.True(driver.Load(saved, CancellationToken.None));
                // Retrieving after loading the saved file must give the same XML, except for the
                // parts Undated removes.
                Assert.Equal(Undated(saved), Undated(driver.Retrieve()));
                Assert.Equal(10000, Bar(driver));
            }
        }

        [Fact]
        public void LoadRefusesAFileThatIsNotATwinPumperParameterFile()
        {
            using (var driver = new MainFormDriver(TwinPumperRecord))
            {
                var unit = driver.Form.State;
                unit.XmlFileName = driver.TempFile("not a parameter file");
                // Messages are cleared first, so the single message counted is the one from the
                // failed read.
                driver.Messages.Clear();
                Assert.False(unit.ReadParameterFile());
                Assert.Single(driver.Messages);

                // Well-formed XML whose display unit is not a number is refused as well.
                File.WriteAllText(unit.XmlFileName, "<A1><IDA>three</IDA></A1>");
                Assert.False(unit.ReadParameterFile());
            }
        }

        [Fact]
        public void AFileWithoutADisplayUnitSavesWithoutOneAndMissingValuesTakeTheirDefaults()
        {
            using (var driver = new MainFormDriver(TwinPumperRecord))
            {
                var unit = driver.Form.State;
                unit.XmlFileName = driver.TempFile(LoadFile);
                Assert.True(unit.ReadParameterFile());
                // The second read starts from defaults rather than merging into the first, so the
                // IDA and Item3 values from LoadFile are gone when the file is saved.
                File.WriteAllText(unit.XmlFileName, "<A1><FrequencyInSetting><Item2 name=\"f\" /></FrequencyInSetting></A1>");
                Assert.True(unit.ReadParameterFile());
                unit.SaveParameterFile();

                var saved = File.ReadAllText(unit.XmlFileName);
                Assert.DoesNotContain("IDA", saved);
                Assert.DoesNotContain("Item3", saved);
                // The empty Item2 element takes its defaults: type 0 and filter order 1.
                Assert.Contains("<Type>0</Type>", saved);
                Assert.Contains("<FilterOrder>1</FilterOrder>", saved);
            }
        }

        /// <summary>
        /// Reads the value of the form's only progress bar on the UI thread; the tests expect 10000
        /// once an operation has finished.
        /// </summary>
        private static int Bar(MainFormDriver driver)
        {
            return driver.Ui(() => Convert.ToInt32(Find<ProgressBarControl>(driver.Form).Single().EditValue));
        }
    }
}
