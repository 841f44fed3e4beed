/*
 * Builds an ordered list of runtime field items for a wizard page from two item control kinds,
 * WhatPluginItemControl and DatafiedPluginItemControl, hosted in ItemsStack. Items come from saved
 * XML in Initialize or from ContextRuleTemplate objects dropped on the page. The user removes and
 * reorders them with buttons that act on the single item recorded by SelectProcess. GetResultXml
 * writes the list back in stack order inside a RuntimeFields element. A Guid-to-name map of data
 * fields is seeded at construction and checked on activation and before serialization, so renamed
 * data fields are pushed into the items that use them. An overlay blocks the page whenever
 * starting manually is turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Diagnostics;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using System.ComponentModel;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents;

namespace SourceCode.WebDesigner.DesignerPlugin.SharepointDocuments
{
    public partial class SettingsPluginControl : UserControl, IPlugin, IDisposable, IDragDrop
    {
        /// <summary>
        /// Maps each data field Guid to the name it had when last checked. Comparing a field's
        /// current name against this entry is how CheckDataFieldNameChanges detects a rename, so
        /// the entry must only be updated after the items have been told about the new name.
        /// </summary>
        private Dictionary<Guid, string> _originalDataFields;

        private bool _isDisposed;

        public event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>
        /// Holds whichever item control SelectProcess last received, typed as object because it may
        /// be either kind; the remove and move handlers test its runtime type before acting.
        /// </summary>
        private object _selectedItem;

        /// <summary>
        /// Fills the button content and header text from localized resources, then takes the first
        /// snapshot of the process data fields for rename tracking.
        /// </summary>
        public SettingsPluginControl()
        {
            InitializeComponent();

            RemoveAllButton1.Content = new IconTextContentControlSmall(new DeleteAllIcon14(), SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents.Resources.Button_RemoveAll);
            RemoveButton1.Content = new IconTextContentControlSmall(new DeleteIcon14(), SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents.Resources.Button_Remove);
            MoveUpButton.Content = new IconTextContentControlSmall(new MoveUpIcon14(), SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents.Resources.Button_MoveUp);
            MoveDownButton.Content = new IconTextContentControlSmall(new MoveDownIcon14(), SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents.Resources.Button_MoveDown);

            MainFrame.Text = SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents.Resources.DocumentsSettings_Text7;
            Column.Text = SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents.Resources.DocumentsSettings_Text9;
            Type.Text = SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents.Resources.DocumentsSettings_Text10;
            Required.Text = SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents.Resources.DocumentsSettings_Text11;
            ReadOnly.Text = SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents.Resources.DocumentsSettings_Text12;

            // The snapshot reads MainApplicationControl.Process, so the process must already be
            // loaded when this control is constructed; Dictionary.Add throws if two data fields
            // share a Guid.
            _originalDataFields = new Dictionary<Guid, string>();
            foreach (DataField d in MainApplicationControl.Process.DataFields)
            {
                _originalDataFields.Add(d.Guid, d.Name);
            }
        }

        /// <summary>
        /// Recomputes button state from scratch: everything is first switched off, then Remove,
        /// MoveUp and MoveDown come on if any item of either kind is selected, and RemoveAll comes
        /// on if the stack has any child at all. For example, three items with none selected leave
        /// only RemoveAll enabled. The move buttons stay enabled at the ends of the list; the move
        /// handlers ignore moves that would go out of range.
        /// </summary>
        internal void CheckButtons()
        {
            RemoveAllButton1.IsEnabled = false;
            RemoveButton1.IsEnabled = false;
            MoveUpButton.IsEnabled = false;
            MoveDownButton.IsEnabled = false;

            for (int i = 0; i < ItemsStack.Children.Count; i++)
            {
                UIElement element = ItemsStack.Children[i];
                if (element is WhatPluginItemControl && (element as WhatPluginItemControl).IsSelected)
                {
                    RemoveButton1.IsEnabled = true;
                    MoveUpButton.IsEnabled = true;
                    MoveDownButton.IsEnabled = true;
                    break;
                }
                if (element is DatafiedPluginItemControl && (element as DatafiedPluginItemControl).IsSelected)
                {
                    RemoveButton1.IsEnabled = true;
                    MoveUpButton.IsEnabled = true;
                    MoveDownButton.IsEnabled = true;
                    break;
                }
            }

            if (ItemsStack.Children.Count > 0)
            {
                RemoveAllButton1.IsEnabled = true;
            }
        }

        /// <summary>
        /// Called on a data field drop. It looks through the context browser's added data fields
        /// for one whose name equals the template title (current culture, case-insensitive) and
        /// starts tracking its Guid, so a later rename of that just-added field is still caught.
        /// Matches that are already tracked are skipped and the search continues; it stops at the
        /// first newly recorded field.
        /// </summary>
        private void EnsureDataFieldInCollection(ContextRuleTemplate contextRuleTemplate)
        {
            // Copying into a local list means a missing wizard container, context browser or
            // added-field list simply produces no iterations.
            List<DataField> newDataFields = new List<DataField>();
            if (MainApplicationControl.CurrentProcessSettingsWizardContainer != null &&
                MainApplicationControl.CurrentProcessSettingsWizardContainer.ContextBrowser != null)
            {
                if (MainApplicationControl.CurrentProcessSettingsWizardContainer.ContextBrowser.AddedDataFields != null)
                {
                    newDataFields.AddRange(MainApplicationControl.CurrentProcessSettingsWizardContainer.ContextBrowser.AddedDataFields);
                }
            }

            foreach (DataField d in newDataFields)
            {
                if (d.Name.Equals(contextRuleTemplate.Title, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!_originalDataFields.ContainsKey(d.Guid))
                    {
                        _originalDataFields.Add(d.Guid, d.Name);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only fields in the context browser's added list that are already tracked are examined.
        /// When a tracked name differs from the current one, every data field item bound to the old
        /// name is renamed. Example: Guid G recorded as "Amount" is now "Total", so items matching
        /// "Amount" become "Total" and the entry becomes "Total", which makes a second call a no-op
        /// for G.
        /// </summary>
        private void CheckDataFieldNameChanges()
        {
            List<DataField> newDataFields = new List<DataField>();
            if (MainApplicationControl.CurrentProcessSettingsWizardContainer != null &&
                MainApplicationControl.CurrentProcessSettingsWizardContainer.ContextBrowser != null)
            {
                if (MainApplicationControl.CurrentProcessSettingsWizardContainer.ContextBrowser.AddedDataFields != null)
                {
                    newDataFields.AddRange(MainApplicationControl.CurrentProcessSettingsWizardContainer.ContextBrowser.AddedDataFields);
                }
            }

            foreach (DataField d in newDataFields)
            {
                if (_originalDataFields.ContainsKey(d.Guid))
                {
                    if (!_originalDataFields[d.Guid].Equals(d.Name))
                    {
                        for (int i = 0; i < ItemsStack.Children.Count; i++)
                        {
                            if (ItemsStack.Children[i] is DatafiedPluginItemControl)
                            {
                                if ((ItemsStack.Children[i] as DatafiedPluginItemControl).IsSameDataField(_originalDataFields[d.Guid]))
                                {
                                    (ItemsStack.Children[i] as DatafiedPluginItemControl).UpdateDataFieldName(d.Name);
                                }
                            }
                        }

                        // Updated only after the loop over all items, so each item is compared
                        // against the old name rather than the new one.
                        _originalDataFields[d.Guid] = d.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the page is shown. Renames are synced first. Then the StartManually checkbox
        /// on the main screen page, found among allPages, decides the overlay: unchecked shows it
        /// and checked hides it. With no such page the overlay state is left as it was. IsChecked
        /// is a nullable bool, so .Value throws if the checkbox is indeterminate.
        /// </summary>
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            CheckDataFieldNameChanges();
            foreach (object obj in allPages)
            {
                if (obj is MainScreenSettingsPluginControl)
                {
                    if (!(obj as MainScreenSettingsPluginControl).StartManually.IsChecked.Value)
                    {
                        DisableScreen();
                    }
                    else
                    {
                        EnableScreen();
                    }
                }
            }

            (wizardContainer as WizardContainer).Focus();
        }

        /// <summary>
        /// Restores items from saved data, adding them in this order: every child of Fields as a
        /// What item, every child of DataFields as a Datafied item, then RuntimeFields children
        /// chosen by element name. It then refreshes the buttons and applies AllowStartManually.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            // Wrapping objectData in a root element lets several top-level elements parse as one
            // document. A null or empty objectData yields just an empty root, so only the
            // AllowStartManually default applies.
            XDocument xDoc = XDocument.Parse("<root>" + objectData + "</root>");

            if (!string.IsNullOrEmpty(objectData))
            {
                // The lookup result only decides whether the section exists; the children are then
                // fetched by element name from the root, and Single throws if that section appears
                // more than once.
                XElement fields = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(xDoc.Root, "/Fields") as XElement;
                if (fields != null)
                {
                    if (xDoc.Root.Elements().Count(tmp => tmp.Name == "Fields") > 0)
                    {
                        foreach (XElement element in xDoc.Root.Elements().Single(tmp => tmp.Name == "Fields").Elements())
                        {
                            WhatPluginItemControl whatPluginItemControl = new WhatPluginItemControl(this, element);
                            ItemsStack.Children.Add(whatPluginItemControl);
                        }
                    }
                }

                XElement dataFields = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(xDoc.Root, "/DataFields") as XElement;
                if (dataFields != null)
                {
                    foreach (XElement element in xDoc.Root.Elements().Single(tmp => tmp.Name == "DataFields").Elements())
                    {
                        DatafiedPluginItemControl datafiedPluginItemControl = new DatafiedPluginItemControl(this, element);
                        ItemsStack.Children.Add(datafiedPluginItemControl);
                    }
                }

                XElement runtimeFields = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(xDoc.Root, "/RuntimeFields") as XElement;
                if (runtimeFields != null)
                {
                    foreach (XElement element in xDoc.Root.Elements().Single(tmp => tmp.Name == "RuntimeFields").Elements())
                    {
                        // Children of RuntimeFields named anything other than Field or DataField
                        // are skipped.
                        if (element.Name == "Field")
                        {
                            WhatPluginItemControl whatPluginItemControl = new WhatPluginItemControl(this, element);
                            ItemsStack.Children.Add(whatPluginItemControl);
                        }
                        else if (element.Name == "DataField")
                        {
                            DatafiedPluginItemControl datafiedPluginItemControl = new DatafiedPluginItemControl(this, element);
                            ItemsStack.Children.Add(datafiedPluginItemControl);
                        }
                    }
                }
            }

            // No item is selected right after loading, so at most RemoveAll ends up enabled here.
            CheckButtons();

            // A missing AllowStartManually element counts as true. A present value goes through
            // bool.Parse, which accepts true or false in any letter case and throws on anything
            // else.
            bool? allowStartManually = xDoc.Root.Elements().Count(tmp => tmp.Name == "AllowStartManually") > 0 ? 
                bool.Parse(xDoc.Root.Elements().Single(tmp => tmp.Name == "AllowStartManually").Value) : true;

            // Only the false case is handled here; OnActivate later re-evaluates the overlay from
            // the main page's checkbox.
            if (!allowStartManually.Value)
            {
                DisableScreen();
            }
        }

        /// <summary>
        /// Shows the overlay with its localized message. OnDragOver tests this rectangle's
        /// visibility to refuse drops, so the overlay also serves as the page's disabled flag.
        /// </summary>
        private void DisableScreen()
        {
            DisabledText.Text = SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents.Resources.DocumentSettings_Disabled;
            DisabledRectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only collapses the rectangle; the disabled message text is left in place for the next
        /// DisableScreen.
        /// </summary>
        private void EnableScreen()
        {
            DisabledRectangle.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The list is accepted in any state, including empty.
        /// </summary>
        public bool CanFinish(bool showMessage)
        {
            return true;
        }

        /// <summary>
        /// Renames are synced first so each item writes current data field names. The output has
        /// the same RuntimeFields shape that Initialize reads back; AllowStartManually is not
        /// written here.
        /// </summary>
        public string GetResultXml()
        {
            CheckDataFieldNameChanges();
            StringBuilder sb = new StringBuilder();

            // Example: two items give "<RuntimeFields>" followed by both item XML strings and
            // "</RuntimeFields>", while an empty stack gives the single self-closing element.
            if (ItemsStack.Children.Count > 0)
            {
                sb.Append("<RuntimeFields>");
            }

            for (int i = 0; i < ItemsStack.Children.Count; i++)
            {
                if (ItemsStack.Children[i] is WhatPluginItemControl)
                {
                    sb.Append((ItemsStack.Children[i] as WhatPluginItemControl).GetXml());
                }
                else if (ItemsStack.Children[i] is DatafiedPluginItemControl)
                {
                    sb.Append((ItemsStack.Children[i] as DatafiedPluginItemControl).GetXml());
                }
            }

            if (ItemsStack.Children.Count > 0)
            {
                sb.Append("</RuntimeFields>");
            }
            else
            {
                sb.Append("<RuntimeFields/>");
            }

            return sb.ToString();
        }

        public string GetResultDisplayText()
        {
            return String.Empty;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return false;
            }
        }

        public string ContextBrowserType
        {
            get
            {
                return String.Empty;
            }
        }

        public bool RequiresContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Marks the control disposed, disposes each item of either kind, then empties the stack.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            for (int i = 0; i < ItemsStack.Children.Count; i++)
            {
                UIElement element = ItemsStack.Children[i];

                if (element is WhatPluginItemControl)
                {
                    (element as WhatPluginItemControl).Dispose();
                }
                else if (element is DatafiedPluginItemControl)
                {
                    (element as DatafiedPluginItemControl).Dispose();
                }
            }

            ItemsStack.Children.Clear();
        }

        /// <summary>
        /// The item is disposed before it is detached from the stack, and the selection is cleared.
        /// Because SelectProcess marks only one item selected, the following CheckButtons leaves at
        /// most RemoveAll enabled.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem != null)
            {
                if (_selectedItem is DatafiedPluginItemControl)
                {
                    (_selectedItem as DatafiedPluginItemControl).Dispose();
                    ItemsStack.Children.Remove(_selectedItem as DatafiedPluginItemControl);
                    _selectedItem = null;
                }
                else if (_selectedItem is WhatPluginItemControl)
                {
                    (_selectedItem as WhatPluginItemControl).Dispose();
                    ItemsStack.Children.Remove(_selectedItem as WhatPluginItemControl);
                    _selectedItem = null;
                }
            }

            CheckButtons();
        }

        /// <summary>
        /// Disposes every item before clearing them all at once; clearing inside the loop would
        /// shift indices and skip items.
        /// </summary>
        private void RemoveAllButton_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < ItemsStack.Children.Count; i++)
            {
                if (ItemsStack.Children[i] is WhatPluginItemControl)
                {
                    (ItemsStack.Children[i] as WhatPluginItemControl).Dispose();
                }
                else if (ItemsStack.Children[i] is DatafiedPluginItemControl)
                {
                    (ItemsStack.Children[i] as DatafiedPluginItemControl).Dispose();
                }
            }

            ItemsStack.Children.Clear();
            CheckButtons();
        }

        /// <summary>
        /// Moves the selected item one place toward the top by removing it and reinserting it at
        /// index minus one, so an item at index 2 ends up at index 1. Index 0 is already first, and
        /// an item not in the stack gives -1; both fail the guard and nothing moves.
        /// </summary>
        private void MoveUpButton_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem != null)
            {
                if (_selectedItem is DatafiedPluginItemControl)
                {
                    int index = ItemsStack.Children.IndexOf(_selectedItem as DatafiedPluginItemControl);
                    if (index > 0)
                    {
                        ItemsStack.Children.Remove(_selectedItem as DatafiedPluginItemControl);
                        ItemsStack.Children.Insert(index - 1, _selectedItem as DatafiedPluginItemControl);
                    }
                }
                else if (_selectedItem is WhatPluginItemControl)
                {
                    int index = ItemsStack.Children.IndexOf(_selectedItem as WhatPluginItemControl);
                    if (index > 0)
                    {
                        ItemsStack.Children.Remove(_selectedItem as WhatPluginItemControl);
                        ItemsStack.Children.Insert(index - 1, _selectedItem as WhatPluginItemControl);
                    }
                }
            }

            CheckButtons();
        }

        /// <summary>
        /// The guard allows moves only when the item is not last. After Remove the count drops by
        /// one, yet index plus one is still a valid insert position. With three items and index 1,
        /// removal leaves two items and inserting at 2 puts the item last.
        /// </summary>
        private void MoveDownButton_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem != null)
            {
                if (_selectedItem is DatafiedPluginItemControl)
                {
                    int index = ItemsStack.Children.IndexOf(_selectedItem as DatafiedPluginItemControl);
                    if (index < ItemsStack.Children.Count - 1)
                    {
                        ItemsStack.Children.Remove(_selectedItem as DatafiedPluginItemControl);
                        ItemsStack.Children.Insert(index + 1, _selectedItem as DatafiedPluginItemControl);
                    }
                }
                else if (_selectedItem is WhatPluginItemControl)
                {
                    int index = ItemsStack.Children.IndexOf(_selectedItem as WhatPluginItemControl);
                    if (index < ItemsStack.Children.Count - 1)
                    {
                        ItemsStack.Children.Remove(_selectedItem as WhatPluginItemControl);
                        ItemsStack.Children.Insert(index + 1, _selectedItem as WhatPluginItemControl);
                    }
                }
            }

            CheckButtons();
        }

        /// <summary>
        /// Records the selection and sets IsSelected on every item: true only for the very instance
        /// passed in (same kind and reference-equal), false for all others. This keeps at most one
        /// item selected, which CheckButtons and the remove and move handlers depend on.
        /// </summary>
        internal void SelectProcess(object pluginItemControl)
        {
            _selectedItem = pluginItemControl;
            for (int i = 0; i < ItemsStack.Children.Count; i++)
            {
                if (ItemsStack.Children[i] is WhatPluginItemControl)
                {
                    if (pluginItemControl is WhatPluginItemControl && (WhatPluginItemControl)ItemsStack.Children[i] == (WhatPluginItemControl)pluginItemControl)
                    {
                        (ItemsStack.Children[i] as WhatPluginItemControl).IsSelected = true;
                    }
                    else
                    {
                        (ItemsStack.Children[i] as WhatPluginItemControl).IsSelected = false;
                    }
                }
                else if (ItemsStack.Children[i] is DatafiedPluginItemControl)
                {
                    if (pluginItemControl is DatafiedPluginItemControl && (DatafiedPluginItemControl)ItemsStack.Children[i] == (DatafiedPluginItemControl)pluginItemControl)
                    {
                        (ItemsStack.Children[i] as DatafiedPluginItemControl).IsSelected = true;
                    }
                    else
                    {
                        (ItemsStack.Children[i] as DatafiedPluginItemControl).IsSelected = false;
                    }
                }
            }
        }

        public int HelpId
        {
            get { return 10154; }
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        #region IDragDrop Members

        /// <summary>
        /// Returning this accepts the page as the drop target, and null refuses it. A drop is
        /// accepted only for a ContextRuleTemplate while the overlay is collapsed, with the pointer
        /// strictly inside the scroll viewer, and when no existing item of the matching kind
        /// reports DataIsTheSameAs for the template XML.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            if (dragData is ContextRuleTemplate && DisabledRectangle.Visibility == Visibility.Collapsed)
            {
                // The position is taken relative to the scroll viewer, and the strict comparisons
                // reject points exactly on its edges.
                Point scrollViewSzMouseXY = e.GetPosition(ScrollViewer);
                if (scrollViewSzMouseXY.X > 0 && scrollViewSzMouseXY.X < ScrollViewer.ActualWidth &&
                    scrollViewSzMouseXY.Y > 0 && scrollViewSzMouseXY.Y < ScrollViewer.ActualHeight)
                {
                    // Despite its name, duplicate stays true when nothing matches and turns false
                    // on the first match, so true means the drop is allowed.
                    bool duplicate = true;
                    XDocument xDoc = XDocument.Parse((dragData as ContextRuleTemplate).Xml);
                    // Templates with the DataFieldContext resolver are compared only against
                    // Datafied items; every other template is compared only against What items.
                    if ((dragData as ContextRuleTemplate).ResolverClass == "DataFieldContext")
                    {
                        for (int i = 0; i < ItemsStack.Children.Count; i++)
                        {
                            if (ItemsStack.Children[i] is DatafiedPluginItemControl)
                            {
                                if ((ItemsStack.Children[i] as DatafiedPluginItemControl).DataIsTheSameAs(xDoc.Root))
                                {
                                    duplicate = false;
                                    break;
                                }
                            }
                        }
                    }
                    else if ((dragData as ContextRuleTemplate).ResolverClass != "DataFieldContext")
                    {
                        for (int i = 0; i < ItemsStack.Children.Count; i++)
                        {
                            if (ItemsStack.Children[i] is WhatPluginItemControl)
                            {
                                if ((ItemsStack.Children[i] as WhatPluginItemControl).DataIsTheSameAs(xDoc.Root))
                                {
                                    duplicate = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (duplicate)
                    {
                        return this;
                    }
                }
            }
            return null;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Builds the new item from the template XML and appends it at the end of the stack.
        /// OnDragOver's overlay, bounds and duplicate checks are not repeated here.
        /// </summary>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
            if (dragData is ContextRuleTemplate)
            {
                XDocument xDoc = null;
                if ((dragData as ContextRuleTemplate).ResolverClass == "DataFieldContext")
                {
                    // Runs before the item is created, so the dropped field's Guid is already
                    // tracked when a later rename check runs.
                    EnsureDataFieldInCollection(dragData as ContextRuleTemplate);
                    xDoc = XDocument.Parse((dragData as ContextRuleTemplate).Xml);
                    DatafiedPluginItemControl datafiedPluginItemControl = new DatafiedPluginItemControl(this, xDoc.Root);
                    ItemsStack.Children.Add(datafiedPluginItemControl);
                }
                else
                {
                    xDoc = XDocument.Parse((dragData as ContextRuleTemplate).Xml);
                    WhatPluginItemControl whatPluginItemControl = new WhatPluginItemControl(this, xDoc.Root);
                    ItemsStack.Children.Add(whatPluginItemControl);
                }
            }
        }

        #endregion


        #region IPlugin Members


        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        /// <summary>
        /// This page performs no asynchronous completion work, which matches the empty
        /// BeginAsynchronousIsComplete.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
        }

        public string GetResultReturnType()
        {
            return String.Empty;
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
        }

        /// <summary>
        /// The host's callback is invoked right away, on this call, because the page has no further
        /// setup to wait for.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted)();
        }

        #endregion
    }
}
