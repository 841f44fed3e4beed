/*
 * Builds the tree section that lists data fields, either for one activity or, when no activity is
 * given, for the whole process, and turns it into document paragraphs. The constructor creates a
 * numbered, editable header, hooks its events, loads the extra text boxes and images stored under
 * a key, then adds one DocumentDataField child per field. Header edits are written back into the
 * designer's view, and newly added objects go to the designer under the same key. GetAllParagraphs
 * emits the header, plus the children when the header is checked. Dispose undoes the hookups.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using System.Collections.Generic;

namespace SourceCode.Workflow.VisualDesigners
{
   
    /// <summary>
    /// Area containing a number of data fields defined for an activity
    /// </summary>
    internal class DocumentDataFieldsArea : DocumentDesignerTreeViewItem, IDisposable
    {
        /// <summary>
        /// Owning designer: it supplies the view, the numbering counters and the object store. Set
        /// to null on dispose.
        /// </summary>
        private DocumentDesigner _parentDesigner;
        /// <summary>
        /// Null selects process-level mode. Every handler branches on it to choose between
        /// per-activity layout data and view-wide settings, and between the two object keys.
        /// </summary>
        private DocumentActivity _parentActivity;
        /// <summary>
        /// Set by both Dispose and the finalizer. Once true, a further Dispose call returns at
        /// once.
        /// </summary>
        private bool _isDisposed;
        public DocumentDataFieldsArea(DocumentDesigner parentDesigner, DocumentActivity parentActivity, int numberIndex)
        {
            _parentDesigner = parentDesigner;
            _parentActivity = parentActivity;

            if (_parentActivity != null)
            {
                // Heading and description come from this activity's own layout data, so each
                // activity keeps separate texts for its data fields area.
                DocumentViewActivityLayoutData documentViewActivityLayoutData = _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity);
                // The number prefix joins three counters. For example, ActivitiesNumberIndex 3,
                // numberIndex 2 and DataFieldsNumberindex 1 give "3.2.1. ", with a trailing space
                // before the heading text.
                Header = DocumentDesigner.CreateHeader(_parentDesigner.View, documentViewActivityLayoutData.DataFieldsAreaHeading, documentViewActivityLayoutData.DataFieldsAreaDescription, _parentDesigner.ActivitiesNumberIndex.ToString() + "." + numberIndex.ToString() + "." + _parentActivity.DataFieldsNumberindex.ToString() + ". ", 50, 14, true);
            }
            else
            {
                // The process-level header uses the view-wide heading and description and a single
                // counter, so DataFieldsNumberIndex 4 gives "4. ". It also passes different
                // numeric arguments than the activity case.
                Header = DocumentDesigner.CreateHeader(parentDesigner.View, parentDesigner.View.DataFieldsAreaHeading, parentDesigner.View.DataFieldsAreaDescription, parentDesigner.DataFieldsNumberIndex.ToString() + ". ", 30, 16, true);
            }

            (Header as DocumentDesignerHeadingStackPanel).HeadingChanged += new EventHandler(HeadingChanged);
            (Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += new EventHandler(DescriptionChanged);
            (Header as DocumentDesignerHeadingStackPanel).TextboxAdded += DocumentDesigner_TextboxAdded;
            (Header as DocumentDesignerHeadingStackPanel).ImageAdded += DocumentDesigner_ImageAdded;

            if (_parentActivity != null)
            {
                // The key is "ROOT,DATAFIELDS_" plus the activity GUID in "B" format (braced and
                // hyphenated), so each activity's objects are stored apart. It must match the key
                // used by the two ObjectAdded handlers, or saved and reloaded objects would not
                // line up.
                _parentDesigner.PopulateAdditionalObjects("ROOT,DATAFIELDS_" + _parentActivity.Activity.Guid.ToString("B"), (Header as DocumentDesignerHeadingStackPanel));
            }
            else
            {
                _parentDesigner.PopulateAdditionalObjects("ROOT,DATAFIELDS", (Header as DocumentDesignerHeadingStackPanel));
            }

            // Double-clicks on this item may start header editing; see the handler.
            MyMouseDoubleClicked += _dataFieldsArea_MyMouseDoubleClicked;

            if (_parentActivity != null)
            {
                foreach (DataField dataField in parentActivity.Activity.DataFields)
                {
                    AddDataField(dataField);
                }
            }
            else
            {
                // The view must be a WorkflowView here: the as-cast yields null otherwise, and
                // reading Process would throw.
                foreach (DataField dataField in (parentDesigner.View as WorkflowView).Process.DataFields)
                {
                    AddDataField(dataField);
                }
            }
        }

        /// <summary>
        /// This handler and the text box handler are identical. Both forward to ProcessObjectAdded
        /// with the same key the constructor loaded from.
        /// </summary>
        void DocumentDesigner_ImageAdded(object sender, ObjectAddedEventArgs e)
        {
            if (_parentActivity != null)
            {
                _parentDesigner.ProcessObjectAdded("ROOT,DATAFIELDS_" + _parentActivity.Activity.Guid.ToString("B"), e);
            }
            else
            {
                _parentDesigner.ProcessObjectAdded("ROOT,DATAFIELDS", e);
            }
        }

        void DocumentDesigner_TextboxAdded(object sender, ObjectAddedEventArgs e)
        {
            if (_parentActivity != null)
            {
                _parentDesigner.ProcessObjectAdded("ROOT,DATAFIELDS_" + _parentActivity.Activity.Guid.ToString("B"), e);
            }
            else
            {
                _parentDesigner.ProcessObjectAdded("ROOT,DATAFIELDS", e);
            }
        }

        void DescriptionChanged(object sender, EventArgs e)
        {
            if (_parentActivity != null)
            {
                // The edited text is written back to the layout data, so it survives a rebuild of
                // this area. The sender is expected to be a TextLabel.
                _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity).DataFieldsAreaDescription = (sender as TextLabel).Text;
            }
            else
            {
                _parentDesigner.View.DataFieldsAreaDescription = (sender as TextLabel).Text;
            }
        }

        void HeadingChanged(object sender, EventArgs e)
        {
            if (_parentActivity != null)
            {
                _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity).DataFieldsAreaHeading = (sender as TextLabel).Text;
            }
            else
            {
                _parentDesigner.View.DataFieldsAreaHeading = (sender as TextLabel).Text;
            }
        }

        /// <summary>
        /// Creates one child per call with no duplicate check, so passing the same field twice
        /// shows it twice.
        /// </summary>
        internal void AddDataField(DataField dataField)
        {
            DocumentDataField documentDataField = new DocumentDataField(_parentDesigner, _parentActivity, dataField);
            Items.Add(documentDataField);
        }

        void _dataFieldsArea_MyMouseDoubleClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a double-click over the header starts editing. Marking it handled stops further
            // processing of that click, while clicks elsewhere in the area pass through untouched.
            if ((Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
            {
                (Header as DocumentDesignerHeadingStackPanel).StartEditing();
                e.Handled = true;
            }
        }

        internal override List<System.Windows.Documents.Paragraph> GetAllParagraphs(int indentIndex)
        {
            // The base paragraphs come first. When the header is unchecked, nothing else is added.
            List<System.Windows.Documents.Paragraph> currentParagraphs = base.GetAllParagraphs(indentIndex);

            if ((Header as DocumentDesignerHeadingStackPanel).Checked)
            {
                // A line break separates the header from the children. Children are indented two
                // levels deeper (indentIndex 1 becomes 3), and only DocumentDataField items
                // contribute.
                currentParagraphs.Add(DocumentDesigner.GetLineBreakParagraph());
                foreach (object childObject in this.Items)
                {
                    if (childObject is DocumentDataField)
                    {
                        List<System.Windows.Documents.Paragraph> childParagraphs = (childObject as DocumentDataField).GetAllParagraphs(indentIndex + 2);
                        foreach (System.Windows.Documents.Paragraph paragraph in childParagraphs)
                        {
                            currentParagraphs.Add(paragraph);
                        }
                    }
                }
            }
            return currentParagraphs;
        }

        #region IDisposable Members

        ~DocumentDataFieldsArea()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            // Makes repeated Dispose calls a no-op.
            if (_isDisposed == true)
            {
                return;
            }
            this.Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit Dispose path releases managed objects. The finalizer passes false
            // and touches none of them.
            if (disposing)
            {
                if (Header != null)
                {
                    DocumentDesignerHeadingStackPanel DocumentDesignerHeadingStackPanelHeader = Header as DocumentDesignerHeadingStackPanel;
                    // The handlers are unhooked before the header is disposed, so the header holds
                    // no delegates pointing back at this area.
                    DocumentDesignerHeadingStackPanelHeader.HeadingChanged -= HeadingChanged;
                    DocumentDesignerHeadingStackPanelHeader.DescriptionChanged -= DescriptionChanged;
                    DocumentDesignerHeadingStackPanelHeader.TextboxAdded -= DocumentDesigner_TextboxAdded;
                    DocumentDesignerHeadingStackPanelHeader.ImageAdded -= DocumentDesigner_ImageAdded;
                    DocumentDesignerHeadingStackPanelHeader.Dispose();
                }
                // Children are disposed before Items is cleared; clearing first would lose the
                // references needed to dispose them.
                foreach (object item in this.Items)
                {
                    if (item is IDisposable)
                    {
                        (item as IDisposable).Dispose();
                    }
                }
                this.Items.Clear();
                MyMouseDoubleClicked -= _dataFieldsArea_MyMouseDoubleClicked;
                // Dropping the references lets the designer and activity be collected even if this
                // item is still referenced.
                _parentDesigner = null;
                _parentActivity = null;
            }
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        #endregion
    }
}
