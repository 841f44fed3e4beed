/*
 * Builds the tree section listing one activity's lines as DocumentLine children and renders it
 * into document paragraphs. The constructor takes heading text and numbering from the activity's
 * layout data, hooks the header's edit and object-added events, loads objects stored under the
 * activity's start-lines key, and fills the list. AddLineToStartActivities and
 * RemoveLineFromStartActivities update the list later, matching by GUID so that each line is
 * listed once. GetAllParagraphs emits the header, and the lines when the header is checked.
 * Dispose releases the hookups and children.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Area containing a list of Lines that lead into an activity
    /// </summary>
    internal class DocumentStartLinesArea : DocumentDesignerTreeViewItem, IDisposable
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
        public DocumentStartLinesArea(DocumentDesigner parentDesigner, DocumentActivity parentActivity, int numberIndex)
        {
            _parentDesigner = parentDesigner;
            _parentActivity = parentActivity;

            DocumentViewActivityLayoutData documentViewActivityLayoutData = _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity);
            // The prefix joins three counters. For example, ActivitiesNumberIndex 1, numberIndex 4
            // and StartLinesNumberindex 3 give "1.4.3. ".
            Header = DocumentDesigner.CreateHeader(parentDesigner.View, documentViewActivityLayoutData.StartLinesAreaHeading, documentViewActivityLayoutData.StartLinesAreaDescription, parentDesigner.ActivitiesNumberIndex.ToString() + "." + numberIndex.ToString() + "." + parentActivity.StartLinesNumberindex.ToString() + ". ", 50, 14, true);
            (Header as DocumentDesignerHeadingStackPanel).HeadingChanged += new EventHandler(HeadingChanged);
            (Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += new EventHandler(DescriptionChanged);
            (Header as DocumentDesignerHeadingStackPanel).TextboxAdded += DocumentDesigner_ObjectAdded;
            (Header as DocumentDesignerHeadingStackPanel).ImageAdded += DocumentDesigner_ObjectAdded;
            // The key "ROOT,STARTLINES_" plus the braced GUID separates this area's stored objects
            // from those of other areas and activities. DocumentDesigner_ObjectAdded must use the
            // same key.
            _parentDesigner.PopulateAdditionalObjects("ROOT,STARTLINES_" + _parentActivity.Activity.Guid.ToString("B"), (Header as DocumentDesignerHeadingStackPanel));
            MyMouseDoubleClicked += _startLinesArea_MyMouseDoubleClicked;

            // Lines are added through AddStartLine, which skips any line whose GUID is already
            // listed.
            foreach (Line line in parentActivity.Activity.FinishLines)
            {
                AddStartLine(line);
            }
        }

        /// <summary>
        /// Shared by TextboxAdded and ImageAdded; both store the object under this area's key.
        /// </summary>
        void DocumentDesigner_ObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            _parentDesigner.ProcessObjectAdded("ROOT,STARTLINES_" + _parentActivity.Activity.Guid.ToString("B"), e);
        }

        void DescriptionChanged(object sender, EventArgs e)
        {
            // Writes the edited description back into the activity's layout data. The sender is
            // expected to be a TextLabel.
            _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity).StartLinesAreaDescription = (sender as TextLabel).Text;
        }

        void HeadingChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity).StartLinesAreaHeading = (sender as TextLabel).Text;
        }

        void AddStartLine(Line l)
        {
            // Duplicate check by GUID string. With lines A and B already listed, adding B again
            // matches and exits early; adding C finds no match and appends it as a third entry.
            bool addItem = true;
            foreach (object item in this.Items)
            {
                if (item is DocumentLine)
                {
                    if ((item as DocumentLine).Line.Guid.ToString("B") == l.Guid.ToString("B"))
                    {
                        addItem = false;
                        break;
                    }
                }
            }
            if (addItem == true)
            {
                DocumentLine documentStartLine = new DocumentLine(_parentDesigner, l, true);
                this.Items.Add(documentStartLine);
            }
        }

        /// <summary>
        /// Removes at most one entry, the first with a matching GUID. An unknown line leaves the
        /// list unchanged.
        /// </summary>
        internal void RemoveLineFromStartActivities(Line line)
        {
            foreach (object item in this.Items)
            {
                if (item is DocumentLine)
                {
                    DocumentLine documentStartLine = item as DocumentLine;
                    if (documentStartLine.Line.Guid.ToString("B") == line.Guid.ToString("B"))
                    {
                        this.Items.Remove(documentStartLine);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Routed through AddStartLine, so repeated calls for one line are harmless.
        /// </summary>
        internal void AddLineToStartActivities(Line line)
        {
            AddStartLine(line);
        }

        void _startLinesArea_MyMouseDoubleClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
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
                // Each DocumentLine is rendered one indent level below the header. Other item
                // types are skipped.
                currentParagraphs.Add(DocumentDesigner.GetLineBreakParagraph());
                foreach (object childObject in this.Items)
                {
                    if (childObject is DocumentLine)
                    {
                        System.Collections.Generic.List<System.Windows.Documents.Paragraph> childParagraphs = (childObject as DocumentLine).GetAllParagraphs(indentIndex + 1);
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

        ~DocumentStartLinesArea()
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
                    // The handlers are unhooked before the header is disposed, so it keeps no
                    // delegates pointing back at this area.
                    DocumentDesignerHeadingStackPanelHeader.HeadingChanged -= HeadingChanged;
                    DocumentDesignerHeadingStackPanelHeader.DescriptionChanged -= DescriptionChanged;
                    DocumentDesignerHeadingStackPanelHeader.TextboxAdded -= DocumentDesigner_ObjectAdded;
                    DocumentDesignerHeadingStackPanelHeader.ImageAdded -= DocumentDesigner_ObjectAdded;
                    DocumentDesignerHeadingStackPanelHeader.Dispose();
                }
                // Children are disposed before Items is cleared, while they can still be reached.
                foreach (object item in this.Items)
                {
                    if (item is IDisposable)
                    {
                        (item as IDisposable).Dispose();
                    }
                }
                this.Items.Clear();
                MyMouseDoubleClicked -= _startLinesArea_MyMouseDoubleClicked;
                // After this, the handlers and the Add and Remove methods would dereference null,
                // so they must not run once the area is disposed.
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
