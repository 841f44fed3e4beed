/*
 * Builds a scrollable dropdown list of menu items that all share one category type. The type is
 * fixed at construction and copied into each item that AddItem creates. UpdateHeight caps the
 * scroll area to the designer's current height.
 */
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.WizardIcons;

namespace Sourcecode.WebDesigner.Designer.Ribbon
{
    public partial class RibbonDropdownMenu : UserControl
    {
        private RibbonControl.CategoryTypes _type;

        public RibbonDropdownMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Made with the parameterless constructor, the menu keeps the default category type.
        /// </summary>
        internal RibbonDropdownMenu(RibbonControl.CategoryTypes type)
        {
            _type = type;
            InitializeComponent();
        }

        internal void AddItem(RibbonControl ribbonControl, string categoryId, string heading, string description, ServerWizardIcon icon)
        {
            // Each item gets the ribbon control so a click on it can select the category.
            RibbonDropdownMenuItem item = new RibbonDropdownMenuItem(ribbonControl, categoryId, heading, description, icon, _type);
            ItemsStack.Children.Add(item);
        }

        internal void UpdateHeight(double designerHeight)
        {
            // Leaves a fixed 104-unit margin: a 600-unit designer gives a 496-unit maximum scroll
            // height.
            Scroller.MaxHeight = designerHeight - 104;
        }
    }
}
