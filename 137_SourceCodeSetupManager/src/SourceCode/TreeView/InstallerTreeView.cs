/*
 * Builds a checkable installation tree from an XML document inside the hosted _treeView, and keeps
 * each node's check state and image consistent as the user clicks. Each node's Tag holds a
 * TreeViewTag derived from its ico, required, selected, installed and oneChildRequired attributes.
 * LoadNodes builds the tree, validateChildNodes pushes state down, checkSelectedItems and
 * validateParentNodes push it up, and resetNodeImages recomputes images. A click is held for 250
 * ms by _doubleClickHandler and then passed to _treeView_CheckChanged, unless a double click or an
 * expand or collapse happened in between; the 500 ms _timer clears the expand or collapse mark.
 * _validating blocks toggling while loading, and dependencyWarning reports nodes the user may not
 * change.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

#endregion

namespace SourceCode.TreeView
{
    public partial class InstallerTreeView : System.Windows.Forms.TreeView
    {
        #region Delegates

        /// <summary>
        /// Raised with the clicked TreeNode when _treeView_CheckChanged refuses a change, mostly
        /// for nodes that are neither installable nor installed, or that show image 18 while their
        /// Action is not exactly "True". The event is invoked directly, so a handler must be
        /// attached before such a click arrives.
        /// </summary>
        public event InstallerTreeViewEventHandler dependencyWarning;

        #endregion Delegates

        #region Constructors

        /// <summary>
        /// Creates the child controls only; Load must be called afterwards to fill the tree.
        /// </summary>
        public InstallerTreeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent has to run first because LoadNodes works on _treeView.
        /// </summary>
        public InstallerTreeView(XmlDocument xDoc)
        {
            InitializeComponent();
            Load(xDoc);
        }

        #endregion Constructors

        #region Public Properties

        private bool _checkboxes;

        /// <summary>
        /// Forwards the setting to the hosted _treeView; check state is still tracked through
        /// TreeNode.Checked and the images when the boxes are hidden.
        /// </summary>
        public bool Checkboxes
        {
            get {return _checkboxes;}
            set
            {
                _checkboxes = value;
                _treeView.CheckBoxes = value;
            }
        }

        /// <summary>
        /// Set to true by validateChildNodes (for a node with children) and by validateParentNodes
        /// (for an unchecked node); the methods here only ever set it to true, so callers reset it
        /// through the property.
        /// </summary>
        private bool _valid;

        public bool Valid
        {
            get {return _valid;}
            set {_valid = value;}
        }

        /// <summary>
        /// True while LoadNodes runs, so _treeView_CheckChanged skips its toggle logic. Each nested
        /// LoadNodes call clears it on return, so it is already false when the outermost call runs
        /// its final top-level steps.
        /// </summary>
        private bool _validating;

        public bool Validating
        {
            get {return _validating;}
            set {_validating = value;}
        }

        /// <summary>
        /// Hides the base TreeView.Nodes and returns the flat list of every TreeNode added by
        /// LoadNodes, in depth-first order with each parent before its children and the top-level
        /// node first. Assigning a new list does not change what _treeView displays.
        /// </summary>
        public List<TreeNode> Nodes
        {
            get {return _node;}
            set {_node = value;}
        }

        #endregion Public Properties

        /// <summary>
        /// Expanded state of each top-level node of _treeView, captured in _treeView_BeforeSelect
        /// and read back in _treeView_AfterSelect.
        /// </summary>
        private Dictionary<TreeNode, bool> maintainStructure = new Dictionary<TreeNode, bool>();

        #region Methods

        #region Public Methods

        /// <summary>
        /// The document element becomes the single top-level node; calling Load again without Clear
        /// adds a second top-level node.
        /// </summary>
        public void Load(XmlDocument xDoc)
        {
            XmlNode xRoot = xDoc.DocumentElement;
            LoadNodes(xRoot, null);
        }

        #endregion Public Methods

        #region Private and Internal Methods

        /// <summary>
        /// With tParent null, creates the top-level node from nParent itself and then recurses with
        /// that node as tParent. Otherwise adds one TreeNode per child of nParent under tParent and
        /// recurses into children that have children. Every element needs ico, required and
        /// selected attributes, plus installed for non-label nodes and name for non-top nodes.
        /// GetNamedItem returns null for a missing attribute, so the .Value access throws, and
        /// every child XmlNode is read this way.
        /// </summary>
        private void LoadNodes(XmlNode nParent, TreeNode tParent)
        {
            // Owner drawing is switched on and the handler attached on every call, including each
            // recursive one; the handler only asks for default drawing, so repeated attachments
            // draw the same way.
            _treeView.DrawMode = TreeViewDrawMode.OwnerDrawText;
            _treeView.DrawNode += new DrawTreeNodeEventHandler(_treeView_DrawNode);
            _validating = true;

            if (tParent == null)
            {
                TreeNode t = new TreeNode();
                // The top-level node has empty text, is keyed by the element name, and uses the
                // ico number as its image; a non-numeric ico throws FormatException.
                t = _treeView.Nodes.Add(nParent.Name, "", Convert.ToInt32(nParent.Attributes.GetNamedItem("ico").Value.ToString()));
                t.Tag = GetTreviewTag(nParent.Attributes.GetNamedItem("ico").Value.ToString(), nParent.Attributes.GetNamedItem("required").Value.ToString());
                TreeViewTag tvt = (TreeViewTag) t.Tag;
                tvt.DisplayLabel = t.Text;
                // Action keeps the raw selected text. checkSelectedItems passes it to
                // Convert.ToBoolean, which accepts only true or false in any letter case, and
                // several checks compare it with "True" exactly.
                tvt.Action = nParent.Attributes.GetNamedItem("selected").Value.ToString();

                t.Tag = tvt;

                // Labels come from ico 0, 1, 2, 9, 10 and 14 (see GetTreviewTag); any other value
                // gives a package node.
                if (tvt.IsLabel == false)
                {
                    // The installed attribute replaces the Installed flag taken from the icon
                    // mapping, and an installed package is marked as not installable.
                    tvt.Installed = Convert.ToBoolean(nParent.Attributes.GetNamedItem("installed").Value.ToString());
                    if (tvt.Installed == true)
                    {
                        tvt.CanInstall = false;
                    }
                    t.NodeFont = new Font(_treeView.Font.FontFamily, 8, FontStyle.Regular);
                }
                else
                {
                    // A label at the top is bold and starts checked; that check is replaced once
                    // its children are loaded.
                    t.NodeFont = new Font(_treeView.Font.FontFamily, 8, FontStyle.Bold);
                    tvt.IsLabel = true;
                    t.Checked = true;
                }
                t.Tag = tvt;
                _node.Add(t);
                _treeView.ShowRootLines = false;
                t.ImageIndex = Convert.ToInt32(nParent.Attributes.GetNamedItem("ico").Value.ToString());
                // Second pass with t as parent, which loads the element's children under it.
                LoadNodes(nParent, t);
                // The top-level node is checked only if a direct child ended up checked; with no
                // children it is unchecked.
                t.Checked = OneChildChecked(t);
                // Order matters. First validateChildNodes forces the children to match the
                // top-level node. Then checkSelectedItems recomputes each descendant from its own
                // tag, bottom-up, and pushes checks to ancestors. Only after both are images
                // recomputed for the whole tree.
                t.Expand();
                validateChildNodes(t);
                checkSelectedItems(t);
                resetNodeImages(t);
            }
            else
            {
                foreach (XmlNode xn in nParent.ChildNodes)
                {
                    // Parsed once here for the image index; GetTreviewTag parses the same text
                    // again for IconIndex.
                    int iIndex = Convert.ToInt32(xn.Attributes.GetNamedItem("ico").Value.ToString());

                    TreeNode t = tParent.Nodes.Add(xn.Name, xn.Attributes.GetNamedItem("name").Value.ToString(), iIndex);
                    t.Tag = GetTreviewTag(xn.Attributes.GetNamedItem("ico").Value.ToString(), xn.Attributes.GetNamedItem("required").Value.ToString());
                    TreeViewTag tvt = (TreeViewTag) t.Tag;
                    // DisplayLabel is captured before the text is trimmed below, so it keeps any
                    // surrounding whitespace from the name attribute; later code switches between
                    // DisplayLabel and DisplayLabel.Trim().
                    tvt.DisplayLabel = t.Text;
                    tvt.Action = xn.Attributes.GetNamedItem("selected").Value.ToString();

                    // oneChildRequired is optional. A missing attribute makes GetNamedItem return
                    // null, and the resulting exception lands in the catch and gives false; a
                    // value that is not true or false does the same.
                    try
                    {
                        tvt.OneChildRequired = Convert.ToBoolean(xn.Attributes.GetNamedItem("oneChildRequired").Value.ToString());
                    }
                    catch
                    {
                        tvt.OneChildRequired = false;
                    }

                    t.Tag = tvt;

                    if (tvt.IsLabel == false)
                    {
                        tvt.Installed = Convert.ToBoolean(xn.Attributes.GetNamedItem("installed").Value.ToString());

                        // Both branches trim, so installed and not-installed packages get the same
                        // text.
                        if (tvt.Installed)
                        {
                            t.Text = t.Text.Trim();
                        }
                        else
                        {
                            t.Text = t.Text.Trim();
                        }

                        t.NodeFont = new Font(_treeView.Font.FontFamily, 8, FontStyle.Regular);
                        t.Tag = tvt;

                        // A package starts checked when selected is true in any letter case.
                        if (tvt.Action.Equals("true", StringComparison.OrdinalIgnoreCase))
                        {
                            t.Checked = true;
                        }
                        else
                        {
                            t.Checked = false;
                        }
                    }
                    else
                    {
                        t.NodeFont = new Font(_treeView.Font.FontFamily, 8, FontStyle.Bold);
                        // This branch runs only for labels, so the trailing IsLabel term makes the
                        // expression true and every label child starts checked.
                        t.Checked = ((tvt.CanInstall || tvt.Installed) && (!tvt.Required || tvt.CanInstall)) || tvt.IsLabel;
                    }

                    t.Expand();

                    // IconIndex still holds the parsed ico here, so these overrides follow the XML
                    // value rather than the image shown.
                    switch (tvt.IconIndex)
                    {
                        // ico 11 sets no flag in GetTreviewTag, so CanInstall stays false and
                        // Installed comes only from the installed attribute. Unless Action is
                        // exactly "True", the node is drawn underlined in blue. It always starts
                        // unchecked, and if it is not required its tag icon becomes 16, while the
                        // displayed image is left for resetNodeImages.
                        case 11:
                            if (!tvt.Action.Equals("True"))
                            {
                                t.NodeFont = new Font(Font.FontFamily, 8f, FontStyle.Underline);
                                t.ForeColor = Color.Blue;
                            }
                            if (t.Parent != null)
                            {
                                t.Parent.Expand();
                            }
                            t.Checked = false;
                            if (!tvt.Required)
                            {
                                tvt.IconIndex = 16;
                            }
                            break;

                        // ico 18 nodes are forced unchecked and underlined in blue, and Action
                        // becomes "False"; resetNodeImages and GetNextImageIndex keep image 18 on
                        // non-label nodes once it is shown.
                        case 18:
                            t.Checked = false;
                            t.NodeFont = new Font(Font.FontFamily, 8f, FontStyle.Underline);
                            t.ForeColor = Color.Blue;
                            tvt.Action = "False";
                            break;
                    }

                    t.Tag = tvt;

                    // Added before its children are loaded, which keeps the flat list in
                    // parent-first order.
                    _node.Add(t);
                    // The children are built, then forced to match this node, and then the images
                    // under it are refreshed.
                    if (xn.HasChildNodes)
                    {
                        LoadNodes(xn, t);
                        validateChildNodes(t);
                        resetNodeImages(t);
                    }

                    if (t.Parent != null)
                    {
                        TreeViewTag tvp = (TreeViewTag) t.Parent.Tag;

                        // Ancestors are re-evaluated when the parent is unchecked and not
                        // installed, or when it is checked and installed while this child cannot
                        // be installed.
                        if ((!t.Parent.Checked && !tvp.Installed) || (t.Parent.Checked && tvp.Installed && !tvt.CanInstall))
                        {
                            // Validate all the others
                            validateParentNodes(t);
                        }
                    }
                }
            }
            _validating = false;
        }

        /// <summary>
        /// Recomputes each descendant's check from its tag, children before parents, so
        /// OneChildChecked sees the children's final state. A package is checked when all of these
        /// hold: it is installed, or selected and installable; it is not one-child-required, or it
        /// has a checked direct child; its tag icon is not 18. Other packages are unchecked, and
        /// labels keep their current state. Example: Installed false, Action "True", CanInstall
        /// true, OneChildRequired true and no checked child gives unchecked.
        /// </summary>
        private void checkSelectedItems(TreeNode t)
        {
            foreach (TreeNode tn in t.Nodes)
            {
                if (tn.Nodes.Count > 0)
                {
                    checkSelectedItems(tn);
                }
                TreeViewTag tvt = (TreeViewTag) tn.Tag;
                if (tvt.IsLabel == false && (tvt.Installed || (Convert.ToBoolean(tvt.Action) && tvt.CanInstall)) && (!tvt.OneChildRequired || OneChildChecked(tn)) && tvt.IconIndex != 18)
                {
                    tn.Checked = true;
                    if (tn.Nodes.Count > 0 && tvt.IsLabel == true)
                    {
                        tn.Checked = OneChildChecked(tn);
                    }

                    // A checked package always shows its trimmed label.
                    tn.Text = (tvt.DisplayLabel.Trim());
                }
                else if (tvt.IsLabel == false)
                {
                    tn.Checked = false;
                }
                // Each node's images and ancestors are refreshed right after its own state is
                // decided.
                resetNodeImages(tn);
                validateParentNodes(tn);
            }
        }

        /// <summary>
        /// Chooses an image for t from its check state and tag, then chooses one for each direct
        /// child from a separate, differently ordered table. It recurses into children that have
        /// children, so grandchildren are chosen twice and the recursive pass wins. A node already
        /// showing 18 or 19 keeps it, unless an earlier rule in the table matches first.
        /// OneChildNotChecked looks at all descendants, not only direct children.
        /// </summary>
        private void resetNodeImages(TreeNode t)
        {
            TreeViewTag tvt = (TreeViewTag) t.Tag;
            // Checked table. For a checked package that is installed and not required, the image
            // is 4 if any descendant is unchecked and 5 otherwise; the same case not installed
            // gives 15 or 6. Required packages get 13 when installed and 12 otherwise, whatever
            // their children are.
            if (t.Checked)
            {
                if (tvt.IsLabel)
                {
                    // Labels below the top with a required descendant get 17 or 9, the top-level
                    // node gets 14, and other labels get 1 or 2; in each pair the first applies
                    // when some descendant is unchecked.
                    if (OneChildRequired(t) && t.Parent != null)
                    {
                        if (OneChildNotChecked(t))
                        {
                            t.ImageIndex = 17;
                        }
                        else
                        {
                            t.ImageIndex = 9;
                        }
                    }
                    else if (t.Parent == null)
                    {
                        t.ImageIndex = 14;
                    }
                    else if (OneChildNotChecked(t))
                    {
                        t.ImageIndex = 1;
                    }
                    else
                    {
                        t.ImageIndex = 2;
                    }
                }
                else if (t.ImageIndex == 18)
                {
                    t.ImageIndex = 18;
                }
                else if (t.ImageIndex == 19)
                {
                    t.ImageIndex = 19;
                }
                else if (tvt.Required && tvt.Installed)
                {
                    t.ImageIndex = 13;
                }
                else if (tvt.Required && !tvt.Installed)
                {
                    t.ImageIndex = 12;
                }
                else if (tvt.Installed)
                {
                    if (t.Nodes.Count > 0 && OneChildNotChecked(t))
                    {
                        t.ImageIndex = 4;
                    }
                    else
                    {
                        t.ImageIndex = 5;
                    }
                }
                else
                {
                    if (t.Nodes.Count > 0 && OneChildNotChecked(t))
                    {
                        t.ImageIndex = 15;
                    }
                    else
                    {
                        t.ImageIndex = 6;
                    }
                }
            }
            else
            {
                // Unchecked table: the top-level node always shows 14, and 18 or 19 are kept
                // before any tag rule. A package that is neither installed nor installable shows
                // 11 if required and 16 if not. An installed package that is not required shows 3,
                // and one that is required shows 7.
                if (t.Parent == null)
                {
                    t.ImageIndex = 14;
                }
                else if (t.ImageIndex == 18)
                {
                    t.ImageIndex = 18;
                }
                else if (t.ImageIndex == 19)
                {
                    t.ImageIndex = 19;
                }
                else if (tvt.IsLabel && OneChildRequired(t) && t.Parent != null)
                {
                    t.ImageIndex = 10;
                }
                else if (tvt.IsLabel)
                {
                    t.ImageIndex = 0;
                }
                else if (tvt.Required && !tvt.CanInstall && !tvt.Installed)
                {
                    t.ImageIndex = 11;
                }
                else if (tvt.Required && tvt.Installed)
                {
                    t.ImageIndex = 7;
                }
                else if (!tvt.Installed && !tvt.CanInstall)
                {
                    t.ImageIndex = 16;
                }
                else if (!tvt.Installed)
                {
                    t.ImageIndex = 8;
                }
                else if (tvt.Installed && !tvt.Required)
                {
                    t.ImageIndex = 3;
                }
                else
                {
                    t.ImageIndex = 6;
                }
            }
            // The selected image always matches the normal one, so selecting a node does not
            // change its icon.
            t.SelectedImageIndex = t.ImageIndex;

            // Unlike the tables above, this child table gives no special image to labels with a
            // required descendant.
            foreach (TreeNode tn in t.Nodes)
            {
                TreeViewTag tvtn = (TreeViewTag) tn.Tag;
                if (tn.Checked)
                {
                    if (tvtn.IsLabel)
                    {
                        if (OneChildNotChecked(tn))
                        {
                            tn.ImageIndex = 1;
                        }
                        else
                        {
                            tn.ImageIndex = 2;
                        }
                    }
                    else if (tn.ImageIndex == 18)
                    {
                        tn.ImageIndex = 18;
                    }
                    else if (tn.ImageIndex == 19)
                    {
                        tn.ImageIndex = 19;
                    }
                    else if (tvtn.Required && tvtn.Installed)
                    {
                        tn.ImageIndex = 13;
                    }
                    else if (tvtn.Required && !tvtn.Installed)
                    {
                        tn.ImageIndex = 12;
                    }
                    else if (tvtn.Installed)
                    {
                        if (tn.Nodes.Count > 0 && OneChildNotChecked(tn))
                        {
                            tn.ImageIndex = 4;
                        }
                        else
                        {
                            tn.ImageIndex = 5;
                        }
                    }
                    else
                    {
                        if (tn.Nodes.Count > 0 && OneChildNotChecked(tn))
                        {
                            tn.ImageIndex = 15;
                        }
                        else
                        {
                            tn.ImageIndex = 6;
                        }
                    }
                }
                else
                {
                    // Here labels, and nodes that are neither required, installable nor installed,
                    // are matched before the 18 and 19 checks, so such a node that shows 18
                    // switches to 0 or 16.
                    if (tvtn.IsLabel)
                    {
                        tn.ImageIndex = 0;
                    }
                    else if (!tvtn.Required && !tvtn.CanInstall && !tvtn.Installed)
                    {
                        tn.ImageIndex = 16;
                    }
                    else if (tn.ImageIndex == 18)
                    {
                        tn.ImageIndex = 18;
                    }
                    else if (tn.ImageIndex == 19)
                    {
                        tn.ImageIndex = 19;
                    }
                    else if (!tvtn.CanInstall && !tvtn.Installed)
                    {
                        // A node that is not required, not installable and not installed was
                        // already caught as 16, so this rule only gives 11 to required ones.
                        tn.ImageIndex = 11;
                    }
                    else if (tvtn.Required && tvtn.Installed)
                    {
                        tn.ImageIndex = 13;
                    }
                    else if (tvtn.Required && tvtn.CanInstall)
                    {
                        tn.ImageIndex = 12;
                    }
                    else if (tvtn.CanInstall && !tvtn.Installed)
                    {
                        tn.ImageIndex = 8;
                    }
                    else if (!tvtn.Required && (tvtn.Installed || tvtn.CanInstall))
                    {
                        tn.ImageIndex = 3;
                    }
                    else
                    {
                        tn.ImageIndex = 6;
                    }
                }
                // The recursion re-chooses this child's image with the upper table and then
                // handles its own children.
                if (tn.Nodes.Count > 0)
                {
                    resetNodeImages(tn);
                }
                tn.SelectedImageIndex = tn.ImageIndex;
            }
        }

        /// <summary>
        /// Set by BeforeSelect and cleared by AfterSelect, so the snapshot and the restore run as
        /// one pair per selection.
        /// </summary>
        private bool bApplyingChanges;
        /// <summary>
        /// While true, the delayed click handler drops the click. The expand, collapse and
        /// double-click handlers set it; _timer clears it after 500 ms, and so does the next
        /// handled click.
        /// </summary>
        private bool bExpandingOrCollapsing;
        /// <summary>
        /// Marks that a double click arrived before the 250 ms click delay ran out, so the pending
        /// single click is dropped.
        /// </summary>
        private bool bIsDoubleClick;

        /// <summary>
        /// Snapshots the expanded state of top-level nodes only; the dictionary is cleared first,
        /// so Add never meets a duplicate key.
        /// </summary>
        private void _treeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (!bApplyingChanges)
            {
                bApplyingChanges = true;

                maintainStructure.Clear();
                foreach (TreeNode t in _treeView.Nodes)
                {
                    if (t.IsExpanded)
                    {
                        maintainStructure.Add(t, true);
                    }
                    else
                    {
                        maintainStructure.Add(t, false);
                    }
                }

                e.Node.SelectedImageIndex = e.Node.ImageIndex;
            }
        }

        /// <summary>
        /// Clears the selection right away so no node stays highlighted, then walks the top-level
        /// nodes. A node found in the snapshot is expanded whatever its stored value. A node
        /// missing from it leaves expand at its default false and is collapsed with its subtree.
        /// </summary>
        private void _treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (bApplyingChanges)
            {
                _treeView.SelectedNode = null;

                foreach (TreeNode t in _treeView.Nodes)
                {
                    bool expand = false;

                    if (maintainStructure.TryGetValue(t, out expand) == false)
                    {
                        if (expand)
                        {
                            t.Expand();
                        }
                        else
                        {
                            t.Collapse(true);
                        }
                    }
                    else
                    {
                        t.Expand();
                    }
                }

                bApplyingChanges = false;
            }
        }

        /// <summary>
        /// Handles one user click on node e; nothing is toggled while _validating is set. Required
        /// nodes never change state and may raise dependencyWarning. A leaf that is installed or
        /// installable, and whose tag icon is not 18, flips its check. A non-required parent flips,
        /// or is forced unchecked, and cascades the result through validateChildNodes. Afterwards
        /// ancestors are adjusted and images are redrawn from the top-level node; the early returns
        /// skip both steps.
        /// </summary>
        private void _treeView_CheckChanged(TreeNode e)
        {
            if (e.Tag != null)
            {
                #region Checked != Installed && Must Install

                TreeViewTag tvt = (TreeViewTag) e.Tag;
                if (!_validating)
                {
                    // Leaves and required nodes go this way; non-required nodes with children go
                    // to the else branch.
                    if (e.Nodes.Count == 0 || tvt.Required)
                    {
                        if (tvt.Required)
                        {
                            if (!tvt.CanInstall && !tvt.Installed)
                            {
                                dependencyWarning(e);
                            }
                            else
                            {
                                if (e.ImageIndex == 18)
                                {
                                    if (!tvt.Action.Equals("True"))
                                    {
                                        dependencyWarning(e);
                                    }
                                }
                            }
                            // A required node never toggles from a click, and this return also
                            // skips the parent handling and the image refresh below.
                            return;
                        }
                        else if ((tvt.CanInstall || tvt.Installed) && !tvt.IconIndex.Equals(18))
                        {
                            // The check is flipped here rather than by the control, and the image
                            // is then derived from the new state.
                            e.Checked = !e.Checked;
                            e.ImageIndex = GetNextImageIndex(e.ImageIndex, e);

                            // The trimmed label is shown when a checked node is installable or an
                            // unchecked node is installed; otherwise DisplayLabel is shown as
                            // stored, which differs only if the name had surrounding whitespace.
                            if ((e.Checked == true && tvt.CanInstall == true) || (tvt.Installed == true && e.Checked == false))
                            {
                                e.Text = (tvt.DisplayLabel.Trim());
                            }
                            else
                            {
                                e.Text = (tvt.DisplayLabel);
                            }
                            e.SelectedImageIndex = e.ImageIndex;
                        }
                        else
                        {
                            // A leaf that is neither installable nor installed warns unless Action
                            // is exactly "True", and stays unchanged.
                            if (!tvt.CanInstall && !tvt.Installed)
                            {
                                if (!tvt.Action.Equals("True"))
                                {
                                    dependencyWarning(e);
                                }
                                return;
                            }
                            else
                            {
                                // Reached by an installable or installed leaf whose tag icon is
                                // 18. It warns only when it also shows image 18 and Action is not
                                // "True"; otherwise it falls through to the parent handling
                                // without toggling.
                                if (e.ImageIndex == 18)
                                {
                                    if (!tvt.Action.Equals("True"))
                                    {
                                        dependencyWarning(e);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A label whose subtree holds a required node, or has no installable or
                        // installed leaf, ignores the click; isCompulsoryChildNodes and
                        // OneChildCanCheck both search all descendants.
                        if (isCompulsoryChildNodes(e) || OneChildCanCheck(e) == false)
                        {
                            if (tvt.IsLabel)
                            {
                                return;
                            }
                        }
                        // A non-label parent that is neither installable nor installed warns and
                        // stays unchanged.
                        if (tvt.IsLabel == false && !tvt.CanInstall && !tvt.Installed)
                        {
                            dependencyWarning(e);
                            return;
                        }
                        else
                        {
                            if (e.Nodes.Count > 0)
                            {
                                // A one-child-required node with no checked child and no checkable
                                // leaf below it is forced unchecked instead of flipped.
                                if (tvt.OneChildRequired && !OneChildChecked(e) && !OneChildCanCheck(e))
                                {
                                    e.Checked = false;
                                }
                                else
                                {
                                    e.Checked = !e.Checked;
                                }

                                e.ImageIndex = GetNextImageIndex(e.ImageIndex, e);
                                e.SelectedImageIndex = e.ImageIndex;
                                if (e.Checked == true && tvt.IsLabel == false)
                                {
                                    e.Text = (tvt.DisplayLabel.Trim());
                                }
                                else
                                {
                                    e.Text = (tvt.DisplayLabel);
                                }
                                validateChildNodes(e);
                            }
                        }
                    }
                }

                // Upward handling runs even when the toggle above was skipped because _validating
                // was set.
                if (e.Parent != null)
                {
                    TreeViewTag tvp = (TreeViewTag) e.Parent.Tag;
                    // Checking a not-installed child of a checked, installed parent only triggers
                    // a full image redraw.
                    if (tvp.Installed && !tvt.Installed && e.Checked && e.Parent.Checked)
                    {
                        resetNodeImages(_treeView.Nodes[0]);
                        return;
                    }
                    else
                    {
                        // Ancestors are re-evaluated when the parent is one-child-required or a
                        // label, when this node became checked under an unchecked parent, or when
                        // the parent is installed and this node is not.
                        if (tvp.OneChildRequired || tvp.IsLabel || (((e.Checked && !e.Parent.Checked)) || (tvp.Installed && (!tvt.Installed))))
                        {
                            validateParentNodes(e);
                        }
                        else
                        {
                            if (e.Parent.Checked && tvp.Installed && e.Checked && (!tvt.Installed))
                            {
                                e.Parent.Checked = false;
                                e.Parent.Text = tvp.DisplayLabel;
                                resetNodeImages(e.Parent);
                            }
                        }
                    }
                }

                #endregion
            }
            // Each path that reaches here redraws the images of the whole tree from the first
            // top-level node.
            resetNodeImages(_treeView.Nodes[0]);
        }

        /// <summary>
        /// True as soon as any descendant at any depth is required; false for a node without
        /// children.
        /// </summary>
        private bool isCompulsoryChildNodes(TreeNode tn)
        {
            foreach (TreeNode t in tn.Nodes)
            {
                if (((TreeViewTag) t.Tag).Required)
                {
                    return true;
                }
                else if (isCompulsoryChildNodes(t))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pushes tn's check state into its whole subtree, recursing level by level, and sets
        /// _valid when tn has children. A checked node that is not installed, or is a label, checks
        /// each child that is installable, installed or a label, and unchecks children that cannot
        /// be installed. Every other node goes through the second table below.
        /// </summary>
        private void validateChildNodes(TreeNode tn)
        {
            TreeViewTag tvt = (TreeViewTag) tn.Tag;

            if (tn.Nodes.Count > 0)
            {
                if (tn.Checked && (!tvt.Installed || tvt.IsLabel))
                {
                    foreach (TreeNode t in tn.Nodes)
                    {
                        TreeViewTag tvtn = (TreeViewTag) t.Tag;

                        if (!t.Checked && (tvtn.CanInstall || tvtn.IsLabel || tvtn.Installed))
                        {
                            if (tn.Checked)
                            {
                                t.Checked = true;
                                t.ImageIndex = GetNextImageIndex(t.ImageIndex, t);
                                if (tvt.CanInstall == true)
                                {
                                    t.Text = (tvtn.DisplayLabel.Trim());
                                }
                                else
                                {
                                    t.Text = (tvtn.DisplayLabel.Trim());
                                }
                            }
                        }
                        else if ((tn.Checked && tvt.Installed && !tvt.IsLabel) || !tvtn.CanInstall)
                        {
                            // Inside this loop tn is checked and either not installed or a label,
                            // so the first part of the test is always false and it reduces to
                            // !tvtn.CanInstall. A checked child that cannot be installed is
                            // unchecked here.
                            t.Checked = false;
                            t.Text = (tvtn.DisplayLabel);
                            if (!tvtn.CanInstall && !tvtn.Installed)
                            {
                                // Only the tag's icon changes here; the displayed image is left to
                                // resetNodeImages.
                                tvtn.IconIndex = 11;
                            }
                            else
                            {
                                t.Text = (tvtn.DisplayLabel.Trim());
                            }
                        }
                        else if (tn.Checked == true)
                        {
                            // A child that is already checked and installable stays checked, with
                            // a recomputed image.
                            t.Checked = true;
                            t.ImageIndex = GetNextImageIndex(t.ImageIndex, t);
                        }

                        if (t.Nodes.Count > 0)
                        {
                            validateChildNodes(t);
                        }
                    }
                }
                else
                {
                    foreach (TreeNode t in tn.Nodes)
                    {
                        TreeViewTag tvtn = (TreeViewTag) t.Tag;

                        // Under an unchecked label, or an unchecked installed node, every child is
                        // unchecked. Under an unchecked node that is neither, an installed child
                        // is checked by the final else and any other child is unchecked. Under a
                        // checked installed package, installed children are checked and the rest
                        // are unchecked.
                        if ((t.Checked && (!tvtn.Installed || tvt.Installed)) || (!tn.Checked && tvtn.Installed && tvt.Installed) || (!tn.Checked && ((!tvt.Installed && !tvtn.Installed) || tvt.IsLabel)) || ((tvt.Installed || tvt.IsLabel) && !tvtn.Installed))
                        {
                            if (!tn.Checked || !tvt.Installed || !tvtn.Installed)
                            {
                                t.Checked = false;
                                t.ImageIndex = GetNextImageIndex(t.ImageIndex, t);
                                t.SelectedImageIndex = t.ImageIndex;
                                t.Text = (tvtn.DisplayLabel);
                            }
                            else
                            {
                                t.Text = (tvtn.DisplayLabel);
                            }
                        }
                        else
                        {
                            t.Checked = true;
                            t.ImageIndex = GetNextImageIndex(t.ImageIndex, t);
                            t.SelectedImageIndex = t.ImageIndex;
                            t.Text = (tvtn.DisplayLabel.Trim());
                        }
                        if (t.Nodes.Count > 0)
                        {
                            validateChildNodes(t);
                        }
                    }
                }
                // Set only when tn has children; a leaf leaves _valid unchanged.
                _valid = true;
            }
        }

        /// <summary>
        /// Walks up from tn. If tn is checked, each unchecked ancestor below the top-level node is
        /// checked and redrawn, until a checked ancestor is reached and redrawn; the top-level node
        /// is not checked here. If tn is unchecked, ancestors that are labels or one-child-required
        /// and no longer have a checked direct child are unchecked. That walk stops at the first
        /// ancestor that still has a reason to stay as it is.
        /// </summary>
        private void validateParentNodes(TreeNode tn)
        {
            TreeNode tp = tn.Parent;
            if (tp == null)
            {
                return;
            }

            if (tn.Checked)
            {
                while (tp != null)
                {
                    if (tp.Checked)
                    {
                        resetNodeImages(tp);
                        tp = null;
                    }
                    else
                    {
                        if (tp.Parent == null)
                        {
                            return;
                        }

                        TreeViewTag tvp = (TreeViewTag) tp.Tag;

                        tp.Checked = true;
                        tp.ImageIndex = GetNextImageIndex(tp.ImageIndex, tp);

                        tp.Text = (tvp.DisplayLabel.Trim());

                        resetNodeImages(tp);
                        tp = tp.Parent;
                    }
                }
            }
            else
            {
                _valid = true;
                while (tp != null)
                {
                    TreeViewTag tvp = (TreeViewTag) tp.Tag;

                    // The walk stops at a required or unchecked ancestor that still has a checked
                    // direct child or is a label.
                    if (tvp.Required || !tp.Checked)
                    {
                        if (OneChildChecked(tp) || tvp.IsLabel)
                        {
                            tp = null;
                            break;
                        }
                    }

                    // A checked ancestor that has a checked child and is not one-child-required
                    // also ends the walk.
                    if (tp.Checked && OneChildChecked(tp) && !tvp.OneChildRequired)
                    {
                        tp = null;
                    }
                    else if ((tp.Checked && !OneChildChecked(tp) && (tvp.IsLabel || tvp.OneChildRequired)) || (tvp.IsLabel && !OneChildChecked(tp)))
                    {
                        // This branch does not move tp. On the next pass the now unchecked
                        // ancestor, if it is a label, ends the walk at the check above; if it is
                        // not a label, it falls through to the final else and the walk moves on to
                        // its parent.
                        TreeViewTag tvt = (TreeViewTag) tn.Tag;
                        tp.Checked = false;

                        if (tvp.IsLabel == true && OneChildRequired(tp))
                        {
                            // A label with a required descendant gets image 8.
                            tp.ImageIndex = 8;
                        }
                        else
                        {
                            // tvt is the starting node's tag, not tp's. tp shows 18 when tn cannot
                            // be installed, its Action is not "True", it is installed and tp has
                            // no checked child; otherwise GetNextImageIndex picks tp's image from
                            // its new unchecked state.
                            if (!tvt.CanInstall && !tvt.Action.Equals("True") && tvt.Installed && !OneChildChecked(tp))
                            {
                                tp.Checked = false;
                                tp.ImageIndex = 18;
                            }
                            else
                            {
                                tp.ImageIndex = GetNextImageIndex(tp.ImageIndex, tp);
                            }
                        }
                        tp.Text = (tvp.DisplayLabel);
                    }
                    else
                    {
                        tp = tp.Parent;
                    }
                }
            }
        }

        /// <summary>
        /// Looks only at direct children; false for a node with none.
        /// </summary>
        private bool OneChildChecked(TreeNode tn)
        {
            foreach (TreeNode tp in tn.Nodes)
            {
                if (tp.Checked)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when any descendant at any depth is required.
        /// </summary>
        private bool OneChildRequired(TreeNode tn)
        {
            foreach (TreeNode tp in tn.Nodes)
            {
                if (((TreeViewTag) tp.Tag).Required)
                {
                    return true;
                }
                else
                {
                    if (tp.Nodes.Count > 0 && OneChildRequired(tp))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when any descendant at any depth is unchecked, since a checked child is searched
        /// further; false for a leaf.
        /// </summary>
        private bool OneChildNotChecked(TreeNode tn)
        {
            foreach (TreeNode tp in tn.Nodes)
            {
                if (!tp.Checked)
                {
                    return true;
                }
                else
                {
                    if (OneChildNotChecked(tp))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A leaf counts when it is installable or installed; a node with children counts when any
        /// leaf below it does, and its own flags are ignored. Example: a label whose only leaf is
        /// neither installable nor installed returns false.
        /// </summary>
        private bool OneChildCanCheck(TreeNode tn)
        {
            TreeViewTag tvt = (TreeViewTag) tn.Tag;
            if (tn.Nodes.Count == 0)
            {
                if (tvt.CanInstall || tvt.Installed)
                {
                    return true;
                }
            }
            bool oneNode = false;
            foreach (TreeNode tp in tn.Nodes)
            {
                if (OneChildCanCheck(tp))
                {
                    oneNode = true;
                }
            }
            return oneNode;
        }

        /// <summary>
        /// Owner drawing was turned on in LoadNodes, but each node is still drawn by the control's
        /// default drawing.
        /// </summary>
        private void _treeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            e.DrawDefault = true;
        }

        /// <summary>
        /// Turns the ico text and the required text into a TreeViewTag. ico 0, 1 and 2 give an
        /// installable label; 3, 4, 5 and 13 installed; 6, 7, 8, 12 and 15 installable; 9, 10 and
        /// 14 a label that is not installable. Any other value, such as 11, 16, 17, 18 or 19,
        /// leaves all flags false. A non-numeric ico throws FormatException before the switch, and
        /// required must be true or false in any letter case or Convert.ToBoolean throws.
        /// </summary>
        private TreeViewTag GetTreviewTag(string sIcon, string sReq)
        {
            TreeViewTag tVTag = new TreeViewTag();
            tVTag.IconIndex = 4;
            tVTag.CanInstall = false;
            tVTag.Installed = false;
            tVTag.IsLabel = false;
            tVTag.IsAddOn = false;
            tVTag.Required = false;

            tVTag.IconIndex = Convert.ToInt32(sIcon);

            switch (sIcon)
            {
                case "0":
                    tVTag.CanInstall = true;
                    tVTag.IsLabel = true;
                    break;

                case "1":
                    tVTag.CanInstall = true;
                    tVTag.IsLabel = true;
                    break;

                case "2":
                    tVTag.CanInstall = true;
                    tVTag.IsLabel = true;
                    break;

                case "3":
                    tVTag.Installed = true;
                    break;

                case "4":
                    tVTag.Installed = true;
                    break;

                case "5":
                    tVTag.Installed = true;
                    break;

                case "6":
                    tVTag.CanInstall = true;
                    break;

                case "7":
                    tVTag.CanInstall = true;
                    break;

                case "8":
                    tVTag.CanInstall = true;
                    break;

                case "9":
                    tVTag.IsLabel = true;
                    break;

                case "10":
                    tVTag.IsLabel = true;
                    break;

                case "12":
                    tVTag.CanInstall = true;
                    break;

                case "13":
                    tVTag.Installed = true;
                    break;

                case "14":
                    tVTag.IsLabel = true;
                    break;

                case "15":
                    tVTag.CanInstall = true;
                    break;

                case "18":
                    tVTag.CanInstall = false;
                    break;

                case "19":
                    tVTag.CanInstall = false;
                    break;
            }
            if (Convert.ToBoolean(sReq))
            {
                tVTag.Required = true;
            }

            return tVTag;
        }

        /// <summary>
        /// Marks an expand or collapse in progress, so the click that caused it does not toggle a
        /// check; _timer clears the mark after 500 ms.
        /// </summary>
        private void _treeView_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            bExpandingOrCollapsing = true;
            _timer.Start();
        }

        /// <summary>
        /// A top-level node is expanded again as soon as it collapses. Expand raises BeforeExpand,
        /// which restarts _timer, and the mark is then cleared here immediately.
        /// </summary>
        private void _treeView_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Parent == null)
            {
                bExpandingOrCollapsing = true;
                e.Node.Expand();
                bExpandingOrCollapsing = false;
            }
        }

        private void _treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            bExpandingOrCollapsing = true;
            _timer.Start();
        }

        /// <summary>
        /// Sets both flags, so the pending delayed click is dropped and no toggle runs until _timer
        /// fires.
        /// </summary>
        private void _treeView_NodeMouseDoubleClick(object sender, EventArgs e)
        {
            bExpandingOrCollapsing = true;
            bIsDoubleClick = true;
            _timer.Start();
        }

        /// <summary>
        /// Mouse arguments of the latest click, kept for _doubleClickHandler_Tick.
        /// </summary>
        private MouseEventArgs current_e;

        /// <summary>
        /// Does not act yet: the click is stored and handled 250 ms later by
        /// _doubleClickHandler_Tick, giving a double click time to cancel it.
        /// </summary>
        private void _treeView_MouseClick(object sender, MouseEventArgs e)
        {
            current_e = e;
            _doubleClickHandler.Start();
        }

        /// <summary>
        /// Runs the stored click: toggles the node under the pointer unless an expand or collapse
        /// happened, then clears the mark either way, so one ignored click uses it up.
        /// </summary>
        private void _treeView_MouseClick(MouseEventArgs e)
        {
            if (!bExpandingOrCollapsing)
            {
                TreeNode clickedNode = GetClickedNode(e.X, e.Y);
                if (clickedNode != null)
                {
                    _treeView_CheckChanged(clickedNode);
                }
            }
            bExpandingOrCollapsing = false;
        }

        /// <summary>
        /// Returns null when no node lies under the point.
        /// </summary>
        private TreeNode GetClickedNode(int iXpos, int iYpos)
        {
            return _treeView.GetNodeAt(iXpos, iYpos);
        }

        /// <summary>
        /// Returns an image for tn's current check state. For non-label nodes an incoming 18 or 19
        /// is kept; otherwise iCurrentIndex is ignored. Unchecked gives 7 if required and 8
        /// otherwise, labels included, because the label's 2 is replaced by the chain that follows.
        /// Checked labels give 1 if any descendant is unchecked and 2 otherwise. Checked packages
        /// give 6 if required; otherwise 6, or, with an unchecked descendant, 15 if not installed
        /// and 3 if installed.
        /// </summary>
        private int GetNextImageIndex(int iCurrentIndex, TreeNode tn)
        {
            TreeViewTag tvt = (TreeViewTag) tn.Tag;
            if (!tn.Checked)
            {
                if (tvt.IsLabel)
                {
                    iCurrentIndex = 2;
                }
                if (iCurrentIndex == 18)
                {
                    iCurrentIndex = 18;
                }
                else if (iCurrentIndex == 19)
                {
                    iCurrentIndex = 19;
                }
                else if (tvt.Required)
                {
                    iCurrentIndex = 7;
                }
                else
                {
                    iCurrentIndex = 8;
                }
            }
            else
            {
                if (tvt.IsLabel)
                {
                    iCurrentIndex = 0;
                }
                else if (iCurrentIndex == 19)
                {
                    iCurrentIndex = 19;
                }
                else if (iCurrentIndex == 18)
                {
                    iCurrentIndex = 18;
                }
                else if (tvt.Required)
                {
                    iCurrentIndex = 6;
                }
                else if (iCurrentIndex == 18)
                {
                    iCurrentIndex = 18;
                }
                else if (iCurrentIndex == 19)
                {
                    iCurrentIndex = 19;
                }
                else if (OneChildNotChecked(tn))
                {
                    if (tvt.Installed)
                    {
                        iCurrentIndex = 4;
                    }
                    else
                    {
                        iCurrentIndex = 15;
                    }
                }
                else
                {
                    iCurrentIndex = 6;
                }
            }
            // Second stage remaps the base value; 4 becomes 3 here, so a checked installed node
            // with an unchecked descendant ends at 3.
            switch (iCurrentIndex)
            {
                case 0:
                    if (OneChildNotChecked(tn))
                    {
                        return 1;
                    }
                    else
                    {
                        return 2;
                    }
                case 1:
                    return 0;
                case 2:
                    return 0;
                case 3:
                    if (OneChildNotChecked(tn))
                    {
                        return 4;
                    }
                    else
                    {
                        return 5;
                    }
                case 4:
                    return 3;
                case 5:
                    return 3;
                case 6:
                    return 6;
                case 7:
                    return 7;
                case 8:
                    return 8;
                case 9:
                    return 9;
                case 18:
                    return 18;
                case 19:
                    return 19;
                default:
                    return iCurrentIndex;
            }
        }

        #endregion Private and Internal Methods

        #endregion Methods

        /// <summary>
        /// Empties the displayed tree and the flat Nodes list; the expansion snapshot and the flags
        /// are left as they are.
        /// </summary>
        internal void Clear()
        {
            _treeView.Nodes.Clear();
            _node.Clear();
        }

        /// <summary>
        /// One-shot: stops itself and ends the expand or collapse mark.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            bExpandingOrCollapsing = false;
        }

        /// <summary>
        /// One-shot: stops itself, runs the stored click unless a double click was flagged in the
        /// meantime, and clears that flag for the next click.
        /// </summary>
        private void _doubleClickHandler_Tick(object sender, EventArgs e)
        {
            _doubleClickHandler.Stop();
            if (bIsDoubleClick == false)
            {
                _treeView_MouseClick(current_e);
            }
            bIsDoubleClick = false;
        }
    }
}
