/*
 * A node in the tree. Each TreeViewItemControl holds a heading, an icon and an arbitrary data
 * object, and nests its child nodes in its own ItemsStack. Roots are created by
 * TreeViewControl.AddItem and children by this class's AddItem. Every node keeps a reference to
 * the owning TreeViewControl, passes it to its children, and calls back into it on a click so the
 * control can deselect every node and track a single selection. Expansion is held in _isExpanded
 * and changed by DoExpand, DoCollapse, ExpandRoot and ExpandAllParentItems. These switch the child
 * stack's visibility, the expander glyph and, when a collapsed icon name was given, the node icon.
 * Every node starts collapsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.WizardIcons;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class TreeViewItemControl : UserControl, IDisposable, ITreeViewItem
    {

        /// <summary>
        /// Matched by reference in Select(object).
        /// </summary>
        private Object _data;
        /// <summary>
        /// When empty, the node icon is never swapped between its open and collapsed forms.
        /// </summary>
        private string _collapsedIconName;
        /// <summary>
        /// Mirrors the child nodes added to ItemsStack by AddItem.
        /// </summary>
        private List<ITreeViewItem> _items;

        private string _heading;
        /// <summary>
        /// The owning tree control, not the parent node; every node of one tree shares it.
        /// </summary>
        private TreeViewControl _parent;
        /// <summary>
        /// The enclosing node, or null for a root; ExpandAllParentItems walks up this chain.
        /// </summary>
        private TreeViewItemControl _parentItem;
        private string _openIconName;
        /// <summary>
        /// Starts true so that the DoCollapse call at the end of setupTreeItem passes its guard and
        /// actually puts the node into the collapsed state.
        /// </summary>
        private bool _isExpanded = true;
        private bool _isSelected;
        private bool _isSelectable = true;
        /// <summary>
        /// Not assigned anywhere in this class.
        /// </summary>
        public String Id { get; set; }

        /// <summary>
        /// AddItem writes the backing field directly rather than using this setter.
        /// </summary>
        public TreeViewItemControl ParentItem
        {
            set { _parentItem = value; }
            get { return _parentItem; }
        }


        #region Constructor
        public TreeViewItemControl(String heading, Object data, String icon, TreeViewControl parent, String collapseIconName)
        {
            setupTreeItem(heading, data, icon, parent, collapseIconName);
        }

        /// <summary>
        /// Passes an empty collapsed icon name, so this node only ever shows its open icon.
        /// </summary>
        public TreeViewItemControl(String heading, Object data, String icon, TreeViewControl parent)
        {
            setupTreeItem(heading, data, icon, parent, "");
        }

        /// <summary>
        /// Both constructors end up here. The node is created collapsed, with hidden selection and
        /// hover rectangles, and with its expander hidden until the first child is added.
        /// </summary>
        public void setupTreeItem(String heading, Object data, String icon, TreeViewControl parent, String collapseIconName)
        {
            _collapsedIconName = collapseIconName;
            //Set variables - We do this first because Initialize Component calls some stuff, and it's easier to have them all set before those calls...
            _openIconName = icon;
            _parent = parent;
            _heading = heading;
            _items = new List<ITreeViewItem>();
            _data = data;

            InitializeComponent();

            GroupHeading.Text = heading;
            ToolTipService.SetToolTip(GroupHeading, heading);

            // The node is about to be collapsed, so it starts with the collapsed icon when one
            // exists and otherwise with the open icon.
            UserControl serverWiz = null;
            //One more icon bug fix...
            if( !string.IsNullOrEmpty(collapseIconName ) )
              serverWiz = new ServerWizardIcon(collapseIconName, ServerWizardIconSizes.s16);
            else
              serverWiz = new ServerWizardIcon(_openIconName, ServerWizardIconSizes.s16);
            
            serverWiz.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            serverWiz.VerticalContentAlignment = VerticalAlignment.Stretch;
            Icon.Content = serverWiz;

            SelectionRectangle.Visibility = Visibility.Collapsed;
            HoverSelectionRectangle.Visibility = Visibility.Collapsed;
            ExpandIcon.Visibility = Visibility.Collapsed;
            MouseLeftButtonDown += new  MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonDown);

            // These handlers only set _isExpanded when the Expand or Collapse storyboards finish;
            // DoExpand and DoCollapse set the flag themselves without starting either storyboard.
            Expand.Completed += new EventHandler(Expand_Completed);
            Collapse.Completed += new EventHandler(Collapse_Completed);
            // Because _isExpanded starts true, this hides the child stack and sets the expand
            // glyph.
            DoCollapse();
        }

        #endregion

        #region Methods
        void Collapse_Completed(object sender, EventArgs e)
        {
            _isExpanded = false;
        }



        void Expand_Completed(object sender, EventArgs e)
        {
            _isExpanded = true;
        }

        /// <summary>
        /// Does nothing when the node is already collapsed. Otherwise it hides the children, shows
        /// a fresh expand glyph, and switches to the collapsed icon only if one was given.
        /// </summary>
        private void DoCollapse()
        {
            if (_isExpanded)
            {
                _isExpanded = false;            
                ItemsStack.Visibility = Visibility.Collapsed;
                //Make it so it will revert back to default when collapsed, and not have to be reclick mutliple times after
                ExpandIcon.Content = new Sourcecode.WebDesigner.Designer.CommonButtonIcons.ExpandIcon();
                if (!string.IsNullOrEmpty(_collapsedIconName))
                {
                    Icon.Content = new ServerWizardIcon(_collapsedIconName, ServerWizardIconSizes.s16);
                }

            }
        }

        /// <summary>
        /// Same effect as DoExpand; it does not raise Expanded.
        /// </summary>
        public void ExpandItem()
        {
            DoExpand();            
        }

        /// <summary>
        /// Walks up ParentItem and expands every collapsed ancestor, stopping after the root, whose
        /// ParentItem is null. The node itself is not expanded. For example, for a node three
        /// levels deep, its parent and grandparent are opened, but its own children stay hidden.
        /// </summary>
        public void ExpandAllParentItems()
        {

            TreeViewItemControl temp = this;
            while (temp != null)
            {
                //Set parent to next and continue
                temp = temp.ParentItem;
                //If not null
                if (temp != null)
                {
                    //Select and expand header
                    if (!temp._isExpanded)
                    {
                        //Make it so it will revert back to default when collapsed, and not have to be reclick mutliple times after
                        temp.ExpandIcon.Content = new CollapseIcon();
                        temp._isExpanded = true;
                        temp.ItemsStack.Visibility = Visibility.Visible;

                        if (!string.IsNullOrEmpty(temp._collapsedIconName))
                        {
                            temp.Icon.Content = new ServerWizardIcon(temp._openIconName, ServerWizardIconSizes.s16);
                        }

                    }
                }
            }
        }


        /// <summary>
        /// Performs the same steps as DoExpand on this node only. It does not check whether the
        /// node is a root.
        /// </summary>
        public void ExpandRoot()
        {
            if (!_isExpanded)
            {
                //Make it so it will revert back to default when collapsed, and not have to be reclick mutliple times after
                ExpandIcon.Content = new CollapseIcon();
                _isExpanded = true;
                ItemsStack.Visibility = Visibility.Visible;

                if (!string.IsNullOrEmpty(_collapsedIconName))
                {
                  Icon.Content = new ServerWizardIcon(_openIconName, ServerWizardIconSizes.s16);
                }

            }
        }


        /// <summary>
        /// Does nothing when the node is already expanded. Otherwise it shows the collapse glyph
        /// and the children, and restores the open icon only when a collapsed icon exists, since
        /// otherwise the icon was never swapped. Expanded is not raised here; the expander click
        /// raises it before calling this.
        /// </summary>
        public void DoExpand()
        {
            if (!_isExpanded)
            {
                //Make it so it will revert back to default when collapsed, and not have to be reclick mutliple times after
                ExpandIcon.Content = new CollapseIcon();
                _isExpanded = true;
                ItemsStack.Visibility = Visibility.Visible;

                if (!string.IsNullOrEmpty(_collapsedIconName))
                {
                    Icon.Content = new ServerWizardIcon(_openIconName, ServerWizardIconSizes.s16);
                }

            }
        }

        void ContextRuleGroupControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        #region ITreeViewItem

        /// <summary>
        /// The child shares this node's owning tree control and points back to this node as its
        /// parent. Adding any child makes the icon and expander visible. If this node is collapsed,
        /// the new child stays hidden until the node is expanded.
        /// </summary>
        public TreeViewItemControl AddItem(String heading, Object data, String imageName, String collapsedImageName)
        {
            TreeViewItemControl newPanel = new TreeViewItemControl(heading, data, imageName, _parent, collapsedImageName);
            newPanel._parentItem = this;
          
            _items.Add(newPanel);
            ItemsStack.Children.Add(newPanel);

            //Show the icon now we have added items.
            Icon.Visibility = Visibility.Visible;
            //Show expand icon.
            ExpandIcon.Visibility = Visibility.Visible;


            return newPanel;
        }

        /// <summary>
        /// Same as the overload above, but the child gets no collapsed icon.
        /// </summary>
        public TreeViewItemControl AddItem(String heading, Object data, String imageName)
        {
            TreeViewItemControl newPanel = new TreeViewItemControl(heading, data, imageName, _parent);
            newPanel._parentItem = this;

            _items.Add(newPanel);
            ItemsStack.Children.Add(newPanel);

            //Show the icon now we have added items.
            Icon.Visibility = Visibility.Visible;
            //Show expand icon.
            ExpandIcon.Visibility = Visibility.Visible;

            return newPanel;
        }

        internal void OnDragDropCompleted(MouseEventArgs e)
        {
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Removing handlers with new delegate instances works because delegates compare equal by
        /// target and method. Child nodes are not disposed here; Clear does that first. Afterwards
        /// Items, the owning control and the ExpandIcon field are all null.
        /// </summary>
        public void Dispose()
        {
            _data = null;
            MouseLeftButtonDown -= new MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonDown);
            Expand.Completed -= new EventHandler(Expand_Completed);
            Collapse.Completed -= new EventHandler(Collapse_Completed);
            if (_parent != null)
            {
                _parent = null;
            }
            if (_heading != null)
            {
                _heading = null;
            }
            if (_items != null)
            {
                _items = null;
            }
            if (Icon.Content != null)
            {
                Icon.Content = null;
            }
            if (ExpandIcon != null)
            {
                ExpandIcon = null;
            }
        }

        #endregion


        /// <summary>
        /// Read-only. Select(object) compares it by reference, and TreeViewControl.Contains reads
        /// it as an XElement.
        /// </summary>
        public Object Data
        {
            get
            {
                return _data;
            }
        }

        #region ITreeViewItem Members

        internal void SetDragDropPanel(Panel dragDropPanel)
        {
        }

        public string Heading
        {
            get { return _heading; }
        }

        public List<ITreeViewItem> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Ignored entirely on a non-selectable node, and it acts only on a real change. The hover
        /// rectangle is hidden on every change, so hover and selection never show together.
        /// </summary>
        public bool IsSelected
        {
            set
            {
                if (_isSelectable)
                {
                    if (value != _isSelected)
                    {
                        _isSelected = value;
                        HoverSelectionRectangle.Visibility = Visibility.Collapsed;
                        if (_isSelected)
                        {
                            SelectionRectangle.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            SelectionRectangle.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            get { return _isSelected; }
        }

        /// <summary>
        /// The hover highlight appears only on nodes that are not selected.
        /// </summary>
        private void MouseOverRect_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_isSelected == false)
            {
                HoverSelectionRectangle.Visibility = Visibility.Visible;
            }
        }

        private void MouseOverRect_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_isSelected == false)
            {
                HoverSelectionRectangle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Marking the event handled stops it bubbling to enclosing elements. Selection goes
        /// through the owning control so that every other node is deselected and SelectionChanged
        /// can fire.
        /// </summary>
        private void MouseOverRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

                if (_isSelectable)
                {
                    _parent.Select(this);
                }
        }

        /// <summary>
        /// Recurses through every descendant in ItemsStack, so calling it on a root clears that
        /// whole branch.
        /// </summary>
        internal void Deselect()
        {
            IsSelected = false;
            foreach (TreeViewItemControl item in ItemsStack.Children)
            {
                item.Deselect();
            }
        }

        public bool IsSelectable
        {
            set { _isSelectable = value; }
            get { return _isSelectable; }
        }

        /// <summary>
        /// Clears and disposes descendants depth-first, then empties the visual stack. The _items
        /// list is left as it was.
        /// </summary>
        internal void Clear()
        {
            foreach (TreeViewItemControl item in ItemsStack.Children)
            {
                item.Clear();
                item.Dispose();
            }
            ItemsStack.Children.Clear();
        }

        /// <summary>
        /// Pre-order depth-first search using reference equality on object: this node is tested
        /// first, then each child subtree in order. The first match is returned, or null if none.
        /// It does not change selection itself; the caller sets IsSelected.
        /// </summary>
        internal TreeViewItemControl Select(object data)
        {
            TreeViewItemControl result = null;
            if (data == _data)
            {
                result = this;
            }
            else
            {
                foreach (TreeViewItemControl item in ItemsStack.Children)
                {
                    result = item.Select(data);
                    if (result != null)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Raised only from an expander click, just before DoExpand; programmatic expansion does
        /// not raise it.
        /// </summary>
        public event EventHandler Expanded;
        #endregion

        /// <summary>
        /// When the owning control allows drag-drop, a click only hides the selection rectangle and
        /// leaves _isSelected and expansion unchanged. Only when drag-drop is off does the click
        /// toggle the node, raising Expanded before it expands.
        /// </summary>
        private void ExpandCollapse_MouseClick(object sender, MouseButtonEventArgs e)
        {
            if (_parent.AllowDragDrop)
            {
                //Don't de-select after drag has begin ;)
                SelectionRectangle.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (_isExpanded)
                {
                    DoCollapse();
                }
                else
                {
                    if (Expanded != null)
                        Expanded(this, EventArgs.Empty);
                    DoExpand();
                }
            }
        }
    }
}
