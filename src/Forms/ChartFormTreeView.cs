/*
 * Loads an XML file and shows it as a fully expanded tree, one node per element, with any text
 * content appended to the element's name. LoadFile parses the whole file before touching the tree,
 * so a file that fails to load leaves the previous tree shown and the start folder unchanged.
 * CreateNode builds the nodes recursively from the document element down.
 */
namespace ParameterLoadingUtility.Forms
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;

    using DevExpress.LookAndFeel;
    using DevExpress.XtraEditors;

    /// <summary>
    /// Shows a saved parameter file as a tree of its elements and values.
    /// </summary>
    public class ChartFormTreeView : XtraForm
    {
        private readonly TreeView treeView = new TreeView { Dock = DockStyle.Fill };

        public ChartFormTreeView()
        {
            this.Text = "Parameter Tree View";
            this.ClientSize = new System.Drawing.Size(500, 600);
            this.StartPosition = FormStartPosition.CenterParent;
            var openButton = new SimpleButton { Text = "Open...", Dock = DockStyle.Top };
            openButton.Click += this.ButtonOpen_Click;
            // The Fill tree view is added before the Top-docked button so that docking gives the
            // button its strip and the tree the remaining space.
            this.Controls.Add(this.treeView);
            this.Controls.Add(openButton);
        }

        /// <summary>
        /// The folder the file dialog starts in; after a file is opened, that file's folder.
        /// </summary>
        public string LoadXmlFiledir { get; set; }

        private void ButtonOpen_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*", InitialDirectory = this.LoadXmlFiledir })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this.LoadFile(dialog.FileName);
                }
            }
        }

        public void LoadFile(string fileName)
        {
            var document = new XmlDocument();
            try
            {
                // Malformed XML raises XmlException and file problems raise IOException; only
                // these two are caught, and anything else propagates.
                document.Load(fileName);
            }
            catch (Exception ex) when (ex is XmlException || ex is IOException)
            {
                XtraMessageBox.Show(UserLookAndFeel.Default, "Not a parameter file: " + ex.Message, "Parameter Tree View", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            this.LoadXmlFiledir = Path.GetDirectoryName(fileName);
            // Clearing first keeps exactly one root, the newly loaded document element.
            this.treeView.Nodes.Clear();
            this.treeView.Nodes.Add(CreateNode(document.DocumentElement));
            this.treeView.ExpandAll();
        }

        /// <summary>
        /// Recursion depth follows element nesting. Attributes, comments and CDATA sections are not
        /// shown, because only XmlElement and XmlText children are handled.
        /// </summary>
        private static TreeNode CreateNode(XmlElement element)
        {
            var node = new TreeNode(element.Name);
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement)
                {
                    node.Nodes.Add(CreateNode((XmlElement)child));
                }
                else if (child is XmlText)
                {
                    // Example: <Gain>5</Gain> becomes the node "Gain = 5"; an element with several
                    // text children gets one " = value" suffix for each.
                    node.Text += " = " + child.Value;
                }
            }

            return node;
        }
    }
}
