/*
 * Builds the tree section for one activity's events and turns it into document paragraphs. The
 * constructor reads that activity's layout data, creates a numbered, editable header, hooks its
 * edit and object-added events, and loads the extra objects stored under the activity's events
 * key. Header edits are written back to the layout data, and added text boxes or images go to the
 * designer under the same key. GetAllParagraphs appends DocumentEvent children when the header is
 * checked, and Dispose unhooks everything.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Area containing a list of events defined for an activity
    /// </summary>
    internal class DocumentEventsArea : DocumentDesignerTreeViewItem, IDisposable
    {
        private DocumentDesigner _parentDesigner;
        /// <summary>
        /// Must be non-null: the constructor and every handler dereference it.
        /// </summary>
        private DocumentActivity _parentActivity;
        /// <summary>
        /// Set by both Dispose and the finalizer. Once true, a further Dispose call returns at
        /// once.
        /// </summary>
        private bool _isDisposed;
        public DocumentEventsArea(DocumentDesigner parentDesigner, DocumentActivity parentActivity, int numberIndex)
        {
            _parentDesigner = parentDesigner;
            _parentActivity = parentActivity;


            // This area always uses per-activity layout data; there is no process-level mode as in
            // the data fields area.
            DocumentViewActivityLayoutData documentViewActivityLayoutData = _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity);

            // The prefix joins three counters. For example, ActivitiesNumberIndex 2, numberIndex 1
            // and EventsNumberindex 4 give "2.1.4. ".
            Header = DocumentDesigner.CreateHeader(parentDesigner.View, documentViewActivityLayoutData.EventsAreaHeading, 
                                                                        documentViewActivityLayoutData.EventsAreaDescription, 
                                                                        parentDesigner.ActivitiesNumberIndex.ToString() + "." + 
                                                                        numberIndex.ToString() + "." + parentActivity.EventsNumberindex.ToString() + ". ", 50, 14, true);
            (Header as DocumentDesignerHeadingStackPanel).HeadingChanged += new EventHandler(EventsHeadingChanged);
            (Header as DocumentDesignerHeadingStackPanel).TextboxAdded += DocumentDesigner_ObjectAdded;
            (Header as DocumentDesignerHeadingStackPanel).ImageAdded += DocumentDesigner_ObjectAdded;

            (Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += new EventHandler(EventsDescriptionChanged);
            // The key "ROOT,EVENTS_" plus the braced GUID keeps this activity's event-area objects
            // apart from other areas and activities. It must equal the key in
            // DocumentDesigner_ObjectAdded.
            _parentDesigner.PopulateAdditionalObjects("ROOT,EVENTS_" + _parentActivity.Activity.Guid.ToString("B"), (Header as DocumentDesignerHeadingStackPanel)); 

            MyMouseDoubleClicked += _eventsArea_MyMouseDoubleClicked;
        }

        /// <summary>
        /// One handler serves both TextboxAdded and ImageAdded, since both store the new object
        /// under the same key.
        /// </summary>
        void DocumentDesigner_ObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            _parentDesigner.ProcessObjectAdded("ROOT,EVENTS_" + _parentActivity.Activity.Guid.ToString("B"), e);
        }

        void EventsDescriptionChanged(object sender, EventArgs e)
        {
            // Persists the edited description into the activity's layout data. The sender is
            // expected to be a TextLabel.
            _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity).EventsAreaDescription = (sender as TextLabel).Text;
        }

        void EventsHeadingChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity).EventsAreaHeading = (sender as TextLabel).Text;
        }

        void _eventsArea_MyMouseDoubleClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Editing starts only when the double-click lands on the header; setting Handled stops
            // further processing of that click.
            if ((Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
            {
                (Header as DocumentDesignerHeadingStackPanel).StartEditing();
                e.Handled = true;
            }
        }

        internal override System.Collections.Generic.List<System.Windows.Documents.Paragraph> GetAllParagraphs(int indentIndex)
        {
            System.Collections.Generic.List<System.Windows.Documents.Paragraph> currentParagraphs = base.GetAllParagraphs(indentIndex);

            if ((Header as DocumentDesignerHeadingStackPanel).Checked)
            {
                // Events are indented one level deeper (indentIndex 2 becomes 3), unlike data
                // fields, which go two levels deeper. Only DocumentEvent items contribute; other
                // item types are skipped.
                currentParagraphs.Add(DocumentDesigner.GetLineBreakParagraph());
                foreach (object childObject in this.Items)
                {
                    if (childObject is DocumentEvent)
                    {
                        System.Collections.Generic.List<System.Windows.Documents.Paragraph> childParagraphs = (childObject as DocumentEvent).GetAllParagraphs(indentIndex + 1);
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

        ~DocumentEventsArea()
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
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit path releases managed objects; the finalizer passes false.
            if (disposing)
            {
                if (Header != null)
                {
                    DocumentDesignerHeadingStackPanel DocumentDesignerHeadingStackPanelHeader = Header as DocumentDesignerHeadingStackPanel;
                    DocumentDesignerHeadingStackPanelHeader.HeadingChanged -= EventsHeadingChanged;
                    DocumentDesignerHeadingStackPanelHeader.DescriptionChanged -= EventsDescriptionChanged;
                    DocumentDesignerHeadingStackPanelHeader.TextboxAdded -= DocumentDesigner_ObjectAdded;
                    DocumentDesignerHeadingStackPanelHeader.ImageAdded -= DocumentDesigner_ObjectAdded;
                }
                // Unhooking the double-click handler keeps this item from reacting after its
                // references are cleared below.
                MyMouseDoubleClicked -= _eventsArea_MyMouseDoubleClicked;
                // The foreach casts each item to DocumentDesignerTreeViewItem, so every item in
                // Items must be of that type or the loop throws.
                foreach (DocumentDesignerTreeViewItem item in this.Items)
                {
                    if (item is IDisposable)
                    {
                        (item as IDisposable).Dispose();
                    }
                }
                this.Items.Clear();
                // Cleared last, after all handlers that use these fields have been unhooked.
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
