/*
 * Runs the main window of a CAN-based parameter tool. It opens the PCAN-USB channels through the
 * shared SscpManager, searches for a connected unit, and then lets the user load parameter XML
 * files into the unit, retrieve them into files, and query status and profiling data. Every result
 * is written as lines in a list box that can be cleared, copied, saved or printed. The current
 * unit sits behind the State property, and each time State is replaced the progress handler moves
 * to the new unit and the menu items are re-enabled from what that unit reports. Long transfers
 * run as thread-pool tasks sharing one CancellationTokenSource, and their wrap-up methods run back
 * on the UI thread; some shorter queries run synchronously on the UI thread with mouse clicks
 * blocked while they wait.
 */
namespace ParameterLoadingUtility.Forms
{
    using DevExpress.LookAndFeel;
    using DevExpress.Utils;
    using DevExpress.Utils.Menu;
    using DevExpress.XtraBars;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using Microsoft.Win32;
    using Peak.Can.Basic;
    using ParameterLoadingUtility.BrivilixUnits;
    using ParameterLoadingUtility.Communications;
    using ParameterLoadingUtility.Interfaces;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using BrivilixUnit = ParameterLoadingUtility.BrivilixUnits.NullObjectUnit;

    /// <summary>
    /// XtraForm is the DevExpress form base, so the skin set on UserLookAndFeel.Default (chosen
    /// from the View menu and restored from Settings on load) repaints this window and its message
    /// boxes.
    /// </summary>
    public class MainForm : XtraForm
    {
        #region Constants

        /// <summary>
        /// Public so other code can reuse the same open-dialog caption; the designer code assigns
        /// it to openFileDialog1.Title.
        /// </summary>
        public const string OpenCaption = "Open Parameter File";

        /// <summary>
        /// Header row for the task-statistics table: the name is left-aligned in 30 characters, the
        /// index in 5, and the four number columns are right-aligned in 15 each, so the data rows
        /// below line up under it in the fixed-width list font.
        /// </summary>
        private const string TaskesDisplayHeaderFormat = "{0, -30}{1, -5}{2, 15}{3, 15}{4, 15}{5, 15}";
        /// <summary>
        /// Data row matching the header above. F0 rounds Min and Max to whole numbers, F2 keeps two
        /// decimals for Avg, and D prints the count as an integer; for example, Min 12.6, Max 40.2
        /// and Avg 20.345 print as 13, 40 and 20.35.
        /// </summary>
        private const string TaskesDisplayDataFormat = "{0, -30}{1, -5}{2, 15:F0}{3, 15:F0}{4, 15:F2}{5, 15:D}";
        /// <summary>
        /// Slot-statistics header; the fifth column is 18 wide and the last 16, so the miss count
        /// and measure count headings fit.
        /// </summary>
        private const string SlotsDisplayHeaderFormat = "{0, -5}{1, 15}{2, 15}{3, 15}{4, 18}{5, 16}";
        /// <summary>
        /// Slot data row using the same widths as its header; the slot index and the two counts use
        /// D, so they must be integer types or string.Format throws a FormatException.
        /// </summary>
        private const string SlotsDisplayDataFormat = "{0, -5:D}{1, 15:F0}{2, 15:F0}{3, 15:F2}{4, 18:D}{5, 16:D}";

        #endregion


        #region Fields

        private IContainer components;
        private OpenFileDialog openFileDialog1;
        private SaveFileDialog saveFileDialog1;
        private SimpleButton buttonLoad;
        private SimpleButton buttonSave;
        private GroupBox groupBoxParameters;
        private SimpleButton buttonSearch;
        private PrintDocument printDocument1;
        private PrintPreviewDialog printPreviewDialog1;
        private PrintDialog printDialog1;
        private PageSetupDialog pageSetupDialog1;
        private Panel panel1;
        private BarManager barManager1;
        private Bar bar1;
        private Bar bar2;
        private Bar bar3;
        private BarStaticItem barStaticItemUnitFound;
        private BarStaticItem barStaticItemFile;
        private BarStaticItem barStaticItemSpare;
        private BarButtonItem barButtonItemPcanUsb;
        private PopupMenu popupMenuPcanUsb;
        private BarButtonItem barButtonItemResetPcan;
        private BarButtonItem barButtonItemReleasePcan;
        private BarButtonItem barButtonItemPcanUsbVer;
        private BarButtonItem barButtonItemStw;
        private PopupMenu popupMenuStwController;
        private BarButtonItem barButtonItemControllerIp;
        private BarButtonItem barButtonItemHmiIp;
        private BarButtonItem barButtonItemEb07Ver;
        private BarButtonItem barButtonItemCanStatus;
        private BarButtonItem barButtonItemRetrieveOutChannel;
        private BarButtonItem barButtonItemProfiling;
        private PopupMenu popupMenuProfiling;
        private BarButtonItem barButtonItemProfilingRun;
        private BarButtonItem barButtonItemProfilingTaskSwitching;
        private BarButtonItem barButtonItemProfilingTaskStat;
        private BarButtonItem barButtonItem5msSlotsTime;
        private BarButtonItem barButtonItemTools;
        private PopupMenu popupMenuTools;
        private BarButtonItem barButtonItemTreeView;
        private BarButtonItem barButtonItemTaskSwitching;
        private BarButtonItem barButtonItemEngineRpm;
        private BarButtonItem barButtonItemHelp;
        private PopupMenu popupMenuHelp;
        private BarButtonItem barButtonItemHelpHelp;
        private BarButtonItem barButtonItemHelpAbout;
        private BarDockControl barDockControlTop;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlRight;
        private BarLinkContainerItem barLinkContainerItem1;
        private ProgressBarControl progressBar1;
        private BarButtonItem barButtonItemView;
        private BarButtonItem barButtonItem5msTaskMissCount;
        private ListBoxControl listBox1;
        private BarSubItem barSubItem1;
        private BarButtonItem barButtonItemBlack;
        private BarButtonItem barButtonItemWhiteprint;
        private BarButtonItem barButtonItemGreen;
        private BarButtonItem barButtonItemCaramel;
        private BarButtonItem barButtonItem2;
        private PopupMenu popupMenuView;
        private GroupBox groupBoxTransmit;
        private SimpleButton simpleButtonCancel;
        private BarButtonItem barButtonItemFind;
        private BarButtonItem barButtonItem1;
        private PopupMenu popupMenu1;
        private BarButtonItem barButtonItemClear;
        private BarButtonItem barButtonItemCopy;
        private BarButtonItem barButtonItemSave;
        private BarButtonItem barButtonItemPreview;
        private BarButtonItem barButtonItemPrint;
        private BarButtonItem barButtonItemPageSetup;

        /// <summary>
        /// Holds the click-blocking filter while it is installed in Application and is null
        /// otherwise; DisableMouseClicks and EnableMouseClicks rely on this null test to add the
        /// filter once and remove it once.
        /// </summary>
        private MouseClickMessageFilter mouseFilter;
        /// <summary>
        /// Set to SscpManager.Instance in InitializeUserVariables and used for PCAN setup, reset
        /// and release, and for the unit type id after a search.
        /// </summary>
        private SscpManager sscpManager;
        /// <summary>
        /// The unit behind the State property. Replace it only through State so the progress
        /// handler and the menu enablement follow the change.
        /// </summary>
        private ParameterLoadingUtility.Interfaces.IBrivilixUnit fracUnit;
        /// <summary>
        /// Background thread that runs the first search at start-up; IsBackground lets the process
        /// exit even if the search is still running.
        /// </summary>
        private Thread workerThread;
        /// <summary>
        /// Text still to print; BeginPrint fills it from the list box and each PrintPage call cuts
        /// off what it drew, so an empty string ends the job.
        /// </summary>
        private string stringToPrint;
        /// <summary>
        /// Page number shown in the print header; BeginPrint resets it to 1 and PrintPage increases
        /// it when more pages follow.
        /// </summary>
        private int pageCount;
        /// <summary>
        /// Last parameter file path loaded or saved; its file name pre-fills the open dialog on the
        /// next Load.
        /// </summary>
        private string xmlParameterFile;
        private AboutBox aboutWindow;
        /// <summary>
        /// Folder used as the starting directory of the file dialogs; it comes from Settings on
        /// load, follows each load or save, and is written back to Settings on closing.
        /// </summary>
        private string currFolder;
        /// <summary>
        /// Captured in FormMain_Shown and handed to every unit created afterwards so they can post
        /// back to the UI thread; it is null until the form has been shown.
        /// </summary>
        internal SynchronizationContext uiContext;
        /// <summary>
        /// Replaced with a new source at the start of each cancellable operation, so the Cancel
        /// button always signals the most recent one.
        /// </summary>
        private CancellationTokenSource cancelTs;
        /// <summary>
        /// Fixed-width font used both to measure and to draw printed pages, so the character count
        /// from MeasureString matches what DrawString puts on the page.
        /// </summary>
        private readonly Font printFont = new Font("Courier New", 9F);
        /// <summary>
        /// Tool tip for the result list box, configured in InitializeUserVariables.
        /// </summary>
        private readonly ToolTip tt = new ToolTip();

        #endregion


        #region Properties

        /// <summary>
        /// The search result text, set by the unit's search and shown on the UI thread.
        /// </summary>
        public UiValue<string> ConnectedDeviceTypeMsg { get; private set; }

        /// <summary>
        /// Set by the unit's search: true when it found a unit.
        /// </summary>
        public UiValue<bool> IsSscpManagerAvailable { get; private set; }

        /// <summary>
        /// The Controller and Profiling menus; the Blender's controller and profiling items follow
        /// their enabled state.
        /// </summary>
        internal BarButtonItem AcBlenderCfgIpAddress { get { return this.barButtonItemStw; } }

        /// <summary>
        /// Exposes the Profiling drop-down in the same way as the Controller drop-down above.
        /// </summary>
        internal BarButtonItem AcBlenderProfiling { get { return this.barButtonItemProfiling; } }

        /// <summary>
        /// Swapping the unit here is how the form changes mode: the setter moves the progress
        /// subscription and refreshes every menu item from the new unit's capability checks.
        /// </summary>
        public ParameterLoadingUtility.Interfaces.IBrivilixUnit State
        {
            get { return this.fracUnit; }

            set
            {
                // Assigning the same instance again returns early, so the handler is not attached
                // twice and the controls are not refreshed needlessly.
                if (ReferenceEquals(this.fracUnit, value))
                {
                    return;
                }

                // The first assignment finds fracUnit null and skips the detach; after that the
                // old unit is detached so it can no longer move the progress bar.
                if (this.fracUnit != null)
                {
                    fracUnit.DetachProgressbarHandler(this.UpdateProgressBar);
                }

                this.fracUnit = value;
                // The new unit reports transfer progress through UpdateProgressBar from now on.
                fracUnit.AttachProgressbarHandler(this.UpdateProgressBar);
                // Re-evaluates every menu item against the new unit; EnableUiControls marshals
                // itself to the UI thread, so a search result arriving on a worker thread can
                // still set State.
                this.EnableUiControls();
            }
        }

        #endregion


        #region Class Methods

