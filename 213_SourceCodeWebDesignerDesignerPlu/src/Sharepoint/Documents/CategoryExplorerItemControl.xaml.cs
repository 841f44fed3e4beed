/*
 * Renders one node of a category tree from an XElement and creates a child control for each child
 * element, so one constructor call builds a whole subtree. Nodes with children get an expander
 * that toggles the sub-item stack, and nodes without children are the only ones that can be
 * selected. Clicking a leaf asks the shared CategoryExplorerControl to select it, and that control
 * calls CheckSelection on the root, which visits every node so only the clicked one keeps its
 * highlight. Hovering shows the highlight on leaves, and leaving hides it unless the node is
 * selected.
 */
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents
{
    public partial class CategoryExplorerItemControl : UserControl
    {
        /// <summary>
        /// Set once in the constructor when the element has child elements; it blocks the hover
        /// highlight and selection for branch nodes.
        /// </summary>
        bool _hasSubChildren = false;
        /// <summary>
        /// Starts false to match the sub-item stack, which the constructor collapses.
        /// </summary>
        bool _isExpanded = false;
        CategoryExplorerControl _parent = null;
        bool _isSelected = false;
        #region Public Methods

        public CategoryExplorerItemControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Icon and Name must be present on every element in the tree, because Attribute returns
        /// null for a missing one and reading Value then throws. Every descendant gets the same
        /// parent, so a click anywhere in the tree reaches the same explorer.
        /// </summary>
        public CategoryExplorerItemControl(CategoryExplorerControl parent, XElement element)
        {
            _parent = parent;
            InitializeComponent();
            Icon.Content = new ServerWizardIcon(element.Attribute("Icon").Value, ServerWizardIconSizes.s16);
            DisplayText.Text = element.Attribute("Name").Value;
            SubItemsStack.Visibility = Visibility.Collapsed;
            SelectionRectangle.Visibility = Visibility.Collapsed;
            if (element.Elements().Count() > 0)
            {
                ExpanderRectangle.Visibility = Visibility.Visible;
                Expander.Content = new ExpandIcon();
                _hasSubChildren = true;

                foreach (var subitem in element.Elements())
                {
                    SubItemsStack.Children.Add(new CategoryExplorerItemControl(parent, subitem));
                }
            }
            else
            {
                ExpanderRectangle.Visibility = Visibility.Collapsed;
                Expander.Visibility = Visibility.Collapsed;
            }
        }


        void Expander_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        #endregion

        void ExpanderRectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isExpanded)
            {
                SubItemsStack.Visibility = Visibility.Collapsed;
                Expander.Content = new ExpandIcon();
            }
            else
            {
                SubItemsStack.Visibility = Visibility.Visible;
                Expander.Content = new CollapseIcon();
            }

            _isExpanded = !_isExpanded;
        }

        void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!_hasSubChildren)
            {
                SelectionRectangle.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// A selected node keeps its highlight when the pointer leaves; only unselected nodes lose
        /// it.
        /// </summary>
        void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                SelectionRectangle.Visibility = Visibility.Collapsed;
            }
        }
        bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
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


        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_hasSubChildren)
            {
                _parent.SelectCategory(this);
            }
        }

        /// <summary>
        /// Depth-first walk in which each node compares itself by reference with the passed node,
        /// sets IsSelected from that, and then recurses, so after one call from the root only the
        /// passed node stays highlighted.
        /// </summary>
        internal void CheckSelection(CategoryExplorerItemControl categoryExplorerItemControl)
        {
            if (categoryExplorerItemControl == this)
            {
                IsSelected = true;
            }
            else
            {
                IsSelected = false;
            }
            foreach (CategoryExplorerItemControl child in SubItemsStack.Children)
            {
                child.CheckSelection(categoryExplorerItemControl);
            }
        }
    }
}
