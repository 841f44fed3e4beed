/*
 * Lets a user build an ordered list of runtime fields and data fields, shown as item controls
 * stacked in ItemsStack, and turns that list into a RuntimeFields XML fragment for the host.
 * Initialize fills the stack from the stored object data, or else from the process XML, and
 * records which columns were required at that moment. Drops, the remove buttons and the move
 * buttons then change the stack, and SelectProcess tracks the one selected item that those buttons
 * act on. GetResultXml writes the stack out in its current order. Validate runs before each wizard
 * step and blocks once when new required fields or batch processing would affect work that is
 * already batch processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer;
using System.Windows.Browser;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;
using System.Text;

namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents
{
    public partial class WhatPluginControl : UserControl, IExtendedPlugin, IPlugin, IDisposable, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop
    {
        #region Properties
        /// <summary>
        /// Column names whose Required box was checked right after Initialize loaded its items from
        /// non-empty object data. Validate compares the current required columns against this list.
        /// It stays empty when the items came only from the process XML.
        /// </summary>
        List<string> initialFieldList;
        bool _isDisposed;
        /// <summary>
        /// The selected item, either a WhatPluginItemControl or a DatafiedPluginItemControl.
        /// SelectProcess sets it, removal clears it, and the Remove and Move handlers act on it.
        /// </summary>
        object _selectedItem;
        /// <summary>
        /// Cleared once the user closes the batch-processing warning box, so Validate stops
        /// blocking on later attempts.
        /// </summary>
        bool showBatchProcessedWarning = true;
        #endregion
        #region Constructors
        /// <summary>
        /// Builds the icon-and-text content of the four list buttons and sets the localized
        /// captions of the frame and column headers.
        /// </summary>
        public WhatPluginControl()
        {
            this.InitializeComponent();
            RemoveAllButton1.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.DeleteAllIcon14(), SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Resources.Button_RemoveAll);
            RemoveButton1.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.DeleteIcon14(), SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Resources.Button_Remove);
            MoveUpButton.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.MoveUpIcon14(), SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Resources.Button_MoveUp);
            MoveDownButton.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.MoveDownIcon14(), SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Resources.Button_MoveDown);
            MainFrame.Text = SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Resources.DocumentsSettings_Text13;
            Column.Text = SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Resources.DocumentsSettings_Text9;
            Type.Text = SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Resources.DocumentsSettings_Text10;
            Required.Text = SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Resources.DocumentsSettings_Text11;
            ReadOnly.Text = SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Resources.DocumentsSettings_Text12;
        }
        #endregion
        #region Check Enabled
        /// <summary>
        /// Starts with every button disabled and turns them back on from the stack's contents.
        /// Remove, Move Up and Move Down are enabled when any item of either type is selected, and
        /// the loop stops at the first selected item. Remove All is enabled whenever the stack has
        /// any child at all, selected or not.
        /// </summary>
        internal void CheckButtons()
        {
            RemoveAllButton1.IsEnabled = false;
            RemoveButton1.IsEnabled = false;
            MoveUpButton.IsEnabled = false;
            MoveDownButton.IsEnabled = false;
            for (int i = 0; i < ItemsStack.Children.Count; i++)
            {
                if (ItemsStack.Children[i] is WhatPluginItemControl)
                {
                    if (((WhatPluginItemControl)ItemsStack.Children[i]).IsSelected)
                    {
                        RemoveButton1.IsEnabled = true;
                        MoveUpButton.IsEnabled = true;
                        MoveDownButton.IsEnabled = true;
                        break;
                    }
                }
                else if(ItemsStack.Children[i] is DatafiedPluginItemControl)
                {
                    if(((DatafiedPluginItemControl)ItemsStack.Children[i]).IsSelected)
                    {
                        RemoveButton1.IsEnabled = true;
                        MoveUpButton.IsEnabled = true;
                        MoveDownButton.IsEnabled = true;
                        break;
                    }
                }
            }
            if (ItemsStack.Children.Count > 0)
                RemoveAllButton1.IsEnabled = true;
        }
        #endregion
        #region IPlugin
        public event EventHandler<KeyEventArgs> KeyDown;
        #region ExtendedPlugin
        public string ContextBrowserType
        {
            get { return string.Empty; }
        }
        public bool RequiresContextBrowser
        {
            get { return true; }
        }
        #endregion
        #region Drag pther events
        /// <summary>
        /// Loads items in this order. If objectData is non-empty and has RuntimeFields, its Field
        /// and DataField children become items in document order. If not, the legacy Fields and
        /// DataFields lists are read, each one separately from objectData or else from the process
        /// XML's WebWorkflowView/Settings, with field items placed before data-field items. If
        /// objectData is empty, the process XML's RuntimeFields is used, or else its legacy Fields
        /// and DataFields. Items are appended to the stack and never cleared first.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            // Wrapping the data in a root element lets objectData hold several top-level elements.
            // An empty string then parses as an empty root.
            XDocument objectDataXDoc = XDocument.Parse("<root>" + objectData + "</root>");
            initialFieldList = new List<string>();
            if (!string.IsNullOrEmpty(objectData))
            {
                // Single below throws if more than one RuntimeFields element exists, so only the
                // presence check is done here.
                if (objectDataXDoc.Root.Elements().Count(tmp => tmp.Name == "RuntimeFields") > 0)
                {

                    foreach (XElement xe in objectDataXDoc.Root.Elements().Single(tmp => tmp.Name == "RuntimeFields").Elements())
                    {
                        // Children named anything other than Field or DataField are skipped.
                        if (xe.Name == "Field")
                        {
                            WhatPluginItemControl newItem = new WhatPluginItemControl(this, xe);
                            ItemsStack.Children.Add(newItem);
                        }
                        else if (xe.Name == "DataField")
                        {
                            DatafiedPluginItemControl newItem = new DatafiedPluginItemControl(this, xe);
                            ItemsStack.Children.Add(newItem);
                        }
                    }
                }
                else
                {
                    //in pre smarturl release
                    if (objectDataXDoc.Root.Elements().Count(tmp => tmp.Name == "Fields") > 0)
                    {

                        foreach (XElement xe in objectDataXDoc.Root.Elements().Single(tmp => tmp.Name == "Fields").Elements())
                        {
                            WhatPluginItemControl newItem = new WhatPluginItemControl(this, xe);
                            ItemsStack.Children.Add(newItem);
                        }
                    }
                    else if (XDocument.Parse(MainApplicationControl.Process.GetXml()).Root.Element("WebWorkflowView").Element("Settings").Element("Fields") != null)
                    {
                        foreach (XElement xe in XDocument.Parse(MainApplicationControl.Process.GetXml()).Root.Element("WebWorkflowView").Element("Settings").Element("Fields").Elements())
                        {
                            WhatPluginItemControl newItem = new WhatPluginItemControl(this, xe);
                            ItemsStack.Children.Add(newItem);
                        }
                    }
                    if (objectDataXDoc.Root.Elements().Count(tmp => tmp.Name == "DataFields") > 0)
                    {

                        foreach (XElement xe in objectDataXDoc.Root.Elements().Single(tmp => tmp.Name == "DataFields").Elements())
                        {
                            DatafiedPluginItemControl newItem = new DatafiedPluginItemControl(this, xe);
                            ItemsStack.Children.Add(newItem);
                        }
                    }
                    else if (XDocument.Parse(MainApplicationControl.Process.GetXml()).Root.Element("WebWorkflowView").Element("Settings").Element("DataFields") != null)
                    {
                        foreach (XElement xe in XDocument.Parse(MainApplicationControl.Process.GetXml()).Root.Element("WebWorkflowView").Element("Settings").Element("DataFields").Elements())
                        {
                            DatafiedPluginItemControl newItem = new DatafiedPluginItemControl(this, xe);
                            ItemsStack.Children.Add(newItem);
                        }
                    }
                }
                //check required fields.
                GetRequiredFields(initialFieldList);
            }
            else if (XDocument.Parse(MainApplicationControl.Process.GetXml()).Root.Element("WebWorkflowView").Element("Settings").Element("RuntimeFields") != null)
            {
                XElement settings = XDocument.Parse(MainApplicationControl.Process.GetXml()).Root.Element("WebWorkflowView").Element("Settings").Element("RuntimeFields");
                // The count is stored in a local that is not read afterwards.
                int test = settings.Elements().Count();
                foreach (XElement xe in XDocument.Parse(MainApplicationControl.Process.GetXml()).Root.Element("WebWorkflowView").Element("Settings").Element("RuntimeFields").Elements())
                {
                    if (xe.Name == "Field")
                    {
                        WhatPluginItemControl newItem = new WhatPluginItemControl(this, xe);
                        ItemsStack.Children.Add(newItem);
                    }
                    else if (xe.Name == "DataField")
                    {
                        DatafiedPluginItemControl newItem = new DatafiedPluginItemControl(this, xe);
                        ItemsStack.Children.Add(newItem);
                    }
                }
            }
            else
            {
                //in pre smarturl release
                if (XDocument.Parse(MainApplicationControl.Process.GetXml()).Root.Element("WebWorkflowView").Element("Settings").Element("Fields") != null)
                {
                    foreach (XElement xe in XDocument.Parse(MainApplicationControl.Process.GetXml()).Root.Element("WebWorkflowView").Element("Settings").Element("Fields").Elements())
                    {
                        WhatPluginItemControl newItem = new WhatPluginItemControl(this, xe);
                        ItemsStack.Children.Add(newItem);
                    }
                }
                if (XDocument.Parse(MainApplicationControl.Process.GetXml()).Root.Element("WebWorkflowView").Element("Settings").Element("DataFields") != null)
                {
                    foreach (XElement xe in XDocument.Parse(MainApplicationControl.Process.GetXml()).Root.Element("WebWorkflowView").Element("Settings").Element("DataFields").Elements())
                    {
                        DatafiedPluginItemControl newItem = new DatafiedPluginItemControl(this, xe);
                        ItemsStack.Children.Add(newItem);
                    }
                }
            }
            // Runs after every loading path so the buttons match the newly filled stack.
            CheckButtons();
        }
        /// <summary>
        /// Appends, in stack order, the Column text of each item of either type whose Required box
        /// is checked. It does not clear the list first. Duplicate column names are appended as
        /// often as they occur.
        /// </summary>
        private void GetRequiredFields(List<string> list)
        {
            foreach (var item in ItemsStack.Children)
            {
                if (item is DatafiedPluginItemControl)
                {
                    DatafiedPluginItemControl newItem = (DatafiedPluginItemControl)item;
                    if (newItem.Required.IsChecked.Value)
                    {
                        list.Add(newItem.Column.Text);
                    }
                }
                else if (item is WhatPluginItemControl)
                {
                    WhatPluginItemControl newItem = (WhatPluginItemControl)item;
                    if (newItem.Required.IsChecked.Value)
                    {
                        list.Add(newItem.Column.Text);
                    }
                }
            }
        }
        /// <summary>
        /// Always allows finishing. The blocking check lives in Validate, which BeforeBack,
        /// BeforeNext and TryFinish call.
        /// </summary>
        public bool CanFinish(bool showMessage)
        {
            return true;
        }

        /// <summary>
        /// Serializes the stack in its on-screen order, which is why the move buttons change the
        /// output. Two items give "&lt;RuntimeFields&gt;" + item1 XML + item2 XML +
        /// "&lt;/RuntimeFields&gt;". An empty stack gives the self-closing "&lt;RuntimeFields
        /// /&gt;". Initialize reads this same element back. Children of neither item type add
        /// nothing.
        /// </summary>
        public string GetResultXml()
        {
            StringBuilder sb = new StringBuilder();
            if (ItemsStack.Children.Count > 0)
            {
                sb.Append("<RuntimeFields>");
            }
            for (int i = 0; i < ItemsStack.Children.Count; i++)
            {
                if (ItemsStack.Children[i] is WhatPluginItemControl)
                {
                    sb.Append(((WhatPluginItemControl)ItemsStack.Children[i]).GetXml());
                }
                else if (ItemsStack.Children[i] is DatafiedPluginItemControl)
                {
                    sb.Append(((DatafiedPluginItemControl)ItemsStack.Children[i]).GetXml());
                }
            }
            if (ItemsStack.Children.Count > 0)
            {
                sb.Append("</RuntimeFields>");
            }
            else
            {
                sb.Append("<RuntimeFields />");
            }
            return sb.ToString();
        }

        public string GetResultDisplayText()
        {
            return string.Empty;
        }
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        /// <summary>
        /// Sets the disposed flag, disposes every item control of either type, then empties the
        /// stack.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            for (int i = 0; i < ItemsStack.Children.Count; i++)
            {
                if (ItemsStack.Children[i] is WhatPluginItemControl)
                {
                    ((WhatPluginItemControl)ItemsStack.Children[i]).Dispose();
                }
                else if (ItemsStack.Children[i] is DatafiedPluginItemControl)
                {
                    ((DatafiedPluginItemControl)ItemsStack.Children[i]).Dispose();
                }
            }
            if (ItemsStack != null)
            {
                ItemsStack.Children.Clear();
            }
        }
        #endregion
        #endregion
        #region Fields change
        /// <summary>
        /// Remove one.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, only the button state is refreshed.
            if (_selectedItem != null)
            {
                if (_selectedItem is DatafiedPluginItemControl)
                {
                    ((DatafiedPluginItemControl)_selectedItem).Dispose();
                    // The item is disposed before it is detached. _selectedItem is then cleared,
                    // so later Move clicks do nothing until another item is selected.
                    ItemsStack.Children.Remove((DatafiedPluginItemControl)_selectedItem);
                    _selectedItem = null;
                }
                else if (_selectedItem is WhatPluginItemControl)
                {
                    ((WhatPluginItemControl)_selectedItem).Dispose();
                    ItemsStack.Children.Remove((WhatPluginItemControl)_selectedItem);
                    _selectedItem = null;
                }
            }
            CheckButtons();
        }

        /// <summary>
        /// Disposes each item, then clears the stack in one call. Disposing inside the loop does
        /// not remove children, so indexes stay valid while it runs.
        /// </summary>
        private void RemoveAllButton_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < ItemsStack.Children.Count; i++)
            {
                if (ItemsStack.Children[i] is WhatPluginItemControl)
                {
                    ((WhatPluginItemControl)ItemsStack.Children[i]).Dispose();
                }
                else if (ItemsStack.Children[i] is DatafiedPluginItemControl)
                {
                    ((DatafiedPluginItemControl)ItemsStack.Children[i]).Dispose();
                }
            }
            ItemsStack.Children.Clear();
            CheckButtons();
        }

        /// <summary>
        /// Swaps the selected item with the one above it by removing it and reinserting it one slot
        /// higher. For example, an item at index 2 is removed and inserted at 1. Index 0 is left as
        /// is. The removal comes first because an element can be in a panel's Children only once.
        /// </summary>
        private void MoveUpButton_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem != null)
            {
                if (_selectedItem is DatafiedPluginItemControl)
                {
                    int index = ItemsStack.Children.IndexOf((DatafiedPluginItemControl)_selectedItem);
                    if (index > 0)
                    {
                        ItemsStack.Children.Remove((DatafiedPluginItemControl)_selectedItem);
                        ItemsStack.Children.Insert(index - 1, (DatafiedPluginItemControl)_selectedItem);
                    }
                }
                else if (_selectedItem is WhatPluginItemControl)
                {
                    int index = ItemsStack.Children.IndexOf((WhatPluginItemControl)_selectedItem);
                    if (index > 0)
                    {
                        ItemsStack.Children.Remove((WhatPluginItemControl)_selectedItem);
                        ItemsStack.Children.Insert(index - 1, (WhatPluginItemControl)_selectedItem);
                    }
                }
            }
            CheckButtons();
        }

        /// <summary>
        /// For example, with three items, the one at index 0 is removed, leaving two, and
        /// reinserted at index 1, one slot lower. At the last index, 2 &lt; 2 is false and nothing
        /// moves.
        /// </summary>
        private void MoveDownButton_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem != null)
            {
                if (_selectedItem is DatafiedPluginItemControl)
                {
                    int index = ItemsStack.Children.IndexOf((DatafiedPluginItemControl)_selectedItem);
                    if (index < ItemsStack.Children.Count - 1)
                    {
                        ItemsStack.Children.Remove((DatafiedPluginItemControl)_selectedItem);
                        ItemsStack.Children.Insert(index + 1, (DatafiedPluginItemControl)_selectedItem);
                    }
                }
                else if (_selectedItem is WhatPluginItemControl)
                {
                    int index = ItemsStack.Children.IndexOf((WhatPluginItemControl)_selectedItem);
                    if (index < ItemsStack.Children.Count - 1)
                    {
                        ItemsStack.Children.Remove((WhatPluginItemControl)_selectedItem);
                        ItemsStack.Children.Insert(index + 1, (WhatPluginItemControl)_selectedItem);
                    }
                }
            }
            CheckButtons();
        }

        /// <summary>
        /// Records the selection and sets IsSelected on every item. Only the child that is the same
        /// instance and of the same type as the argument is marked true, and every other child is
        /// cleared. A null argument therefore deselects all of them. It does not refresh the
        /// buttons itself.
        /// </summary>
        internal void SelectProcess(object pluginItemControl)
        {
            _selectedItem = pluginItemControl;
            for (int i = 0; i < ItemsStack.Children.Count; i++)
            {
                if (ItemsStack.Children[i] is WhatPluginItemControl)
                {
                    if (pluginItemControl is WhatPluginItemControl && ((WhatPluginItemControl)ItemsStack.Children[i]) == ((WhatPluginItemControl)pluginItemControl))
                    {
                        ((WhatPluginItemControl)ItemsStack.Children[i]).IsSelected = true;
                    }
                    else
                    {
                        ((WhatPluginItemControl)ItemsStack.Children[i]).IsSelected = false;
                    }
                }
                else if (ItemsStack.Children[i] is DatafiedPluginItemControl)
                {
                    if (pluginItemControl is DatafiedPluginItemControl && ((DatafiedPluginItemControl)ItemsStack.Children[i]) == ((DatafiedPluginItemControl)pluginItemControl))
                    {
                        ((DatafiedPluginItemControl)ItemsStack.Children[i]).IsSelected = true;
                    }
                    else
                    {
                        ((DatafiedPluginItemControl)ItemsStack.Children[i]).IsSelected = false;
                    }
                }

            }
        }
        #endregion

        #region IExtendedPlugin Members


        public int HelpId
        {
            get
            {
                return 10115;
            }
        }

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
           
        }

        public void OnPageSizeRestored()
        {
            
        }

        /// <summary>
        /// Gives keyboard focus to the host wizard container each time this page becomes active.
        /// </summary>
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            (wizardContainer as WizardContainer).Focus();
        }

        #endregion

        #region DragDrop Fields
        /// <summary>
        /// Accepts a drag by returning this control, and rejects it by returning null. Three
        /// conditions must all hold: the data is a ContextRuleTemplate, the pointer is strictly
        /// inside the ScrollViewer's bounds, and no existing item of either type reports
        /// DataIsTheSameAs for the template's root element. The duplicate check stops at the first
        /// match.
        /// </summary>
        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            if (dragData is ContextRuleTemplate)
            {
                // The position is measured relative to the ScrollViewer, so the 0-to-ActualWidth
                // and 0-to-ActualHeight ranges mean inside the visible list area.
                Point pos = e.GetPosition(ScrollViewer);
                if (pos.X > 0.0 && pos.X < ScrollViewer.ActualWidth)
                {
                    if (pos.Y > 0.0 && pos.Y < ScrollViewer.ActualHeight)
                    {
                        XDocument doc = XDocument.Parse((dragData as ContextRuleTemplate).Xml);
                        bool okAdd = true;
                        for (int i = 0; i < ItemsStack.Children.Count; i++)
                        {
                            if (ItemsStack.Children[i] is WhatPluginItemControl)
                            {
                                if (((WhatPluginItemControl)ItemsStack.Children[i]).DataIsTheSameAs(doc.Root))
                                {
                                    okAdd = false;
                                    break;
                                }
                            }
                            else if (ItemsStack.Children[i] is DatafiedPluginItemControl)
                            {
                                if (((DatafiedPluginItemControl)ItemsStack.Children[i]).DataIsTheSameAs(doc.Root))
                                {
                                    okAdd = false;
                                    break;
                                }
                            }
                        }
                        if (okAdd)
                        {
                            return this;
                        }
                    }
                }
            }
            return null;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Appends a new item built from the template XML. A resolver class of "DataFieldContext"
        /// produces a data-field item, and any other value produces a field item. No position or
        /// duplicate check is done here.
        /// </summary>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
            if (dragData is ContextRuleTemplate)
            {
                if ((dragData as SourceCode.WebDesigner.Designer.ObjectModel.ContextRuleTemplate).ResolverClass == "DataFieldContext")
                {
                    XDocument doc = XDocument.Parse((dragData as SourceCode.WebDesigner.Designer.ObjectModel.ContextRuleTemplate).Xml);
                    DatafiedPluginItemControl newItem = new DatafiedPluginItemControl(this, doc.Root);
                    ItemsStack.Children.Add(newItem);
                }
                else
                {
                    XDocument doc = XDocument.Parse((dragData as SourceCode.WebDesigner.Designer.ObjectModel.ContextRuleTemplate).Xml);
                    WhatPluginItemControl newItem = new WhatPluginItemControl(this, doc.Root);
                    ItemsStack.Children.Add(newItem);
                }
            }
        }

        #endregion
        #region IExtendedPlugin Members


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

        public bool RequiresUsersSearch
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returning false reports that there is no asynchronous completion work, so
        /// BeginAsynchronousIsComplete has nothing to do.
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
            return string.Empty;
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {

        }

        /// <summary>
        /// Calls the host's completion callback right away, because the items are already loaded
        /// synchronously by Initialize.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted)();
        }

        #endregion
        #region Activity Settings Batch Processing WL
        /// <summary>
        /// Activity supplied by Initialize(Activity). Its BatchProcessed flag is the starting point
        /// for Validate.
        /// </summary>
        SourceCode.WebDesigner.Designer.ObjectModel.Activity _activity;
        /// <summary>
        /// First wizard page, captured in SetWizardContainer when it is a ClientWizardControl. Its
        /// BatchProcessed value takes precedence over the activity's in Validate.
        /// </summary>
        Sourcecode.WebDesigner.Designer.ClientWizardControl _page1;
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            this._activity = activity;
        }

        public bool BeforeBack()
        {
            return Validate();
        }

        public bool BeforeNext()
        {
            return Validate();
        }

        public bool TryFinish()
        {
            return Validate();
        }

        /// <summary>
        /// Works out batch processing as follows. It defaults to true, the activity's flag replaces
        /// that, and the first page's flag replaces it again when that page is known. batchPage is
        /// true only when the page turns batch processing on for an activity that was not batch
        /// processed. addedNew is true when any currently required column is missing from
        /// initialFieldList. For example, if the initial list is [A] and the current list is [A,
        /// B], then B makes addedNew true.
        /// </summary>
        private bool Validate()
        {
            bool batchAct = true;
            bool batchPage = false;
            if (this._activity != null)
            {
                batchAct = this._activity.BatchProcessed;
            }
            if (this._page1 != null)
            {
                batchAct = this._page1.BatchProcessed;
                if (this._activity != null && !this._activity.BatchProcessed && batchAct)
                {
                    batchPage = true;
                }
            }
            List<string> list = new List<string>();
            GetRequiredFields(list);
            bool addedNew = false;
            foreach (string item in list)
            {
                if (!this.initialFieldList.Contains(item))
                {
                    addedNew = true;
                    break;
                }
            }
            // Blocks when a new required column meets batch processing, or when the page newly
            // enables batch processing. Either case blocks only while the warning has not yet been
            // dismissed.
            if ((addedNew && batchAct && showBatchProcessedWarning) || (batchPage && showBatchProcessedWarning))
            {
                Sourcecode.WebDesigner.Designer.MessageBoxControl mbc = Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Resources.RequiredFieldsProcessErrorWarning, false);

                EventHandler test = null;
                // Closing the message box clears the warning flag, so the user's next Back, Next
                // or Finish attempt passes this check.
                test = (e, x) =>
                {
                    this.showBatchProcessedWarning = false;
                };
                mbc.Closed += test;
                // Returns false at once without waiting for the box to close, which keeps the
                // wizard on this page.
                return false;
            }
            return true;
        }


        /// <summary>
        /// Stores the first page only when the container has at least one page and that page is a
        /// ClientWizardControl. Otherwise _page1 keeps its earlier value.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            if (wizardContainer.Pages.Count > 0 && wizardContainer.Pages[0] is Sourcecode.WebDesigner.Designer.ClientWizardControl)
            {
                _page1 = wizardContainer.Pages[0] as Sourcecode.WebDesigner.Designer.ClientWizardControl;
            }
        }
        #endregion
    }
}
