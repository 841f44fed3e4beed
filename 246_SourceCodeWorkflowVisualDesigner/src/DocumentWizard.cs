/*
 * Shows a wizard definition as an editable heading with a 16-unit icon inside a document designer
 * tree. The heading text comes from the wizard's registered item, or a placeholder when none is
 * registered, and the icon is built from whichever image form the definition carries. Heading
 * edits are written to the registered item only when it exists. The definition's PropertyChanged
 * updates the heading. Text boxes and images added under the heading are passed to the parent
 * designer under a key built from the definition's Guid. Dispose unhooks the handlers and drops
 * the references.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;

using System.Windows.Media.Imaging;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Configuration;

namespace SourceCode.Workflow.VisualDesigners
{
    public class DocumentWizard : DocumentDesignerTreeViewItem, IDisposable
    {
        private WizardDefinition _wizardDefinition;
        private DocumentDesigner _parentDesigner;
        private bool _isDisposed = false;
        public DocumentWizard(DocumentDesigner parentDesigner, WizardDefinition wizardDefinition)
        {
            _wizardDefinition = wizardDefinition;
            _parentDesigner = parentDesigner;

            // Without a registered item both heading and description show the placeholder, and the
            // text-change handlers then write nothing back.
            var name = _wizardDefinition.RegisteredItem == null ? "<Wizard not registered>" : _wizardDefinition.RegisteredItem.Text;
            var description = _wizardDefinition.RegisteredItem == null ? "<Wizard not registered>" : _wizardDefinition.RegisteredItem.Description;

            // The empty prefix means wizard headings carry no dotted number, unlike data fields.
            DocumentDesignerHeadingStackPanel dds = new DocumentDesignerHeadingStackPanel(parentDesigner.View, name, description, "", 40, GetIcon(), 12, false, true);

            this.Header = dds;
            dds.HeadingChanged += new System.EventHandler(_name_TextChanged);
            dds.DescriptionChanged += new System.EventHandler(_description_TextChanged);
            dds.TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_DataFieldObjectAdded);
            dds.ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_DataFieldObjectAdded);
            // The "B" format writes the Guid in braces, giving "ROOT,{...}"; the same key is used
            // when forwarding added objects.
            _parentDesigner.PopulateAdditionalObjects("ROOT," + _wizardDefinition.Guid.ToString("B"), dds);
            _wizardDefinition.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(_wizardDefinition_PropertyChanged);

            this.MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(DocumentActivity_MyMouseDoubleClicked);
        }

        private void DocumentDesigner_DataFieldObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            _parentDesigner.ProcessObjectAdded("ROOT," + _wizardDefinition.Guid.ToString("B"), e);
        }

        /// <summary>
        /// Builds a grid holding the image and then forces it to 16x16 with a transparent
        /// background. An image type outside the listed cases leaves grid null, and setting
        /// Background then throws.
        /// </summary>
        private Grid GetIcon()
        {
            Grid grid = null;

            var type = _wizardDefinition.Image.Type;
            switch (type)
            {
                case K2ImageType.None:
                    // The blank grid is 64x64 but is shrunk to 16x16 below.
                    grid = GetBlankIcon();
                    break;
                case K2ImageType.Icon:
                    grid = new Grid();
                    System.Windows.Controls.Image bitmap = new System.Windows.Controls.Image();
                    bitmap.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapSourceFromBitmap(_wizardDefinition.Image.Icon);
                    grid.Children.Add(bitmap);
                    break;
                case K2ImageType.Xaml:
                case K2ImageType.XamlBytes:
                    grid = new Grid();

                    // Both XAML forms are read from XamlBytes.
                    FrameworkElement element = KPREditorsContainer.GetXAMLObject(_wizardDefinition.Image.XamlBytes);

                    // Scales the XAML element to 16 device-independent units whatever its own
                    // size. For example, a 32x48 element is scaled by 0.5 and 1/3. An element with
                    // no explicit Width or Height counts as 16.
                    double xamlWidth = double.IsNaN(element.Width) ? 16d : element.Width;
                    double xamlHeight = double.IsNaN(element.Height) ? 16d : element.Height;
                    element.LayoutTransform = new ScaleTransform(16d / xamlWidth, 16d / xamlHeight);
                    grid.Children.Add(element);
                    break;
                case K2ImageType.Png:
                    // OnLoad reads the whole stream while decoding, so the bitmap does not depend
                    // on the stream afterwards; only the first frame is shown.
                    BitmapSource bitmapSource = new PngBitmapDecoder(_wizardDefinition.Image.PngStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                    grid = new Grid();
                    System.Windows.Controls.Image bmp = new System.Windows.Controls.Image();
                    bmp.Source = bitmapSource;
                    grid.Children.Add(bmp);
                    break;
            }

            // Applied after the switch, so every image type ends up the same size.
            grid.Background = Brushes.Transparent;
            grid.Width = 16;
            grid.Height = 16;

            return grid;
        }

        internal WizardDefinition WizardDefinition
        {
            get { return _wizardDefinition; }
        }
        void _description_TextChanged(object sender, EventArgs e)
        {
            // Edits are dropped when the wizard is unregistered, so the heading may then show text
            // the model does not hold.
            if (_wizardDefinition.RegisteredItem != null)
            {
                _wizardDefinition.RegisteredItem.Description = (sender as TextLabel).Text;
            }
        }

        void _name_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // The setter may throw when it rejects the text; the error is shown and the label
                // reverts to its previous text.
                if (_wizardDefinition.RegisteredItem != null)
                {
                    _wizardDefinition.RegisteredItem.Text = (sender as TextLabel).Text;
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex, false);
                (sender as TextLabel).Text = (sender as TextLabel).PreviousTextValue;
            }
        }

        void DocumentActivity_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks over the heading start editing; Handled is set only in that case.
            if ((this.Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
            {
                (this.Header as DocumentDesignerHeadingStackPanel).StartEditing();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reacts to "Name" and "Description" raised by the definition itself; other property names
        /// are ignored.
        /// </summary>
        void _wizardDefinition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Name":
                    (this.Header as DocumentDesignerHeadingStackPanel).Heading = (string)e.NewValue;
                    (this.Header as DocumentDesignerHeadingStackPanel).UpdateHeights();
                    (this.Header as DocumentDesignerHeadingStackPanel).UpdateWidths();
                    break;
                case "Description":
                    (this.Header as DocumentDesignerHeadingStackPanel).Description = (string)e.NewValue;
                    (this.Header as DocumentDesignerHeadingStackPanel).UpdateHeights();
                    (this.Header as DocumentDesignerHeadingStackPanel).UpdateWidths();
                    break;
            }
        }

        ~DocumentWizard()
        {
            Dispose(false);
            // Dispose(false) does nothing here because all cleanup sits under the disposing
            // branch.
            _isDisposed = true;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Makes repeated Dispose calls no-ops.
            if (_isDisposed) return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Virtual so subclasses can add cleanup; assumes Header still holds the panel set in the
        /// constructor, because dds is used without a null check.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DocumentDesignerHeadingStackPanel dds = this.Header as DocumentDesignerHeadingStackPanel;
                // Removing with a new delegate works because delegates compare equal when target
                // and method match.
                dds.HeadingChanged -= new System.EventHandler(_name_TextChanged);
                dds.DescriptionChanged -= new System.EventHandler(_description_TextChanged);
                dds.TextboxAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_DataFieldObjectAdded);
                dds.ImageAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_DataFieldObjectAdded);
                dds.Dispose();

                if (_wizardDefinition != null)
                {
                    _wizardDefinition.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(_wizardDefinition_PropertyChanged);
                }

                this.MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(DocumentActivity_MyMouseDoubleClicked);

                _parentDesigner = null;
                _wizardDefinition = null;
            }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion

        /// <summary>
        /// A transparent 64x64 placeholder for wizards whose image type is None.
        /// </summary>
        internal Grid GetBlankIcon()
        {
            Grid icon = new Grid
            {
                Background = new SolidColorBrush(Colors.Transparent),
                Width = 64,
                Height = 64
            };

            return icon;
        }

        internal override List<System.Windows.Documents.Paragraph> GetAllParagraphs(int indentIndex)
        {
            List<System.Windows.Documents.Paragraph> paragraphs = base.GetAllParagraphs(indentIndex);

            // A checked heading adds a line-break paragraph after the base paragraphs.
            if ((Header as DocumentDesignerHeadingStackPanel).Checked)
            {
                paragraphs.Add(DocumentDesigner.GetLineBreakParagraph());
            }

            return paragraphs;
        }
    }
}
