/*
 * Records one selected element in the designer: the canvas holding it, the stack panel containing
 * that canvas, and whether the canvas's first child is a TextLabel.
 */
using System.Windows.Controls;

namespace SourceCode.Workflow.VisualDesigners
{
    internal class DocumentSelectedItem
    {
        Canvas _selectedItem;
        StackPanel _parentContainer;
        bool _isTextLabel;

        /// <summary>
        /// The canvas must have at least one child. The type test runs once here, and if the first
        /// child is neither a TextLabel nor an Image, SelectedItem returns null.
        /// </summary>
        public DocumentSelectedItem(StackPanel parentContainer, Canvas selectedItem)
        {
            _selectedItem = selectedItem;
            _parentContainer = parentContainer;
            _isTextLabel = _selectedItem.Children[0] is TextLabel;
        }

        internal StackPanel ParentContainer
        {
            get { return _parentContainer; }
        }

        internal Canvas Item
        {
            get { return _selectedItem; }
        }

        internal object SelectedItem
        {
            get
            {
                if (_isTextLabel)
                    return _selectedItem.Children[0] as TextLabel;
                else
                    return _selectedItem.Children[0] as Image;
            }
        }
    }    
}
