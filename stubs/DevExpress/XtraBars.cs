// Stand-in for DevExpress written for this project: only the members the program calls,
// built on System.Windows.Forms. At EndInit the BarManager shows its main menu bar as a
// MenuStrip, its status bar as a StatusStrip and other bars as ToolStrips; every strip item
// stays tied to its BarItem, so later changes to Caption, Hint, Glyph and Enabled show at once.
namespace DevExpress.XtraBars
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using DevExpress.Utils.Menu;
    using DevExpress.XtraEditors.Controls;

    public enum BarDockStyle
    {
        None,
        Top,
        Bottom
    }

    public enum BarCanDockStyle
    {
        All,
        Bottom
    }

    /// <summary>
    /// Standard shows the glyph if there is one, else the caption.
    /// </summary>
    public enum BarItemPaintStyle
    {
        Standard,
        Caption,
        CaptionGlyph
    }

    public enum BarItemLinkAlignment
    {
        Default,
        Left,
        Right
    }

    public enum BarButtonStyle
    {
        Default,
        DropDown
    }

    public enum BarStaticItemSize
    {
        Content,
        None,
        Spring
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
    }

    public class BarManagerCategory
    {
        public BarManagerCategory(string name, Guid guid)
        {
        }
    }

    /// <summary>
    /// One entry of a bar, popup menu or submenu: an item, optionally starting a new group.
    /// </summary>
    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item)
            : this(item, false)
        {
        }

        public LinkPersistInfo(BarItem item, bool beginGroup)
        {
            this.Item = item;
            this.BeginGroup = beginGroup;
        }

        internal BarItem Item { get; private set; }

        internal bool BeginGroup { get; private set; }

        /// <summary>
        /// Adds menu items for the links to a menu, with a separator before each group.
        /// </summary>
        internal static void AddMenuItems(ToolStripItemCollection target, IEnumerable<LinkPersistInfo> links)
        {
            foreach (LinkPersistInfo link in links)
            {
                if (link.BeginGroup && target.Count > 0)
                {
                    target.Add(new ToolStripSeparator());
                }

                target.Add(link.Item.CreateView(true));
            }
        }
    }

    public class BarManager : Component, ISupportInitialize, IDXMenuManager
    {
        public BarManager(IContainer container)
        {
            if (container != null)
            {
                container.Add(this);
            }

            this.Bars = new List<Bar>();
            this.Categories = new List<BarManagerCategory>();
            this.DockControls = new List<BarDockControl>();
            this.Items = new List<BarItem>();
        }

        public List<Bar> Bars { get; private set; }

        public List<BarManagerCategory> Categories { get; private set; }

        public List<BarDockControl> DockControls { get; private set; }

        public List<BarItem> Items { get; private set; }

        public Font DockWindowTabFont { get; set; }

        public Control Form { get; set; }

        public Bar MainMenu { get; set; }

        public Bar StatusBar { get; set; }

        public int MaxItemId { get; set; }

        /// <summary>
        /// Right-click on the control opens the popup menu's items.
        /// </summary>
        public void SetPopupContextMenu(Control control, PopupMenu menu)
        {
            control.ContextMenuStrip = menu.GetContextMenuStrip();
        }

        public void BeginInit()
        {
        }

        /// <summary>
        /// Builds a strip for each bar and puts it in the BarDockControl docked on the bar's side
        /// (or on the Form if there is none); a lower DockRow goes above a higher one.
        /// </summary>
        public void EndInit()
        {
            if (this.Form == null)
            {
                return;
            }

            foreach (Bar bar in this.Bars.OrderBy(b => b.DockRow))
            {
                ToolStrip strip;
                if (bar == this.MainMenu)
                {
                    strip = new MenuStrip();
                }
                else if (bar == this.StatusBar)
                {
                    strip = new StatusStrip();
                }
                else
                {
                    strip = new ToolStrip();
                    strip.GripStyle = ToolStripGripStyle.Hidden;
                }

                strip.Dock = bar.DockStyle == BarDockStyle.Bottom ? DockStyle.Bottom : DockStyle.Top;
                Control host = (Control)this.DockControls.Find(d => d.Dock == strip.Dock) ?? this.Form;
                host.Controls.Add(strip);
                strip.BringToFront();
                bar.Build(strip);
            }
        }
    }

    public class BarOptions
    {
        public bool MultiLine { get; set; }

        public bool UseWholeRow { get; set; }

        public bool AllowQuickCustomization { get; set; }

        public bool DrawDragBorder { get; set; }
    }

    public class Bar
    {
        private readonly List<BarItemLink> links = new List<BarItemLink>();
        private ToolStrip strip;

        public Bar()
        {
            this.LinksPersistInfo = new List<LinkPersistInfo>();
            this.OptionsBar = new BarOptions();
            this.ItemLinks = this.links.AsReadOnly();
        }

        public string BarName { get; set; }

        public int DockCol { get; set; }

        public int DockRow { get; set; }

        public BarDockStyle DockStyle { get; set; }

        public Point FloatLocation { get; set; }

        public string Text { get; set; }

        public BarCanDockStyle CanDockStyle { get; set; }

        public List<LinkPersistInfo> LinksPersistInfo { get; private set; }

        public BarOptions OptionsBar { get; private set; }

        public ReadOnlyCollection<BarItemLink> ItemLinks { get; private set; }

        /// <summary>
        /// Adds the item before the given link (at the end if the link is not on this bar).
        /// </summary>
        public BarItemLink InsertItem(BarItemLink beforeLink, BarItem item)
        {
            int index = this.links.IndexOf(beforeLink);
            return this.InsertLink(index < 0 ? this.links.Count : index, item, false);
        }

        public BarItemLink AddItem(BarItem item)
        {
            return this.InsertLink(this.links.Count, item, false);
        }

        internal void Build(ToolStrip strip)
        {
            this.strip = strip;
            foreach (LinkPersistInfo info in this.LinksPersistInfo)
            {
                this.InsertLink(this.links.Count, info.Item, info.BeginGroup);
            }
        }

        private BarItemLink InsertLink(int index, BarItem item, bool beginGroup)
        {
            BarItemLink link = new BarItemLink(item);
            this.links.Insert(index, link);
            if (this.strip != null)
            {
                int at = index + 1 < this.links.Count ? this.strip.Items.IndexOf(this.links[index + 1].View) : this.strip.Items.Count;
                link.View = item.CreateView(this.strip is MenuStrip);
                this.strip.Items.Insert(at, link.View);
                if (beginGroup && at > 0)
                {
                    this.strip.Items.Insert(at, new ToolStripSeparator());
                }

                link.ApplyPaintStyle();
            }

            return link;
        }
    }

    /// <summary>
    /// An item's place on a bar.
    /// </summary>
    public class BarItemLink
    {
        private BarItemPaintStyle userPaintStyle;

        internal BarItemLink(BarItem item)
        {
            this.Item = item;
        }

        /// <summary>
        /// Overrides the item's PaintStyle on this bar unless Standard.
        /// </summary>
        public BarItemPaintStyle UserPaintStyle
        {
            get
            {
                return this.userPaintStyle;
            }

            set
            {
                this.userPaintStyle = value;
                this.ApplyPaintStyle();
            }
        }

        internal BarItem Item { get; private set; }

        internal ToolStripItem View { get; set; }

        internal void ApplyPaintStyle()
        {
            if (this.View == null)
            {
                return;
            }

            BarItemPaintStyle style = this.userPaintStyle != BarItemPaintStyle.Standard ? this.userPaintStyle : this.Item.PaintStyle;
            if (style == BarItemPaintStyle.CaptionGlyph)
            {
                this.View.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            }
            else if (style == BarItemPaintStyle.Standard && this.Item.Glyph != null)
            {
                this.View.DisplayStyle = ToolStripItemDisplayStyle.Image;
            }
            else
            {
                this.View.DisplayStyle = ToolStripItemDisplayStyle.Text;
            }
        }
    }

    /// <summary>
    /// Common base of bar items. Each place the item is shown is a ToolStripItem kept in a list;
    /// setting Caption, Hint, Glyph or Enabled updates all of them, and a click on any raises ItemClick.
    /// </summary>
    public class BarItem
    {
        private readonly List<ToolStripItem> views = new List<ToolStripItem>();
        private string caption;
        private string hint;
        private Image glyph;
        private bool enabled = true;

        public event ItemClickEventHandler ItemClick;

        public string Caption
        {
            get
            {
                return this.caption;
            }

            set
            {
                this.caption = value;
                this.UpdateViews();
            }
        }

        public string Hint
        {
            get
            {
                return this.hint;
            }

            set
            {
                this.hint = value;
                this.UpdateViews();
            }
        }

        public Image Glyph
        {
            get
            {
                return this.glyph;
            }

            set
            {
                this.glyph = value;
                this.UpdateViews();
            }
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                this.enabled = value;
                this.UpdateViews();
            }
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public Image LargeGlyph { get; set; }

        public BarItemPaintStyle PaintStyle { get; set; }

        public BarItemLinkAlignment Alignment { get; set; }

        public string AccessibleName { get; set; }

        public Guid CategoryGuid { get; set; }

        /// <summary>
        /// Makes a new strip item showing this bar item: a menu item in a menu, else a tool button.
        /// </summary>
        internal ToolStripItem CreateView(bool inMenu)
        {
            ToolStripItem view = this.CreateStripItem(inMenu);
            view.AccessibleName = this.AccessibleName;
            if (this.Alignment == BarItemLinkAlignment.Right)
            {
                view.Alignment = ToolStripItemAlignment.Right;
            }

            view.Click += this.View_Click;
            this.views.Add(view);
            this.UpdateView(view);
            return view;
        }

        internal virtual ToolStripItem CreateStripItem(bool inMenu)
        {
            if (inMenu)
            {
                return new ToolStripMenuItem();
            }

            return new ToolStripButton();
        }

        private void View_Click(object sender, EventArgs e)
        {
            ItemClickEventHandler handler = this.ItemClick;
            if (handler != null)
            {
                handler(this, new ItemClickEventArgs());
            }
        }

        private void UpdateViews()
        {
            foreach (ToolStripItem view in this.views)
            {
                this.UpdateView(view);
            }
        }

        private void UpdateView(ToolStripItem view)
        {
            view.Text = this.caption;
            view.ToolTipText = this.hint;
            view.Image = this.glyph;
            view.Enabled = this.enabled;
        }
    }

    /// <summary>
    /// A button; with a DropDownControl it shows as a menu item that opens the popup's items.
    /// </summary>
    public class BarButtonItem : BarItem
    {
        public bool ActAsDropDown { get; set; }

        public BarButtonStyle ButtonStyle { get; set; }

        public PopupMenu DropDownControl { get; set; }

        internal override ToolStripItem CreateStripItem(bool inMenu)
        {
            ToolStripItem view = base.CreateStripItem(inMenu);
            ToolStripMenuItem menuItem = view as ToolStripMenuItem;
            if (menuItem != null && this.DropDownControl != null)
            {
                LinkPersistInfo.AddMenuItems(menuItem.DropDownItems, this.DropDownControl.LinksPersistInfo);
            }

            return view;
        }
    }

    /// <summary>
    /// A text field, shown as a status label.
    /// </summary>
    public class BarStaticItem : BarItem
    {
        public BarStaticItemSize AutoSize { get; set; }

        public BorderStyles Border { get; set; }

        public Size Size { get; set; }

        public StringAlignment TextAlignment { get; set; }

        public int Width { get; set; }

        internal override ToolStripItem CreateStripItem(bool inMenu)
        {
            ToolStripStatusLabel label = new ToolStripStatusLabel();
            label.Spring = this.AutoSize == BarStaticItemSize.Spring;
            if (this.AutoSize == BarStaticItemSize.None)
            {
                label.AutoSize = false;
                label.Width = this.Width;
            }

            if (this.TextAlignment == StringAlignment.Near)
            {
                label.TextAlign = ContentAlignment.MiddleLeft;
            }
            else if (this.TextAlignment == StringAlignment.Far)
            {
                label.TextAlign = ContentAlignment.MiddleRight;
            }

            if (this.Border != BorderStyles.NoBorder)
            {
                label.BorderSides = ToolStripStatusLabelBorderSides.All;
                label.BorderStyle = Border3DStyle.SunkenOuter;
            }

            return label;
        }
    }

    /// <summary>
    /// A submenu.
    /// </summary>
    public class BarSubItem : BarItem
    {
        public BarSubItem()
        {
            this.LinksPersistInfo = new List<LinkPersistInfo>();
        }

        public List<LinkPersistInfo> LinksPersistInfo { get; private set; }

        internal override ToolStripItem CreateStripItem(bool inMenu)
        {
            ToolStripMenuItem menuItem = new ToolStripMenuItem();
            LinkPersistInfo.AddMenuItems(menuItem.DropDownItems, this.LinksPersistInfo);
            return menuItem;
        }
    }

    public class BarLinkContainerItem : BarItem
    {
    }

    /// <summary>
    /// The area on a side of the form that holds the bars docked there.
    /// </summary>
    public class BarDockControl : Control
    {
    }

    /// <summary>
    /// A popup menu: opened from a drop-down BarButtonItem or as a control's context menu.
    /// </summary>
    public class PopupMenu : Component, ISupportInitialize
    {
        private ContextMenuStrip contextMenuStrip;

        public PopupMenu(IContainer container)
        {
            if (container != null)
            {
                container.Add(this);
            }

            this.LinksPersistInfo = new List<LinkPersistInfo>();
        }

        public List<LinkPersistInfo> LinksPersistInfo { get; private set; }

        public BarManager Manager { get; set; }

        public string Name { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>
        /// The context menu for SetPopupContextMenu; its items are made when it first opens,
        /// since the links may be added after SetPopupContextMenu.
        /// </summary>
        internal ContextMenuStrip GetContextMenuStrip()
        {
            if (this.contextMenuStrip == null)
            {
                this.contextMenuStrip = new ContextMenuStrip();
                this.contextMenuStrip.Opening += this.ContextMenuStrip_Opening;
            }

            return this.contextMenuStrip;
        }

        private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            if (this.contextMenuStrip.Items.Count == 0)
            {
                LinkPersistInfo.AddMenuItems(this.contextMenuStrip.Items, this.LinksPersistInfo);
            }

            e.Cancel = this.contextMenuStrip.Items.Count == 0;
        }
    }
}
