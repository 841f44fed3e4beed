/*
 * Hosts a tree of category items built from XML: LoadFromXml adds one root item, whose constructor
 * builds the rest of the tree, and SelectCategory walks that tree from the first child so the
 * clicked item shows as selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents
{
    public partial class CategoryExplorerControl : UserControl
    {
        #region Public Methods

        public CategoryExplorerControl()
        {
            InitializeComponent();
        }

        #endregion

        internal void LoadFromXml(string xml)
        {
            ItemsStack.Children.Add(new CategoryExplorerItemControl(this, XElement.Parse(xml)));
        }

        internal void SelectCategory(CategoryExplorerItemControl categoryExplorerItemControl)
        {
            (ItemsStack.Children[0] as CategoryExplorerItemControl).CheckSelection(categoryExplorerItemControl);
        }
    }
}