        /// <summary>
        /// Creates the two UiValue holders before InitializeComponent; the availability holder gets
        /// SscpManagerAvailableChanged as its callback, so a unit search that sets it drives
        /// creation of the found unit.
        /// </summary>
        public MainForm()
        {
            this.ConnectedDeviceTypeMsg = new UiValue<string>(null);
            this.IsSscpManagerAvailable = new UiValue<bool>(this.SscpManagerAvailableChanged);
            // Builds the controls first, because InitializeUserVariables attaches a tool tip to
            // listBox1 and must find it created.
            this.InitializeComponent();
            this.InitializeUserVariables();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed disposal, when called with true, releases the designer container and
            // the components registered in it, such as the bar manager and popup menus.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            // The base class disposes the form's controls and window handle in both cases.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out every control, menu and dialog and wires their events. The
        /// Parameters group and the Search button start disabled and are enabled later by
        /// SetupIndividualMenuItems once a unit is set. The progress bar runs from 0 to 10000, the
        /// list box uses popupMenu1 as its right-click menu, and the print preview, print and page
        /// setup dialogs all share printDocument1, whose BeginPrint and PrintPage handlers produce
        /// the pages.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.openFileDialog1 = new OpenFileDialog();
            this.saveFileDialog1 = new SaveFileDialog();
            this.buttonLoad = new SimpleButton();
            this.buttonSave = new SimpleButton();
            this.groupBoxParameters = new GroupBox();
            this.buttonSearch = new SimpleButton();
            this.printDocument1 = new PrintDocument();
            this.printPreviewDialog1 = new PrintPreviewDialog();
            this.printDialog1 = new PrintDialog();
            this.pageSetupDialog1 = new PageSetupDialog();
            this.panel1 = new Panel();
            this.listBox1 = new ListBoxControl();
            this.progressBar1 = new ProgressBarControl();
            this.barManager1 = new BarManager(this.components);
            this.popupMenu1 = new PopupMenu(this.components);
            this.barButtonItemClear = new BarButtonItem();
            this.barButtonItemCopy = new BarButtonItem();
            this.barButtonItemSave = new BarButtonItem();
            this.barButtonItemPreview = new BarButtonItem();
            this.barButtonItemPrint = new BarButtonItem();
            this.barButtonItemPageSetup = new BarButtonItem();
            this.bar1 = new Bar();
            this.barButtonItemFind = new BarButtonItem();
            this.bar2 = new Bar();
            this.barButtonItemPcanUsb = new BarButtonItem();
            this.popupMenuPcanUsb = new PopupMenu(this.components);
            this.barButtonItemResetPcan = new BarButtonItem();
            this.barButtonItemReleasePcan = new BarButtonItem();
            this.barButtonItemPcanUsbVer = new BarButtonItem();
            this.barButtonItemStw = new BarButtonItem();
            this.popupMenuStwController = new PopupMenu(this.components);
            this.barButtonItemControllerIp = new BarButtonItem();
            this.barButtonItemHmiIp = new BarButtonItem();
            this.barButtonItemEb07Ver = new BarButtonItem();
            this.barButtonItemCanStatus = new BarButtonItem();
            this.barButtonItemRetrieveOutChannel = new BarButtonItem();
            this.barButtonItemProfiling = new BarButtonItem();
            this.popupMenuProfiling = new PopupMenu(this.components);
            this.barButtonItemProfilingRun = new BarButtonItem();
            this.barButtonItemProfilingTaskSwitching = new BarButtonItem();
            this.barButtonItemProfilingTaskStat = new BarButtonItem();
            this.barButtonItem5msSlotsTime = new BarButtonItem();
            this.barButtonItem5msTaskMissCount = new BarButtonItem();
            this.barButtonItemTools = new BarButtonItem();
            this.popupMenuTools = new PopupMenu(this.components);
            this.barButtonItemTreeView = new BarButtonItem();
            this.barButtonItemTaskSwitching = new BarButtonItem();
            this.barButtonItemEngineRpm = new BarButtonItem();
            this.barButtonItemView = new BarButtonItem();
            this.popupMenuView = new PopupMenu(this.components);
            this.barSubItem1 = new BarSubItem();
            this.barButtonItemGreen = new BarButtonItem();
            this.barButtonItemCaramel = new BarButtonItem();
            this.barButtonItemWhiteprint = new BarButtonItem();
            this.barButtonItemBlack = new BarButtonItem();
            this.barButtonItemHelp = new BarButtonItem();
            this.popupMenuHelp = new PopupMenu(this.components);
            this.barButtonItemHelpHelp = new BarButtonItem();
            this.barButtonItemHelpAbout = new BarButtonItem();
            this.bar3 = new Bar();
            this.barStaticItemUnitFound = new BarStaticItem();
            this.barStaticItemFile = new BarStaticItem();
            this.barStaticItemSpare = new BarStaticItem();
            this.barDockControlTop = new BarDockControl();
            this.barDockControlBottom = new BarDockControl();
            this.barDockControlLeft = new BarDockControl();
            this.barDockControlRight = new BarDockControl();
            this.barButtonItem2 = new BarButtonItem();
            this.barButtonItem1 = new BarButtonItem();
            this.barLinkContainerItem1 = new BarLinkContainerItem();
            this.groupBoxTransmit = new GroupBox();
            this.simpleButtonCancel = new SimpleButton();
            this.groupBoxParameters.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuPcanUsb)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuStwController)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuProfiling)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuTools)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuHelp)).BeginInit();
            this.groupBoxTransmit.SuspendLayout();
            this.SuspendLayout();
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.DefaultExt = "xml";
            this.openFileDialog1.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
            this.openFileDialog1.Title = OpenCaption;
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "xml";
            this.saveFileDialog1.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
            this.saveFileDialog1.Title = "Save Parameter File";
            // 
            // buttonLoad
            // 
            this.buttonLoad.Appearance.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.buttonLoad.Appearance.Options.UseFont = true;
            this.buttonLoad.Image = ((Image)(resources.GetObject("buttonLoad.Image")));
            this.buttonLoad.Location = new Point(6, 22);
            this.buttonLoad.Name = "buttonLoad";
            this.buttonLoad.Size = new Size(148, 40);
            this.buttonLoad.TabIndex = 0;
            this.buttonLoad.Text = "Load";
            this.buttonLoad.Click += new EventHandler(this.ButtonLoad_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Appearance.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.buttonSave.Appearance.Options.UseFont = true;
            this.buttonSave.Image = ((Image)(resources.GetObject("buttonSave.Image")));
            this.buttonSave.Location = new Point(6, 70);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(148, 40);
            this.buttonSave.TabIndex = 1;
            this.buttonSave.Text = "Retrieve";
            this.buttonSave.Click += new EventHandler(this.ButtonRetrieve_Click);
            // 
            // groupBoxParameters
            // 
            this.groupBoxParameters.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.groupBoxParameters.Controls.Add(this.buttonLoad);
            this.groupBoxParameters.Controls.Add(this.buttonSave);
            this.groupBoxParameters.Enabled = false;
            this.groupBoxParameters.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxParameters.Location = new Point(612, 57);
            this.groupBoxParameters.Name = "groupBoxParameters";
            this.groupBoxParameters.Size = new Size(160, 120);
            this.groupBoxParameters.TabIndex = 1;
            this.groupBoxParameters.TabStop = false;
            this.groupBoxParameters.Text = "Parameters";
            // 
            // buttonSearch
            // 
            this.buttonSearch.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.buttonSearch.Appearance.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.buttonSearch.Appearance.Options.UseFont = true;
            this.buttonSearch.Enabled = false;
            this.buttonSearch.Image = ((Image)(resources.GetObject("buttonSearch.Image")));
            this.buttonSearch.Location = new Point(618, 190);
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.Size = new Size(148, 40);
            this.buttonSearch.TabIndex = 2;
            this.buttonSearch.Text = "Search";
            this.buttonSearch.Click += new EventHandler(this.ButtonSearch_Click);
            // 
            // printDocument1
            // 
            this.printDocument1.BeginPrint += new PrintEventHandler(this.PrintDocument1_BeginPrint);
            this.printDocument1.PrintPage += new PrintPageEventHandler(this.PrintDocument1_PrintPage);
            // 
            // printPreviewDialog1
            // 
            this.printPreviewDialog1.AutoScrollMargin = new Size(0, 0);
            this.printPreviewDialog1.AutoScrollMinSize = new Size(0, 0);
            this.printPreviewDialog1.ClientSize = new Size(400, 300);
            this.printPreviewDialog1.Document = this.printDocument1;
            this.printPreviewDialog1.Enabled = true;
            this.printPreviewDialog1.Icon = ((Icon)(resources.GetObject("printPreviewDialog1.Icon")));
            this.printPreviewDialog1.Name = "printPreviewDialog1";
            this.printPreviewDialog1.Visible = false;
            // 
            // printDialog1
            // 
            this.printDialog1.Document = this.printDocument1;
            this.printDialog1.UseEXDialog = true;
            // 
            // pageSetupDialog1
            // 
            this.pageSetupDialog1.Document = this.printDocument1;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.panel1.Controls.Add(this.listBox1);
            this.panel1.Controls.Add(this.progressBar1);
            this.panel1.Location = new Point(12, 57);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new Padding(3, 3, 3, 3);
            this.panel1.Size = new Size(594, 471);
            this.panel1.TabIndex = 0;
            // 
            // listBox1
            // 
            this.listBox1.Appearance.Font = new Font("Courier New", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listBox1.Appearance.Options.UseFont = true;
            this.listBox1.Dock = DockStyle.Fill;
            this.listBox1.HorizontalScrollbar = true;
            this.listBox1.Location = new Point(3, 3);
            this.listBox1.Name = "listBox1";
            this.barManager1.SetPopupContextMenu(this.listBox1, this.popupMenu1);
            this.listBox1.Size = new Size(588, 445);
            this.listBox1.TabIndex = 0;
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = DockStyle.Bottom;
            this.progressBar1.Location = new Point(3, 448);
            this.progressBar1.MenuManager = this.barManager1;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Properties.Maximum = 10000;
            this.progressBar1.Size = new Size(588, 20);
            this.progressBar1.TabIndex = 1;
            // 
            // barManager1
            // 
            this.barManager1.Bars.AddRange(new Bar[] {
            this.bar1,
            this.bar2,
            this.bar3});
            this.barManager1.Categories.AddRange(new BarManagerCategory[] {
            new BarManagerCategory("Built-in Menus", new Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537"))});
            this.barManager1.DockControls.Add(this.barDockControlTop);
            this.barManager1.DockControls.Add(this.barDockControlBottom);
            this.barManager1.DockControls.Add(this.barDockControlLeft);
            this.barManager1.DockControls.Add(this.barDockControlRight);
            this.barManager1.DockWindowTabFont = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.barManager1.Form = this;
            this.barManager1.Items.AddRange(new BarItem[] {
            this.barStaticItemUnitFound,
            this.barStaticItemFile,
            this.barStaticItemSpare,
            this.barButtonItemResetPcan,
            this.barButtonItemReleasePcan,
            this.barButtonItemPcanUsbVer,
            this.barButtonItemPcanUsb,
            this.barButtonItemControllerIp,
            this.barButtonItemHmiIp,
            this.barButtonItemEb07Ver,
            this.barButtonItemCanStatus,
            this.barButtonItemRetrieveOutChannel,
            this.barButtonItemStw,
            this.barButtonItemProfilingRun,
            this.barButtonItemProfilingTaskSwitching,
            this.barButtonItemProfilingTaskStat,
            this.barButtonItem5msSlotsTime,
            this.barButtonItemProfiling,
            this.barButtonItemTreeView,
            this.barButtonItemTaskSwitching,
            this.barButtonItemEngineRpm,
            this.barButtonItemTools,
            this.barButtonItemHelpHelp,
            this.barButtonItemHelpAbout,
            this.barButtonItemHelp,
            this.barButtonItemView,
            this.barButtonItem5msTaskMissCount,
            this.barSubItem1,
            this.barButtonItemWhiteprint,
            this.barButtonItem2,
            this.barButtonItemGreen,
            this.barButtonItemBlack,
            this.barButtonItemCaramel,
            this.barButtonItemFind,
            this.barButtonItem1,
            this.barButtonItemClear,
            this.barButtonItemCopy,
            this.barButtonItemSave,
            this.barButtonItemPreview,
            this.barButtonItemPrint,
            this.barButtonItemPageSetup});
            this.barManager1.MainMenu = this.bar2;
            this.barManager1.MaxItemId = 45;
            this.barManager1.StatusBar = this.bar3;
            // 
            // popupMenu1
            // 
            this.popupMenu1.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
            new LinkPersistInfo(this.barButtonItemClear),
            new LinkPersistInfo(this.barButtonItemCopy, true),
            new LinkPersistInfo(this.barButtonItemSave),
            new LinkPersistInfo(this.barButtonItemPreview, true),
            new LinkPersistInfo(this.barButtonItemPrint),
            new LinkPersistInfo(this.barButtonItemPageSetup)});
            this.popupMenu1.Manager = this.barManager1;
            this.popupMenu1.Name = "popupMenu1";
            // 
            // barButtonItemClear
            // 
            this.barButtonItemClear.Caption = "Clear";
            this.barButtonItemClear.Glyph = ((Image)(resources.GetObject("barButtonItemClear.Glyph")));
            this.barButtonItemClear.Id = 35;
            this.barButtonItemClear.LargeGlyph = ((Image)(resources.GetObject("barButtonItemClear.LargeGlyph")));
            this.barButtonItemClear.Name = "barButtonItemClear";
            this.barButtonItemClear.ItemClick += new ItemClickEventHandler(this.barButtonItemClear_ItemClick);
            // 
            // barButtonItemCopy
            // 
            this.barButtonItemCopy.Caption = "Copy";
            this.barButtonItemCopy.Glyph = ((Image)(resources.GetObject("barButtonItemCopy.Glyph")));
            this.barButtonItemCopy.Id = 36;
            this.barButtonItemCopy.LargeGlyph = ((Image)(resources.GetObject("barButtonItemCopy.LargeGlyph")));
            this.barButtonItemCopy.Name = "barButtonItemCopy";
            this.barButtonItemCopy.ItemClick += new ItemClickEventHandler(this.barButtonItemCopy_ItemClick);
            // 
            // barButtonItemSave
            // 
            this.barButtonItemSave.Caption = "Save";
            this.barButtonItemSave.Glyph = ((Image)(resources.GetObject("barButtonItemSave.Glyph")));
            this.barButtonItemSave.Id = 37;
            this.barButtonItemSave.LargeGlyph = ((Image)(resources.GetObject("barButtonItemSave.LargeGlyph")));
            this.barButtonItemSave.Name = "barButtonItemSave";
            this.barButtonItemSave.ItemClick += new ItemClickEventHandler(this.barButtonItemSave_ItemClick);
            // 
            // barButtonItemPreview
            // 
            this.barButtonItemPreview.Caption = "Print Preview";
            this.barButtonItemPreview.Glyph = ((Image)(resources.GetObject("barButtonItemPreview.Glyph")));
            this.barButtonItemPreview.Id = 38;
            this.barButtonItemPreview.LargeGlyph = ((Image)(resources.GetObject("barButtonItemPreview.LargeGlyph")));
            this.barButtonItemPreview.Name = "barButtonItemPreview";
            this.barButtonItemPreview.ItemClick += new ItemClickEventHandler(this.barButtonItemPreview_ItemClick);
            // 
            // barButtonItemPrint
            // 
            this.barButtonItemPrint.Caption = "Print";
            this.barButtonItemPrint.Glyph = ((Image)(resources.GetObject("barButtonItemPrint.Glyph")));
            this.barButtonItemPrint.Id = 39;
            this.barButtonItemPrint.LargeGlyph = ((Image)(resources.GetObject("barButtonItemPrint.LargeGlyph")));
            this.barButtonItemPrint.Name = "barButtonItemPrint";
            this.barButtonItemPrint.ItemClick += new ItemClickEventHandler(this.barButtonItemPrint_ItemClick);
            // 
            // barButtonItemPageSetup
            // 
            this.barButtonItemPageSetup.Caption = "Page Setup";
            this.barButtonItemPageSetup.Glyph = ((Image)(resources.GetObject("barButtonItemPageSetup.Glyph")));
            this.barButtonItemPageSetup.Id = 40;
            this.barButtonItemPageSetup.LargeGlyph = ((Image)(resources.GetObject("barButtonItemPageSetup.LargeGlyph")));
            this.barButtonItemPageSetup.Name = "barButtonItemPageSetup";
            this.barButtonItemPageSetup.ItemClick += new ItemClickEventHandler(this.barButtonItemPageSetup_ItemClick);
            // 
            // bar1
            // 
            this.bar1.BarName = "Tools";
            this.bar1.DockCol = 0;
            this.bar1.DockRow = 1;
            this.bar1.DockStyle = BarDockStyle.Top;
            this.bar1.FloatLocation = new Point(100, 100);
            this.bar1.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
            new LinkPersistInfo(this.barButtonItemFind)});
            this.bar1.Text = "Tools";
            // 
            // barButtonItemFind
            // 
            this.barButtonItemFind.Caption = "Search";
            this.barButtonItemFind.Glyph = ((Image)(resources.GetObject("barButtonItemFind.Glyph")));
            this.barButtonItemFind.Id = 33;
            this.barButtonItemFind.Name = "barButtonItemFind";
            this.barButtonItemFind.ItemClick += new ItemClickEventHandler(this.barButtonItemFind_ItemClick);
            // 
            // bar2
            // 
            this.bar2.BarName = "Main menu";
            this.bar2.DockCol = 0;
            this.bar2.DockRow = 0;
            this.bar2.DockStyle = BarDockStyle.Top;
            this.bar2.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
            new LinkPersistInfo(this.barButtonItemPcanUsb),
            new LinkPersistInfo(this.barButtonItemStw),
            new LinkPersistInfo(this.barButtonItemProfiling),
            new LinkPersistInfo(this.barButtonItemTools),
            new LinkPersistInfo(this.barButtonItemView),
            new LinkPersistInfo(this.barButtonItemHelp)});
            this.bar2.OptionsBar.MultiLine = true;
            this.bar2.OptionsBar.UseWholeRow = true;
            this.bar2.Text = "Main menu";
            // 
            // barButtonItemPcanUsb
            // 
            this.barButtonItemPcanUsb.AccessibleName = "PCAN USB Menu";
            this.barButtonItemPcanUsb.ActAsDropDown = true;
            this.barButtonItemPcanUsb.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemPcanUsb.ButtonStyle = BarButtonStyle.DropDown;
            this.barButtonItemPcanUsb.Caption = "PCAN USB";
            this.barButtonItemPcanUsb.DropDownControl = this.popupMenuPcanUsb;
            this.barButtonItemPcanUsb.Hint = null;
            this.barButtonItemPcanUsb.Id = 6;
            this.barButtonItemPcanUsb.Name = "barButtonItemPcanUsb";
            this.barButtonItemPcanUsb.PaintStyle = BarItemPaintStyle.Caption;
            // 
            // popupMenuPcanUsb
            // 
            this.popupMenuPcanUsb.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
            new LinkPersistInfo(this.barButtonItemResetPcan),
            new LinkPersistInfo(this.barButtonItemReleasePcan),
            new LinkPersistInfo(this.barButtonItemPcanUsbVer)});
            this.popupMenuPcanUsb.Manager = this.barManager1;
            this.popupMenuPcanUsb.Name = "popupMenuPcanUsb";
            // 
            // barButtonItemResetPcan
            // 
            this.barButtonItemResetPcan.AccessibleName = "Reset PCAN USB";
            this.barButtonItemResetPcan.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemResetPcan.Caption = "Reset PCAN USB";
            this.barButtonItemResetPcan.Glyph = ((Image)(resources.GetObject("barButtonItemResetPcan.Glyph")));
            this.barButtonItemResetPcan.Hint = null;
            this.barButtonItemResetPcan.Id = 3;
            this.barButtonItemResetPcan.LargeGlyph = ((Image)(resources.GetObject("barButtonItemResetPcan.LargeGlyph")));
            this.barButtonItemResetPcan.Name = "barButtonItemResetPcan";
            this.barButtonItemResetPcan.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemResetPcan.ItemClick += new ItemClickEventHandler(this.barButtonItemResetPcan_ItemClick);
            // 
            // barButtonItemReleasePcan
            // 
            this.barButtonItemReleasePcan.AccessibleName = "Release PCAN USB";
            this.barButtonItemReleasePcan.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemReleasePcan.Caption = "Release PCAN USB";
            this.barButtonItemReleasePcan.Hint = null;
            this.barButtonItemReleasePcan.Id = 4;
            this.barButtonItemReleasePcan.LargeGlyph = ((Image)(resources.GetObject("barButtonItemReleasePcan.LargeGlyph")));
            this.barButtonItemReleasePcan.Name = "barButtonItemReleasePcan";
            this.barButtonItemReleasePcan.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemReleasePcan.ItemClick += new ItemClickEventHandler(this.barButtonItemReleasePcan_ItemClick);
            // 
            // barButtonItemPcanUsbVer
            // 
            this.barButtonItemPcanUsbVer.AccessibleName = "PCAN USB Version";
            this.barButtonItemPcanUsbVer.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemPcanUsbVer.Caption = "PCAN USB Version";
            this.barButtonItemPcanUsbVer.Glyph = ((Image)(resources.GetObject("barButtonItemPcanUsbVer.Glyph")));
            this.barButtonItemPcanUsbVer.Hint = null;
            this.barButtonItemPcanUsbVer.Id = 5;
            this.barButtonItemPcanUsbVer.LargeGlyph = ((Image)(resources.GetObject("barButtonItemPcanUsbVer.LargeGlyph")));
            this.barButtonItemPcanUsbVer.Name = "barButtonItemPcanUsbVer";
            this.barButtonItemPcanUsbVer.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemPcanUsbVer.ItemClick += new ItemClickEventHandler(this.barButtonItemPcanUsbVer_ItemClick);
            // 
            // barButtonItemStw
            // 
            this.barButtonItemStw.AccessibleName = "Controller Menu";
            this.barButtonItemStw.ActAsDropDown = true;
            this.barButtonItemStw.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemStw.ButtonStyle = BarButtonStyle.DropDown;
            this.barButtonItemStw.Caption = "Controller";
            this.barButtonItemStw.DropDownControl = this.popupMenuStwController;
            this.barButtonItemStw.Hint = null;
            this.barButtonItemStw.Id = 12;
            this.barButtonItemStw.Name = "barButtonItemStw";
            this.barButtonItemStw.PaintStyle = BarItemPaintStyle.Caption;
            // 
            // popupMenuStwController
            // 
            this.popupMenuStwController.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
            new LinkPersistInfo(this.barButtonItemControllerIp),
            new LinkPersistInfo(this.barButtonItemHmiIp),
            new LinkPersistInfo(this.barButtonItemEb07Ver, true),
            new LinkPersistInfo(this.barButtonItemCanStatus),
            new LinkPersistInfo(this.barButtonItemRetrieveOutChannel, true)});
            this.popupMenuStwController.Manager = this.barManager1;
            this.popupMenuStwController.Name = "popupMenuStwController";
            // 
            // barButtonItemControllerIp
            // 
            this.barButtonItemControllerIp.AccessibleName = "Controller IP Address";
            this.barButtonItemControllerIp.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemControllerIp.Caption = "Controller IP Address";
            this.barButtonItemControllerIp.Glyph = MyResources.ip_address_controller;
            this.barButtonItemControllerIp.Hint = null;
            this.barButtonItemControllerIp.Id = 7;
            this.barButtonItemControllerIp.Name = "barButtonItemControllerIp";
            this.barButtonItemControllerIp.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemControllerIp.ItemClick += new ItemClickEventHandler(this.barButtonItemControllerIp_ItemClick);
            // 
            // barButtonItemHmiIp
            // 
            this.barButtonItemHmiIp.AccessibleName = "HMI IP Address";
            this.barButtonItemHmiIp.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemHmiIp.Caption = "HMI IP Address";
            this.barButtonItemHmiIp.Glyph = MyResources.ip_address_hmi;
            this.barButtonItemHmiIp.Hint = null;
            this.barButtonItemHmiIp.Id = 8;
            this.barButtonItemHmiIp.Name = "barButtonItemHmiIp";
            this.barButtonItemHmiIp.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemHmiIp.ItemClick += new ItemClickEventHandler(this.barButtonItemHmiIp_ItemClick);
            // 
            // barButtonItemEb07Ver
            // 
            this.barButtonItemEb07Ver.AccessibleName = "EB07 Version";
            this.barButtonItemEb07Ver.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemEb07Ver.Caption = "EB07 Version";
            this.barButtonItemEb07Ver.Glyph = MyResources.version_eb07;
            this.barButtonItemEb07Ver.Hint = null;
            this.barButtonItemEb07Ver.Id = 9;
            this.barButtonItemEb07Ver.Name = "barButtonItemEb07Ver";
            this.barButtonItemEb07Ver.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemEb07Ver.ItemClick += new ItemClickEventHandler(this.barButtonItemEb07Ver_ItemClick);
            // 
            // barButtonItemCanStatus
            // 
            this.barButtonItemCanStatus.AccessibleName = "CAN Status";
            this.barButtonItemCanStatus.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemCanStatus.Caption = "CAN Status";
            this.barButtonItemCanStatus.Glyph = MyResources.can_status;
            this.barButtonItemCanStatus.Hint = null;
            this.barButtonItemCanStatus.Id = 10;
            this.barButtonItemCanStatus.Name = "barButtonItemCanStatus";
            this.barButtonItemCanStatus.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemCanStatus.ItemClick += new ItemClickEventHandler(this.barButtonItemCanStatus_ItemClick);
            // 
            // barButtonItemRetrieveOutChannel
            // 
            this.barButtonItemRetrieveOutChannel.AccessibleName = "Retrieve Output Channels";
            this.barButtonItemRetrieveOutChannel.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemRetrieveOutChannel.Caption = "Retrieve Output Channels";
            this.barButtonItemRetrieveOutChannel.Hint = null;
            this.barButtonItemRetrieveOutChannel.Id = 11;
            this.barButtonItemRetrieveOutChannel.Name = "barButtonItemRetrieveOutChannel";
            this.barButtonItemRetrieveOutChannel.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemRetrieveOutChannel.ItemClick += new ItemClickEventHandler(this.barButtonItemRetrieveOutChannel_ItemClick);
            // 
            // barButtonItemProfiling
            // 
            this.barButtonItemProfiling.AccessibleName = "Profiling Menu";
            this.barButtonItemProfiling.ActAsDropDown = true;
            this.barButtonItemProfiling.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemProfiling.ButtonStyle = BarButtonStyle.DropDown;
            this.barButtonItemProfiling.Caption = "Profiling";
            this.barButtonItemProfiling.DropDownControl = this.popupMenuProfiling;
            this.barButtonItemProfiling.Hint = null;
            this.barButtonItemProfiling.Id = 17;
            this.barButtonItemProfiling.Name = "barButtonItemProfiling";
            this.barButtonItemProfiling.PaintStyle = BarItemPaintStyle.Caption;
            // 
            // popupMenuProfiling
            // 
            this.popupMenuProfiling.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
            new LinkPersistInfo(this.barButtonItemProfilingRun),
            new LinkPersistInfo(this.barButtonItemProfilingTaskSwitching, true),
            new LinkPersistInfo(this.barButtonItemProfilingTaskStat, true),
            new LinkPersistInfo(this.barButtonItem5msSlotsTime),
            new LinkPersistInfo(this.barButtonItem5msTaskMissCount)});
            this.popupMenuProfiling.Manager = this.barManager1;
            this.popupMenuProfiling.Name = "popupMenuProfiling";
            // 
            // barButtonItemProfilingRun
            // 
            this.barButtonItemProfilingRun.AccessibleName = "Run Controller Software Profiling";
            this.barButtonItemProfilingRun.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemProfilingRun.Caption = "Run Profiling";
            this.barButtonItemProfilingRun.Glyph = ((Image)(resources.GetObject("barButtonItemProfilingRun.Glyph")));
            this.barButtonItemProfilingRun.Hint = null;
            this.barButtonItemProfilingRun.Id = 13;
            this.barButtonItemProfilingRun.LargeGlyph = ((Image)(resources.GetObject("barButtonItemProfilingRun.LargeGlyph")));
            this.barButtonItemProfilingRun.Name = "barButtonItemProfilingRun";
            this.barButtonItemProfilingRun.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemProfilingRun.ItemClick += new ItemClickEventHandler(this.barButtonItemProfilingRun_ItemClick);
            // 
            // barButtonItemProfilingTaskSwitching
            // 
            this.barButtonItemProfilingTaskSwitching.AccessibleName = "Task Switching Trace Recording";
            this.barButtonItemProfilingTaskSwitching.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemProfilingTaskSwitching.Caption = "Task Switching Trace Recording";
            this.barButtonItemProfilingTaskSwitching.Glyph = ((Image)(resources.GetObject("barButtonItemProfilingTaskSwitching.Glyph")));
            this.barButtonItemProfilingTaskSwitching.Hint = null;
            this.barButtonItemProfilingTaskSwitching.Id = 14;
            this.barButtonItemProfilingTaskSwitching.LargeGlyph = ((Image)(resources.GetObject("barButtonItemProfilingTaskSwitching.LargeGlyph")));
            this.barButtonItemProfilingTaskSwitching.Name = "barButtonItemProfilingTaskSwitching";
            this.barButtonItemProfilingTaskSwitching.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemProfilingTaskSwitching.ItemClick += new ItemClickEventHandler(this.barButtonItemProfilingTaskSwitchingRecord_ItemClick);
            // 
            // barButtonItemProfilingTaskStat
            // 
            this.barButtonItemProfilingTaskStat.AccessibleName = "Task Time Statistics";
            this.barButtonItemProfilingTaskStat.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemProfilingTaskStat.Caption = "Task Time Statistics";
            this.barButtonItemProfilingTaskStat.Glyph = ((Image)(resources.GetObject("barButtonItemProfilingTaskStat.Glyph")));
            this.barButtonItemProfilingTaskStat.Hint = null;
            this.barButtonItemProfilingTaskStat.Id = 15;
            this.barButtonItemProfilingTaskStat.LargeGlyph = ((Image)(resources.GetObject("barButtonItemProfilingTaskStat.LargeGlyph")));
            this.barButtonItemProfilingTaskStat.Name = "barButtonItemProfilingTaskStat";
            this.barButtonItemProfilingTaskStat.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemProfilingTaskStat.ItemClick += new ItemClickEventHandler(this.barButtonItemProfilingTaskStat_ItemClick);
            // 
            // barButtonItem5msSlotsTime
            // 
            this.barButtonItem5msSlotsTime.AccessibleName = "5ms Slot Statistics";
            this.barButtonItem5msSlotsTime.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItem5msSlotsTime.Caption = "5ms Slot Statistics";
            this.barButtonItem5msSlotsTime.Glyph = MyResources.slots_time;
            this.barButtonItem5msSlotsTime.Hint = null;
            this.barButtonItem5msSlotsTime.Id = 16;
            this.barButtonItem5msSlotsTime.LargeGlyph = ((Image)(resources.GetObject("barButtonItem5msSlotsTime.LargeGlyph")));
            this.barButtonItem5msSlotsTime.Name = "barButtonItem5msSlotsTime";
            this.barButtonItem5msSlotsTime.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItem5msSlotsTime.ItemClick += new ItemClickEventHandler(this.barButtonItemProfiling5msSlotsTime_ItemClick);
            // 
            // barButtonItem5msTaskMissCount
            // 
            this.barButtonItem5msTaskMissCount.Caption = "5ms Task Miss Count";
            this.barButtonItem5msTaskMissCount.Glyph = ((Image)(resources.GetObject("barButtonItem5msTaskMissCount.Glyph")));
            this.barButtonItem5msTaskMissCount.Id = 26;
            this.barButtonItem5msTaskMissCount.Name = "barButtonItem5msTaskMissCount";
            this.barButtonItem5msTaskMissCount.ItemClick += new ItemClickEventHandler(this.barButtonItemProfiling5msTaskMissCount_ItemClick);
            // 
            // barButtonItemTools
            // 
            this.barButtonItemTools.AccessibleName = "Tools Menu";
            this.barButtonItemTools.ActAsDropDown = true;
            this.barButtonItemTools.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemTools.ButtonStyle = BarButtonStyle.DropDown;
            this.barButtonItemTools.Caption = "Tools";
            this.barButtonItemTools.DropDownControl = this.popupMenuTools;
            this.barButtonItemTools.Hint = null;
            this.barButtonItemTools.Id = 21;
            this.barButtonItemTools.Name = "barButtonItemTools";
            this.barButtonItemTools.PaintStyle = BarItemPaintStyle.Caption;
            // 
            // popupMenuTools
            // 
            this.popupMenuTools.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
            new LinkPersistInfo(this.barButtonItemTreeView),
            new LinkPersistInfo(this.barButtonItemTaskSwitching),
            new LinkPersistInfo(this.barButtonItemEngineRpm, true)});
            this.popupMenuTools.Manager = this.barManager1;
            this.popupMenuTools.Name = "popupMenuTools";
            // 
            // barButtonItemTreeView
            // 
            this.barButtonItemTreeView.AccessibleName = "Parameter Tree View";
            this.barButtonItemTreeView.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemTreeView.Caption = "Parameter Tree View";
            this.barButtonItemTreeView.Glyph = ((Image)(resources.GetObject("barButtonItemTreeView.Glyph")));
            this.barButtonItemTreeView.Hint = null;
            this.barButtonItemTreeView.Id = 18;
            this.barButtonItemTreeView.LargeGlyph = ((Image)(resources.GetObject("barButtonItemTreeView.LargeGlyph")));
            this.barButtonItemTreeView.Name = "barButtonItemTreeView";
            this.barButtonItemTreeView.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemTreeView.ItemClick += new ItemClickEventHandler(this.barButtonItemChartTreeView_ItemClick);
            // 
            // barButtonItemTaskSwitching
            // 
            this.barButtonItemTaskSwitching.AccessibleName = "Task Switching Chart";
            this.barButtonItemTaskSwitching.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemTaskSwitching.Caption = "Task Switching Chart";
            this.barButtonItemTaskSwitching.Glyph = ((Image)(resources.GetObject("barButtonItemTaskSwitching.Glyph")));
            this.barButtonItemTaskSwitching.Hint = null;
            this.barButtonItemTaskSwitching.Id = 19;
            this.barButtonItemTaskSwitching.LargeGlyph = ((Image)(resources.GetObject("barButtonItemTaskSwitching.LargeGlyph")));
            this.barButtonItemTaskSwitching.Name = "barButtonItemTaskSwitching";
            this.barButtonItemTaskSwitching.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemTaskSwitching.ItemClick += new ItemClickEventHandler(this.barButtonItemChartTaskSwitching_ItemClick);
            // 
            // barButtonItemEngineRpm
            // 
            this.barButtonItemEngineRpm.AccessibleName = "Engine RPM";
            this.barButtonItemEngineRpm.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemEngineRpm.Caption = "Engine RPM";
            this.barButtonItemEngineRpm.Glyph = MyResources.engine_rpm;
            this.barButtonItemEngineRpm.Hint = null;
            this.barButtonItemEngineRpm.Id = 20;
            this.barButtonItemEngineRpm.Name = "barButtonItemEngineRpm";
            this.barButtonItemEngineRpm.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemEngineRpm.ItemClick += new ItemClickEventHandler(this.barButtonItemEngineRpm_ItemClick);
            // 
            // barButtonItemView
            // 
            this.barButtonItemView.ActAsDropDown = true;
            this.barButtonItemView.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemView.ButtonStyle = BarButtonStyle.DropDown;
            this.barButtonItemView.Caption = "View";
            this.barButtonItemView.DropDownControl = this.popupMenuView;
            this.barButtonItemView.Hint = null;
            this.barButtonItemView.Id = 25;
            this.barButtonItemView.Name = "barButtonItemView";
            this.barButtonItemView.PaintStyle = BarItemPaintStyle.Caption;
            // 
            // popupMenuView
            // 
            this.popupMenuView.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
            new LinkPersistInfo(this.barSubItem1)});
            this.popupMenuView.Manager = this.barManager1;
            this.popupMenuView.Name = "popupMenuView";
            // 
            // barSubItem1
            // 
            this.barSubItem1.Caption = "Skins";
            this.barSubItem1.Id = 27;
            this.barSubItem1.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
            new LinkPersistInfo(this.barButtonItemGreen),
            new LinkPersistInfo(this.barButtonItemCaramel),
            new LinkPersistInfo(this.barButtonItemWhiteprint),
            new LinkPersistInfo(this.barButtonItemBlack)});
            this.barSubItem1.Name = "barSubItem1";
            // 
            // barButtonItemGreen
            // 
            this.barButtonItemGreen.Caption = "Office 2007 Green";
            this.barButtonItemGreen.Glyph = ((Image)(resources.GetObject("barButtonItemGreen.Glyph")));
            this.barButtonItemGreen.Id = 30;
            this.barButtonItemGreen.Name = "barButtonItemGreen";
            this.barButtonItemGreen.ItemClick += new ItemClickEventHandler(this.barButtonItemGreen_ItemClick);
            // 
            // barButtonItemCaramel
            // 
            this.barButtonItemCaramel.Caption = "Caramel";
            this.barButtonItemCaramel.Glyph = ((Image)(resources.GetObject("barButtonItemCaramel.Glyph")));
            this.barButtonItemCaramel.Id = 32;
            this.barButtonItemCaramel.Name = "barButtonItemCaramel";
            this.barButtonItemCaramel.ItemClick += new ItemClickEventHandler(this.barButtonItemCaramel_ItemClick);
            // 
            // barButtonItemWhiteprint
            // 
            this.barButtonItemWhiteprint.Caption = "Whiteprint";
            this.barButtonItemWhiteprint.Glyph = ((Image)(resources.GetObject("barButtonItemWhiteprint.Glyph")));
            this.barButtonItemWhiteprint.Id = 28;
            this.barButtonItemWhiteprint.Name = "barButtonItemWhiteprint";
            this.barButtonItemWhiteprint.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemWhiteprint.ItemClick += new ItemClickEventHandler(this.barButtonItemWhiteprint_ItemClick);
            // 
            // barButtonItemBlack
            // 
            this.barButtonItemBlack.Caption = "Black";
            this.barButtonItemBlack.Glyph = ((Image)(resources.GetObject("barButtonItemBlack.Glyph")));
            this.barButtonItemBlack.Id = 31;
            this.barButtonItemBlack.Name = "barButtonItemBlack";
            this.barButtonItemBlack.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemBlack.ItemClick += new ItemClickEventHandler(this.barButtonItemBlack_ItemClick);
            // 
            // barButtonItemHelp
            // 
            this.barButtonItemHelp.AccessibleName = "Help Menu";
            this.barButtonItemHelp.ActAsDropDown = true;
            this.barButtonItemHelp.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemHelp.ButtonStyle = BarButtonStyle.DropDown;
            this.barButtonItemHelp.Caption = "Help";
            this.barButtonItemHelp.DropDownControl = this.popupMenuHelp;
            this.barButtonItemHelp.Hint = null;
            this.barButtonItemHelp.Id = 24;
            this.barButtonItemHelp.Name = "barButtonItemHelp";
            this.barButtonItemHelp.PaintStyle = BarItemPaintStyle.Caption;
            // 
            // popupMenuHelp
            // 
            this.popupMenuHelp.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
            new LinkPersistInfo(this.barButtonItemHelpHelp),
            new LinkPersistInfo(this.barButtonItemHelpAbout, true)});
            this.popupMenuHelp.Manager = this.barManager1;
            this.popupMenuHelp.Name = "popupMenuHelp";
            // 
            // barButtonItemHelpHelp
            // 
            this.barButtonItemHelpHelp.AccessibleName = "View Help";
            this.barButtonItemHelpHelp.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemHelpHelp.Caption = "View Help";
            this.barButtonItemHelpHelp.Glyph = ((Image)(resources.GetObject("barButtonItemHelpHelp.Glyph")));
            this.barButtonItemHelpHelp.Hint = null;
            this.barButtonItemHelpHelp.Id = 22;
            this.barButtonItemHelpHelp.LargeGlyph = ((Image)(resources.GetObject("barButtonItemHelpHelp.LargeGlyph")));
            this.barButtonItemHelpHelp.Name = "barButtonItemHelpHelp";
            this.barButtonItemHelpHelp.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemHelpHelp.ItemClick += new ItemClickEventHandler(this.barButtonItemHelpHelp_ItemClick);
            // 
            // barButtonItemHelpAbout
            // 
            this.barButtonItemHelpAbout.AccessibleName = "About";
            this.barButtonItemHelpAbout.Alignment = BarItemLinkAlignment.Left;
            this.barButtonItemHelpAbout.Caption = "About";
            this.barButtonItemHelpAbout.Hint = null;
            this.barButtonItemHelpAbout.Id = 23;
            this.barButtonItemHelpAbout.Name = "barButtonItemHelpAbout";
            this.barButtonItemHelpAbout.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.barButtonItemHelpAbout.ItemClick += new ItemClickEventHandler(this.barButtonItemHelpAbout_ItemClick);
            // 
            // bar3
            // 
            this.bar3.BarName = "Status bar";
            this.bar3.CanDockStyle = BarCanDockStyle.Bottom;
            this.bar3.DockCol = 0;
            this.bar3.DockRow = 0;
            this.bar3.DockStyle = BarDockStyle.Bottom;
            this.bar3.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
            new LinkPersistInfo(this.barStaticItemUnitFound),
            new LinkPersistInfo(this.barStaticItemFile),
            new LinkPersistInfo(this.barStaticItemSpare)});
            this.bar3.OptionsBar.AllowQuickCustomization = false;
            this.bar3.OptionsBar.DrawDragBorder = false;
            this.bar3.OptionsBar.UseWholeRow = true;
            this.bar3.Text = "Status bar";
            // 
            // barStaticItemUnitFound
            // 
            this.barStaticItemUnitFound.AccessibleName = "Unit Found";
            this.barStaticItemUnitFound.Alignment = BarItemLinkAlignment.Left;
            this.barStaticItemUnitFound.AutoSize = BarStaticItemSize.None;
            this.barStaticItemUnitFound.Caption = "No unit found";
            this.barStaticItemUnitFound.CategoryGuid = new Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
            this.barStaticItemUnitFound.Id = 0;
            this.barStaticItemUnitFound.Name = "barStaticItemUnitFound";
            this.barStaticItemUnitFound.PaintStyle = BarItemPaintStyle.Caption;
            this.barStaticItemUnitFound.Size = new Size(200, 0);
            this.barStaticItemUnitFound.TextAlignment = StringAlignment.Near;
            this.barStaticItemUnitFound.Width = 200;
            // 
            // barStaticItemFile
            // 
            this.barStaticItemFile.AccessibleName = "Parameter File";
            this.barStaticItemFile.Alignment = BarItemLinkAlignment.Left;
            this.barStaticItemFile.AutoSize = BarStaticItemSize.Spring;
            this.barStaticItemFile.CategoryGuid = new Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
            this.barStaticItemFile.Hint = null;
            this.barStaticItemFile.Id = 1;
            this.barStaticItemFile.Name = "barStaticItemFile";
            this.barStaticItemFile.PaintStyle = BarItemPaintStyle.Caption;
            this.barStaticItemFile.Size = new Size(32, 0);
            this.barStaticItemFile.TextAlignment = StringAlignment.Near;
            this.barStaticItemFile.Width = 32;
            // 
            // barStaticItemSpare
            // 
            this.barStaticItemSpare.AccessibleName = "Spare";
            this.barStaticItemSpare.Alignment = BarItemLinkAlignment.Right;
            this.barStaticItemSpare.Border = BorderStyles.NoBorder;
            this.barStaticItemSpare.CategoryGuid = new Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
            this.barStaticItemSpare.Hint = null;
            this.barStaticItemSpare.Id = 2;
            this.barStaticItemSpare.Name = "barStaticItemSpare";
            this.barStaticItemSpare.PaintStyle = BarItemPaintStyle.Caption;
            this.barStaticItemSpare.TextAlignment = StringAlignment.Near;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = DockStyle.Top;
            this.barDockControlTop.Location = new Point(0, 0);
            this.barDockControlTop.Size = new Size(784, 51);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = DockStyle.Bottom;
            this.barDockControlBottom.Location = new Point(0, 534);
            this.barDockControlBottom.Size = new Size(784, 27);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = DockStyle.Left;
            this.barDockControlLeft.Location = new Point(0, 51);
            this.barDockControlLeft.Size = new Size(0, 483);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = DockStyle.Right;
            this.barDockControlRight.Location = new Point(784, 51);
            this.barDockControlRight.Size = new Size(0, 483);
            // 
            // barButtonItem2
            // 
            this.barButtonItem2.Caption = "Skin";
            this.barButtonItem2.Glyph = ((Image)(resources.GetObject("barButtonItem2.Glyph")));
            this.barButtonItem2.Id = 29;
            this.barButtonItem2.Name = "barButtonItem2";
            this.barButtonItem2.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            // 
            // barButtonItem1
            // 
            this.barButtonItem1.Caption = "Clear";
            this.barButtonItem1.Glyph = ((Image)(resources.GetObject("barButtonItem1.Glyph")));
            this.barButtonItem1.Id = 34;
            this.barButtonItem1.LargeGlyph = ((Image)(resources.GetObject("barButtonItem1.LargeGlyph")));
            this.barButtonItem1.Name = "barButtonItem1";
            // 
            // barLinkContainerItem1
            // 
            this.barLinkContainerItem1.Id = 41;
            this.barLinkContainerItem1.Name = "barLinkContainerItem1";
            // 
            // groupBoxTransmit
            // 
            this.groupBoxTransmit.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.groupBoxTransmit.Controls.Add(this.simpleButtonCancel);
            this.groupBoxTransmit.Enabled = false;
            this.groupBoxTransmit.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxTransmit.Location = new Point(612, 240);
            this.groupBoxTransmit.Name = "groupBoxTransmit";
            this.groupBoxTransmit.Size = new Size(160, 70);
            this.groupBoxTransmit.TabIndex = 3;
            this.groupBoxTransmit.TabStop = false;
            this.groupBoxTransmit.Text = "Transmit/Receive";
            // 
            // simpleButtonCancel
            // 
            this.simpleButtonCancel.Appearance.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.simpleButtonCancel.Appearance.Options.UseFont = true;
            this.simpleButtonCancel.Image = ((Image)(resources.GetObject("simpleButtonCancel.Image")));
            this.simpleButtonCancel.Location = new Point(6, 22);
            this.simpleButtonCancel.Name = "simpleButtonCancel";
            this.simpleButtonCancel.Size = new Size(148, 40);
            this.simpleButtonCancel.TabIndex = 0;
            this.simpleButtonCancel.Text = "Cancel";
            this.simpleButtonCancel.Click += new EventHandler(this.simpleButtonCancel_Click);
            // 
            // MainForm
            // 
            this.Appearance.Options.UseFont = true;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 561);
            this.Controls.Add(this.groupBoxTransmit);
            this.Controls.Add(this.buttonSearch);
            this.Controls.Add(this.groupBoxParameters);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.MinimumSize = new Size(800, 600);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Parameter Loading Utility";
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new EventHandler(this.FormMain_Load);
            this.Shown += new EventHandler(this.FormMain_Shown);
            this.groupBoxParameters.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.listBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuPcanUsb)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuStwController)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuProfiling)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuTools)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuHelp)).EndInit();
            this.groupBoxTransmit.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Shows the search result in a message box, puts the unit name in the status bar and
        /// copies each line of the result into the list box.
        /// </summary>
        public void DisplaySearchResultMessage()
        {
            // The search can finish on a worker thread, so the call is re-sent to the UI thread
            // with Invoke, which blocks the caller until it has run, and the worker-thread pass
            // returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(this.DisplaySearchResultMessage));
                return;
            }

            string strMessage = this.ConnectedDeviceTypeMsg.Value;
            DialogResult dr = XtraMessageBox.Show(this.LookAndFeel, strMessage, "Search Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // The status label prefers the unit's version name and falls back to its IP address
            // text when VersionName is null.
            this.SetUnitFoundLabel(this.fracUnit.VersionName ?? this.fracUnit.IpAddressString);

            // Splitting on both CR and LF while dropping empty entries turns a "\r\n" pair into a
            // single break; for example "A\r\nB\n" gives the two lines A and B.
            string[] lines = strMessage.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string line in lines)
            {
                this.DisplayTextMessage(line);
            }

            // The firmware line is written only when the unit holds a non-empty major version
            // string, as it does after RequestFirmwareVer has filled it.
            if (this.fracUnit.UnitFirmwareVersion != string.Empty)
            {
                this.DisplayTextMessageLine("Controller " + this.fracUnit.IpAddressString + ": Major Version Number = " + this.fracUnit.UnitFirmwareVersion);
            }
        }

        public string DisplayConnectedDeviceType(SscpType type, bool found = true)
        {
            // Builds the search text from the enum name of the type, for example "Brivilix " +
            // type + " controller found."; with found false the type is ignored.
            return found ? "Brivilix " + type + " controller found." : "No Brivilix controller found.";
        }

        public string DisplayConnectedDeviceType(SscpType type, int subType, int unitTypeId)
        {
            // Appends the unit type name by casting the id to UnitType; an id that is not a named
            // member of the enum prints as its number.
            return this.DisplayConnectedDeviceType(type) + " Unit type: " + (UnitType)unitTypeId;
        }

        /// <summary>
        /// A found unit becomes the form's State as the unit of its type; then the result is shown.
        /// </summary>
        private void SscpManagerAvailableChanged(bool available)
        {
            // With false no unit is created, but the result message is still shown so the user
            // learns the search came back empty.
            if (available)
            {
                // Setting State here replaces the search placeholder with the real unit, which
                // moves the progress handler and re-enables the menus for that unit type.
                this.State = this.CreateFoundUnit((UnitType)this.sscpManager.UnitTypeId);
                // The unit stores its type name so later checks, such as the match against a
                // parameter file, can compare names.
                this.fracUnit.UnitTypeName = ((UnitType)this.sscpManager.UnitTypeId).ToString();
                // Asks the unit for its firmware version before the message is shown, so
                // DisplaySearchResultMessage can print the major version line when it has one.
                this.fracUnit.RequestFirmwareVer();
            }

            this.DisplaySearchResultMessage();
        }

        /// <summary>
        /// Maps the type id reported by the search to the unit class that handles it; every unit
        /// gets this form and the captured UI context.
        /// </summary>
        private IBrivilixUnit CreateFoundUnit(UnitType unitType)
        {
            switch (unitType)
            {
                // Several classes take the unit type id as their second argument, so one class can
                // serve more than one type, as Das and Cas do below.
                case UnitType.TwinPumper:
                    return new TwinPumper(this, (ushort)unitType, this.uiContext);
                case UnitType.Das:
                case UnitType.DasSuitcase:
                    return new Das(this, (ushort)unitType, this.uiContext);
                // Both Blender types share one class but are told apart by the SscpManager
                // constants passed in place of the type id.
                case UnitType.Blender:
                    return new Blender(this, SscpManager.BlenderTopHalf, this.uiContext);

                case UnitType.Blender12Chem:
                    return new Blender(this, SscpManager.BlenderPlusTopHalf, this.uiContext);

                case UnitType.BlenderElectric:
                    return new BlenderMotorController(this, this.uiContext);

                case UnitType.Cas:
                case UnitType.DrygelHydrator:
                case UnitType.Hydrator5Chem:
                case UnitType.CasCx6:
                case UnitType.CasCx10:
                case UnitType.Hydrator8Chem:
                    return new Cas(this, (ushort)unitType, this.uiContext);

                case UnitType.Ipc:
                    return new Ipc(this, this.uiContext);
                case UnitType.IpcEncrypted:
                    return new IpcEncrypted(this, this.uiContext);
                case UnitType.IpcElectric:
                    return new IpcElectric(this, this.uiContext);
                case UnitType.IpcUnicode:
                    return new IpcUnicode(this, this.uiContext);
                case UnitType.IpcUnicodeEncrypted:
                    return new IpcUnicodeEncrypted(this, this.uiContext);

                case UnitType.Mc120Mixer:
                    return new Mc120Mixer(this, (ushort)unitType, this.uiContext);

                // Any type not listed gets a NullObjectUnit created with true, so the form always
                // holds a usable unit object and the menus fall back to whatever it enables.
                default:
                    return new NullObjectUnit(this, true, this.uiContext);
            }
        }

        /// <summary>
        /// Saves Settings after the base class has raised the Closing event; MainForm_FormClosing
        /// also saves, after copying the current folder and skin into Settings.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            Settings.Default.Save();
        }

        #endregion


        #region Helper Methods
        /// <summary>
        /// Help Function used to get an error as text
        /// </summary>
        /// <param name="error">Error code to be translated</param>
        /// <returns>A text with the translated error</returns>
        private static string GetCanFormatedError(TPCANStatus error)
        {
            // All four branches append to this builder, so the method always returns some text,
            // even for an unknown status.
            StringBuilder strTemp = new StringBuilder(256);
            // Registry.GetValue returns null when the key itself is missing, which this code takes
            // to mean the PCAN-Basic driver setup never ran; the empty value name reads the key's
            // default value.
            string strDllPath = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\PCAN-Basic", string.Empty, string.Empty);

            // A missing key is checked before any status bits, so it wins even when the status
            // also carries hardware flags.
            if (strDllPath == null)
            {
                strTemp
                    .Append("PCAN-Basic API not installed.")
                    .Append("\r\n")
                    .Append("Please install any PCAN hardware to generate ")
                    .Append("the required registry keys.")
                    .Append("\r\n")
                    .Append("This installation can work with ")
                    .Append("PCAN-USB, PCAN-Dongle or PCAN-Embedded.")
                    .Append("\r\n");
            }
            else if ((error & TPCANStatus.PCAN_ERROR_ILLHW) == TPCANStatus.PCAN_ERROR_ILLHW)
            {
                // Status values are bit flags, so each test masks one flag and compares it to
                // itself; a status carrying both the hardware flag and the net-in-use flag takes
                // this earlier branch.
                strTemp.Append("PCAN-Basic API not installed.")
                       .Append("\r\n")
                       .Append("The Hardware is not on the system.")
                       .Append("\r\n")
                       .Append("Connect the hardware or try with another one.");
            }
            else if ((error & TPCANStatus.PCAN_ERROR_NETINUSE) == TPCANStatus.PCAN_ERROR_NETINUSE)
            {
                strTemp.Append("PCAN-Basic API not installed.")
                       .Append("\r\n")
                       .Append("You are using the wrong version of PCAN-Basic API DLL file")
                       .Append("\r\n")
                       .Append("Rename your actual Windows\\System32\\PCANBasic.dll")
                       .Append("\r\n")
                       .Append("to 'PCANBasic.windows.dll' for enabling your 'PCANBasic.windows.x64.dll'.");
            }
            else
            {
                // Any other status prints its enum name, which for a combination of flags lists
                // every set flag.
                strTemp.Append("An error ocurred. Error-code: " + error.ToString());
            }
			
			return strTemp.ToString();
        }

        /// <summary>
        /// Help Function used to get the last CAN error code as text
        /// </summary>
        /// <param name="code">Error code to be translated</param>
        /// <returns>A text with the translated error</returns>
        private static string GetLastCanErrorCode(uint code)
        {
            // Codes above 7 match no case and return this empty string; callers pass the code
            // masked to three bits, so every value they send has a text.
            string strTemp = string.Empty;

            switch (code)
            {
                case 0:
                    strTemp = "OK";
                    break;
                case 1:
                    strTemp = "Error condition.";
                    break;
                case 2:
                    strTemp = "Congestion within the CAN Controller.";
                    break;
                case 3:
                    strTemp = "Lost arbitration within the CAN Controller.";
                    break;
                case 4:
                    strTemp = "Bus Off condition within the CAN Controller.";
                    break;
                case 5:
                    strTemp = "Alert limit reached within the CAN Controller.";
                    break;
                case 6:
                    strTemp = "BusLight condition within the CAN Controller.";
                    break;
                case 7:
                    strTemp = "BusHeavy condition within the CAN Controller.";
                    break;
            }

            return strTemp;
        }



        #endregion


        #region Event Handlers


        /// <summary>
        /// Runs before the form is first shown: sets the icon, prints in landscape, restores the
        /// working folder and skin from Settings, and adds shortcut buttons to the Tools bar.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Icon = EmbeddedIcons.AccIcon;
            printDocument1.DefaultPageSettings.Landscape = true;
            // An empty stored folder, as on first run, falls back to the user's desktop.
            this.currFolder = Settings.Default.xml_file_dir == string.Empty ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop) : Settings.Default.xml_file_dir;

            DevExpress.LookAndFeel.UserLookAndFeel userLAF = UserLookAndFeel.Default;
            userLAF.Style = LookAndFeelStyle.Skin;
            userLAF.UseWindowsXPTheme = false;
            // Skins apply only with Style set to Skin and the XP theme off, so those two lines
            // must stay before SkinName.
            userLAF.SkinName = Settings.Default.skin;
            
            // add the PCAN reset and IP address items to the tool bar
            BarItemLink link = (bar1.ItemLinks.Count > 0 ? bar1.InsertItem(bar1.ItemLinks[0], barButtonItemResetPcan) : bar1.AddItem(barButtonItemResetPcan));
            // The reset button goes in front of the existing Search link when the bar already has
            // one; the IP address buttons are then appended after it.
            link.UserPaintStyle = BarItemPaintStyle.CaptionGlyph;

            link = bar1.AddItem(barButtonItemControllerIp);
            link.UserPaintStyle = BarItemPaintStyle.CaptionGlyph;

            link = bar1.AddItem(barButtonItemHmiIp);
            link.UserPaintStyle = BarItemPaintStyle.CaptionGlyph;
        }

        /// <summary>
        /// Starts PCAN and the first unit search once the form is visible. BrivilixUnit here is the
        /// alias for NullObjectUnit, so State holds a placeholder created with true when PCAN came
        /// up and false when it failed.
        /// </summary>
        private void FormMain_Shown(object sender, EventArgs e)
        {
            // The WindowsForms synchronization context only exists on the UI thread once the form
            // is running. It is captured here so every BrivilixUnit created later can post back to
            // the UI.
            this.uiContext = SynchronizationContext.Current;

            TPCANStatus result;
            // Clears the list so the first line shown is the "Result Window" title.
            this.listBox1.Items.Clear();
            this.DisplayTextMessageLine("Result Window");

            // The first InitializePcan call opens the CAN channels; every later menu action
            // depends on it having returned PCAN_ERROR_OK.
            result = this.sscpManager.InitializePcan();

            if (result != TPCANStatus.PCAN_ERROR_OK)
            {
                // Shows the translated PCAN error first; DisplayPcanResetFailed then installs a
                // placeholder unit, resets both status labels and logs the failure.
                XtraMessageBox.Show(this.LookAndFeel, GetCanFormatedError(result), "PCAN USB Controls", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.DisplayPcanResetFailed();
                this.State = new BrivilixUnit(this, false, this.uiContext);
            }
            else
            {
                this.DisplayTextMessage("Initializing PCAN USB Controls...");
                this.DisplayTextMessage("PCAN USB #1 intialized...");
                this.DisplayTextMessage("PCAN USB #2 intialized...");
                this.DisplayTextMessage(string.Empty);
                this.DisplayTextMessage("Searching for Brivilix Controller...");
                this.ClearProgressBar();

                // A placeholder unit is needed before the search starts, because
                // SearchForConnectedFracUnit is called on it.
                this.State = new BrivilixUnit(this, true, this.uiContext);
                // The search runs on a background thread so the window stays responsive; its
                // result comes back through IsSscpManagerAvailable, whose callback may therefore
                // run on this thread.
                this.workerThread = new Thread(() => this.fracUnit.SearchForConnectedFracUnit())
                {
                    IsBackground = true
                };
                this.workerThread.Start();
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stores the last used folder and the current skin so FormMain_Load can restore them
            // on the next start.
            Settings.Default.xml_file_dir = this.currFolder;
            Settings.Default.skin = UserLookAndFeel.Default.SkinName;
            Settings.Default.Save();
        }

        /// <summary>
        /// Set ProgressBar to minimum.
        /// </summary>
        private void ClearProgressBar()
        {
            // Sets the bar back to its Minimum, which is 0 unless changed elsewhere.
            this.progressBar1.EditValue = this.progressBar1.Properties.Minimum;
        }

        /// <summary>
        /// Update ProgressBar with a specified value.
        /// </summary>
        /// <param name="sender">not used.</param>
        /// <param name="e">ProgressEventArgs with the new value for ProgressBar.</param>
        private void UpdateProgressBar(object sender, ProgressEventArgs e)
        {
            // Called by the current unit through the handler attached in State. The bar's Maximum
            // is 10000, so a Percentage of 5000 shows it half full.
            this.progressBar1.EditValue = e.Percentage;
        }

        /// <summary>
        /// Provide progress bar with a message to display its progress information.
        /// Load the XML structured parameter values to the controller.
        /// </summary>
        /// <param name="sender">not used.</param>
        /// <param name="e">not used.</param>
        private void ButtonLoad_Click(object sender, EventArgs e)
        {
            // The dialog opens in the working folder with the last file's name pre-filled;
            // Path.GetFileName returns null for a null path, which leaves the name box empty the
            // first time.
            this.openFileDialog1.InitialDirectory = this.currFolder;
            this.openFileDialog1.CheckFileExists = true;
            this.openFileDialog1.FileName = Path.GetFileName(this.xmlParameterFile);

            if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // The unit reads the path from LoadXmlFiledir, so it must be set before
                // ReadParameterFile below.
                this.fracUnit.LoadXmlFiledir = this.openFileDialog1.FileName;
                this.xmlParameterFile = this.openFileDialog1.FileName;
                // Loading moves the working folder to the file's folder, so the next dialog opens
                // there.
                this.currFolder = Path.GetDirectoryName(this.xmlParameterFile);
                this.DisplayTextMessage("Parameter file: " + this.fracUnit.XmlFileName);
            }
            else
            {
                this.DisplayTextMessageLine("Transmit/Receive Canceled");
                return;
            }

            // The file is parsed on the UI thread before any transfer starts, so a bad file is
            // rejected without touching the controller.
            bool xmlOpenOk = this.fracUnit.ReadParameterFile();
            if (!xmlOpenOk)
            {
                XtraMessageBox.Show(
                    this.LookAndFeel,
                    "Invalid XML file! Transmit/Receive Canceled!",
                    "Invalid XML file",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                this.DisplayTextMessageLine("Transmit/Receive Canceled.");
                return;
            }

            // When the unit types differ the user may still go on; only Cancel stops the load.
            if (!this.fracUnit.UnitTypesMatch())
            {
                DialogResult dr = XtraMessageBox.Show(
                    this.LookAndFeel,
                    "No compatibility found - do you want to try to proceed? (figure this one out once we figure out compatibility levels)",
                    "Version mismatch",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Information);
                if (dr == DialogResult.Cancel)
                {
                    this.DisplayTextMessageLine("Transmit/Receive Canceled.");
                    return;
                }
            }

            // Enabling the Transmit/Receive group makes the Cancel button usable for this
            // transfer, and a new token source is created so that Cancel reaches this task.
            this.ClearProgressBar();
            this.groupBoxTransmit.Enabled = true;
            this.cancelTs = new CancellationTokenSource();

            // start computing work on a different thread
            Task<bool> task = Task<bool>.Factory.StartNew(
                // code to run asynchronously
                this.LoadWork,

                // token useful to allow task cancellation
                this.cancelTs.Token);

            // when the task is finished, continue with this:
            Task taskFinished = task.ContinueWith(
                // code to run when task is complete
                this.LoadWorkWrapup,

                // run on calling thread
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Wrap up the LoadWork task on the UI thread.
        /// </summary>
        /// <param name="antecedent">The finished LoadWork task.</param>
        private void LoadWorkWrapup(Task<bool> antecedent)
        {
            // Runs on the UI thread through the scheduler taken in ButtonLoad_Click, so it may
            // touch controls directly; it first restores the menus and disables Cancel again.
            this.EnableUiControls();
            this.groupBoxTransmit.Enabled = false;

            // access antecedent.Result to learn the result of the LoadWork function
            if (antecedent.IsCanceled)
            {
                // IsCanceled is set when the token was cancelled before the task started, or when
                // the work threw OperationCanceledException for that token.
                XtraMessageBox.Show(this.LookAndFeel, "Transmit/Receive Canceled", "Parameter Loader", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.DisplayTextMessageLine("Transmit/Receive Canceled");
            }
            else if (antecedent.Result)
            {
                // On success the status bar shows the loaded file and the bar is filled to its
                // Maximum.
                this.SetFileNameLabel("Load successful: " + this.fracUnit.LoadXmlFiledir);
                this.progressBar1.EditValue = this.progressBar1.Properties.Maximum;
                DialogResult dr = XtraMessageBox.Show(this.LookAndFeel, "Parameters successfully loaded to Brivilix Controller!\n\nWould you like to verify the parameters?", "Parameter Loader", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                this.DisplayTextMessageLine("Parameters successfully loaded to Brivilix Controller.");
            }
            else
            {
                XtraMessageBox.Show(this.LookAndFeel, "Parameter loading failed!", "Parameter Loader", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.DisplayTextMessageLine("Transmit/Receive Canceled.");
            }

            this.DisableUserIntervention();
        }

        /// <summary>
        /// Provide progress bar with a message to display its progress information.
        /// Retrieve all the parameter values from the attached Brivilix Controller.
        /// </summary>
        /// <param name="sender">not used.</param>
        /// <param name="e">not used.</param>
        private void ButtonRetrieve_Click(object sender, EventArgs e)
        {
            // Retrieval needs no file up front; the user picks the target file only after the data
            // has arrived.
            this.DisplayTextMessage("\nRetrieving values from Brivilix Controller...");
            this.ClearProgressBar();
            this.groupBoxTransmit.Enabled = true;
            this.cancelTs = new CancellationTokenSource();

            // start computing work on a different thread
            Task<bool> task = Task<bool>.Factory.StartNew(this.RetrieveWork, this.cancelTs.Token);

            // when the task is finished, continue with this:
            Task taskFinished = task.ContinueWith(this.RetrieveWorkWrapup, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Wrap up the RetrieveWork task on the UI thread.
        /// </summary>
        /// <param name="antecedent">The finished RetrieveWork task.</param>
        private void RetrieveWorkWrapup(Task<bool> antecedent)
        {
            // Runs on the UI thread; the menus come back and the Cancel group is disabled whatever
            // the outcome.
            this.EnableUiControls();
            this.groupBoxTransmit.Enabled = false;

            // access antecedent.Result to learn the result of the RetrieveWork function
            if (antecedent.IsCanceled)
            {
                XtraMessageBox.Show(this.LookAndFeel, "Transmit/Receive Canceled", "Parameter Retriever", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.DisplayTextMessageLine("Transmit/Receive Canceled.");
                this.DisableUserIntervention();
                return;
            }

            // A false result shows a failure box and logs it, and no save dialog is offered.
            if (!antecedent.Result)
            {
                DialogResult dr = XtraMessageBox.Show(this.LookAndFeel, "Parameters retrieval failed!", "Parameter Retriever", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                this.DisplayTextMessage("Transmit/Receive failed.");
                this.DisableUserIntervention();
                return;
            }

            // Fills the bar to show completion before the save dialog opens.
            this.progressBar1.EditValue = this.progressBar1.Properties.Maximum;

            // The save dialog is shared with the trace and result-window saves, which switch it to
            // DAT and BIN, so the XML settings are restored here each time.
            this.saveFileDialog1.DefaultExt = "xml";
            this.saveFileDialog1.Filter = "XML files (*.xml)|*.xml";
            this.saveFileDialog1.Title = "Save Parameter File";
            this.saveFileDialog1.InitialDirectory = this.currFolder;
            this.saveFileDialog1.FileName = string.Empty;

            // The chosen path becomes the unit's file path, the last file and the working folder
            // before SaveParameterFile writes the retrieved values there.
            if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                this.fracUnit.LoadXmlFiledir = this.saveFileDialog1.FileName;
                this.xmlParameterFile = this.saveFileDialog1.FileName;
                this.currFolder = Path.GetDirectoryName(this.xmlParameterFile);
                this.fracUnit.SaveParameterFile();
                XtraMessageBox.Show(this.LookAndFeel, "Parameter retrieval successful. File saved.", "Parameter Retriever", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.SetFileNameLabel("File successfully saved: " + this.fracUnit.LoadXmlFiledir);
                this.DisplayTextMessageLine("Data successfully retrieved from Brivilix Controller.");
            }
            else
            {
                // Cancelling the dialog discards the retrieved values from this screen; nothing is
                // written.
                DialogResult dr = XtraMessageBox.Show(this.LookAndFeel, "Transmit/Receive Canceled.", "Save File", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.DisplayTextMessageLine("Transmit/Receive Canceled.");
            }

            this.DisableUserIntervention();
        }

        /// <summary>
        /// Searching for BrivilixUnit.
        /// </summary>
        /// <param name="sender">not used.</param>
        /// <param name="e">not used.</param>
        private void ButtonSearch_Click(object sender, EventArgs e)
        {
            // Does the same as the Search button on the Tools bar.
            this.SearchBrivilixUnit();
        }

        #endregion


        #region User Interface Methods

        private void DisableUserIntervention()
        {
        }

        // used to enable UI components so that the user can interact with the operations
        // this routine is guaranteed to be able to work when it is invoked from another
        // thread.
        private void EnableUiControls()
        {
            // Invoke re-runs this method on the UI thread and blocks until it finishes, so callers
            // on worker threads see the controls updated when it returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(this.EnableUiControls));
                return;
            }

            // The top-level drop-downs are always enabled; the items inside them are set from the
            // unit below.
            this.barButtonItemPcanUsb.Enabled = true;
            this.barButtonItemStw.Enabled = true;
            this.barButtonItemProfiling.Enabled = true;
            this.barButtonItemTools.Enabled = true;
            this.barButtonItemView.Enabled = true;
            this.barButtonItemHelp.Enabled = true;

            // Reset stays available in every state so the user can always try to recover the PCAN
            // channels.
            this.barButtonItemResetPcan.Enabled = true;

            // make sure all the menu items are correctly enabled/disabled based on the state
            this.SetupIndividualMenuItems();
        }

        /// <summary>
        /// Asks the current unit, one capability check per item, whether each action is available;
        /// fracUnit must be set before this runs.
        /// </summary>
        private void SetupIndividualMenuItems()
        {
            this.barButtonItemReleasePcan.Enabled = this.fracUnit.ReleasePcanEnabled();
            this.barButtonItemPcanUsbVer.Enabled = this.fracUnit.GetPcanInfoEnabled();

            this.barButtonItemControllerIp.Enabled = this.fracUnit.ControllerIpAddressConfigEnabled();
            this.barButtonItemHmiIp.Enabled = this.fracUnit.HmiIpAddressesRetrievalEnabled();
            this.barButtonItemEb07Ver.Enabled = this.fracUnit.Eb07VersionRetrievalEnabled();
            this.barButtonItemCanStatus.Enabled = this.fracUnit.CanBusStatusRetrievalEnabled();
            this.barButtonItemRetrieveOutChannel.Enabled = this.fracUnit.StwOutChannelRetrievalEnabled();

            // The profiling items follow the unit's profiling switches.
            this.barButtonItemProfilingRun.Enabled = this.fracUnit.ProfilingEnabled();
            // Each profiling item has its own check on the unit.
            this.barButtonItemProfilingTaskSwitching.Enabled = this.fracUnit.ProfilingGetTaskSwitchingDataEnabled();
            this.barButtonItemProfilingTaskStat.Enabled = this.fracUnit.ProfilingGetTasksTimeEnabled();
            this.barButtonItem5msSlotsTime.Enabled = this.fracUnit.ProfilingGet5msSlotsTimeEnabled();
            // The miss-count item uses the same check as the slot-time item, so the two are always
            // enabled together.
            this.barButtonItem5msTaskMissCount.Enabled = this.fracUnit.ProfilingGet5msSlotsTimeEnabled();

            // Load and Retrieve sit in one group box, so the unit enables or disables both
            // together.
            this.groupBoxParameters.Enabled = this.fracUnit.ParameterLoadingRetrievalEnabled();
            // Search is always available so a new unit can be found from any state.
            this.buttonSearch.Enabled = true;
            this.barButtonItemFind.Enabled = true;
        }

        /// <summary>
        /// Resets the PCAN channels quietly and searches again. Unlike the start-up search, this
        /// one calls SearchForConnectedFracUnit on the UI thread.
        /// </summary>
        private void SearchBrivilixUnit()
        {
            this.DisplayTextMessage("Searching for Brivilix Controller...");
            this.ClearProgressBar();

            // On a failed reset, ResetPcan has already shown the error and set a placeholder; the
            // placeholder is set again with false and the search is skipped.
            if (!this.ResetPcan(false))
            {
                this.State = new BrivilixUnit(this, false, this.uiContext);
                return;
            }

            // The search runs on the unit currently in State, which after a successful quiet reset
            // is still the previous unit.
            this.fracUnit.SearchForConnectedFracUnit();
        }

        /// <summary>
        /// PCAN-USB Reset.
        /// </summary>
        /// <param name="verbose">Display confirmation window if <code>true</code>.</param>
        private bool ResetPcan(bool verbose)
        {
            // The channels are closed before they are opened again; a failure at either step shows
            // the error, installs a false placeholder through DisplayPcanResetFailed and returns
            // false.
            TPCANStatus result = this.sscpManager.UninitializePcan();
            if (result != TPCANStatus.PCAN_ERROR_OK)
            {
                DialogResult dr4 = XtraMessageBox.Show(this.LookAndFeel, GetCanFormatedError(result), "Uninitialize CAN", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.DisplayPcanResetFailed();
                return false;
            }

            // Opens the channels with the manager's default settings, as at start-up.
            result = this.sscpManager.InitializePcan();
            if (result != TPCANStatus.PCAN_ERROR_OK)
            {
                DialogResult dr5 = XtraMessageBox.Show(this.LookAndFeel, GetCanFormatedError(result), "PCAN USB Controls", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.DisplayPcanResetFailed();
                return false;
            }

            // The success messages, and the true placeholder that comes with them, appear only
            // when asked for, so a quiet reset before a search leaves the current unit in place.
            if (verbose)
            {
                this.DisplayPcanResetSuccessful();
            }

            return true;
        }

        private void DisplayPcanResetFailed()
        {
            // The new placeholder carries false, telling it PCAN is not usable, and setting State
            // refreshes the menus to match.
            this.State = new BrivilixUnit(this, false, this.uiContext);
            // The label reads from the placeholder just set, which replaces the name of any unit
            // found earlier.
            this.SetUnitFoundLabel(this.fracUnit.VersionName ?? this.fracUnit.IpAddressString);
            this.SetFileNameLabel(string.Empty);
            this.DisplayTextMessageLine("PCAN USB Controls failed to Initialize");
        }

        private void DisplayPcanResetSuccessful()
        {
            // Successful reset installs a placeholder created with true, so the menus reflect a
            // working PCAN but no unit found yet.
            this.State = new BrivilixUnit(this, true, this.uiContext);
            this.SetUnitFoundLabel(this.fracUnit.VersionName ?? this.fracUnit.IpAddressString);
            this.DisplayTextMessage("PCAN USB Controls successfully initialized");
            this.DisplayTextMessage("PCAN USB #1 intialized...");
            this.DisplayTextMessageLine("PCAN USB #2 intialized...");
        }

        private void DisplayReleasePcanSuccessful()
        {
            // After release the placeholder is created with false, just as after a failed reset.
            this.State = new BrivilixUnit(this, false, this.uiContext);
            this.SetUnitFoundLabel(this.fracUnit.VersionName ?? this.fracUnit.IpAddressString);
            this.DisplayTextMessageLine("Usage of PCAN USB Controls is successfully released");
        }

        // Appends the text to the list box and selects the new entry unless the text is empty.
        private void DisplayTextMessage(string strMsg)
        {
            // Items.Add appends at the end; the index it returns is not used.
            int index = this.listBox1.Items.Add(strMsg);

            // An empty entry is a spacer and is left unselected, so the selection, and with it the
            // scroll position, stays on the last real message.
            if (strMsg != string.Empty)
            {
                this.listBox1.SelectedIndex = this.listBox1.Items.Count - 1;
            }
        }

        private void DisplayTextMessageLine(string strMsg)
        {
            // Selecting the new entry scrolls the list to it; the blank entry added after it
            // separates it from the next message.
            this.listBox1.Items.Add(strMsg);
            this.listBox1.SelectedIndex = this.listBox1.Items.Count - 1;
            int index = this.listBox1.Items.Add(string.Empty);
        }

        // temporarily turns off mouse clicks by putting message filter in Application
        // it stays off until we turn it back on again!
        private void DisableMouseClicks()
        {
            // The null test makes a second call harmless: the filter is installed only once until
            // EnableMouseClicks removes it.
            if (this.mouseFilter == null)
            {
                this.mouseFilter = new MouseClickMessageFilter();
                // An application message filter sees messages for every window in the process, so
                // clicks are blocked everywhere until the filter is removed.
                Application.AddMessageFilter(this.mouseFilter);
            }
        }

        // gets rid of the message filter we put into Application. If no filter
        // this function does nothing.
        private void EnableMouseClicks()
        {
            // Calling this without a matching DisableMouseClicks does nothing.
            if (this.mouseFilter == null)
            {
                return;
            }

            Application.RemoveMessageFilter(this.mouseFilter);
            // Clearing the field lets the next DisableMouseClicks install a new filter.
            this.mouseFilter = null;
        }

        private void InitializeUserVariables()
        {
            // Takes the shared SscpManager instance, so this form and the other code using
            // Instance work on the same channels.
            this.sscpManager = SscpManager.Instance;
            this.aboutWindow = new AboutBox();
            // The product is 30*60*60*10 = 1,080,000, assigned as the tool tip's AutoPopDelay.
            this.tt.AutoPopDelay = 30*60*60*10;
            this.tt.UseFading = true;
            // Needs listBox1 to exist, which is why this method runs after InitializeComponent.
            this.tt.SetToolTip(this.listBox1, "Right-click to clear, copy, save or print the results");
        }

        // Runs on a separate thread so that the GUI is not blocked.
        private bool LoadWork()
        {
            // The token from the current source lets the unit stop between transfers when Cancel
            // is pressed; the returned bool becomes the task's Result read in LoadWorkWrapup.
            return this.fracUnit.SetStwParameters(this.cancelTs.Token);
        }

        // Runs on a separate thread so that the GUI is not blocked.
        private bool RetrieveWork()
        {
            // Same pattern as LoadWork, with the unit reading parameters from the controller
            // instead of writing them.
            return this.fracUnit.RequestStwParameters(this.cancelTs.Token);
        }

        /// <summary>
        /// Formats one task's statistics as a table row under the header from the task-statistics
        /// handler.
        /// </summary>
        private void DisplayTaskTimeStruct(int taskIndex, TaskStatData taskStatStruct)
        {
            // Tasks that were never measured are skipped, so the table lists only tasks with at
            // least one measurement.
            if (taskStatStruct.MeasureCount == 0)
            {
                return;
            }

            string strTemp = TaskesDisplayDataFormat;

            // The name comes from StwTaskNames at the same index as the statistics entry, so the
            // two arrays must be at least equally long.
            string strTaskInfo = string.Format(
                strTemp,
                this.fracUnit.StwTaskNames[taskIndex],
                taskIndex,
                taskStatStruct.MinTime,
                taskStatStruct.MaxTime,
                taskStatStruct.AvgTime,
                taskStatStruct.MeasureCount);

            this.DisplayTextMessage(strTaskInfo);
        }

        /// <summary>
        /// Formats one 5 ms slot row; unlike task rows, slots with no measurements are still
        /// printed.
        /// </summary>
        private void DisplaySlotTimeStruct(int slotIndex, SlotStatData slotStatStruct)
        {
            string strTemp = SlotsDisplayDataFormat;

            string strTaskInfo = string.Format(
                strTemp,
                slotIndex,
                slotStatStruct.MinTime,
                slotStatStruct.MaxTime,
                slotStatStruct.AvgTime,
                slotStatStruct.TimeoutCount,
                slotStatStruct.MeasureCount);

            this.DisplayTextMessage(strTaskInfo);
        }

        /// <summary>
        /// The file label springs to fill the status bar, and the hint repeats the text so a path
        /// cut off on screen can still be read.
        /// </summary>
        private void SetFileNameLabel(string text)
        {
            this.barStaticItemFile.Caption = text;
            this.barStaticItemFile.Hint = text;
        }

        /// <summary>
        /// Internal so unit classes can update the status bar as well; like the other control
        /// writes here, it must run on the UI thread.
        /// </summary>
        internal void SetUnitFoundLabel(string text)
        {
            this.barStaticItemUnitFound.Caption = text;
            this.barStaticItemUnitFound.Hint = text;
        }

        /// <summary>
        /// Runs once at the start of each print or preview and takes a fresh copy of the list box,
        /// so later list changes do not affect a job already running.
        /// </summary>
        private void PrintDocument1_BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            StringBuilder strPrinting = new StringBuilder();

            // Each item is followed by "\n", so one list entry becomes one printed line unless it
            // is too wide for the margins.
            foreach (object line in this.listBox1.Items)
            {
                strPrinting.Append(line);
                strPrinting.Append("\n");
            }

            this.stringToPrint = strPrinting.ToString();
            // Preview and print each begin at page 1.
            this.pageCount = 1;
        }

        /// <summary>
        /// Draws one page of the remaining text inside the margins and keeps the rest for the next
        /// call.
        /// </summary>
        private void PrintDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // The header goes in the top margin area, so it never overlaps the body drawn inside
            // MarginBounds.
            this.PrintPageHeader(e);

            int charactersOnPage;
            int linesPerPage;

            // MeasureString with the same font, margin size and format as DrawString reports how
            // many characters fit on this page. For example, 3000 remaining characters of which
            // 1200 fit leaves 1800 for the next page.
            SizeF sizeF = e.Graphics.MeasureString(this.stringToPrint, this.printFont, e.MarginBounds.Size, StringFormat.GenericTypographic, out charactersOnPage, out linesPerPage);

            // Print text.
            e.Graphics.DrawString(this.stringToPrint, this.printFont, Brushes.Black, e.MarginBounds, StringFormat.GenericTypographic);

            // Remove the portion of the string that has been printed.
            this.stringToPrint = this.stringToPrint.Substring(charactersOnPage);

            // Check for more pages
            if (this.stringToPrint.Length > 0)
            {
                // Setting HasMorePages makes the print system call PrintPage again; leaving it
                // false ends the document.
                e.HasMorePages = true;
                this.pageCount += 1;
            }
        }

        /// <summary>
        /// Prints the title, the current time and the page number in the band between the top of
        /// the page and the top margin.
        /// </summary>
        private void PrintPageHeader(PrintPageEventArgs e)
        {
            // The band spans the full page width, and its height is the top margin; for example, a
            // page top of 0 and a margin top of 100 gives a band 100 high.
            Rectangle printingRect = new Rectangle(e.PageBounds.Left, e.PageBounds.Top, e.PageBounds.Right - e.PageBounds.Left, e.MarginBounds.Top - e.PageBounds.Top);

            // Near alignment puts the text at the left edge, and centred line alignment places it
            // in the middle of the band's height.
            StringFormat stringFormat = new StringFormat
            {
                LineAlignment = StringAlignment.Center,
                Alignment = StringAlignment.Near
            };

            string title = MyResources.hmi_title;
            string pgNbr = string.Format("{0}    {1}    Page {2}", title, DateTime.Now.ToString("yyyy-MM-dd HH:mm"), this.pageCount);
            e.Graphics.DrawString(pgNbr, this.printFont, Brushes.Black, printingRect, stringFormat);
        }

        /// <summary>
        /// Starts profiling on the controller and logs whether the command went out.
        /// </summary>
        private void RunControllerSoftwareProfiling()
        {
            bool boolResult = this.fracUnit.RunProfiling();
            if (boolResult)
            {
                this.DisplayTextMessageLine("Run Controller Software Profiling initial start successfully");
            }
            else
            {
                this.DisplayTextMessageLine("ProfilingTiming cmd s27 cannot be sent");
            }
        }
        #endregion

        /// <summary>
        /// The profiling items are switched off first, so they stay off if the reset fails; on
        /// success, setting State re-enables them through the unit's checks.
        /// </summary>
        private void barButtonItemResetPcan_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.barButtonItemProfilingRun.Enabled = false;
            this.barButtonItemProfilingTaskSwitching.Enabled = false;
            this.barButtonItemProfilingTaskStat.Enabled = false;
            this.barButtonItem5msSlotsTime.Enabled = false;
            this.barButtonItem5msTaskMissCount.Enabled = false;

            // ResetPcan(true) already installs a true placeholder and logs its success lines; a
            // second fresh placeholder is then set and the reset line added.
            if (this.ResetPcan(true))
            {
                this.State = new BrivilixUnit(this, true, this.uiContext);
                this.DisplayTextMessageLine("PCAN USB Controls reset");
            }
            else
            {
                this.State = new BrivilixUnit(this, false, this.uiContext);
            }
        }

        /// <summary>
        /// Closes the PCAN channels; on failure only the error is shown and State is left as it
        /// was.
        /// </summary>
        private void barButtonItemReleasePcan_ItemClick(object sender, ItemClickEventArgs e)
        {
            TPCANStatus result = this.sscpManager.UninitializePcan();
            if (result != TPCANStatus.PCAN_ERROR_OK)
            {
                DialogResult dr2 = XtraMessageBox.Show(this.LookAndFeel, GetCanFormatedError(result), "Uninitialize CAN", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // On success the unit becomes a false placeholder, so the menus show that PCAN is no
            // longer in use.
            this.DisplayReleasePcanSuccessful();
        }

        private void barButtonItemPcanUsbVer_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Both builders start with room for 256 characters and are passed by ref for the
            // manager to fill.
            StringBuilder sbFirmwareVersion = new StringBuilder(256);
            StringBuilder sbHardwareVersion = new StringBuilder(256);
            TPCANStatus result = this.sscpManager.GetPcanVersion(ref sbFirmwareVersion, ref sbHardwareVersion);
            if (result == TPCANStatus.PCAN_ERROR_OK)
            {
                this.DisplayTextMessage("Running Core : " + sbFirmwareVersion);
                string packedstr = sbHardwareVersion.ToString();
                // The second string can hold several lines separated by '\n'; each is listed
                // indented under its heading.
                string[] hardware = packedstr.Split('\n');
                this.DisplayTextMessage("Running software:");
                foreach (string line in hardware)
                {
                    this.DisplayTextMessage("  " + line);
                }
                
                this.DisplayTextMessage(string.Empty);
            }

            // Any status other than OK shows the translated PCAN error instead of the version
            // lines.
            if (result != TPCANStatus.PCAN_ERROR_OK)
            {
                DialogResult dr3 = XtraMessageBox.Show(this.LookAndFeel, GetCanFormatedError(result), "CAN Hardware", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The unit decides which IP editor dialog it needs; both dialogs receive the unit itself.
        /// </summary>
        private void barButtonItemControllerIp_ItemClick(object sender, ItemClickEventArgs e)
        {
            DialogResult dr;
            if (this.fracUnit.UseNewStyleIpAddressEditWindow())
            {
                var dialog = new IpConfigForm(this.fracUnit)
                {
                    StartPosition = FormStartPosition.CenterParent
                };

                dr = dialog.ShowDialog();
            }
            else
            {
                var dialog = new IpAddressForm(this.fracUnit)
                {
                    StartPosition = FormStartPosition.CenterParent
                };

                dr = dialog.ShowDialog();
            }

            // Only OK counts as a change; after it the found unit is replaced by a true
            // placeholder, so the menus are re-evaluated without a unit.
            if (dr == DialogResult.OK)
            {
                this.State = new BrivilixUnit(this, true, this.uiContext);
                this.SetUnitFoundLabel(this.fracUnit.VersionName ?? this.fracUnit.IpAddressString);
                this.ClearProgressBar();
                this.DisplayTextMessageLine("Controller IP Address successfully reconfigured");
            }
        }

        private void barButtonItemHmiIp_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The request runs synchronously on the UI thread; mouse clicks are blocked while it
            // waits so no other menu action starts meanwhile.
            this.DisableMouseClicks();
            bool boolResult = this.fracUnit.RequestHmiIpAddresses();
            this.EnableMouseClicks();
            if (boolResult)
            {
                this.DisplayTextMessage("Query Ethernet Ip Address of: " + this.fracUnit.IpAddressString + " :");
                // Scratch buffer for one entry; i counts the bytes copied into it and returns to 0
                // after each entry is printed.
                byte[] varData = new byte[48];
                int i = 0;
                // IpAddress holds zero-terminated ASCII entries, each starting on a 48-byte
                // boundary; each one is copied into varData and shown as its own line.
                for (int j = 0; j < this.fracUnit.IpAddress.Length; j++)
                {
                    // Zero bytes met before an entry starts are skipped, so padding before or
                    // between entries prints nothing.
                    if (i == 0 && this.fracUnit.IpAddress[j] == 0)
                    {
                        continue;
                    }

                    varData[i] = this.fracUnit.IpAddress[j];
                    i++;
                    // A zero byte ends the entry. j then jumps to the last index of the current
                    // 48-byte block, and the loop's j++ lands on the next block. For example, a
                    // terminator at j = 40 gives (40 / 48 + 1) * 48 - 1 = 47, so scanning resumes
                    // at 48.
                    if (this.fracUnit.IpAddress[j] == 0)
                    {
                        // The terminating zero is copied too, so ByteArrayToStr receives the whole
                        // 48-byte buffer with the entry at its start.
                        string temp = SscpManager.ByteArrayToStr(varData, varData.Length, System.Text.Encoding.ASCII);
                        temp = " " + temp;
                        this.DisplayTextMessage(temp);
                        i = 0;
                        j = ((j / 48) + 1) * 48 - 1;
                    }
                }

                this.DisplayTextMessage(string.Empty);
            }
            else
            {
                this.DisplayTextMessage("Query Ethernet Ip Address failed.");
                this.DisplayTextMessageLine("Controller " + this.fracUnit.IpAddressString + " - Ethernet Ip Address not configured");
            }
        }

        /// <summary>
        /// Asks the controller for its EB07 version string while blocking clicks, then prints the
        /// raw string and a trimmed value.
        /// </summary>
        private void barButtonItemEb07Ver_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.DisableMouseClicks();
            bool boolResult = this.fracUnit.RequestEb07VerStr();
            this.EnableMouseClicks();
            if (boolResult)
            {
                this.DisplayTextMessage("Controller " + this.fracUnit.IpAddressString + " - EB07 Version queried");
                string packedstr = SscpManager.ByteArrayToStr(this.fracUnit.Eb07VerBytes, this.fracUnit.Eb07VerBytes.Length, System.Text.Encoding.ASCII);
                // The '#' characters are removed before both outputs, so neither printed line
                // contains them.
                packedstr = packedstr.Replace("#", string.Empty);
                this.DisplayTextMessage("EB07 Version: " + packedstr + "         (REV-0001 on 02.02.18) ");
                // Only the part before the first ';' is kept for the short form; a string without
                // ';' is used whole.
                string[] packedstr1 = packedstr.Split(';');
                string val = packedstr1[0].Replace("Version=", string.Empty);
                // Stripping the two prefixes leaves the version itself; for example
                // "Version=STWAC00xE-V1.2;Build" becomes "V1.2".
                val = val.Replace("STWAC00xE-", string.Empty);
                this.DisplayTextMessageLine("EB07 Version: " + val);
            }
            else
            {
                this.DisplayTextMessage("Query EB07 Version failed.");
                this.DisplayTextMessageLine("EB07 Version - could not determine");
            }
        }

        /// <summary>
        /// Clicks stay blocked for the whole request and printout, and EnableMouseClicks at the end
        /// runs on both the success and the failure path.
        /// </summary>
        private void barButtonItemCanStatus_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.DisableMouseClicks();

            if (this.fracUnit.RequestStwMultiCanStatus())
            {
                MultiCanStatus mcs = this.fracUnit.UnitMultiCanStatus;
                // The total starts at 16; each port adds its list count to it.
                uint listTotal = (uint)16;

                this.DisplayTextMessage("List\tFrames\tErrors\tOverruns\tOvhead");
                this.DisplayTextMessage(string.Empty);

                // The loop starts at i = 0 and steps by 2 with a bound of 2, so its body runs only
                // for i = 0, the first port.
                for (int i = 0; i < 2; i += 2)
                {
                    this.DisplayTextMessage("\nCAN-Port " + (i + 1) + " : ");
                    // Bits 24 to 29 of the list register hold a count stored minus one; for
                    // example 0x05000000 gives 5 + 1 = 6, which brings the total to 22.
                    uint temp = ((mcs.ListReg[i] & 0x3F000000) >> 24) + 1;
                    listTotal += temp;
                    this.DisplayTextMessage("  " + temp);
                    // The error-count register is read one byte at a time: bits 0-7, then 8-15
                    // shifted down by 8, then 16-23 shifted down by 16; for example 0x00030201
                    // prints 1, 2 and 3.
                    this.DisplayTextMessage("\t" + (mcs.EcntReg[i] & 0x000000FF).ToString(CultureInfo.InvariantCulture));
                    this.DisplayTextMessage("\t" + ((mcs.EcntReg[i] & 0x0000FF00) >> 8).ToString(CultureInfo.InvariantCulture));
                    this.DisplayTextMessage("\t" + ((mcs.EcntReg[i] & 0x00FF0000) >> 16).ToString(CultureInfo.InvariantCulture));
                    // Single status bits print as OK/No or Yes/No, depending on whether the bit is
                    // clear or set.
                    string activeState = ((mcs.NsrReg[i] & 0x00000004) == 0) ? "OK" : "No";
                    this.DisplayTextMessage("\t" + activeState);
                    string errorState = ((mcs.EcntReg[i] & 0x04000000) != 0) ? "No" : "Yes";
                    this.DisplayTextMessage("\t" + errorState);
                    // Masking with 7 keeps the low three bits, so the code is always 0 to 7, and
                    // every such code has a text in GetLastCanErrorCode.
                    this.DisplayTextMessage("\tEW Limit \t" + GetLastCanErrorCode(mcs.NsrReg[i] & 0x00000007));
                    string busOffState = ((mcs.NsrReg[i] & 0x40000000) == 0) ? "OK" : "No";
                    this.DisplayTextMessageLine("\tBoff\t" + busOffState);
                }

                this.DisplayTextMessageLine("BrivilixUnit Total Frame Count: " + listTotal.ToString(CultureInfo.InvariantCulture) + "\t\t" + "Frames with APDU Error  : ??");
                this.DisplayTextMessageLine("\n");
            }
            else
            {
                // A failed request prints only "-/-".
                this.DisplayTextMessageLine("-/-");
            }

            this.EnableMouseClicks();
        }

        private void barButtonItemRetrieveOutChannel_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The channel window is modal and reads from the current unit.
            XtraFormStw3XlOutChannels channelsForm = new XtraFormStw3XlOutChannels(this.fracUnit);
            channelsForm.ShowDialog();
        }

        private void barButtonItemProfilingRun_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.RunControllerSoftwareProfiling();
        }

        /// <summary>
        /// Starts the trace download as a cancellable task in the same way as parameter retrieval;
        /// the save dialog appears in the wrap-up once it finishes.
        /// </summary>
        private void barButtonItemProfilingTaskSwitchingRecord_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.DisplayTextMessage("\nRetrieving task switching trace from Brivilix section logger...");
            this.ClearProgressBar();
            this.groupBoxTransmit.Enabled = true;
            // A new source replaces the previous one, so Cancel signals only this download.
            this.cancelTs = new CancellationTokenSource();

            // start computing work on a different thread
            Task<bool> task = Task<bool>.Factory.StartNew(this.RetrieveTaskSwitchingRecord, this.cancelTs.Token);

            // when the task is finished, continue with this:
            task.ContinueWith(this.RetrievingSwitchingTraceWrapup, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private bool RetrieveTaskSwitchingRecord()
        {
            // Runs on a pool thread; the unit checks the token while it reads the trace.
            return this.fracUnit.RequestTaskesSwitchingTrace(this.cancelTs.Token);
        }

        /// <summary>
        /// Runs on the UI thread through the scheduler captured at the click.
        /// </summary>
        private void RetrievingSwitchingTraceWrapup(Task<bool> antecedent)
        {
            this.EnableUiControls();
            this.groupBoxTransmit.Enabled = false;

            // access antecedent.Result to learn the result of the trace retrieval
            if (antecedent.IsCanceled)
            {
                // A cancelled download shows a notice and ends without a save dialog.
                DialogResult dr = XtraMessageBox.Show(this.LookAndFeel, "Retrieving switching trace cancelled!", "Parameter Retriever", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.DisplayTextMessageLine("Transmit/Receive Canceled.");
                this.DisableUserIntervention();
                return;
            }

            // A failed download likewise ends without offering a file.
            if (!antecedent.Result)
            {
                DialogResult dr = XtraMessageBox.Show(this.LookAndFeel, "Trace record retrieval failed!", "Parameter Retriever", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                this.DisplayTextMessageLine("Transmit/Receive failed.");
                this.DisableUserIntervention();
                return;
            }

            // The bar is filled before the save dialog opens, to show the download finished.
            this.progressBar1.EditValue = this.progressBar1.Properties.Maximum;

            // The shared save dialog is switched to DAT and BIN for the trace; the parameter
            // retrieval sets it back to XML before its own use.
            this.saveFileDialog1.DefaultExt = "dat";
            this.saveFileDialog1.Filter = "DAT files (*.dat)|*.dat|BIN files (*.bin)|*.bin";
            this.saveFileDialog1.FilterIndex = 1;
            this.saveFileDialog1.Title = "Save Switching Trace Recording As";

            if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // The unit writes to the path in LoadXmlFiledir, so the chosen trace file is
                // stored there first even though it is not an XML file.
                this.fracUnit.LoadXmlFiledir = this.saveFileDialog1.FileName;
                this.fracUnit.SaveTaskesSwitchingTraceFile();
                this.SetFileNameLabel("File successfully saved: " + this.fracUnit.LoadXmlFiledir);
                this.DisplayTextMessageLine("Data successfully retrieved from Brivilix Controller.");
            }
            else
            {
                // Cancelling the dialog leaves the downloaded trace unsaved.
                DialogResult dr = XtraMessageBox.Show(this.LookAndFeel, "Transmit/Receive Canceled.", "Parameter Retriever", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.DisplayTextMessageLine("Transmit/Receive Canceled.");
            }

            this.DisableUserIntervention();
        }

        /// <summary>
        /// Requests per-task timing statistics synchronously and prints them as a table.
        /// </summary>
        private void barButtonItemProfilingTaskStat_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.fracUnit.RequestTaskesRunningTimes())
            {
                string header = string.Format(TaskesDisplayHeaderFormat, "Function", "Tic", "Min", "Max", "Avg", "Measure");
                this.DisplayTextMessage(header);
                // Rows are printed in array order, and each row's index column is the task's
                // position in StwTaskStatistics.
                for (int i = 0; i < this.fracUnit.StwTaskStatistics.Length; i += 1)
                {
                    this.DisplayTaskTimeStruct(i, this.fracUnit.StwTaskStatistics[i]);
                }

                this.DisplayTextMessage(string.Empty);
            }
            else
            {
                this.DisplayTextMessageLine("Transmit/Receive failed.");
            }
        }

        /// <summary>
        /// Same pattern as the task table, with the fixed 5 ms slots as rows.
        /// </summary>
        private void barButtonItemProfiling5msSlotsTime_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.fracUnit.Request5MsSlotsRunningTimes())
            {
                string header = string.Format(SlotsDisplayHeaderFormat, "Slot", "Min", "Max", "Avg", "#Task miss", "Measure");
                this.DisplayTextMessage(header);
                for (int i = 0; i < this.fracUnit.StwSlotStatistics.Length; i += 1)
                {
                    this.DisplaySlotTimeStruct(i, this.fracUnit.StwSlotStatistics[i]);
                }

                this.DisplayTextMessage(string.Empty);
            }
            else
            {
                this.DisplayTextMessageLine("Transmit/Receive failed.");
            }
        }

        /// <summary>
        /// Prints the 5 ms task miss summary in five lines.
        /// </summary>
        private void barButtonItemProfiling5msTaskMissCount_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.fracUnit.Request5MsTaskMissCount())
            {
                // {0,10} right-aligns each value in ten characters, so the numbers line up under
                // the labels.
                string strTotal = "\n5ms Task Total Cycles:            " + String.Format("{0,10}", this.fracUnit.FiveMsMisses.TotalMeasure);
                this.DisplayTextMessage(strTotal);
                string strMiss = "5ms Task #Miss:                 " + string.Format("{0,10}", this.fracUnit.FiveMsMisses.MissCount);

                this.DisplayTextMessage(strMiss);
                this.DisplayTextMessage("5ms Task Max Miss [usec]:    " + string.Format("{0,10}", this.fracUnit.FiveMsMisses.MaxMissTime));
                this.DisplayTextMessage("5ms Task Min Miss [usec]:    " + string.Format("{0,10}", this.fracUnit.FiveMsMisses.MinMissTime));
                this.DisplayTextMessageLine("5ms Task Avg Miss [usec]:    " + string.Format("{0,10}", this.fracUnit.FiveMsMisses.AvgMissTime));
            }
            else
            {
                this.DisplayTextMessageLine("Could not retrieve 5ms Task Miss Count");
            }
        }

        /// <summary>
        /// The tree view is a shared form held by Program; the working folder is handed in before
        /// it opens.
        /// </summary>
        private void barButtonItemChartTreeView_ItemClick(object sender, ItemClickEventArgs e)
        {
            Program.ChartFormTreeView.LoadXmlFiledir = this.currFolder;
            Program.ChartFormTreeView.ShowDialog();
            // The folder is read back after the dialog closes, so a folder chosen there becomes
            // the default for this form's file dialogs.
            this.currFolder = Program.ChartFormTreeView.LoadXmlFiledir;
        }

        private void barButtonItemChartTaskSwitching_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Same folder hand-over as the tree view, using the shared task switching chart form.
            Program.ChartFormTaskSwitching.LoadXmlFiledir = this.currFolder;
            DialogResult dr = Program.ChartFormTaskSwitching.ShowDialog();
            this.currFolder = Program.ChartFormTaskSwitching.LoadXmlFiledir;
        }

        private void barButtonItemEngineRpm_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The CAN manager is assigned before Instance is read, so the engine form can pick up
            // the channel it is meant to use.
            EngineRpmGeneratorForm.CanMan = this.sscpManager.SscpCanManager;
            Program.EngineForm = EngineRpmGeneratorForm.Instance;

            // The engine dialog is modal; the PCAN channels are set up again only after it closes.
            DialogResult dr = Program.EngineForm.ShowDialog();

            // After the engine dialog closes, the SscpManager sets up the channel again at 500
            // kbit/s.
            TPCANStatus result = this.sscpManager.InitializePcan(TPCANBaudrate.PCAN_BAUD_500K);
        }

        /// <summary>
        /// Starts iexplore.exe as a separate process with the help page address.
        /// </summary>
        private void barButtonItemHelpHelp_ItemClick(object sender, ItemClickEventArgs e)
        {
            System.Diagnostics.Process process = System.Diagnostics.Process.Start("iexplore.exe", @"http://docs.example/pages/viewpageattachments.action?pageId=1");
        }

        private void barButtonItemHelpAbout_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The About box is created once in InitializeUserVariables and shown again on each
            // click.
            this.aboutWindow.ShowDialog();
        }

        private void barButtonItemBlack_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Each skin item sets the global default look and feel, which repaints all DevExpress
            // windows and is saved to Settings on closing.
            UserLookAndFeel.Default.SkinName = "Black";
        }

        private void barButtonItemGreen_ItemClick(object sender, ItemClickEventArgs e)
        {
            UserLookAndFeel.Default.SkinName = "Office 2007 Green";
        }

        private void barButtonItemCaramel_ItemClick(object sender, ItemClickEventArgs e)
        {
            UserLookAndFeel.Default.SkinName = "Caramel";
        }

        private void barButtonItemWhiteprint_ItemClick(object sender, ItemClickEventArgs e)
        {
            UserLookAndFeel.Default.SkinName = "Whiteprint";
        }

        /// <summary>
        /// Only signals the current token; the running task notices it the next time the unit
        /// checks it, and the wrap-up then reports the outcome.
        /// </summary>
        private void simpleButtonCancel_Click(object sender, EventArgs e)
        {
            // The null check covers a click before any transfer has created a token source.
            if (this.cancelTs != null)
            {
                this.cancelTs.Cancel();
            }
        }

        private void barButtonItemFind_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.SearchBrivilixUnit();
        }

        /// <summary>
        /// Only the visible log is cleared; nothing in the unit changes.
        /// </summary>
        private void barButtonItemClear_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.listBox1.Items.Clear();
        }

        /// <summary>
        /// Copies the whole result list as text, one item per line.
        /// </summary>
        private void barButtonItemCopy_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Clipboard.SetText rejects an empty string, so an empty list returns before the text
            // is built.
            if (this.listBox1.Items.Count == 0)
            {
                return;
            }

            StringBuilder strPrinting = new StringBuilder();

            foreach (object line in this.listBox1.Items)
            {
                strPrinting.Append(line);
                strPrinting.Append("\n");
            }

            Clipboard.SetText(strPrinting.ToString());
        }

        private void barButtonItemSave_ItemClick(object sender, ItemClickEventArgs e)
        {
            // An empty list writes a note into the list instead of creating an empty file.
            if (this.listBox1.Items.Count == 0)
            {
                this.DisplayTextMessage("No data in Result window detected. Saving aborted!");
                return;
            }

            // The shared save dialog is set to DAT and BIN here, although the content written is
            // plain text lines.
            this.saveFileDialog1.DefaultExt = "dat";
            this.saveFileDialog1.Filter = "DAT files (*.dat)|*.dat|BIN files (*.bin)|*.bin";
            this.saveFileDialog1.FilterIndex = 1;
            this.saveFileDialog1.Title = "Save Result Window As";
            if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string path = this.saveFileDialog1.FileName;
                // FileMode.Create replaces any existing file, and the using blocks close the
                // writer and the stream even if writing throws.
                using (FileStream fs = new FileStream(path, FileMode.Create))
                using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8))
                {
                    // Each list item is written on its own line; the UTF-8 encoding object used
                    // here writes a byte-order mark at the start of the file.
                    foreach (var item in this.listBox1.Items)
                    {
                        sw.WriteLine(item.ToString());
                    }

                    sw.Flush();
                    sw.Close();
                }

                this.SetFileNameLabel("File successfully saved: " + path);
                this.DisplayTextMessage("File successfully saved.");
            }
            else
            {
                var dialogResult = XtraMessageBox.Show(this.LookAndFeel, "File not saved", "Save File", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.DisplayTextMessage("File not saved");
            }
        }

        /// <summary>
        /// The preview dialog uses printDocument1, so its pages come from the same BeginPrint and
        /// PrintPage handlers as real printing.
        /// </summary>
        private void barButtonItemPreview_ItemClick(object sender, ItemClickEventArgs e)
        {
            DialogResult result = this.printPreviewDialog1.ShowDialog();
        }

        private void barButtonItemPrint_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Printing starts only when the print dialog returns OK; the printer chosen there is
            // stored in printDocument1.
            if (this.printDialog1.ShowDialog() == DialogResult.OK)
            {
                this.printDocument1.Print();
            }
        }

        /// <summary>
        /// Page setup edits printDocument1's settings in place, so the chosen margins and
        /// orientation apply to the next preview or print.
        /// </summary>
        private void barButtonItemPageSetup_ItemClick(object sender, ItemClickEventArgs e)
        {
            DialogResult result = this.pageSetupDialog1.ShowDialog();
        }
    }
}
