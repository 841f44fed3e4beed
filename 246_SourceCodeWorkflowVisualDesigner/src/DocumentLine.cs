/*
 * Shows one workflow line as an item in the document designer's tree, with an editable numbered
 * heading and, outside the basic view, three child areas for the line's start activity, its finish
 * activity and the execution layers that inherit from it. The constructor builds the headings,
 * fills in any extra text boxes or images stored under per-area keys, and hooks the heading,
 * double-click and object-added events. Heading edits go either to the Line model (name,
 * description) or to the view's per-line layout data (area headings), while the Line's
 * PropertyChanged events flow back to refresh the header and rebuild the activity areas.
 * GetAllParagraphs turns the checked parts of this tree into document paragraphs, and Dispose
 * detaches every handler hooked in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Tree item for a single Line; it owns the three area items it creates and disposes them and
    /// their children in Dispose(true).
    /// </summary>
    public sealed class DocumentLine : DocumentDesignerTreeViewItem, IDisposable
    {
        /// <summary>
        /// Model object shown by this item; set to null by Dispose(true), so the handlers below
        /// must not run after disposal.
        /// </summary>
        private Line _line;
        private DocumentDesigner _parentDesigner;
        private DocumentDesignerTreeViewItem _startActivityArea;
        private DocumentDesignerTreeViewItem _finishActivityArea;
        private DocumentDesignerTreeViewItem _inheritanceArea;
        /// <summary>
        /// One-based position of the line in its process's Lines collection, used as the second
        /// segment of every heading number.
        /// </summary>
        private int _numberIndex;
        /// <summary>
        /// When true, only the line heading is built: the three areas stay null and every method
        /// that touches them checks this flag or the null first.
        /// </summary>
        private bool _isBasicView;
        private bool _isDisposed;

        /// <summary>
        /// Third number segment for each child area, so with LinesNumberIndex 3 and line position 2
        /// the start area reads "3.2.1. " and the finish area "3.2.2. ".
        /// </summary>
        internal readonly int StartActivityNumberindex = 1;
        internal readonly int FinishActivityNumberindex = 2;
        internal readonly int InheritanceNumberindex = 3;

        public DocumentLine(DocumentDesigner parentDesigner, Line line, bool isBasicView)
        {
            _isBasicView = isBasicView;
            _line = line;
            _parentDesigner = parentDesigner;
            // Adding 1 turns the zero-based list index into the one-based number shown in
            // headings, e.g. the first line gets 1.
            _numberIndex = _line.Process.Lines.IndexOf(_line) + 1;
            DocumentDesignerHeadingStackPanel headingStackPanel;
            if (!isBasicView)
            {
                // Outside the basic view the heading is numbered from the designer's
                // LinesNumberIndex and this line's position, e.g. "3.2. " for the second line
                // under section 3.
                headingStackPanel = new DocumentDesignerHeadingStackPanel(_parentDesigner.View, _line.Name, _line.Description, _parentDesigner.LinesNumberIndex.ToString() + "." + _numberIndex.ToString() + ". ", 40, null, 12, false, true);
            }
            else
            {
                // The basic view passes an empty number prefix and a different size argument, so
                // lines there are shown unnumbered.
                headingStackPanel = new DocumentDesignerHeadingStackPanel(_parentDesigner.View, _line.Name, _line.Description, "", 40, null, 14, false, true);
            }
            
            Header = headingStackPanel;

            // Name and description edits are written straight to the Line model; the TextboxAdded
            // and ImageAdded events both go through one handler that records the object under this
            // line's root key.
            headingStackPanel.HeadingChanged += new EventHandler(_name_TextChanged);
            headingStackPanel.DescriptionChanged += new EventHandler(_description_TextChanged);
            headingStackPanel.TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_ObjectAdded);
            headingStackPanel.ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_ObjectAdded);

            // The key "ROOT," plus the line GUID in braced ("B") form must match the key used in
            // DocumentDesigner_ObjectAdded, otherwise objects saved for this heading would not be
            // found when the document is reopened.
            _parentDesigner.PopulateAdditionalObjects("ROOT," + _line.Guid.ToString("B"), headingStackPanel);

            if (!isBasicView)
            {
                // Area headings and descriptions live in the view's layout data for this line
                // rather than in the Line model, so each view can label the areas independently.
                DocumentViewLineLayoutData lineLayoutData = _parentDesigner.View.LineLayoutData(_line);

                _startActivityArea = new DocumentDesignerTreeViewItem();
                // Start area heading numbered with StartActivityNumberindex, e.g. "3.2.1. "; its
                // edits go to the layout data and its added objects use the "STARTACTIVITY_" key.
                _startActivityArea.Header = DocumentDesigner.CreateHeader(_parentDesigner.View, lineLayoutData.StartActivityAreaHeading, lineLayoutData.StartActivityAreaDescription, _parentDesigner.LinesNumberIndex.ToString() + "." + _numberIndex.ToString() + "." + StartActivityNumberindex.ToString() + ". ", 50, 14, true);
                (_startActivityArea.Header as DocumentDesignerHeadingStackPanel).HeadingChanged += new EventHandler(_startActivityAreaHeadingChanged);
                (_startActivityArea.Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += new EventHandler(_startActivityAreaDescriptionChanged);
                _startActivityArea.MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(_startActivityArea_MyMouseDoubleClicked);
                (_startActivityArea.Header as DocumentDesignerHeadingStackPanel).TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_StartActivityObjectAdded);
                (_startActivityArea.Header as DocumentDesignerHeadingStackPanel).ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_StartActivityObjectAdded);
                // Loads objects saved under the same "ROOT,STARTACTIVITY_" key that
                // DocumentDesigner_StartActivityObjectAdded writes.
                _parentDesigner.PopulateAdditionalObjects("ROOT,STARTACTIVITY_" + _line.Guid.ToString("B"), _startActivityArea.Header as DocumentDesignerHeadingStackPanel);
                // Adding the start area first and the finish area second fixes their order among
                // this item's children.
                Items.Add(_startActivityArea);

                _finishActivityArea = new DocumentDesignerTreeViewItem();
                // Finish area is built the same way as the start area, with number segment 2 and
                // the "FINISHACTIVITY_" key.
                _finishActivityArea.Header = DocumentDesigner.CreateHeader(_parentDesigner.View, lineLayoutData.FinishActivityAreaHeading, lineLayoutData.FinishActivityAreaDescription, _parentDesigner.LinesNumberIndex.ToString() + "." + _numberIndex.ToString() + "." + FinishActivityNumberindex.ToString() + ". ", 50, 14, true);
                (_finishActivityArea.Header as DocumentDesignerHeadingStackPanel).HeadingChanged += new EventHandler(_finishActivityAreaHeadingChanged);
                (_finishActivityArea.Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += new EventHandler(_finishActivityAreaDescriptionChanged);
                _finishActivityArea.MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(_finishActivityArea_MyMouseDoubleClicked);
                (_finishActivityArea.Header as DocumentDesignerHeadingStackPanel).TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_FinishActivityObjectAdded);
                (_finishActivityArea.Header as DocumentDesignerHeadingStackPanel).ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_FinishActivityObjectAdded);
                _parentDesigner.PopulateAdditionalObjects("ROOT,FINISHACTIVITY_" + _line.Guid.ToString("B"), _finishActivityArea.Header as DocumentDesignerHeadingStackPanel);
                Items.Add(_finishActivityArea);

                // Both areas must already exist here, because SetStartActivity and
                // SetFinishActivity add the activity item into them.
                if (_line.StartActivity != null)
                    SetStartActivity(_line.StartActivity);
                if (_line.FinishActivity != null)
                    SetFinishActivity(_line.FinishActivity);

                _inheritanceArea = new DocumentDesignerTreeViewItem();
                // The inheritance area's number begins with the designer's ActivitiesNumberIndex
                // rather than LinesNumberIndex, followed by this line's position and segment 3.
                _inheritanceArea.Header = DocumentDesigner.CreateHeader(_parentDesigner.View, lineLayoutData.InheritanceAreaHeading, lineLayoutData.InheritanceAreaDescription, _parentDesigner.ActivitiesNumberIndex.ToString() + "." + _numberIndex.ToString() + "." + InheritanceNumberindex.ToString() + ". ", 50, 14, true);
                (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).HeadingChanged += new EventHandler(_inheritanceAreaHeadingChanged);
                (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += new EventHandler(_inheritanceAreaDescriptionChanged);
                _inheritanceArea.MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(_inheritanceArea_MyMouseDoubleClicked);
                Items.Add(_inheritanceArea);
                (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_InheritObjectAdded);
                (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_InheritObjectAdded);
                // The "ROOT,INHERIT_" key pairs with DocumentDesigner_InheritObjectAdded.
                _parentDesigner.PopulateAdditionalObjects("ROOT,INHERIT_" + _line.Guid.ToString("B"), _inheritanceArea.Header as DocumentDesignerHeadingStackPanel);
                // Runs last because it fills _inheritanceArea, which only exists from the
                // preceding lines; null means no executable item is being excluded.
                RefreshExecutableItems(null);
            }

            // Hooked in both views so model changes to the name, description and activities keep
            // the tree in step; Dispose(true) detaches it.
            _line.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(_line_PropertyChanged);
            this.MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(DocumentActivity_MyMouseDoubleClicked);
        }

        /// <summary>
        /// Each of the four object-added handlers forwards to the designer under the same key its
        /// area used when populating, so saved and loaded objects stay paired.
        /// </summary>
        private void DocumentDesigner_FinishActivityObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            _parentDesigner.ProcessObjectAdded("ROOT,FINISHACTIVITY_" + _line.Guid.ToString("B"), e);
        }

        private void DocumentDesigner_StartActivityObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            _parentDesigner.ProcessObjectAdded("ROOT,STARTACTIVITY_" + _line.Guid.ToString("B"), e);
        }

        private void DocumentDesigner_InheritObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            _parentDesigner.ProcessObjectAdded("ROOT,INHERIT_" + _line.Guid.ToString("B"), e);
        }

        private void DocumentDesigner_ObjectAdded(object sender, ObjectAddedEventArgs e)
        {
            _parentDesigner.ProcessObjectAdded("ROOT," + _line.Guid.ToString("B"), e);
        }

        private void _inheritanceAreaDescriptionChanged(object sender, EventArgs e)
        {
            // The sender is the heading's TextLabel; its text is stored as the inheritance area
            // description in this line's layout data for the current view.
            _parentDesigner.View.LineLayoutData(_line).InheritanceAreaDescription = (sender as TextLabel).Text;
        }

        private void _inheritanceAreaHeadingChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.LineLayoutData(_line).InheritanceAreaHeading = (sender as TextLabel).Text;
        }

        private void _inheritanceArea_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // Editing starts only when the pointer is over this area's own heading; the args are
            // then marked handled, and double-clicks elsewhere in the area are left untouched.
            if ((_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
            {
                (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).StartEditing();
                e.Handled = true;
            }
        }

        private void _startActivityAreaDescriptionChanged(object sender, EventArgs e)
        {
            // Writes into the view's layout data, not the Line, so the start area's labels are per
            // view.
            _parentDesigner.View.LineLayoutData(_line).StartActivityAreaDescription = (sender as TextLabel).Text;
        }

        private void _startActivityAreaHeadingChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.LineLayoutData(_line).StartActivityAreaHeading = (sender as TextLabel).Text;
        }

        private void _finishActivityAreaDescriptionChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.LineLayoutData(_line).FinishActivityAreaDescription = (sender as TextLabel).Text;
        }

        private void _finishActivityAreaHeadingChanged(object sender, EventArgs e)
        {
            _parentDesigner.View.LineLayoutData(_line).FinishActivityAreaHeading = (sender as TextLabel).Text;
        }

        private void _finishActivityArea_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            if ((_finishActivityArea.Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
            {
                (_finishActivityArea.Header as DocumentDesignerHeadingStackPanel).StartEditing();
                e.Handled = true;
            }
        }

        private void _startActivityArea_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            if ((_startActivityArea.Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
            {
                (_startActivityArea.Header as DocumentDesignerHeadingStackPanel).StartEditing();
                e.Handled = true;
            }
        }

        private void DocumentActivity_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the line's own heading starts editing it; clicks inside child areas
            // are handled by the area handlers above.
            if ((Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
            {
                (Header as DocumentDesignerHeadingStackPanel).StartEditing();
                e.Handled = true;
            }
        }

        private void _description_TextChanged(object sender, EventArgs e)
        {
            // No error handling here, unlike the name handler below.
            _line.Description = (sender as TextLabel).Text;
        }

        private void _name_TextChanged(object sender, EventArgs e)
        {
            // Setting Name can throw when the model rejects the new value; the error is shown and
            // the label is reset to its previous text so the header and the model agree.
            try
            {
                _line.Name = (sender as TextLabel).Text;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex, false);
                (sender as TextLabel).Text = (sender as TextLabel).PreviousTextValue;
            }
        }

        internal Line Line
        {
            get
            {
                return _line;
            }
        }

        /// <summary>
        /// Rebuilds the start area so it shows at most one DocumentActivity; in the basic view this
        /// does nothing, and a null activity leaves the area empty.
        /// </summary>
        private void SetStartActivity(Activity activity)
        {
            if (_isBasicView == false)
            {
                if (_startActivityArea != null)
                    _startActivityArea.Items.Clear();

                if (activity != null)
                {
                    // The third argument is passed as true for activities shown inside a line's
                    // area.
                    DocumentActivity documentActivity = new DocumentActivity(_parentDesigner, activity, true);
                    _startActivityArea.Items.Add(documentActivity);
                }
            }
        }

        /// <summary>
        /// Same as SetStartActivity but for the finish area.
        /// </summary>
        private void SetFinishActivity(Activity activity)
        {
            if (_isBasicView == false)
            {
                if (_finishActivityArea != null)
                    _finishActivityArea.Items.Clear();

                if (activity != null)
                {
                    DocumentActivity documentActivity = new DocumentActivity(_parentDesigner, activity, true);
                    _finishActivityArea.Items.Add(documentActivity);
                }
            }
        }

        /// <summary>
        /// Reacts to model changes on the Line; properties other than the four below are ignored.
        /// </summary>
        private void _line_PropertyChanged(object sender, PropertyChangedEventArgs e)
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
                case "StartActivity":
                    // The designer is told about the old and new start activity first, then this
                    // line's own start area is rebuilt from the new value.
                    _parentDesigner.UpdateActivityStartLines(e.OldValue as Activity, e.NewValue as Activity, _line);
                    SetStartActivity(e.NewValue as Activity);
                    break;
                case "FinishActivity":
                    // Same order for the finish activity: designer update, then area rebuild.
                    _parentDesigner.UpdateActivityFinishLines(e.OldValue as Activity, e.NewValue as Activity, _line);
                    SetFinishActivity(e.NewValue as Activity);
                    break;
            }
        }

        internal int NumberIndex
        {
            get
            {
                return _numberIndex;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// The finalizer passes false, and Dispose(bool) only acts when that flag is true, so
        /// finalization detaches nothing and only marks the item disposed.
        /// </summary>
        ~DocumentLine()
        {
            Dispose(false);
            _isDisposed = true;
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls return here, so handlers are detached and children disposed once
            // only.
            if (_isDisposed) return;

            Dispose(true);

            // Cleanup is already done, so the finalizer need not run.
            GC.SuppressFinalize(this);

            _isDisposed = true;
        }

        #endregion

        #endregion

        /// <summary>
        /// All work sits in the disposing branch: it detaches each handler hooked in the
        /// constructor, disposes the headers and every IDisposable child of the three areas, then
        /// drops the references.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Header != null)
                {
                    DocumentDesignerHeadingStackPanel header = Header as DocumentDesignerHeadingStackPanel;
                    // Removing a new delegate instance works because delegates compare equal when
                    // target and method match, so these lines undo the constructor's
                    // subscriptions.
                    header.HeadingChanged -= new EventHandler(_name_TextChanged);
                    header.DescriptionChanged -= new EventHandler(_description_TextChanged);
                    header.TextboxAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_ObjectAdded);
                    header.ImageAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_ObjectAdded);
                    header.Dispose();
                }

                // The area checks skip the basic view, where the areas were never created.
                if (_startActivityArea != null)
                {
                    DocumentDesignerHeadingStackPanel header = _startActivityArea.Header as DocumentDesignerHeadingStackPanel;
                    header.HeadingChanged -= new EventHandler(_startActivityAreaHeadingChanged);
                    header.DescriptionChanged -= new EventHandler(_startActivityAreaDescriptionChanged);
                    header.TextboxAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_StartActivityObjectAdded);
                    header.ImageAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_StartActivityObjectAdded);
                    header.Dispose();

                    _startActivityArea.MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(_startActivityArea_MyMouseDoubleClicked);
                    // Children are disposed before the collection is cleared so each
                    // DocumentActivity or DocumentExecutable can release its own handlers.
                    foreach (object item in _startActivityArea.Items)
                    {
                        if (item is IDisposable)
                            ((IDisposable)item).Dispose();
                    }
                    _startActivityArea.Items.Clear();
                }

                if (_finishActivityArea != null)
                {
                    DocumentDesignerHeadingStackPanel header = _finishActivityArea.Header as DocumentDesignerHeadingStackPanel;
                    header.HeadingChanged -= new EventHandler(_finishActivityAreaHeadingChanged);
                    header.DescriptionChanged -= new EventHandler(_finishActivityAreaDescriptionChanged);
                    header.TextboxAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_FinishActivityObjectAdded);
                    header.ImageAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_FinishActivityObjectAdded);
                    header.Dispose();

                    _finishActivityArea.MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(_finishActivityArea_MyMouseDoubleClicked);
                    foreach (object item in _finishActivityArea.Items)
                    {
                        if (item is IDisposable)
                            ((IDisposable)item).Dispose();
                    }
                    _finishActivityArea.Items.Clear();
                }

                if (_inheritanceArea != null)
                {
                    DocumentDesignerHeadingStackPanel header = _inheritanceArea.Header as DocumentDesignerHeadingStackPanel;
                    header.HeadingChanged -= new EventHandler(_inheritanceAreaHeadingChanged);
                    header.DescriptionChanged -= new EventHandler(_inheritanceAreaDescriptionChanged);
                    header.TextboxAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_InheritObjectAdded);
                    header.ImageAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_InheritObjectAdded);
                    header.Dispose();

                    _inheritanceArea.MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(_inheritanceArea_MyMouseDoubleClicked);
                    foreach (object item in _inheritanceArea.Items)
                    {
                        if (item is IDisposable)
                            ((IDisposable)item).Dispose();
                    }
                    _inheritanceArea.Items.Clear();
                }

                // Detaching from the Line stops model changes from reaching this item after it is
                // gone.
                if (_line != null)
                {
                    _line.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(_line_PropertyChanged);
                }
                MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(DocumentActivity_MyMouseDoubleClicked);
                    // Clearing the references last lets the areas, the model and the designer be
                    // collected even if something still holds this item.
                    _finishActivityArea = null;
                    _inheritanceArea = null;
                    _line = null;
                    _parentDesigner = null;
                    _startActivityArea = null;
            }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Builds this line's part of the output document: the base paragraphs always, and the
        /// sections below only when the line's heading is checked.
        /// </summary>
        internal override List<Paragraph> GetAllParagraphs(int indentIndex)
        {
            List<Paragraph> paragraphs = base.GetAllParagraphs(indentIndex);
            if ((Header as DocumentDesignerHeadingStackPanel).Checked == true)
            {
                // A line break separates the line's own text from its checked areas.
                paragraphs.Add(DocumentDesigner.GetLineBreakParagraph());
                if (!_isBasicView)
                {
                    // Each area is written only when its own heading is checked: first the
                    // heading's paragraphs one level deeper, then the activity items it holds at
                    // that same level.
                    if ((_startActivityArea.Header as DocumentDesignerHeadingStackPanel).Checked == true)
                    {
                        foreach (Paragraph paragraph in (_startActivityArea.Header as DocumentDesignerHeadingStackPanel).GetAllParagraphs(indentIndex + 1))
                        {
                            paragraphs.Add(paragraph);
                        }
                        foreach (object item in _startActivityArea.Items)
                        {
                            if (item is DocumentActivity)
                            {
                                foreach (Paragraph paragraph in (item as DocumentActivity).GetAllParagraphs(indentIndex + 1))
                                {
                                    paragraphs.Add(paragraph);
                                }
                            }
                        }
                    }
                    if ((_finishActivityArea.Header as DocumentDesignerHeadingStackPanel).Checked == true)
                    {
                        foreach (Paragraph paragraph in (_finishActivityArea.Header as DocumentDesignerHeadingStackPanel).GetAllParagraphs(indentIndex + 1))
                        {
                            paragraphs.Add(paragraph);
                        }
                        foreach (object item in _finishActivityArea.Items)
                        {
                            if (item is DocumentActivity)
                            {
                                foreach (Paragraph paragraph in (item as DocumentActivity).GetAllParagraphs(indentIndex + 1))
                                {
                                    paragraphs.Add(paragraph);
                                }
                            }
                        }
                    }
                    // Executable items under the inheritance area are indented two levels past the
                    // line, one more than the area heading.
                    if ((_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).Checked == true)
                    {
                        foreach (Paragraph paragraph in (_inheritanceArea.Header as DocumentDesignerHeadingStackPanel).GetAllParagraphs(indentIndex + 1))
                        {
                            paragraphs.Add(paragraph);
                        }
                        foreach (object item in _inheritanceArea.Items)
                        {
                            if (item is DocumentExecutable)
                            {
                                foreach (Paragraph paragraph in (item as DocumentExecutable).GetAllParagraphs(indentIndex + 2))
                                {
                                    paragraphs.Add(paragraph);
                                }
                            }
                        }
                    }
                }
            }
            return paragraphs;
        }

        /// <summary>
        /// Rebuilds the inheritance area's list of execution layers from the process, leaving out
        /// removingExecutableItem when it is given, e.g. while that item is being deleted.
        /// </summary>
        internal void RefreshExecutableItems(ExecutableItem removingExecutableItem)
        {
            // Walks backwards so RemoveAt does not shift items still to be checked; index 0 is
            // never looked at, and items whose layer is the process's default layer are kept.
            for (int i = _inheritanceArea.Items.Count - 1; i >= 1; i--)
            {
                if ((_inheritanceArea.Items[i] as DocumentExecutable).ExecutionLayer.Guid.ToString("B") != _parentDesigner.View.Process.DefaultExecutionLayer.Guid.ToString("B"))
                    _inheritanceArea.Items.RemoveAt(i);
            }

            // Every executable item in every execution layer whose parent GUID equals this line's
            // GUID is a candidate; GUIDs are compared via their "B" string form.
            foreach (ExecutionLayer executionLayer in _parentDesigner.View.Process.ExecutionLayers)
            {
                foreach (ExecutableItem executableItem in executionLayer.ExecutableItems)
                {
                    if (executableItem.Parent != null)
                    {
                        if (executableItem.Parent.Guid.ToString("B") == _line.Guid.ToString("B"))
                        {
                            // Passes every candidate when removingExecutableItem is null,
                            // otherwise every candidate but that one.
                            if ((removingExecutableItem != null && removingExecutableItem != executableItem) || (removingExecutableItem == null))
                            {
                                bool itemFound = false;
                                // Entries are unique per execution layer: two executable items in
                                // the same layer under this line give one DocumentExecutable,
                                // because the second finds the first's layer already listed.
                                foreach (object item in _inheritanceArea.Items)
                                {
                                    if (item is DocumentExecutable)
                                    {
                                        if ((item as DocumentExecutable).ExecutionLayer.Guid.ToString("B") == executableItem.ExecutionLayer.Guid.ToString("B"))
                                            itemFound = true;
                                    }
                                }
                                if (!itemFound)
                                {
                                    _inheritanceArea.Items.Add(new DocumentExecutable(_parentDesigner, executableItem.ExecutionLayer));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the inheritance list without leaving out any executable item.
        /// </summary>
        internal void RefreshExecutableItems()
        {
            RefreshExecutableItems(null);
        }
    }
}
