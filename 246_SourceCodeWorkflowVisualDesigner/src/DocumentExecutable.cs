/*
 * A tree item for one execution layer in the document designer, keeping the layer and its editable
 * header in step both ways. Header edits to the name and description write to the layer, and the
 * layer's PropertyChanged updates the header text and resizes it. Objects added in the header go
 * to the parent designer under the key "ROOT," plus the layer's GUID, the same key used to
 * repopulate them at construction. Dispose unhooks every handler wired in the constructor and
 * disposes the header.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using SourceCode.Workflow.Authoring;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using SourceCode.Framework.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.VisualDesigners
{
    public class DocumentExecutable:DocumentDesignerTreeViewItem, IDisposable
    {
        ExecutionLayer _executionLayer;
        DocumentDesigner _parentDesigner;
        bool _isDisposed;

        public DocumentExecutable(DocumentDesigner parentDesigner, ExecutionLayer layer)
        {
            _executionLayer = layer;
            _parentDesigner = parentDesigner;
            DocumentDesignerHeadingStackPanel header = new DocumentDesignerHeadingStackPanel(_parentDesigner.View,_executionLayer.Name, _executionLayer.Description, "", 40, GetIcon(), 12, false, true);
            Header = header;
            header.HeadingChanged += _name_TextChanged;
            header.DescriptionChanged += _description_TextChanged;
            header.TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_ExecutableObjectAdded);
            header.ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_ExecutableObjectAdded);
            // Format "B" writes the GUID inside braces; ProcessObjectAdded in
            // DocumentDesigner_ExecutableObjectAdded builds the same key, so both must stay
            // identical for added objects to be found again.
            _parentDesigner.PopulateAdditionalObjects("ROOT," + layer.Guid.ToString("B"), header);
            _executionLayer.PropertyChanged += _wizardDefinition_PropertyChanged;

            MyMouseDoubleClicked += DocumentActivity_MyMouseDoubleClicked;
        }

        void DocumentDesigner_ExecutableObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            _parentDesigner.ProcessObjectAdded("ROOT," + _executionLayer.Guid.ToString("B"),e);
        }

        Grid GetIcon()
        {
            Grid grid = new Grid();
            FrameworkElement outerImage = KPREditorsContainer.GetXAMLObject(DocumentDesignerResources.ExecutionLayerImage);
            // The layout transform scales the XAML image to 16×16 whatever its own size; a 32×32
            // image gets scale factors of 0.5 and 0.5.
            outerImage.LayoutTransform = new ScaleTransform(16 / outerImage.Width, 16 / outerImage.Height);
            grid.Children.Add(outerImage);

            grid.Width = 16;
            grid.Height = 16;
            return grid;
        }

        internal ExecutionLayer ExecutionLayer
        {
            get
            {
                return _executionLayer;
            }
        }

        void _description_TextChanged(object sender, EventArgs e)
        {
            _executionLayer.Description = (sender as TextLabel).Text;
        }

        /// <summary>
        /// Setting the layer's Name may throw; the error is displayed and the label reverts to its
        /// previous text, so header and layer keep the same name.
        /// </summary>
        void _name_TextChanged(object sender, EventArgs e)
        {
            try
            {
                _executionLayer.Name = (sender as TextLabel).Text;
            }
            catch (Exception exception)
            {
                Utilities.DisplayError(exception, false);
                (sender as TextLabel).Text = (sender as TextLabel).PreviousTextValue;
            }
        }

        /// <summary>
        /// Double-clicking the header starts in-place editing and marks the event handled; clicks
        /// elsewhere on the item are left unhandled.
        /// </summary>
        void DocumentActivity_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            if ((Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
            {
                (Header as DocumentDesignerHeadingStackPanel).StartEditing();
                e.Handled = true;
            }
        }
        #region IDisposable Members

        /// <summary>
        /// Pushes layer changes back to the header. Only Name and Description are handled, and each
        /// recalculates the header's heights and widths because the text length may have changed.
        /// </summary>
        void _wizardDefinition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case "Name":
                    (Header as DocumentDesignerHeadingStackPanel).Heading = e.NewValue as string;
                    (Header as DocumentDesignerHeadingStackPanel).UpdateHeights();
                    (Header as DocumentDesignerHeadingStackPanel).UpdateWidths();
                    break;
                case "Description":
                    (Header as DocumentDesignerHeadingStackPanel).Description = e.NewValue as string;
                    (Header as DocumentDesignerHeadingStackPanel).UpdateHeights();
                    (Header as DocumentDesignerHeadingStackPanel).UpdateWidths();
                    break;
            }
        }

        /// <summary>
        /// Dispose(false) releases nothing, so the finalizer only marks the object as disposed.
        /// </summary>
        ~DocumentExecutable()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Repeated calls return immediately; the first call suppresses the finalizer after
        /// releasing everything.
        /// </summary>
        public void Dispose()
        {
            if (this._isDisposed)
                return;
            Dispose(true);
            System.GC.SuppressFinalize(this);
            this._isDisposed = true;
        }

        /// <summary>
        /// Detaching with new delegate instances works because delegates compare equal by target
        /// and method. References to the designer and layer are cleared last, so the ExecutionLayer
        /// property returns null after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.Header != null)
                {
                    (this.Header as DocumentDesignerHeadingStackPanel).HeadingChanged -= _name_TextChanged;
                    (this.Header as DocumentDesignerHeadingStackPanel).DescriptionChanged -= _description_TextChanged;
                    (this.Header as DocumentDesignerHeadingStackPanel).TextboxAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_ExecutableObjectAdded);
                    (this.Header as DocumentDesignerHeadingStackPanel).ImageAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_ExecutableObjectAdded);
                    (this.Header as DocumentDesignerHeadingStackPanel).Dispose();
                }
                if (_executionLayer != null)
                    _executionLayer.PropertyChanged -= _wizardDefinition_PropertyChanged;
                MyMouseDoubleClicked -= DocumentActivity_MyMouseDoubleClicked;
                _parentDesigner = null;
                _executionLayer = null;
            }
        }

        public bool IsDisposed
        {
            get
            {
                return this._isDisposed;
            }
        }
        #endregion
        /// <summary>
        /// A transparent brush, unlike no background at all, makes the empty 64×64 grid respond to
        /// hit testing.
        /// </summary>
        internal Grid GetBlankIcon()
        {
            Grid grid = new Grid();
            grid.Background = new SolidColorBrush(Colors.Transparent);
            grid.Width = 64;
            grid.Height = 64;
            return grid;
        }

        /// <summary>
        /// Adds a line-break paragraph after this item's own paragraphs when the header is checked.
        /// </summary>
        internal override List<Paragraph> GetAllParagraphs(int indentIndex)
        {
            List<Paragraph> paragraphs = base.GetAllParagraphs(indentIndex);
            if ((Header as DocumentDesignerHeadingStackPanel).Checked)
                paragraphs.Add(DocumentDesigner.GetLineBreakParagraph());
            return paragraphs;
        }
    }
}
