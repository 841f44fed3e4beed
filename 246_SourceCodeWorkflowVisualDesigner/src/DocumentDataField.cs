/*
 * Shows one workflow data field as a numbered, editable heading inside a document designer tree.
 * The constructor builds the heading from the field's name, description and a dotted number
 * prefix. The prefix is longer when the field belongs to an activity than when it belongs to the
 * process. It then wires sync in both directions: edits in the heading are written to the field's
 * Name and Description, and the field's PropertyChanged pushes new values back into the heading.
 * Text boxes and images added under the heading are passed to the parent designer under a key
 * built from the field's Guid. Dispose unhooks these handlers and drops the references.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.VisualDesigners
{
    public sealed class DocumentDataField : DocumentDesignerTreeViewItem, IDisposable
    {
        private SourceCode.Workflow.Authoring.DataField _dataField;
        private DocumentDesigner _parentDesigner;
        private DocumentActivity _parentActivity;
        /// <summary>
        /// One-based position of the field in its parent's DataFields list; the third field gives
        /// 3, and a field not found there gives 0 because IndexOf returns -1.
        /// </summary>
        private int _numberIndex;
        private bool _isDisposed = false;

        public DocumentDataField(DocumentDesigner parentDesigner, DocumentActivity parentActivity, SourceCode.Workflow.Authoring.DataField dataField)
        {
            _dataField = dataField;
            _parentActivity = parentActivity;
            _parentDesigner = parentDesigner;

            // A non-null activity means the field's Parent must be an Activity; otherwise the
            // as-cast yields null and the IndexOf call throws.
            if (parentActivity != null)
            {

                _numberIndex = (_dataField.Parent as SourceCode.Workflow.Authoring.Activity).DataFields.IndexOf(_dataField) + 1;

                // Prefix joins four indexes; with ActivitiesNumberIndex 3, activity 2,
                // DataFieldsNumberindex 1 and field 4 it reads "3.2.1.4. ".
                DocumentDesignerHeadingStackPanel dds = new DocumentDesignerHeadingStackPanel(parentDesigner.View,
                    _dataField.Name,
                    _dataField.Description,
                    _parentDesigner.ActivitiesNumberIndex + "." + _parentActivity.NumberIndex + "." + _parentActivity.DataFieldsNumberindex + "." + _numberIndex + ". ",
                    50,
                    null,
                    12,
                    false, true);
                this.Header = dds;
                dds.HeadingChanged += new System.EventHandler(_name_TextChanged);
                dds.DescriptionChanged += new System.EventHandler(_description_TextChanged);
                dds.TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_DataFieldObjectAdded);
                dds.ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_DataFieldObjectAdded);
                // The "B" format writes the Guid in braces, giving "ROOT,{...}"; the same key is
                // used when forwarding added objects, so restored and new objects share one owner
                // key.
                _parentDesigner.PopulateAdditionalObjects("ROOT," + _dataField.Guid.ToString("B"), dds);
            }
            else
            {
                // Process-level fields use a two-part prefix; with DataFieldsNumberIndex 2 and
                // field 5 it reads "2.5. ".
                _numberIndex = (_dataField.Parent as SourceCode.Workflow.Authoring.Process).DataFields.IndexOf(_dataField) + 1;

                DocumentDesignerHeadingStackPanel dds = new DocumentDesignerHeadingStackPanel(parentDesigner.View,
                    _dataField.Name,
                    _dataField.Description,
                    _parentDesigner.DataFieldsNumberIndex + "." + _numberIndex + ". ",
                    50,
                    null,
                    14,
                    false, true);
                this.Header = dds;
                dds.HeadingChanged += new System.EventHandler(_name_TextChanged);
                dds.DescriptionChanged += new System.EventHandler(_description_TextChanged);
                dds.TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_DataFieldObjectAdded);
                dds.ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_DataFieldObjectAdded);
                _parentDesigner.PopulateAdditionalObjects("ROOT," + _dataField.Guid.ToString("B"), dds);
            }
            // Subscribed after Header is set, because the handler casts Header to the heading
            // panel.
            _dataField.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(_dataField_PropertyChanged);

            this.MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(DocumentEvent_MyMouseDoubleClicked);
        }

        private void DocumentDesigner_DataFieldObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            _parentDesigner.ProcessObjectAdded("ROOT," + _dataField.Guid.ToString("B"), e);
        }

        internal SourceCode.Workflow.Authoring.DataField DataField
        {
            get { return _dataField; }
        }

        void DocumentEvent_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks over the heading start editing; Handled is set only in that case.
            if ((Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
            {
                (Header as DocumentDesignerHeadingStackPanel).StartEditing();
                e.Handled = true;
            }
        }

        void _description_TextChanged(object sender, EventArgs e)
        {
            _dataField.Description = (sender as TextLabel).Text;
        }

        void _name_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // The Name setter may throw when it rejects the value; the error is shown and the
                // label reverts to its previous text, so label and field stay in step.
                _dataField.Name = (sender as TextLabel).Text;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex, false);
                (sender as TextLabel).Text = (sender as TextLabel).PreviousTextValue;
            }
        }

        /// <summary>
        /// Also runs after this item's own writes to Name or Description, and each time heights and
        /// widths are recomputed for the new text.
        /// </summary>
        void _dataField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Name":
                    (Header as DocumentDesignerHeadingStackPanel).Heading = (string)e.NewValue;
                    (Header as DocumentDesignerHeadingStackPanel).UpdateHeights();
                    (Header as DocumentDesignerHeadingStackPanel).UpdateWidths();
                    break;
                case "Description":
                    (Header as DocumentDesignerHeadingStackPanel).Description = (string)e.NewValue;
                    (Header as DocumentDesignerHeadingStackPanel).UpdateHeights();
                    (Header as DocumentDesignerHeadingStackPanel).UpdateWidths();
                    break;
            }
        }

        internal int NumberIndex
        {
            get { return _numberIndex; }
        }

        ~DocumentDataField()
        {
            // Dispose(false) does nothing here because all cleanup sits under the disposing
            // branch.
            Dispose(false);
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

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Header != null)
                {
                    DocumentDesignerHeadingStackPanel dds = Header as DocumentDesignerHeadingStackPanel;
                    // Removing with a new delegate works because delegates compare equal when
                    // target and method match.
                    dds.HeadingChanged -= new System.EventHandler(_name_TextChanged);
                    dds.DescriptionChanged -= new System.EventHandler(_description_TextChanged);
                    dds.TextboxAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_DataFieldObjectAdded);
                    dds.ImageAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_DataFieldObjectAdded);
                    dds.Dispose();
                }

                if (_dataField != null)
                {
                    _dataField.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(_dataField_PropertyChanged);
                }

                this.MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(DocumentEvent_MyMouseDoubleClicked);

                _parentDesigner = null;
                _dataField = null;
                this.Header = null;
                this._parentActivity = null;
            }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion

        internal override System.Collections.Generic.List<System.Windows.Documents.Paragraph> GetAllParagraphs(int indentIndex)
        {
            var paragraphs = base.GetAllParagraphs(indentIndex);

            // A checked heading adds a line-break paragraph after the base paragraphs.
            if ((Header as DocumentDesignerHeadingStackPanel).Checked)
            {
                paragraphs.Add(DocumentDesigner.GetLineBreakParagraph());
            }

            return paragraphs;
        }
    }
}
