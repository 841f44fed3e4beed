/*
 * Builds the designer's tree item for a single XML field, which belongs either to an activity or
 * to the process. The constructor finds the field's one-based position among its parent's
 * XmlFields and builds a numbered heading panel. Heading edits are written to the field's Name and
 * Description, and the field's PropertyChanged pushes model changes back into the heading.
 * Textboxes and images added to the heading go to the parent designer under a key built from the
 * field's Guid. Dispose unhooks these handlers and drops the references, and GetAllParagraphs adds
 * a line break when the heading is checked.
 */
using System;
using System.Windows;
using SourceCode.Workflow.Authoring;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SourceCode.Framework;
using System.Collections.Generic;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.VisualDesigners
{
    public sealed class DocumentXMLField : DocumentDesignerTreeViewItem, IDisposable
    {
        private XmlField _xmlField;
        private DocumentDesigner _parentDesigner;
        private DocumentActivity _parentActivity;
        private DocumentDesignerTreeViewItem _actionsArea;
        /// <summary>
        /// One-based position of this field in its parent's XmlFields. It is used in the heading
        /// number and exposed through NumberIndex.
        /// </summary>
        private int _numberIndex;
        private bool _isDisposed;

        public DocumentXMLField(DocumentDesigner parentDesigner, DocumentActivity parentActivity, XmlField xmlField)
        {
            _xmlField = xmlField;
            _parentActivity = parentActivity;
            _parentDesigner = parentDesigner;
            // Whether an activity was passed decides the parent type: with an activity, the
            // field's Parent is read as an Activity, otherwise as a Process. IndexOf is
            // zero-based, so the third field gets 3.
            if (parentActivity != null)
                _numberIndex = (_xmlField.Parent as Activity).XmlFields.IndexOf(_xmlField) + 1;
            else
                _numberIndex = (_xmlField.Parent as Process).XmlFields.IndexOf(_xmlField) + 1;

            DocumentDesignerHeadingStackPanel headingStackPanel;
            
            // Activity fields get a four-level number. For example, activities index 4, activity
            // 2, XML fields section 3 and field 1 give "4.2.3.1. ". Process-level fields get two
            // levels, such as "5.1. ".
            if (_parentActivity != null)
                headingStackPanel = new DocumentDesignerHeadingStackPanel(parentDesigner.View, _xmlField.Name, _xmlField.Description, _parentDesigner.ActivitiesNumberIndex.ToString() + "." + _parentActivity.NumberIndex + "." + _parentActivity.XMLFieldsNumberindex + "." + _numberIndex + ". ", 50, null, 12, false, true);
            else
                headingStackPanel = new DocumentDesignerHeadingStackPanel(parentDesigner.View, _xmlField.Name, _xmlField.Description, _parentDesigner.XMLFieldsNumberIndex.ToString() + "." + _numberIndex + ". ", 50, null, 14, false, true);
            // The heading panel becomes the Header, which later code reads back through casts to
            // DocumentDesignerHeadingStackPanel.
            Header = headingStackPanel;
            headingStackPanel.HeadingChanged += new EventHandler(_name_TextChanged);
            headingStackPanel.DescriptionChanged += new EventHandler(_description_TextChanged);
            headingStackPanel.TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_DataFieldObjectAdded);
            headingStackPanel.ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_DataFieldObjectAdded);
            // The key is "ROOT," plus the Guid in braced "B" format.
            // DocumentDesigner_DataFieldObjectAdded uses the same key, so objects restored here
            // and objects added later belong to the same entry.
            _parentDesigner.PopulateAdditionalObjects("ROOT," + _xmlField.Guid.ToString("B"), headingStackPanel);

            // Keeps the heading in step when the field is renamed or re-described outside this
            // item.
            _xmlField.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(_dataField_PropertyChanged);

            MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(DocumentEvent_MyMouseDoubleClicked);
        }

        /// <summary>
        /// Both TextboxAdded and ImageAdded are routed here, so both kinds of object are stored
        /// under this field's key.
        /// </summary>
        private void DocumentDesigner_DataFieldObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            _parentDesigner.ProcessObjectAdded("ROOT," + _xmlField.Guid.ToString("B"), e);
        }

        internal XmlField XMLField
        {
            get { return _xmlField; }
        }


        /// <summary>
        /// Editing starts only when the pointer is over the heading itself. The event is then
        /// marked handled.
        /// </summary>
        private void DocumentEvent_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {

            if ((Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
            {
                (Header as DocumentDesignerHeadingStackPanel).StartEditing();
                e.Handled = true;
            }
        }

        private void _description_TextChanged(object sender, EventArgs e)
        {
            _xmlField.Description = (sender as TextLabel).Text;
        }

        /// <summary>
        /// If the Name setter throws, the error is shown and the label is reverted to its
        /// PreviousTextValue, so the view and the model stay equal.
        /// </summary>
        private void _name_TextChanged(object sender, EventArgs e)
        {
            try
            {
                _xmlField.Name = (sender as TextLabel).Text;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex, false);
                (sender as TextLabel).Text = (sender as TextLabel).PreviousTextValue;
            }
        }

        /// <summary>
        /// Only Name and Description changes are applied. After either text changes, the heading's
        /// heights and widths are recomputed.
        /// </summary>
        private void _dataField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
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

        internal int NumberIndex
        {
            get { return _numberIndex; }
        }


        ~DocumentXMLField()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// A second call returns early. SuppressFinalize stops the finalizer from running after an
        /// explicit dispose.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Managed cleanup happens only when disposing is true. Removing a handler through a new
        /// delegate works because delegates compare equal by target and method.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Header != null)
                {
                    DocumentDesignerHeadingStackPanel ddhsp = Header as DocumentDesignerHeadingStackPanel;
                    ddhsp.HeadingChanged -= new EventHandler(_name_TextChanged);
                    ddhsp.DescriptionChanged -= new EventHandler(_description_TextChanged);
                    ddhsp.TextboxAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_DataFieldObjectAdded);
                    ddhsp.ImageAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_DataFieldObjectAdded);
                    ddhsp.Dispose();
                }
                if (_xmlField != null)
                {
                    _xmlField.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(_dataField_PropertyChanged);
                }
                MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(DocumentEvent_MyMouseDoubleClicked);

                _actionsArea = null;

                _parentActivity = null;
                _parentDesigner = null;
                _xmlField = null;
                _parentActivity = null;
            }
        }
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        /// <summary>
        /// Appends one line-break paragraph after the base paragraphs, only when the heading is
        /// checked.
        /// </summary>
        internal override List<Paragraph> GetAllParagraphs(int indentIndex)
        {
            List<Paragraph> paragraphs = base.GetAllParagraphs(indentIndex);

            if ((Header as DocumentDesignerHeadingStackPanel).Checked)
            {
                paragraphs.Add(DocumentDesigner.GetLineBreakParagraph());
            }

            return paragraphs;
        }
    }
}
