/*
 * A modal dialog that lets the user pick a repository entry from a lazily loaded tree. ShowDialog
 * stores the client and the document filter, resolves the start entry, puts a single node for it
 * in the tree and expands it. Each container node starts with one untagged placeholder child.
 * folder_tree_BeforeExpand swaps that placeholder for the real children the first time the node
 * opens. OK, or a double-click on a non-container, stores the tagged entry in SelectedItemInfo and
 * closes the dialog with OK.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Laserfiche.Forms
{
    /// <summary>
    /// A dialog to choose a folder, or also a document, from the repository. The tree starts at
    /// the start path (the root when empty) and loads a folder's contents when it is expanded.
    /// Control names: folder_tree, ok_button, cancel_button.
    /// </summary>
    internal class BrowseFolder_Form : Form
    {
        #region PRIVATE CONSTANTS

        /// <summary>
        /// Keys into entry_images, used by CreateNode for both ImageKey and SelectedImageKey.
        /// </summary>
        private const string FOLDER_IMAGE = "folder";
        private const string DOCUMENT_IMAGE = "document";
        #endregion

        #region PRIVATE FIELDS

        private ILaserficheClient _client;
        private bool _showDocuments;
        private TreeView folder_tree;
        private ImageList entry_images;
        private Button ok_button;
        private Button cancel_button;
        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Constructor
        /// </summary>
        public BrowseFolder_Form()
        {
            InitializeComponent();

            // The icons are drawn in code and registered under the same keys CreateNode uses.
            entry_images.Images.Add(FOLDER_IMAGE, DrawIcon(Color.FromArgb(240, 200, 80), true));
            entry_images.Images.Add(DOCUMENT_IMAGE, DrawIcon(Color.White, false));
        }
        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// The entry chosen with OK; its FullPath is the repository path ("\" for the root).
        /// </summary>
        public EntryInfo SelectedItemInfo { get; private set; }
        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="start_path">The repository path of the folder at the top of the tree; empty for the root. A path that cannot be found starts at the root.</param>
        /// <param name="client">The connected Laserfiche client.</param>
        /// <param name="show_documents">Whether documents and other entries that are not folders are listed.</param>
        /// <returns>OK when an entry was chosen, otherwise Cancel.</returns>
        public DialogResult ShowDialog(string start_path, ILaserficheClient client, bool show_documents)
        {
            // folder_tree_BeforeExpand reads these fields, so they must be set before the start
            // node is expanded.
            _client = client;
            _showDocuments = show_documents;
            // Cleared so a cancelled later showing of the same form does not return an earlier
            // choice.
            SelectedItemInfo = null;

            var start_entry = GetStartEntry(start_path);

            folder_tree.BeginUpdate();
            // Clearing drops any tree left from an earlier showing.
            folder_tree.Nodes.Clear();
            var start_node = CreateNode(start_entry);
            folder_tree.Nodes.Add(start_node);
            // Expanding the start node makes its contents load through folder_tree_BeforeExpand,
            // replacing its placeholder.
            start_node.Expand();
            folder_tree.EndUpdate();

            return ShowDialog();
        }
        #endregion

        #region PROTECTED METHODS

        /// <summary>
        /// Disposes the entry images with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // entry_images is not in Controls, so it is disposed here explicitly.
                entry_images.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// The entry of the start path, or the root folder (with FullPath "\").
        /// </summary>
        private EntryInfo GetStartEntry(string start_path)
        {
            // A path of only spaces and backslashes, such as " \\ ", trims to "" and skips the
            // lookup, so it starts at the root.
            if (!string.IsNullOrWhiteSpace(start_path) && start_path.Trim().Trim('\\') != "")
            {
                try
                {
                    // A null result and a thrown exception both fall through to the root. The
                    // exception is only logged as a warning.
                    var entry = _client.GetEntryByPath(start_path);
                    if (entry != null)
                    {
                        return entry;
                    }
                }
                catch (Exception ex)
                {
                    _client.Logger?.LogException(LogLevel.Warning, ex, false);
                }
            }

            var root = _client.GetRootFolder();
            // Gives the root the path "\" so callers of SelectedItemInfo get a usable path for it.
            root.FullPath = "\\";
            return root;
        }

        private static bool IsContainer(EntryInfo entry)
        {
            // Series entries count as containers: they get folder icons and placeholders, and they
            // stay visible when documents are hidden.
            return entry.EntryType == EntryTypes.Folder || entry.EntryType == EntryTypes.Series;
        }

        private static TreeNode CreateNode(EntryInfo entry)
        {
            var image = IsContainer(entry) ? FOLDER_IMAGE : DOCUMENT_IMAGE;
            var node = new TreeNode(entry.Title) { Tag = entry, ImageKey = image, SelectedImageKey = image };

            // The placeholder has no Tag, which is how folder_tree_BeforeExpand tells it apart
            // from a loaded child.
            if (IsContainer(entry))
            {
                // A placeholder child until the node is first expanded.
                node.Nodes.Add(new TreeNode("..."));
            }

            return node;
        }

        private static Bitmap DrawIcon(Color fill, bool is_folder)
        {
            var bitmap = new Bitmap(16, 16);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var brush = new SolidBrush(fill))
            {
                // A wide rectangle for a folder and a tall one for a document, both inside the
                // 16x16 bitmap.
                var shape = is_folder ? new Rectangle(1, 3, 14, 11) : new Rectangle(3, 1, 10, 14);
                graphics.FillRectangle(brush, shape);
                graphics.DrawRectangle(Pens.DimGray, shape);
            }
            return bitmap;
        }
        #endregion

        #region LAYOUT

        private void InitializeComponent()
        {
            entry_images = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
            folder_tree = new TreeView { Name = "folder_tree", Location = new Point(12, 12), Size = new Size(360, 330), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, HideSelection = false, ImageList = entry_images };
            ok_button = new Button { Name = "ok_button", Text = "OK", Location = new Point(216, 352), Size = new Size(75, 25), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            cancel_button = new Button { Name = "cancel_button", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(297, 352), Size = new Size(75, 25), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };

            folder_tree.BeforeExpand += folder_tree_BeforeExpand;
            folder_tree.NodeMouseDoubleClick += folder_tree_NodeMouseDoubleClick;
            ok_button.Click += ok_button_Click;

            SuspendLayout();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(384, 389);
            Controls.AddRange(new Control[] { folder_tree, ok_button, cancel_button });
            AcceptButton = ok_button;
            CancelButton = cancel_button;
            MinimizeBox = false;
            MaximizeBox = false;
            MinimumSize = new Size(300, 300);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "BrowseFolder_Form";
            Text = "Browse Laserfiche";
            ResumeLayout(false);
        }
        #endregion

        #region EVENT HANDLERS

        private void folder_tree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            var node = e.Node;
            // Loading runs only when the node's single child is untagged. Loaded nodes are
            // skipped, including empty folders and folders whose only child is a real entry.
            if (!(node.Tag is EntryInfo entry) || node.Nodes.Count != 1 || node.Nodes[0].Tag != null)
            {
                return;
            }

            Cursor = Cursors.WaitCursor;
            folder_tree.BeginUpdate();
            try
            {
                node.Nodes.Clear();

                // Non-containers are dropped unless _showDocuments is set. Containers sort first,
                // then titles case-insensitively: folders "a" and "B" come before document "A".
                var children = _client.GetFolderContents(entry.ID)
                    .Where(child => _showDocuments || IsContainer(child))
                    .OrderBy(child => IsContainer(child) ? 0 : 1)
                    .ThenBy(child => child.Title, StringComparer.CurrentCultureIgnoreCase);

                foreach (var child in children)
                {
                    node.Nodes.Add(CreateNode(child));
                }
            }
            catch (Exception ex)
            {
                _client.Logger?.LogException(LogLevel.Error, ex, false);
                // The error appears as a red untagged single child, so the check above lets a
                // later expansion retry the load.
                node.Nodes.Add(new TreeNode("(" + ex.Message + ")") { ForeColor = Color.Red });
            }
            finally
            {
                // Runs on failure too, so the tree always resumes drawing and the wait cursor is
                // cleared.
                folder_tree.EndUpdate();
                Cursor = Cursors.Default;
            }
        }

        private void folder_tree_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Double-clicking a container only toggles it. A non-container is selected and
            // confirmed.
            if (e.Node.Tag is EntryInfo entry && !IsContainer(entry))
            {
                folder_tree.SelectedNode = e.Node;
                // Going through ok_button_Click stores the selection the same way a press of OK
                // does.
                ok_button.PerformClick();
            }
        }

        private void ok_button_Click(object sender, EventArgs e)
        {
            // With no selection, or a placeholder or error node selected, nothing happens and the
            // dialog stays open.
            if (!(folder_tree.SelectedNode?.Tag is EntryInfo entry))
            {
                return;
            }

            SelectedItemInfo = entry;
            // ok_button has no DialogResult of its own, unlike cancel_button, so setting it here
            // is what closes the dialog.
            DialogResult = DialogResult.OK;
        }
        #endregion
    }
}
