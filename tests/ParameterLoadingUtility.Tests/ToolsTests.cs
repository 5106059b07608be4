/*
 * Opens tool dialogs from the main form's menus and checks their behaviour. These are the engine
 * RPM generator's start/stop LED and RPM range check, the IP dialogs' defaults and octet checks,
 * and the tree view and task-switching chart loaders, each of which accepts its own file type and
 * refuses the other's. Controls are found by type through MainFormDriver.Find inside driver.Ui,
 * and each form is closed before the driver is disposed. The same Controller IP menu item opens
 * IpConfigForm or IpAddressForm, depending on the record the driver was given.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using NationalInstruments.UI.WindowsForms;
using ParameterLoadingUtility.Forms;
using Xunit;

namespace ParameterLoadingUtility.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void EngineRpmSendsFramesWhileStartedAndRefusesAnRpmOutOfRange()
        {
            using (var driver = new MainFormDriver("02 80 07 05: 0B"))
            {
                var form = driver.OpenFromMenu<EngineRpmGeneratorForm>("Tools", "Engine RPM");
                var led = driver.Ui(() => MainFormDriver.Find<Led>(form).Single());
                // Looks a button up by its caption on each call, inside Ui.
                Func<string, SimpleButton> button = text => driver.Ui(() => MainFormDriver.Find<SimpleButton>(form).Single(b => b.Text == text));
                Assert.NotNull(driver.Ui(() => form.Icon));

                driver.Ui(() => button("Start").PerformClick());
                // WaitFor repeats the check until the LED is lit, so the test does not depend on
                // exactly when frames start.
                MainFormDriver.WaitFor(() => driver.Ui(() => led.Value));
                driver.Ui(() => button("Stop").PerformClick());
                // After Stop, the LED is already off when the click returns.
                Assert.False(driver.Ui(() => led.Value));

                driver.Ui(() =>
                {
                    // The RPM box is found by its starting text 1500; Update then refuses 100 with
                    // the range message from the resources.
                    MainFormDriver.Find<TextBox>(form).Single(t => t.Text == "1500").Text = "100";
                    button("Update").PerformClick();
                });
                Assert.Equal(Properties.Resources.msgErrorEngineRpmRange, driver.LastMessage);

                // The form may hide only after the click returns, so its visibility is polled.
                driver.Ui(() => button("Close").PerformClick());
                MainFormDriver.WaitFor(() => !driver.Ui(() => form.Visible));
            }
        }

        [Fact]
        public void IpDialogsFillTheDefaultAndRefuseAWrongOctet()
        {
            using (var driver = new MainFormDriver("02 80 07 05: 0C"))
            {
                // With this record, the menu item opens IpConfigForm, whose three boxes are filled
                // with address, mask and gateway by Default.
                var form = driver.OpenFromMenu<IpConfigForm>("Controller", "Controller IP Address");
                var boxes = driver.Ui(() => MainFormDriver.Find<TextBox>(form).ToArray());
                driver.Ui(() => MainFormDriver.Find<SimpleButton>(form).Single(b => b.Text == "Default").PerformClick());
                Assert.Equal(new[] { "192.168.11.99", "255.255.255.0", "192.168.11.1" }, driver.Ui(() => boxes.Select(b => b.Text).ToArray()));

                driver.Ui(() =>
                {
                    // An octet of 300 is outside 0 to 255, so SET IP CONFIG shows the message and
                    // leaves the form open.
                    boxes[0].Text = "192.168.300.5";
                    MainFormDriver.Find<SimpleButton>(form).Single(b => b.Text == "SET IP CONFIG").PerformClick();
                });
                Assert.Equal("Each address needs four numbers from 0 to 255.", driver.LastMessage);
                Assert.True(driver.Ui(() => form.Visible));
                driver.Ui(() => form.Close());
            }

            using (var driver = new MainFormDriver("02 80 07 05: 0B"))
            {
                var form = driver.OpenFromMenu<IpAddressForm>("Controller", "Controller IP Address");
                // Sorting by Left puts the four octet boxes in left-to-right order.
                var boxes = driver.Ui(() => MainFormDriver.Find<TextBox>(form).OrderBy(b => b.Left).ToArray());
                var set = driver.Ui(() => MainFormDriver.Find<SimpleButton>(form).Single(b => b.Text == "SET IP ADDR"));
                driver.Ui(() => MainFormDriver.Find<SimpleButton>(form).Single(b => b.Text == "Default").PerformClick());
                Assert.Equal(new[] { "192", "168", "11", "99" }, driver.Ui(() => boxes.Select(b => b.Text).ToArray()));
                Assert.True(driver.Ui(() => set.Enabled));

                // Typing an octet of 300 disables SET IP ADDR at once, without a click.
                driver.Ui(() => boxes[3].Text = "300");
                Assert.False(driver.Ui(() => set.Enabled));
                driver.Ui(() => form.Close());
            }
        }

        [Fact]
        public void TreeViewShowsAParameterFileAndRefusesAnotherFile()
        {
            using (var driver = new MainFormDriver("02 80 07 05: 0B"))
            {
                var form = driver.OpenFromMenu<ChartFormTreeView>("Tools", "Parameter Tree View");
                // The tree shows one level per element, so the HighLimit node is four levels down
                // and reads as name = value.
                var file = driver.TempFile("<BlenderParameterFile><AnalogIn><AnalogIn1><HighLimit>5000</HighLimit></AnalogIn1></AnalogIn></BlenderParameterFile>");
                driver.Ui(() => form.LoadFile(file));
                var tree = driver.Ui(() => MainFormDriver.Find<TreeView>(form).Single());
                Assert.Equal("HighLimit = 5000", driver.Ui(() => tree.Nodes[0].Nodes[0].Nodes[0].Nodes[0].Text));

                // Putting trace CSV into the same path makes LoadFile refuse it as not a parameter
                // file.
                File.WriteAllText(file, "TimeStamp,TaskID");
                driver.Ui(() => form.LoadFile(file));
                Assert.StartsWith("Not a parameter file", driver.LastMessage);
                driver.Ui(() => form.Close());
            }
        }

        [Fact]
        public void TaskSwitchingChartOpensATraceAndRefusesAnotherFile()
        {
            using (var driver = new MainFormDriver("02 80 07 05: 0B"))
            {
                var form = driver.OpenFromMenu<ChartFormTaskSwitching>("Tools", "Task Switching Chart");
                var file = driver.TempFile("TimeStamp,TaskID\n100,1\n250,3\n400,2\n");
                // The message count is taken before loading to show that a valid trace adds no
                // message.
                var messages = driver.Messages.Count;
                driver.Ui(() => form.LoadFile(file));
                Assert.Equal(messages, driver.Messages.Count);
                // Loading stores the file's folder in LoadXmlFiledir.
                Assert.Equal(Path.GetDirectoryName(file), form.LoadXmlFiledir);

                // XML content at the same path is refused as not a trace file.
                File.WriteAllText(file, "<BlenderParameterFile/>");
                driver.Ui(() => form.LoadFile(file));
                Assert.StartsWith("Not a task switching trace file", driver.LastMessage);
                driver.Ui(() => form.Close());
            }
        }
    }
}
