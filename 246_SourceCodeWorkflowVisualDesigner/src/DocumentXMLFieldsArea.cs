/*
 * Builds the designer's tree item that groups XML fields, either those of one activity or those of
 * the whole process. The heading text is stored in the activity's layout data or on the view, and
 * edits to the heading are written back there. The constructor creates the header and wires its
 * events. It then restores extra objects under "ROOT,XMLFIELDS", suffixed with the activity Guid
 * when there is an activity, and adds a DocumentXMLField child for each XML field.
 * GetAllParagraphs emits this item's paragraphs and, when checked, every child's paragraphs one
 * indent deeper. Dispose disposes the children and unhooks the handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows;
using SourceCode.Workflow.Authoring;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.Workflow.Design;


namespace SourceCode.Workflow.VisualDesigners
{
    internal class DocumentXMLFieldsArea : DocumentDesignerTreeViewItem, IDisposable
    {
        private DocumentDesigner _parentDesigner;
        private DocumentActivity _parentActivity;
        private bool _isDisposed;
        /// <summary>
        /// numberIndex is the activity's position used in the heading. For example, activities
        /// index 3, numberIndex 2 and XMLFieldsNumberindex 1 give "3.2.1. ". A process-level area
        /// gets a single level such as "6. ".
        /// </summary>
        public DocumentXMLFieldsArea(DocumentDesigner parentDesigner, DocumentActivity parentActivity, int numberIndex)
        {
            _parentDesigner = parentDesigner;
            _parentActivity = parentActivity;
            if (_parentActivity != null)
            {
                DocumentViewActivityLayoutData actData = _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity);
                Header = DocumentDesigner.CreateHeader(_parentDesigner.View, actData.XMLFieldsAreaHeading, actData.XMLFieldsAreaDescription, _parentDesigner.ActivitiesNumberIndex.ToString() + "." + numberIndex + "." + _parentActivity.XMLFieldsNumberindex.ToString() + ". ", 50, 14, true);
            }
            else
            {
                Header = DocumentDesigner.CreateHeader(parentDesigner.View, parentDesigner.View.XMLFieldsAreaHeading, parentDesigner.View.XMLFieldsAreaDescription, parentDesigner.XMLFieldsNumberIndex.ToString() + ". ", 30, 16, true);

            }
            (Header as DocumentDesignerHeadingStackPanel).HeadingChanged += new EventHandler(HeadingChanged);
            (Header as DocumentDesignerHeadingStackPanel).DescriptionChanged += new EventHandler(DescriptionChanged);
            (Header as DocumentDesignerHeadingStackPanel).TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_TextboxAdded);
            (Header as DocumentDesignerHeadingStackPanel).ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_ImageAdded);

            // This key must match the one built in DocumentDesigner_TextboxAdded and
            // DocumentDesigner_ImageAdded, so restored and newly added objects share storage.
            if (_parentActivity != null)
                _parentDesigner.PopulateAdditionalObjects("ROOT,XMLFIELDS_" + _parentActivity.Activity.Guid.ToString("B"), Header as DocumentDesignerHeadingStackPanel);
            else
                _parentDesigner.PopulateAdditionalObjects("ROOT,XMLFIELDS", Header as DocumentDesignerHeadingStackPanel);

            MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(_dataFieldsArea_MyMouseDoubleClicked);
            // Children are created in the same order as the model's XmlFields list, which matches
            // the IndexOf numbering each child computes.
            if (_parentActivity != null)
            {
                foreach (XmlField xmlField in parentActivity.Activity.XmlFields)
                    AddXMLField(xmlField);
            }
            else
            {
                // At process level, the fields are read from the view's Process, with the view
                // treated as a WorkflowView.
                foreach (XmlField xmlField in (parentDesigner.View as WorkflowView).Process.XmlFields)
                    AddXMLField(xmlField);
            }
        }

        /// <summary>
        /// Picks the same activity-specific or process-level key that the constructor used.
        /// </summary>
        private void DocumentDesigner_ImageAdded(object sender, ObjectAddedEventArgs e)
        {
            if (_parentActivity != null)
                _parentDesigner.ProcessObjectAdded("ROOT,XMLFIELDS_" + _parentActivity.Activity.Guid.ToString("B"), e);
            else
                _parentDesigner.ProcessObjectAdded("ROOT,XMLFIELDS", e);
        }

        private void DocumentDesigner_TextboxAdded(object sender, ObjectAddedEventArgs e)
        {
            if (_parentActivity != null)
                _parentDesigner.ProcessObjectAdded("ROOT,XMLFIELDS_" + _parentActivity.Activity.Guid.ToString("B"), e);
            else
                _parentDesigner.ProcessObjectAdded("ROOT,XMLFIELDS", e);
        }

        /// <summary>
        /// A description edit goes to the activity's layout data when there is an activity,
        /// otherwise to the view's process-level property.
        /// </summary>
        private void DescriptionChanged(object sender, EventArgs e)
        {
            if (_parentActivity != null)
            {
                DocumentViewActivityLayoutData actData = _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity);
                actData.XMLFieldsAreaDescription = (sender as TextLabel).Text;
            }
            else
                _parentDesigner.View.XMLFieldsAreaDescription = (sender as TextLabel).Text;
        }

        /// <summary>
        /// A heading edit is stored in the same place as the description: the activity layout data
        /// or the view.
        /// </summary>
        private void HeadingChanged(object sender, EventArgs e)
        {
            if (_parentActivity != null)
            {
                DocumentViewActivityLayoutData actData = _parentDesigner.View.ActivityLayoutData(_parentActivity.Activity);
                actData.XMLFieldsAreaHeading = (sender as TextLabel).Text;
            }
            else
                _parentDesigner.View.XMLFieldsAreaHeading = (sender as TextLabel).Text;
        }

        /// <summary>
        /// Each child receives this area's designer and activity, so its heading number and storage
        /// key follow the same context.
        /// </summary>
        internal void AddXMLField(XmlField xmlField)
        {
            DocumentXMLField dataField = new DocumentXMLField(_parentDesigner, _parentActivity, xmlField);
            Items.Add(dataField);
        }

        private void _dataFieldsArea_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
                     
            if ((Header as DocumentDesignerHeadingStackPanel).IsMouseOver)            
            {
                (Header as DocumentDesignerHeadingStackPanel).StartEditing();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Output order is this item's paragraphs, a line break, then each child's paragraphs at
        /// indentIndex + 1. When unchecked, only the base paragraphs are returned and the children
        /// are skipped.
        /// </summary>
        internal override List<Paragraph> GetAllParagraphs(int indentIndex)
        {
            List<Paragraph> paragraphs = base.GetAllParagraphs(indentIndex);

            if ((Header as DocumentDesignerHeadingStackPanel).Checked)
            {
                paragraphs.Add(DocumentDesigner.GetLineBreakParagraph());
                foreach (object obj in Items)
                    if (obj is DocumentXMLField)
                    {
                        foreach (Paragraph paragraph in (obj as DocumentXMLField).GetAllParagraphs(indentIndex + 1))
                            paragraphs.Add(paragraph);
                    }

            }

            return paragraphs;
        }

        ~DocumentXMLFieldsArea()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Children are disposed before Items is cleared, so their own handlers are removed as
        /// well.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Header != null)
                {
                    DocumentDesignerHeadingStackPanel ddhsp = Header as DocumentDesignerHeadingStackPanel;
                    ddhsp.HeadingChanged -= new EventHandler(HeadingChanged);
                    ddhsp.DescriptionChanged -= new EventHandler(DescriptionChanged);
                    ddhsp.TextboxAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_TextboxAdded);
                    ddhsp.ImageAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_ImageAdded);
                    ddhsp.Dispose();
                }
                
                MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(_dataFieldsArea_MyMouseDoubleClicked);
                foreach (Object item in Items)
                {
                    if(item is IDisposable)
                        (item as IDisposable).Dispose();
                }
                Items.Clear();
                _parentDesigner = null;
                _parentActivity = null;
                
            }
        }
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
    }
}
