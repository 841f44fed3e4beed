/*
 * Lets a user choose how SmartObject filter results are ordered and whether all items or a single
 * item (first, last, by index, min or max) is returned, and stores that choice as a Settings XML
 * fragment. Initialize restores the controls from saved XML. LoadCombos and OnActivate fill the
 * property and item combos from a SmartObjectFilterPlugin found among the wizard pages. The check
 * and radio handlers enable the dependent controls, CanFinish validates the choice, and
 * GetResultXml writes it back in the shape Initialize reads. The _hasInitData flag is shared by
 * Initialize and LoadCombos, and drag-over is passed on to the Index expression editor.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.General.SmartObject
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Sourcecode.WebDesigner.Designer;
    using Sourcecode.WebDesigner.Designer.DragDrop;
    using static Sourcecode.WebDesigner.Designer.MainApplication;
    using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
    using System.Linq;
    using System.Text;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    using System.Xml.Linq;

    public partial class SmartObjectFilterOptions : UserControl, IPlugin, IDisposable, IDragDrop
    {
        #region Data Members

        /// <summary>
        /// Set by Initialize when saved object data is present; LoadCombos then skips filling the
        /// combos, so it does not add items on top of restored selections.
        /// </summary>
        private bool _hasInitData;

        #endregion Data Members
        #region xml

        /// <summary>
        /// Sets the variables from that define the Object State on previous instantiations
        /// </summary>
        /// <param name="xmlData">The xml defining the state of the Destination fields on the user interface</param>
        /// <param name="objectData">Xml which defines the properties of the plugin object</param>
        public void Initialize(string xmlData, string objectData)
        {
            // Null or empty objectData leaves the constructor defaults (ascending, all items,
            // index disabled) in place and _hasInitData false.
            if (!string.IsNullOrEmpty(objectData))
            {
                _hasInitData = true;
                var xe = XElement.Parse(objectData);
                XElement xPath;
                // Accepts either the Settings element itself or a wrapper element that holds a
                // Settings child.
                if (xe.Name.LocalName == "Settings")
                    xPath = xe;
                else
                    xPath = xe.Element("Settings");
                if (xPath.Element("Order") != null)
                {
                    OrderResultsCheck.IsChecked = true;
                    // Any Order value other than "ASC" is read as descending, matching the
                    // "ASC"/"DESC" pair written by GetResultXml.
                    OrderAscending.IsChecked = xPath.Element("Order").Value == "ASC";
                    OrderDescending.IsChecked = !OrderAscending.IsChecked.Value;
                    // OrderProp holds the whole field element written by GetResultXml, so its
                    // first child is that field and its Title child supplies the visible text;
                    // Single throws unless there is exactly one Title.
                    PropertyCombo.SelectedItemText = xPath.Element("OrderProp").Elements().First().Elements().Single(tmp => tmp.Name == "Title").Value;
                    // The item data is the field XElement itself, the same kind of object the
                    // combo-filling code adds, so GetResultXml can serialize it back unchanged.
                    PropertyCombo.SelectedItemData = xPath.Element("OrderProp").Elements().First();
                }
                else
                    OrderResultsCheck.IsChecked = false;

                // A Return element means single-item mode; its absence means all items are
                // returned.
                if (xPath.Element("Return") != null)
                {
                    ReturnAllItems.IsChecked = false;
                    ReturnSingleItem.IsChecked = true;
                    // The raw key (First, Last, Index, Min, Max) becomes the data, and the text is
                    // the localized label mapped from it.
                    SelectItemCombo.SelectedItemData = xPath.Element("Return").Value;
                    SelectItemCombo.SelectedItemText = GetSelectItemComboText(xPath.Element("Return").Value);

                    // Index is only written when Return is "Index"; its first child is the
                    // expression XML produced by Index.GetXml and is loaded back into the editor.
                    if (xPath.Element("Index") != null)
                    {
                        Index.SetValue(xPath.Element("Index").Elements().First());
                        Index.IsEnabled = true;
                    }
                }
                else
                {
                    ReturnSingleItem.IsChecked = false;
                    ReturnAllItems.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Maps a stored selection key to its localized label, for example "Max" to
        /// SmartObject_SelectItemMax; an unknown key yields an empty label.
        /// </summary>
        private string GetSelectItemComboText(string value)
        {
            switch (value)
            {
                case "First":
                    return General.Resources.SmartObject_SelectItemFirst;
                case "Last":
                    return General.Resources.SmartObject_SelectItemLast;
                case "Min":
                    return General.Resources.SmartObject_SelectItemMin;
                case "Max":
                    return General.Resources.SmartObject_SelectItemMax;
                case "Index":
                    return General.Resources.SmartObject_SelectItemIndex;
                default:
                    return "";
            }
        }

        public event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>
        /// Checks if the plugin is ready to finish, returning false if it is not.
        /// </summary>
        /// <param name="showMessage">Shows a message box to the user if this is set to true.</param>
        /// <returns>True if it is okay to finish, else false.</returns>
        public bool CanFinish(bool showMessage)
        {
            // Ordering switched on with no property chosen blocks finishing. Single-item mode
            // needs no check here because GetResultXml falls back to "First".
            if (OrderResultsCheck.IsChecked.Value && PropertyCombo.SelectedItemData == null)
            {
                if (showMessage)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(General.Resources.SmartObject_OrderPropertyNotSelected, false);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the state of the object in xml format for pergistance purposes.
        /// </summary>
        /// <returns></returns>
        public string GetResultXml()
        {
            // Element order is Order, OrderProp, Return, Index. For example, descending order with
            // the Index option gives
            // <Settings><Order>DESC</Order><OrderProp>field</OrderProp><Return>Index</Return><Index>expr</Index></Settings>,
            // while both options off give <Settings></Settings>.
            StringBuilder _sb = new StringBuilder();
            _sb.Append("<Settings>");
            if (OrderResultsCheck.IsChecked.Value)
            {
                _sb.Append("<Order>" + (OrderAscending.IsChecked.Value ? "ASC" : "DESC") + "</Order>");
                // The cast expects a selected field element; CanFinish rejects a null selection
                // while ordering is on.
                _sb.Append("<OrderProp>" + ((XElement)PropertyCombo.SelectedItemData).ToString() + "</OrderProp>");
            }
            if (ReturnSingleItem.IsChecked.Value)
            {
                // With nothing selected, "First" is written so that Initialize later restores a
                // valid key.
                _sb.Append("<Return>" + EnsureDefaultItem((string)SelectItemCombo.SelectedItemData) + "</Return>");
                // Compares the raw selection rather than the defaulted one, so a null selection
                // writes Return "First" and no Index element.
                if (((string)SelectItemCombo.SelectedItemData) == "Index")
                    _sb.Append("<Index>" + Index.GetXml() + "</Index>");
            }
            _sb.Append("</Settings>");
            return _sb.ToString();
        }


        /// <summary>
        /// Null or empty becomes "First"; any other string, even an unknown key, passes through
        /// unchanged.
        /// </summary>
        private string EnsureDefaultItem(string selection)
        {
            if (string.IsNullOrEmpty(selection))
                return "First";
            return selection;
        }

        /// <summary>
        /// This is used to update existing objects text after the plugin has been completed. Preferably to be used instead of updating when the display text is generated.
        /// </summary>
        /// <returns></returns>
        public string GetResultDisplayText()
        {
            // No display text is produced for this page.
            return "";
        }

        /// <summary>
        /// Gets the HelpId used by the Help system for context sensitive help.
        /// </summary>
        public int HelpId
        {
            // Fixed topic id for context-sensitive help.
            get { return 10163; }
        }

        public string ContextBrowserType
        {
            get { return string.Empty; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Indicates if the maximize/restore button is enabled
        /// </summary>
        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }


        /// <summary>
        /// The drop down is being maximized.
        /// </summary>
        /// <param name="newSize">Size of the maximized drop down</param>
        public void OnPageSizeMaximized(Size newSize)
        {
        }

        /// <summary>
        /// The drop down is being restored to it's original size.
        /// </summary>
        public void OnPageSizeRestored()
        {
        }


        public bool ShowDataFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool RequiresUsersSearch
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Fills both combos from the first SmartObjectFilterPlugin in allPages, and only when
        /// Initialize loaded no saved data. Unlike OnActivate, it does not check ItemCount before
        /// adding.
        /// </summary>
        internal void LoadCombos(object[] allPages)
        {
            if (!_hasInitData)
                foreach (var plugin in allPages)
                    if (plugin is SmartObjectFilterPlugin)
                    {
                        var instance = plugin as SmartObjectFilterPlugin;

                        foreach (var field in instance.FilterFields.Elements())
                            PropertyCombo.AddItem(field.Elements().Single(tmp => tmp.Name == "Title").Value, field);

                        SelectItemCombo.AddItem(General.Resources.SmartObject_SelectItemFirst, "First");
                        SelectItemCombo.AddItem(General.Resources.SmartObject_SelectItemLast, "Last");
                        SelectItemCombo.AddItem(General.Resources.SmartObject_SelectItemIndex, "Index");

                        // Min and Max are offered only when Utilities reports the dropped item
                        // type as date/time or numeric.
                        if (Utilities.IsDateTime(instance.DroppedItemType) || Utilities.IsNumeric(instance.DroppedItemType))
                        {
                            SelectItemCombo.AddItem(General.Resources.SmartObject_SelectItemMin, "Min");
                            SelectItemCombo.AddItem(General.Resources.SmartObject_SelectItemMax, "Max");
                        }
                        // Defaults the selection to the first entry, "First", when nothing is
                        // selected yet.
                        if (SelectItemCombo.SelectedItemData == null)
                            SelectItemCombo.SelectFirst();

                        // Stops after the first matching plugin, so later filter plugins in
                        // allPages are ignored.
                        break;
                    }
        }

        /// <summary>
        /// Called when the plugin is activated.
        /// </summary>
        /// <param name="wizardContainer"></param>
        /// <param name="parent">Object representing the page container(if available).</param>
        /// <param name="allPages">All the pages in the container. Can be used to find other pages if necessary. </param>
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            // Scans pages in order and acts only on the first one that is either a
            // SmartObjectFilterPlugin or a SmartObjectFilterOptions.
            foreach (var plugin in allPages)
                if (plugin is SmartObjectFilterPlugin)
                {
                    var instance = plugin as SmartObjectFilterPlugin;

                    // The ItemCount checks keep items from being added twice on repeated
                    // activation or after LoadCombos has already filled the combos.
                    if (PropertyCombo.ItemCount == 0)
                        foreach (var field in instance.FilterFields.Elements())
                            PropertyCombo.AddItem(field.Elements().Single(tmp => tmp.Name == "Title").Value, field);

                    if (SelectItemCombo.ItemCount == 0)
                    {
                        SelectItemCombo.AddItem(General.Resources.SmartObject_SelectItemFirst, "First");
                        SelectItemCombo.AddItem(General.Resources.SmartObject_SelectItemLast, "Last");
                        SelectItemCombo.AddItem(General.Resources.SmartObject_SelectItemIndex, "Index");

                        if (Utilities.IsDateTime(instance.DroppedItemType) || Utilities.IsNumeric(instance.DroppedItemType))
                        {
                            SelectItemCombo.AddItem(General.Resources.SmartObject_SelectItemMin, "Min");
                            SelectItemCombo.AddItem(General.Resources.SmartObject_SelectItemMax, "Max");
                        }
                    }
                    // Runs even when the combo was already filled, so a selection restored by
                    // Initialize is kept and only a missing one falls back to the first entry.
                    if (SelectItemCombo.SelectedItemData == null)
                        SelectItemCombo.SelectFirst();

                    break;
                }
                else if (plugin is SmartObjectFilterOptions)
                {
                    // When an options page is found first, ordering is disabled and only First,
                    // Last and Index are offered: no property list and no Min/Max.
                    OrderResultsCheck.IsEnabled = false;
                    if (SelectItemCombo.ItemCount == 0)
                    {
                        SelectItemCombo.AddItem(General.Resources.SmartObject_SelectItemFirst, "First");
                        SelectItemCombo.AddItem(General.Resources.SmartObject_SelectItemLast, "Last");
                        SelectItemCombo.AddItem(General.Resources.SmartObject_SelectItemIndex, "Index");
                    }
                    if (SelectItemCombo.SelectedItemData == null)
                        SelectItemCombo.SelectFirst();

                    break;
                }
        }

        #endregion xml

        #region IDisposable Members

        /// <summary>
        /// Only this flag changes on Dispose; no other state is released.
        /// </summary>
        private bool _isDisposed = false;
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }


        public void Dispose()
        {
            _isDisposed = true;
        }

        #endregion IDisposable Members

        #region DragDrop

        // Only if page has drop functionality.

        #region IDragDrop Members


        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // Drag-over is handed to the Index expression editor, whose result decides the drop
            // target; OnDragLeave and OnDrop do nothing here.
            return Index.OnDragOver(dragData, e);
        }


        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }


        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion

        #endregion

        #region ContructorHelper

        /// <summary>
        /// Labels come from localized resources. The default state is ascending order with all
        /// items returned, and the direction, property and index controls stay disabled until the
        /// check handlers enable them.
        /// </summary>
        public SmartObjectFilterOptions()
        {
            InitializeComponent();

            this.OrderResultsCheck.Content = General.Resources.SmartObject_OrderResults;
            this.PropertyText.Text = General.Resources.SmartObject_OrderProperty;
            this.OrderAscending.Content = General.Resources.SmartObject_OrderAscending;
            this.OrderDescending.Content = General.Resources.SmartObject_OrderDescending;
            this.ReturnSingleItem.Content = General.Resources.SmartObject_ReturnSingleItem;
            this.ReturnAllItems.Content = General.Resources.SmartObject_ReturnAllItems;

            this.SelectItemText.Text = General.Resources.SmartObject_SelectItem;
            this.IndexText.Text = General.Resources.SmartObject_Index;

            this.HeadingText.Text = General.Resources.SmartObject_HeadingOrder;
            this.HeadingText2.Text = General.Resources.SmartObject_HeadingList;

            this.OrderAscending.IsChecked = true;
            this.OrderAscending.IsEnabled = false;
            this.OrderDescending.IsEnabled = false;

            this.ReturnAllItems.IsChecked = true;
            this.Index.IsEnabled = false;
            this.PropertyCombo.IsEnabled = false;

            this.Index.EnableSimpleExpressions(true);
            this.Index.VerticalAlignment = VerticalAlignment.Top;
            this.Index.HorizontalAlignment = HorizontalAlignment.Left;
            this.Index.Height = 24;
            // Fixed placement of the Index editor within the layout.
            this.Index.Margin = new Thickness(171, 185, 3, 0);

        }


        #endregion

        #region UI Actions

        /// <summary>
        /// Enables the direction radios and property combo. Unchecking disables them but keeps
        /// their values, which GetResultXml ignores while ordering is off.
        /// </summary>
        private void OrderResultsCheck_Checked(object sender, RoutedEventArgs e)
        {
            OrderAscending.IsEnabled = OrderDescending.IsEnabled = true;
            PropertyCombo.IsEnabled = true;
        }

        private void OrderResultsCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            OrderAscending.IsEnabled = OrderDescending.IsEnabled = false;
            PropertyCombo.IsEnabled = false;
        }

        /// <summary>
        /// The Index editor is enabled only in single-item mode with "Index" selected;
        /// SelectItemCombo_Selected applies the same rule when the selection changes.
        /// </summary>
        private void ReturnSingleItem_Checked(object sender, RoutedEventArgs e)
        {
            SelectItemCombo.IsEnabled = true;
            if (((string)SelectItemCombo.SelectedItemData) == "Index")
                Index.IsEnabled = true;
            else
                Index.IsEnabled = false;
        }

        /// <summary>
        /// Disables the item combo and Index editor but keeps their values; GetResultXml writes
        /// neither while all items are returned.
        /// </summary>
        private void ReturnAllItems_Checked(object sender, RoutedEventArgs e)
        {
            SelectItemCombo.IsEnabled = false;
            Index.IsEnabled = false;
        }

        private void SelectItemCombo_Selected(object sender, EventArgs e)
        {
            if (((string)SelectItemCombo.SelectedItemData) == "Index")
                Index.IsEnabled = true;
            else
                Index.IsEnabled = false;
        }

        #endregion










        /// <summary>
        /// Reports no pending asynchronous completion, and BeginAsynchronousIsComplete does
        /// nothing.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
        }

        /// <summary>
        /// No return type is reported for this page.
        /// </summary>
        public string GetResultReturnType()
        {
            return string.Empty;
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
        }


        /// <summary>
        /// Notifies MainApplication when the plugin has completed initializing and is ready to start handling user interface events.
        /// </summary>
        /// <param name="onInitializationCompleted">An OnPluginInitializationCompleted delegate</param>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            // Expects an OnPluginInitializationCompleted delegate and calls it at once,
            // synchronously, so the host is notified during this call.
            OnPluginInitializationCompleted onInitializationCompleteFunc = onInitializationCompleted as OnPluginInitializationCompleted;
            onInitializationCompleteFunc();
        }
    }
}
