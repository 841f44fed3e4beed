/*
 * Builds the tree section listing one activity's lines as DocumentLine children and turns it into
 * document paragraphs. The constructor creates a numbered, editable header from the activity's
 * layout data, hooks its events, loads the extra objects stored under the activity's finish-lines
 * key, and fills the list. AddLineToFinishActivities and RemoveLineFromFinishActivities keep the
 * list in step afterwards, matching lines by GUID so that a line appears at most once.
 * GetAllParagraphs emits the header, plus the lines when the header is checked, and Dispose
 * unhooks everything.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Area containing a list of Lines that lead out of an activity
    /// </summary>
    internal class DocumentFinishLinesArea : DocumentDesignerTreeViewItem, IDisposable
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
        public DocumentFinishLinesArea(DocumentDesigner parentDesigner, DocumentActivity parentActivity, int numberIndex)
        {
            _parentDesigner = parentDesigner;
            _parentActivity = parentActivity;

            DocumentViewActivityLayoutData documentViewActivityLayoutData = _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity);
            
            // The prefix joins three counters. For example, ActivitiesNumberIndex 5, numberIndex 3
            // and FinishLinesNumberindex 2 give "5.3.2. ".
            Header = DocumentDesigner.CreateHeader(parentDesigner.View, documentViewActivityLayoutData.FinishLinesAreaHeading, 
                                                                        documentViewActivityLayoutData.FinishLinesAreaDescription, 
                                                                        parentDesigner.ActivitiesNumberIndex.ToString() + "." + 
                                                                        numberIndex.ToString() + "." + 
                                                                        parentActivity.FinishLinesNumberindex.ToString() + ". ", 50, 14, true);
            (Header as DocumentDesignerHeadingStackPanel).HeadingChanged += new EventHandler(HeadingChanged);
            (Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += new EventHandler(DescriptionChanged);
            (Header as DocumentDesignerHeadingStackPanel).ImageAdded += DocumentDesigner_ObjectAdded;
            (Header as DocumentDesignerHeadingStackPanel).TextboxAdded += DocumentDesigner_ObjectAdded;
            
            // The key "ROOT,FINISHLINES_" plus the braced GUID must equal the key in
            // DocumentDesigner_ObjectAdded, so loaded and newly added objects share one slot per
            // activity.
            _parentDesigner.PopulateAdditionalObjects("ROOT,FINISHLINES_" + _parentActivity.Activity.Guid.ToString("B"), (Header as DocumentDesignerHeadingStackPanel)); 

            MyMouseDoubleClicked += _finishLinesArea_MyMouseDoubleClicked;

            // Each line goes through AddFinishLine, so a line listed more than once still gets one
            // entry.
            foreach (Line line in parentActivity.Activity.StartLines)
            {
                AddFinishLine(line);
            }
        }

        /// <summary>
        /// Shared by ImageAdded and TextboxAdded; both store the object under this area's key.
        /// </summary>
        void DocumentDesigner_ObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            _parentDesigner.ProcessObjectAdded("ROOT,FINISHLINES_" + _parentActivity.Activity.Guid.ToString("B"), e);
        }

        void DescriptionChanged(object sender, EventArgs e)
        {
            // Persists the edited description into the activity's layout data. The sender is
            // expected to be a TextLabel.
            _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity).FinishLinesAreaDescription = (sender as TextLabel).Text;
        }

        void HeadingChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity).FinishLinesAreaHeading = (sender as TextLabel).Text;
        }

        void AddFinishLine(Line l)
        {
            // Scans the existing DocumentLine items and compares GUIDs as "B"-format strings. If
            // line A is already listed, adding A again finds the match and breaks without adding;
            // adding a new line B finds none and appends one entry.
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
                // The true argument is passed unchanged to every DocumentLine this area creates.
                DocumentLine documentFinishLine = new DocumentLine(_parentDesigner, l, true);
                this.Items.Add(documentFinishLine);
            }
        }

        internal void RemoveLineFromFinishActivities(Line line)
        {
            // Removes only the first entry whose GUID matches and then stops. If the line is not
            // listed, the call changes nothing.
            foreach (object item in this.Items)
            {
                if (item is DocumentLine)
                {
                    DocumentLine documentFinishLine = item as DocumentLine;
                    if (documentFinishLine.Line.Guid.ToString("B") == line.Guid.ToString("B"))
                    {
                        this.Items.Remove(documentFinishLine);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Callers go through the duplicate check, so calling this twice for one line leaves a
        /// single entry.
        /// </summary>
        internal void AddLineToFinishActivities(Line line)
        {
            AddFinishLine(line);
        }

        void _finishLinesArea_MyMouseDoubleClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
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
                // Lines are indented one level deeper than the header. Non-DocumentLine items are
                // skipped.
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

        ~DocumentFinishLinesArea()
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
                    // The handlers are unhooked before the header is disposed, so no delegate
                    // keeps this area reachable through the header.
                    DocumentDesignerHeadingStackPanelHeader.HeadingChanged -= HeadingChanged;
                    DocumentDesignerHeadingStackPanelHeader.DescriptionChanged -= DescriptionChanged;
                    DocumentDesignerHeadingStackPanelHeader.ImageAdded -= DocumentDesigner_ObjectAdded;
                    DocumentDesignerHeadingStackPanelHeader.TextboxAdded -= DocumentDesigner_ObjectAdded;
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
                MyMouseDoubleClicked -= _finishLinesArea_MyMouseDoubleClicked;
                // Nulling these means the Add and Remove methods must not be called after
                // disposal.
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
