/*
 * Provides the body of the rename dialog: a label and a text box prefilled with the reference's
 * Name rather than its DisplayName.
 */
using System.Windows.Controls;
using SourceCode.Workflow.ItemReferences.Base;

namespace SourceCode.Workflow.Plugins.ItemReferences
{
    public partial class NameEditForm : Grid
    {
        private ItemReference _itemReference;

        public NameEditForm(ItemReference itemReference)
        {
            InitializeComponent();

            lblName.Content = ItemReferenceResources.LabelText_RenameItemReference;

            _itemReference = itemReference;
            txtName.Text = _itemReference.Name;
        }

        /// <summary>
        /// Reads the text box each time it is called, so it returns whatever the user has typed.
        /// </summary>
        public string ItemReferenceName { get { return txtName.Text; } }
    }
}
