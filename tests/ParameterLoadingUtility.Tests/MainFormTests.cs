/*
 * Drives the main form through MainFormDriver, which is built from zero or more controller reply
 * records and exposes the form, its message and result lists, its status text and its menu state.
 * Each test opens a driver in a using block, acts through menu clicks or control lookups run
 * inside driver.Ui, and then asserts on what the form printed or enabled. The skin test spans two
 * drivers. The skin chosen while the first driver is open has to be what the second driver
 * applies.
 */
using System.Linq;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;
using ParameterLoadingUtility.Forms;
using Xunit;

namespace ParameterLoadingUtility.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Reply record given to the driver; with it the search reports a Blender unit, as the
        /// first test asserts.
        /// </summary>
        private const string BlenderRecord = "02 80 07 05: 0B";

        [Fact]
        public void StartInitialisesPcanAndShowsTheUnitTypeTheSearchFound()
        {
            // Constructing the driver starts the form, so PCAN initialisation and the first search
            // have already run before any assertion.
            using (var driver = new MainFormDriver(BlenderRecord))
            {
                Assert.Equal("Brivilix BlenderChem controller found. Unit type: Blender", driver.LastMessage);
                Assert.Contains("PCAN USB #1 intialized...", driver.Results);
                Assert.Contains("Brivilix BlenderChem controller found. Unit type: Blender", driver.Results);
                Assert.StartsWith("Blender", driver.StatusText);
                // The top menu is compared as an ordered array, so adding, removing or reordering
                // a top-level item breaks this check.
                Assert.Equal(new[] { "PCAN USB", "Controller", "Profiling", "Tools", "View", "Help" }, driver.Ui(() => MainFormDriver.Find<MenuStrip>(driver.Form).Single().Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray()));
                // Release and Version start disabled; the PCAN menu test shows Release becoming
                // enabled after a reset.
                Assert.False(driver.Enabled("PCAN USB", "Release PCAN USB"));
                Assert.False(driver.Enabled("PCAN USB", "PCAN USB Version"));
            }
        }

        [Fact]
        public void StartWithoutAUnitTypeRecordSaysNoneWasFound()
        {
            // With no records at all, the search gets no unit-type reply.
            using (var driver = new MainFormDriver())
            {
                Assert.Equal("No Brivilix controller found.", driver.LastMessage);
                // Without a unit, the status text begins with the zero address instead of a unit
                // type name.
                Assert.StartsWith("0.0.0.0", driver.StatusText);
            }
        }

        [Fact]
        public void SearchRunsFromTheButtonAndFromTheToolbar()
        {
            using (var driver = new MainFormDriver(BlenderRecord))
            {
                // Clearing the messages first means LastMessage can only come from this click, not
                // from the start-up search.
                driver.Messages.Clear();
                driver.Ui(() => MainFormDriver.Find<SimpleButton>(driver.Form).Single(b => b.Text == "Search").PerformClick());
                Assert.Equal("Brivilix BlenderChem controller found. Unit type: Blender", driver.LastMessage);

                driver.Messages.Clear();
                // The same search started from the toolbar item, reached through Click with a
                // one-element path.
                driver.Click("Search");
                Assert.Equal("Brivilix BlenderChem controller found. Unit type: Blender", driver.LastMessage);
            }
        }

        [Fact]
        public void PcanMenuReleasesResetsAndShowsTheVersion()
        {
            using (var driver = new MainFormDriver())
            {
                driver.Click("PCAN USB", "Release PCAN USB");
                // The release line is the next-to-last result because one more line follows it;
                // Reverse().Skip(1).First() picks it out.
                Assert.Equal("Usage of PCAN USB Controls is successfully released", driver.Results.Reverse().Skip(1).First());
                Assert.False(driver.Enabled("PCAN USB", "Release PCAN USB"));

                driver.Click("PCAN USB", "Reset PCAN USB");
                Assert.Contains("PCAN USB Controls reset", driver.Results);
                // Reset turns Release back on after Release had turned itself off.
                Assert.True(driver.Enabled("PCAN USB", "Release PCAN USB"));

                driver.Click("PCAN USB", "PCAN USB Version");
                Assert.Contains(driver.Results, line => line.StartsWith("Running Core : ") && line.Contains("stand-in"));
            }
        }

        [Fact]
        public void ResultWindowPopupCopiesAndClears()
        {
            using (var driver = new MainFormDriver(BlenderRecord))
            {
                var popup = driver.Ui(() =>
                {
                    var list = MainFormDriver.Find<ListBoxControl>(driver.Form).Single();
                    // The context menu is shown on the list so its items are live, and the menu is
                    // returned for the clicks below.
                    list.ContextMenuStrip.Show(list, System.Drawing.Point.Empty);
                    return list.ContextMenuStrip;
                });
                // OfType<ToolStripMenuItem> drops separators, so only the named items are
                // compared, in order.
                Assert.Equal(new[] { "Clear", "Copy", "Save", "Print Preview", "Print", "Page Setup" }, driver.Ui(() => popup.Items.OfType<ToolStripMenuItem>().Select(i => i.Text).ToArray()));

                driver.Ui(() => popup.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Copy").PerformClick());
                // The clipboard is read inside Ui as well, and the copied text must contain the
                // "Result Window" header line.
                Assert.Contains("Result Window\n", driver.Ui(() => Clipboard.GetText()));

                driver.Ui(() => popup.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Clear").PerformClick());
                // Clear empties the whole result list, including the start-up lines.
                Assert.Empty(driver.Results);
            }
        }

        [Fact]
        public void SkinIsSavedOnCloseAndAboutShowsTheAssembly()
        {
            using (var driver = new MainFormDriver(BlenderRecord))
            {
                // Chooses the Caramel skin through the nested View > Skins menu; the assertions
                // after the using block expect this choice to be saved.
                driver.Click("View", "Skins", "Caramel");

                var about = driver.OpenFromMenu<AboutBox>("Help", "About");
                var labels = driver.Ui(() =>
                {
                    var texts = MainFormDriver.Find<Label>(about).Select(l => l.Text).ToArray();
                    // The labels are read and the box closed in one Ui call, so the dialog does
                    // not stay open for the rest of the test.
                    about.Close();
                    return texts;
                });
                Assert.Contains("Parameter Loading Utility", labels);
                Assert.Contains("Software Version 1.0.0", labels);
                Assert.Contains(labels, text => text.StartsWith("Copyright"));
            }

            // Setting the live skin to Black and reloading the stored settings ensures the checks
            // below see the persisted value, not what is still in memory.
            UserLookAndFeel.Default.SkinName = "Black";
            Settings.Default.Reload();
            Assert.Equal("Caramel", Settings.Default.skin);
            using (new MainFormDriver(BlenderRecord))
            {
                // A new driver has to apply the saved skin at start-up, replacing the Black set
                // above.
                Assert.Equal("Caramel", UserLookAndFeel.Default.SkinName);
            }
        }
    }
}
