/*
 * Builds a filter editor page with two lists: input values in ParametersStack and filter lines in
 * ItemsStack. Initialize starts two asynchronous service calls whose callbacks fill those lists,
 * restoring saved inputs, filters and bracket groupings from earlier saved XML, and GetResultXml
 * writes the same SOFilters shape back. Groupings are held in _groupings as start and stop line
 * references, so their spans always follow the lines' current positions in ItemsStack. After each
 * edit, RenderGroupings redraws the brackets and CheckButtons recomputes which toolbar buttons fit
 * the selection. One loading flag per service call must clear before the loader animations stop.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using System.Collections.Generic;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using System.Windows.Input;

namespace SourceCode.WebDesigner.DesignerPlugin.General.SmartObject
{
    public partial class SmartObjectFilterPlugin : UserControl, IPlugin, IDragDrop
    {
        /// <summary>
        /// Root element returned by the fields service call, kept only when that result is not an
        /// error document; set back to null on Dispose.
        /// </summary>
        private XElement _filterFields;

        /// <summary>
        /// Pipe-delimited request string from Initialize, sent unchanged to both service calls and
        /// later split to find the read-only layout and the dropped item type.
        /// </summary>
        private string _extraData = string.Empty;
        /// <summary>
        /// Previously saved XML, either rooted at SOFilters or holding SOFilters as a child; an
        /// empty string means there is nothing to restore.
        /// </summary>
        private string _objectData = string.Empty;
        /// <summary>
        /// Stays true while loading is in progress and becomes false once loading finishes or
        /// either service call fails, so later Loaded and OnActivate calls can enable Add and hide
        /// the loaders.
        /// </summary>
        private bool _showLoaderAnimation = true;

        /// <summary>
        /// Bracket spans in creation order; RenderGroupings draws them in this order and
        /// GetResultXml saves them as index pairs in the same order.
        /// </summary>
        private List<SmartObjectGrouping> _groupings;

        private string _droppedType = string.Empty;

        /// <summary>
        /// One flag per service call; CheckFinishedLoading stops the animations only after both are
        /// false.
        /// </summary>
        private bool _isLoadingInputs = false;
        private bool _isLoadingFields = false;

        private bool _isDisposed = false;
        private bool _loaded = false;

        private bool _isDesignTimeValueOptional = true;

        /// <summary>
        /// Wizard pages passed to OnActivate; SetLoadScreenDefaults can use them only if OnActivate
        /// ran before the fields callback.
        /// </summary>
        private object[] _allPages;

        /// <summary>
        /// Sets icon and text content and labels from resources, then starts with an empty filter
        /// list, every button disabled and the move controls collapsed.
        /// </summary>
        public SmartObjectFilterPlugin()
        {
            _groupings = new List<SmartObjectGrouping>();

            InitializeComponent();

            AddButton.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.AddIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_Add);
            RemoveButton.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.DeleteIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_Remove);
            InsertButton.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.AddIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_Insert);
            GroupButton.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.GroupIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_Group);
            UngroupButton.Content = new IconTextContentControlSmall(new Sourcecode.WebDesigner.Designer.CommonButtonIcons.UngroupIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_Ungroup);

            InputsHeadingFrame.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.SmartObjectInput_Heading;
            this.NameLabel.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.SmartObjectInput_Name;
            ValueLabel.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.SmartObjectInput_Value;

            AddButton.IsEnabled = RemoveButton.IsEnabled = MoveDownButton.IsEnabled = MoveUpButton.IsEnabled = GroupButton.IsEnabled = UngroupButton.IsEnabled = false;
            MoveUpButton.Visibility = Visibility.Collapsed;
            MoveDownButton.Visibility = Visibility.Collapsed;
            MoveUpSeparator.Visibility = Visibility.Collapsed;
            UngroupSeparator.Visibility = Visibility.Collapsed;

            // CheckButtons enables Add again, because it always ends with Add enabled whatever the
            // selection.
            CheckButtons();

            //We need to detect if we need the hack for Safari on the mac(delete) not needed for any other browser.
            if (System.Windows.Browser.HtmlPage.BrowserInformation.ProductName == "Safari")
            {
                // Passing true registers the handler for handled events too, so it still runs
                // after the TextBox has already handled the key itself.
                this.DesignTimeValueTextBox.AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(this.Backspace_KeyUp), true);
            }
        }

        /// <summary>
        /// Exposes the root element of the fields service result; it is null until the fields
        /// callback stores a non-error result, and again after Dispose.
        /// </summary>
        internal XElement FilterFields
        {
            get
            {
                return this._filterFields;
            }
        }

        #region Main Buttons Clicked
        /// <summary>
        /// Appends a new empty filter line to the end of the list.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            SmartObjectFilterLine newFilterLine = new SmartObjectFilterLine(this);

            //Make sure the first line has no AND OR value.
            if (ItemsStack.Children.Count == 0)
            {
                // The first line is only a starting condition and has nothing before it to join
                // with AND or OR.
                newFilterLine.DisableAndOr();
            }

            ItemsStack.Children.Add(newFilterLine);

            //we need to scroll to the end of the page, so the user can see the new line.
            this.UpdateLayout(); //this makes sure the StackPanel.ScrollableHeight gets updated before we try to scroll to the bottom.
            // Scrolls to the new ScrollableHeight, which is only current after the UpdateLayout
            // call above.
            this.MainScroller.ScrollToVerticalOffset(MainScroller.ScrollableHeight);

            CheckButtons();
        }

        /// <summary>
        /// Deletes every selected line, dissolving each grouping that begins or ends on a deleted
        /// line across its whole span; groupings that merely pass over a deleted line stay in
        /// place.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            //Find the selected items

            List<SmartObjectFilterLine> removeItems = new List<SmartObjectFilterLine>();
            // Selected lines are collected first because ItemsStack.Children cannot be changed
            // while it is being enumerated.
            foreach (SmartObjectFilterLine current in ItemsStack.Children)
            {
                if (current.IsSelected)
                {
                    removeItems.Add(current);
                }
            }

            //We need to delete out the groupings for the items being removed
            //1. Groupings cannot be half selected, we always need the complete Grouping to be removed.
            foreach (SmartObjectFilterLine sofl in removeItems)
            {
                // Indexes are read while the removed line is still in ItemsStack, so IndexOf finds
                // it and the loop below covers the whole span.
                foreach (SmartObjectGrouping current in _groupings.ToList())
                {
                    if (current.Start == sofl || current.Stop == sofl)
                    {
                        //found the grouping that matches the item being removed.
                        int startIndex = ItemsStack.Children.IndexOf(current.Start);
                        int endIndex = ItemsStack.Children.IndexOf(current.Stop);

                        for (int i = startIndex; i <= endIndex; i++)
                        {
                            ((SmartObjectFilterLine)ItemsStack.Children[i]).RemoveGroup(current);
                        }

                        _groupings.Remove(current);
                        // The loop runs over a copy, so removing from _groupings here is safe and
                        // every grouping that starts or stops on this line is removed.
                    }
                }
                // Each line is disposed once all groupings attached to it have been detached, and
                // only then taken out of the panel below.
                sofl.Dispose();
            }

            //Remove the items themselves.
            foreach (SmartObjectFilterLine current in removeItems)
            {
                ItemsStack.Children.Remove(current);
            }
            removeItems.Clear();
            CheckButtons();
            RenderGroupings();
        }

        /// <summary>
        /// Inserts one new line above the first selected line and does nothing when nothing is
        /// selected.
        /// </summary>
        private void InsertButton_Click(object sender, RoutedEventArgs e)
        {
            int insertIndex = -1;

            foreach (SmartObjectFilterLine current in ItemsStack.Children)
            {
                if (current.IsSelected)
                {
                    //we will only add one item at a time, for now.
                    insertIndex = ItemsStack.Children.IndexOf(current);
                    break;
                }
            }

            if (insertIndex > -1)
            {
                SmartObjectFilterLine nSOF = new SmartObjectFilterLine(this);
                // After this insert, the selected line has moved to insertIndex + 1.
                ItemsStack.Children.Insert(insertIndex, nSOF);

                if (insertIndex == 0)
                {
                    //enable and / or combo on the next item. 
                    ((SmartObjectFilterLine)ItemsStack.Children[insertIndex + 1]).EnableAndOr();

                    //We don't need an and / or on this item though. its new so we wont have any condition.
                    nSOF.DisableAndOr();
                }
                else
                {
                    //we need to check if this item should be part of any existing groups.
                    foreach (SmartObjectGrouping current in _groupings)
                    {
                        int start = ItemsStack.Children.IndexOf(current.Start);
                        int stop = ItemsStack.Children.IndexOf(current.Stop);
                        if (start < insertIndex && stop > insertIndex)
                        {
                            nSOF.AddGroup(current);
                        }
                    }
                }

                // Layout runs first, so the new line has its size when the brackets are drawn.
                this.UpdateLayout();

                RenderGroupings();
                
            }
            CheckButtons();
        }

        /// <summary>
        /// Groups the span from the first to the last selected line, including any unselected lines
        /// between them.
        /// </summary>
        private void GroupButton_Click(object sender, RoutedEventArgs e)
        {
            int minindex = int.MaxValue;
            int maxindex = 0;

            //Find the start and stop for the Grouping
            foreach (SmartObjectFilterLine current in ItemsStack.Children)
            {
                if (current.IsSelected)
                {
                    int c = ItemsStack.Children.IndexOf(current);
                    if (c < minindex)
                    {
                        minindex = c;
                    }
                    if (c > maxindex)
                    {
                        maxindex = c;
                    }
                }
            }

            //add the Grouping
            if (maxindex > minindex)
            {
                SmartObjectFilterLine start = (SmartObjectFilterLine)ItemsStack.Children[minindex];
                SmartObjectFilterLine stop = (SmartObjectFilterLine)ItemsStack.Children[maxindex];
                SmartObjectGrouping gr = new SmartObjectGrouping(start, stop);
                _groupings.Add(gr);

                for (int i = minindex; i <= maxindex; i++)
                {
                    ((SmartObjectFilterLine)ItemsStack.Children[i]).AddGroup(gr);
                }
            }

            RenderGroupings();

            CheckButtons();
        }

        /// <summary>
        /// Redraws every bracket from scratch and then gives all lines, and the heading column, the
        /// same bracket area width.
        /// </summary>
        internal void RenderGroupings()
        {
            foreach (SmartObjectFilterLine sofl in this.ItemsStack.Children)
            {
                sofl.ClearRenderedGroupings();
            }

            foreach (SmartObjectGrouping sog in _groupings)
            {
                //find the max render count
                int max = 0;
                for (int i = this.ItemsStack.Children.IndexOf(sog.Start); i <= this.ItemsStack.Children.IndexOf(sog.Stop); i++)
                {
                    int groupRenderCount = ((SmartObjectFilterLine)this.ItemsStack.Children[i]).GroupRenderCount;
                    if (groupRenderCount > max)
                    {
                        max = groupRenderCount;
                    }
                }

                sog.Start.RenderGroupStart(max);
                // Only the lines strictly between Start and Stop get middle pieces; a two-line
                // grouping has none.
                for (int i = this.ItemsStack.Children.IndexOf(sog.Start) + 1; i <= this.ItemsStack.Children.IndexOf(sog.Stop) - 1; i++)
                {
                    ((SmartObjectFilterLine)this.ItemsStack.Children[i]).RenderGroupMiddle(max);
                }
                sog.Stop.RenderGroupEnd(max);
            }

            double maxWidth = 0;
            //Now we find the GroupCanvas Width
            foreach (SmartObjectFilterLine sofl in this.ItemsStack.Children)
            {
                // Lines whose canvas width is not yet measured report NaN and are ignored.
                if (!Double.IsNaN(sofl.GroupCanvasWidth) && sofl.GroupCanvasWidth > maxWidth)
                {
                    maxWidth = sofl.GroupCanvasWidth;
                }
            }

            // When no line has a positive width, the line and heading widths are left as they are.
            if (maxWidth > 0)
            {
                foreach (SmartObjectFilterLine sofl in this.ItemsStack.Children)
                {
                    sofl.GroupCanvasWidth = maxWidth;
                }

                HeadingGrid.ColumnDefinitions[1].Width = new GridLength(maxWidth, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// Removes the grouping whose Start and Stop are exactly the first and last selected lines;
        /// any other selection leaves all groupings in place.
        /// </summary>
        private void UngroupButton_Click(object sender, RoutedEventArgs e)
        {
            int minindex = int.MaxValue;
            int maxindex = 0;

            //Find the start and stop for the Grouping
            foreach (SmartObjectFilterLine current in ItemsStack.Children)
            {
                if (current.IsSelected)
                {
                    int i = ItemsStack.Children.IndexOf(current);
                    if (i < minindex)
                    {
                        minindex = i;
                    }
                    if (i > maxindex)
                    {
                        maxindex = i;
                    }
                }
            }

            // False only when nothing is selected, since minindex then stays int.MaxValue.
            if (minindex <= maxindex)
            {
                foreach (SmartObjectGrouping current in _groupings)
                {
                    if (current.Start == ItemsStack.Children[minindex] && current.Stop == ItemsStack.Children[maxindex])
                    {
                        // Removing from the list being enumerated is allowed only because the loop
                        // breaks at once after this.
                        _groupings.Remove(current);
                        foreach (SmartObjectFilterLine sofl in ItemsStack.Children)
                        {
                            sofl.RemoveGroup(current);
                        }
                        break;
                    }
                }
            }

            RenderGroupings();

            CheckButtons();
        }

        private void MoveUpButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MoveDownButton_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Recomputes every button's enabled state from the current selection and groupings, and
        /// shows the AND/OR heading column only when there are at least two lines.
        /// </summary>
        public void CheckButtons()
        {
            
           
            AddButton.IsEnabled = RemoveButton.IsEnabled = InsertButton.IsEnabled = MoveDownButton.IsEnabled = MoveUpButton.IsEnabled = GroupButton.IsEnabled = UngroupButton.IsEnabled = false;
            AddButton.IsEnabled = true;
            int selcount = 0; //the amount of selected SOF's
            bool is1Grouped = false;
            bool FirstSelected = false;
            bool LastSelected = false;
            int FirstIndex = -1;
            int FinalIndex = -1;
            //Indexes for the first selected and last items in the list. in step 3 we need to determine if there are no *unselected* items between the first and last selected items.
            bool SelectionIsUnboundless = true;

            foreach (SmartObjectFilterLine current in ItemsStack.Children)
            {
                if (current.IsSelected)
                {
                    int loc = ItemsStack.Children.IndexOf(current);

                    if (FirstIndex == -1)
                    {
                        FirstIndex = loc;
                    }
                    if (loc > FinalIndex)
                    {
                        FinalIndex = loc;
                    }
                    selcount++;
                    if (selcount > 1)
                    {
                        // selcount > 1 means an earlier line was selected, so loc is at least 1
                        // and loc - 1 is a valid index.
                        if (!(ItemsStack.Children[loc - 1] as SmartObjectFilterLine).IsSelected)
                        {
                            SelectionIsUnboundless = false;
                        }
                    }
                }
                // This checks every line, not just selected ones, so one grouping anywhere in the
                // list enables Ungroup and blocks the move buttons.
                if (current.IsItemGrouped)
                {
                    is1Grouped = true;
                }
                if (current == ItemsStack.Children[0] && current.IsSelected)
                {
                    FirstSelected = true;
                }

                if (current == ItemsStack.Children[ItemsStack.Children.Count - 1] && current.IsSelected)
                {
                    LastSelected = true;
                }
            }
                
            //1.state 0 selected - at least 1 item
            if (selcount > 0)
            {
                RemoveButton.IsEnabled = true;
                
                InsertButton.IsEnabled = true;
            }

            //2.state - more than one is selected - no groupings selected
            if (selcount > 1 & SelectionIsUnboundless) 
            {
                bool check = true;
                //Check all groupings are not equal to this grouping
                foreach (SmartObjectGrouping sg in _groupings)
                {
                    if (sg.Start == (SmartObjectFilterLine)ItemsStack.Children[FirstIndex] && sg.Stop == (SmartObjectFilterLine)ItemsStack.Children[FinalIndex])
                    {
                        check = false;
                        UngroupButton.IsEnabled = true;
                        break;
                    }
                }
                if (check)
                {
                    GroupButton.IsEnabled = true;
                }
            }
            
            //3.state - 1 or more items are grouped
            if (is1Grouped)
            {
                UngroupButton.IsEnabled = true;
            }
            //4.state - 1 item selected - itext is not the first
            if (!FirstSelected && selcount == 1 && !is1Grouped)
            {
                MoveUpButton.IsEnabled = true;
            }
            
            //5.state - 1 item selected - its not the last
            if (!LastSelected && selcount == 1 && !is1Grouped)
            {
                MoveDownButton.IsEnabled = true;
            }

            // The first line is called with a second argument of true and every later line with
            // false, matching the rule that only the first line has no AND/OR choice.
            if (ItemsStack.Children.Count > 1)
            {
                AndOrLabel.Visibility = Visibility.Visible;
                AndOrSeparator.Visibility = Visibility.Visible;
                HeadingGrid.ColumnDefinitions[2].Width = new GridLength(60, GridUnitType.Pixel);
                int count = 0;
                foreach (SmartObjectFilterLine current in ItemsStack.Children)
                {
                    if (count == 0)
                    {
                        current.UpdateColumns(true, true);
                    }
                    else
                    {
                        current.UpdateColumns(true, false);
                    }
                    count++;
                }
            }
            else 
            {
                AndOrLabel.Visibility = Visibility.Collapsed;
                AndOrSeparator.Visibility = Visibility.Collapsed;
                // Column 1 holds the bracket area that RenderGroupings widens, so with one line or
                // none it is hidden too.
                HeadingGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                HeadingGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
                foreach (SmartObjectFilterLine current in ItemsStack.Children)
                {
                    current.UpdateColumns(false, false);
                }
            }
        }
        /// <summary>
        /// Must run before the lists are shown; it stores the request and saved data and starts
        /// both service calls, whose callbacks fill the page when they finish.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            AddButton.IsEnabled = false;
            RemoveButton.IsEnabled = false;
            MoveDownButton.IsEnabled = false;
            MoveUpButton.IsEnabled = false;
            GroupButton.IsEnabled = false;
            UngroupButton.IsEnabled = false;

            //For read sharepoint v2 and read salesforce v2, we don't have a right hand menu with the buttons.
            if (xmlData.Split('|').Length == 8 && xmlData.Split('|')[7].ToLower() == "read")
            {
                FilterPanel.Visibility = Visibility.Collapsed;
                TopGrid.Height = 312;
            }

            LoaderAnimation1.StartAnimation();
            LoaderAnimation2.StartAnimation();

            _objectData = objectData;
            _extraData = xmlData;

            _isLoadingFields = true;
            _isLoadingInputs = true;

            try
            {
                FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                client.GetSmartObjectFieldsCompleted += new EventHandler<GetSmartObjectFieldsCompletedEventArgs>(c_GetSmartObjectFieldsCompleted);
                // The fields result fills ItemsStack and the inputs result fills ParametersStack;
                // the two may finish in either order.
                client.GetSmartObjectFieldsAsync(MainApplicationControl.InputData, _extraData);
            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + ex.Message, false);
                // A failed start is routed through the normal callback with an error-filled args
                // object, so the same error handling runs as for a failed reply.
                c_GetSmartObjectFieldsCompleted(null, new GetSmartObjectFieldsCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
                DisableButtons();
            }

            try
            {
                FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
                client.GetSmartObjectInputsCompleted += new EventHandler<GetSmartObjectInputsCompletedEventArgs>(c_GetSmartObjectInputsCompleted);
                client.GetSmartObjectInputsAsync(MainApplicationControl.InputData, _extraData);
            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + ex.Message, false);
                c_GetSmartObjectInputsCompleted(null, new GetSmartObjectInputsCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
            }
        }

        /// <summary>
        /// Builds one SmartObjectInputLine per child of the service result root, filling in values
        /// saved under an Inputs element when they exist.
        /// </summary>
        private void c_GetSmartObjectInputsCompleted(object sender, GetSmartObjectInputsCompletedEventArgs e)
        {
            // On a transport error the input loader stops, buttons are disabled and no lines are
            // created.
            if (e.Error != null)
            {
                _showLoaderAnimation = false;
                LoaderAnimation1.StopAnimation();
                Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message, false);
                DisableButtons();
                return;
            }

            bool isErrorInFieldData = false;
            XElement serviceFields = null;
            if (!string.IsNullOrEmpty(e.Result))
            {
                if (!string.IsNullOrEmpty(_objectData))
                {
                    XDocument data = XDocument.Parse(_objectData);
                }
                XDocument objectData = XDocument.Parse(e.Result);

                // The service reports a failure as a document whose root is named error or Error;
                // in that case no input lines are built.
                if (objectData.Root.Name == "error" || objectData.Root.Name == "Error")
                {
                    //for now we need to show the error for the child properties, we cant operate without this data. 
                    isErrorInFieldData = true;
                    Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_UnableToLoadSharepointColumsData + "\r\r" + Page.GetErrorMessage(objectData), false);
                }
                else
                {
                    serviceFields = objectData.Root;
                }
            }

            if (!isErrorInFieldData && serviceFields != null)
            {
                XDocument extraData = null;
                IEnumerable<XElement> inputs = null;
                if (!string.IsNullOrEmpty(_objectData))
                {
                    extraData = XDocument.Parse(_objectData);

                    // The saved Inputs list is found either under a root SOFilters element or
                    // under a SOFilters child of some other root; if neither exists, every line
                    // starts without a saved value.
                    if (extraData.Root.Name.LocalName == "SOFilters" && extraData.Root.Element("Inputs") != null)
                    {
                        inputs = extraData.Root.Element("Inputs").Elements();
                    }
                    else if (extraData.Root.Element("SOFilters") != null)
                    {
                        if (extraData.Root.Element("SOFilters").Element("Inputs") != null)
                        {
                            inputs = extraData.Root.Element("SOFilters").Element("Inputs").Elements();
                        }
                    }
                }

                foreach (XElement fieldData in serviceFields.Elements())
                {
                    XElement value = null;
                    if (inputs != null)
                    {
                        // Saved inputs are matched by the text of their Name element. If more than
                        // one saved input has the same name, SingleOrDefault throws.
                        XElement field = inputs.SingleOrDefault(tmp => tmp.Element("Name").Value == fieldData.Element("Name").Value);
                        if (field != null)
                        {
                            // The saved Value element holds XML as escaped text, so its text is
                            // parsed again into an element.
                            value = XElement.Parse(field.Element("Value").Value);
                        }
                    }

                    SmartObjectInputLine inLine = new SmartObjectInputLine(this, fieldData, value);
                    ParametersStack.Children.Add(inLine);
                }
            }

            _isLoadingInputs = false;
            CheckFinishedLoading();
            
        }

        /// <summary>
        /// Holds the sixth part of the request string when it has exactly six pipe-separated parts,
        /// otherwise an empty string; it is set in the fields callback.
        /// </summary>
        public string DroppedItemType
        {
            get { return _droppedType; }
        }

        /// <summary>
        /// Stores the filter field definitions, then rebuilds the saved default value, filter lines
        /// and groupings before redrawing and refreshing the buttons.
        /// </summary>
        private void c_GetSmartObjectFieldsCompleted(object sender, GetSmartObjectFieldsCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                _showLoaderAnimation = false;
                LoaderAnimation2.StopAnimation();
                Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message, false);
                DisableButtons();
                return;
            }

            bool isErrorInFieldData = false;
            if (!string.IsNullOrEmpty(e.Result))
            {
                if (!string.IsNullOrEmpty(_objectData))
                {
                    XDocument obData = XDocument.Parse(_objectData);
                }
                XDocument objectData = XDocument.Parse(e.Result);

                if (objectData.Root.Name == "error" || objectData.Root.Name == "Error")
                {
                    //for now we need to show the error for the child properties, we cant operate without this data. 
                    isErrorInFieldData = true;
                    Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_UnableToLoadSharepointColumsData + "\r\r" + Page.GetErrorMessage(objectData), false);
                }
                else
                {
                    _filterFields = objectData.Root;
                }
            }

            if (!isErrorInFieldData)
            {
                string[] vars = _extraData.Split('|');
                if (vars.Length == 6)
                {
                    _droppedType = vars[5];
                }
                else
                {
                    _droppedType = string.Empty;
                }
                if (!string.IsNullOrEmpty(_objectData))
                {
                    XDocument extraData = XDocument.Parse(_objectData);

                    IEnumerable<XElement> filters = null;
                    IEnumerable<XElement> groupings = null;
                    XElement defaultElem = null;

                    // Unlike the inputs callback, this requires Filters and Groupings elements to
                    // be present in the saved data.
                    if (extraData.Root.Name.LocalName == "SOFilters")
                    {
                        filters = extraData.Root.Element("Filters").Elements();
                        groupings = extraData.Root.Element("Groupings").Elements();
                        defaultElem = extraData.Root.Element("Default");
                    }
                    else
                    {
                        filters = extraData.Root.Element("SOFilters").Element("Filters").Elements();
                        groupings = extraData.Root.Element("SOFilters").Element("Groupings").Elements();
                        defaultElem = extraData.Root.Element("SOFilters").Element("Default");
                    }

                    //we need to set the default before we set the "on change" event for the combo box
                    if (defaultElem != null)
                    {
                        this.DesignTimeValueTextBox.Text = defaultElem.Value;
                    }

                    // All lines must be added before the groupings below, because groupings are
                    // stored as positions in ItemsStack.
                    foreach (XElement fData in filters)
                    {
                        SmartObjectFilterLine line = new SmartObjectFilterLine(this, fData);
                        ItemsStack.Children.Add(line);
                    }

                    foreach (XElement g in groupings)
                    {
                        int start = int.Parse(g.Attribute("startIndex").Value);
                        int end = int.Parse(g.Attribute("stopIndex").Value);
                        SmartObjectFilterLine startLine = (SmartObjectFilterLine)ItemsStack.Children[start];
                        SmartObjectFilterLine endLine = (SmartObjectFilterLine)ItemsStack.Children[end];
                        SmartObjectGrouping nG = new SmartObjectGrouping(startLine, endLine);

                        for (int i = start; i <= end; i++)
                        {
                            ((SmartObjectFilterLine)ItemsStack.Children[i]).AddGroup(nG);
                        }

                        _groupings.Add(nG);
                    }
                }
                CheckButtons();
                RenderGroupings();
            }
            else
            {
                // When the fields data is an error document, no lines are restored and the buttons
                // stay disabled.
                DisableButtons();
            }

            // Runs even after an error, so the options page still gets a chance to fill its
            // combos.
            SetLoadScreenDefaults();

            _isLoadingFields = false;
            CheckFinishedLoading();
        }

        /// <summary>
        /// Each callback calls this after clearing its own flag; only the second to finish actually
        /// stops the animations.
        /// </summary>
        private void CheckFinishedLoading()
        {
            if (!_isLoadingInputs && !_isLoadingFields)
            {
                _showLoaderAnimation = false;
                if (!_isLoadingInputs)
                {
                    LoaderAnimation1.StopAnimation();
                }
                
                if (!_isLoadingFields)
                {
                    LoaderAnimation2.StopAnimation();
                }
            }
        }

        /// <summary>
        /// Leaves InsertButton as it was.
        /// </summary>
        private void DisableButtons()
        {
            AddButton.IsEnabled = false;
            RemoveButton.IsEnabled = false;
            GroupButton.IsEnabled = false;
            UngroupButton.IsEnabled = false;
            MoveUpButton.IsEnabled = false;
            MoveDownButton.IsEnabled = false;
        }

        #region Interface Members

        public event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>
        /// Checks input lines before filter lines and stops at the first failure, so at most one
        /// line is asked to show a message.
        /// </summary>
        public bool CanFinish(bool showMessage)
        {
            foreach (SmartObjectInputLine current in ParametersStack.Children)
            {
                if (!current.CanFinish(showMessage))
                {
                    return false;
                }
            }

            foreach (SmartObjectFilterLine current in ItemsStack.Children)
            {
                if (!current.CanFinish(showMessage))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the SOFilters XML that the two callbacks read back: the default value in CDATA,
        /// each line's own XML, groupings as current start and stop positions, and then the inputs.
        /// Example grouping element: &lt;Grouping startIndex="1" stopIndex="3" /&gt;.
        /// </summary>
        public string GetResultXml()
        {
            StringBuilder output = new StringBuilder();
            output.Append("<SOFilters>");
            output.Append("<Default><![CDATA[" + this.DesignTimeValue + "]]></Default>");
            output.Append("<Filters>");
            foreach (SmartObjectFilterLine current in ItemsStack.Children)
            {
                output.Append(current.GetXml());
            }
            output.Append("</Filters>");

            output.Append("<Groupings>");
            foreach (SmartObjectGrouping current in _groupings)
            {
                output.Append("<Grouping startIndex=\"" + ItemsStack.Children.IndexOf(current.Start) + "\" stopIndex=\"" + ItemsStack.Children.IndexOf(current.Stop) + "\" />");
            }
            output.Append("</Groupings>");

            output.Append("<Inputs>");
            foreach (SmartObjectInputLine current in ParametersStack.Children)
            {
                output.Append(current.GetXml());
            }
            output.Append("</Inputs>");
            output.Append("</SOFilters>");
            return output.ToString();
        }

        public string GetResultDisplayText()
        {
            return string.Empty;
        }

        public int HelpId
        {
            // Fixed help identifier reported to the host.
            get { return 10163; }
        }

        public string ContextBrowserType
        {
            get { return "Plugin"; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Marks the page disposed and disposes every filter line before emptying the list; the
        /// input lines in ParametersStack are left in place.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            _allPages = null;
            foreach (SmartObjectFilterLine current in ItemsStack.Children)
            {
                current.Dispose();
            }
            ItemsStack.Children.Clear();
            _filterFields = null;
        }

        /// <summary>
        /// Offers the drag to input lines first and then filter lines; the first line that returns
        /// a responder handles it.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop responder = null;

            foreach (SmartObjectInputLine current in ParametersStack.Children)
            {
                responder = current.OnDragOver(dragData, e);
                if (responder != null)
                {
                    break;
                }
            }

            if (responder == null)
            {

                foreach (SmartObjectFilterLine current in ItemsStack.Children)
                {
                    responder = current.OnDragOver(dragData, e);
                    if (responder != null)
                    {
                        break;
                    }
                }
            }
            return responder;
        }

        /// <summary>
        /// Every line is told about the leave, whichever one accepted the drag.
        /// </summary>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            foreach (SmartObjectInputLine current in ParametersStack.Children)
            {
                current.OnDragLeave(dragdata, e);
            }

            foreach (SmartObjectFilterLine current in ItemsStack.Children)
            {
                current.OnDragLeave(dragdata, e);
            }
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
            
        }

        /// <summary>
        /// Called by a line when it is clicked. With Ctrl held, the click toggles only that line;
        /// without Ctrl, every other line is deselected and the clicked line becomes selected, even
        /// if it was already selected.
        /// </summary>
        internal void Select(SmartObjectFilterLine smartObjectFilterLine, MouseEventArgs e)
        {
            bool multiSelect = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            foreach (SmartObjectFilterLine current in ItemsStack.Children)
            {
                if (current != smartObjectFilterLine && !multiSelect)
                {
                    current.IsSelected = false;
                    // Deselected lines recheck the pointer position so their hover look matches
                    // the current mouse state.
                    current.CheckMouseOver(e);
                }
                if (current == smartObjectFilterLine)
                {
                    if (current.IsSelected & multiSelect)
                    {
                        current.IsSelected = false;
                        current.CheckMouseOver(e);
                    }
                    else
                    {
                        current.IsSelected = true;
                    }
                }
            }
            CheckButtons();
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

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        /// <summary>
        /// The first Loaded event refreshes buttons, keeps Add disabled until loading ends and
        /// draws the brackets. Later Loaded events re-enable Add and hide the loaders if loading
        /// has already finished.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            if (!_loaded)
            {
                _loaded = true;
                CheckButtons();
                AddButton.IsEnabled = false;
                RenderGroupings();
            }
            else
            {
                if (!_showLoaderAnimation)
                {
                    AddButton.IsEnabled = true;
                    LoaderAnimation1.Visibility = Visibility.Collapsed;
                    LoaderAnimation2.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Used to set the defaults, but since its the last part to load, need to check the xml also to set the dropdowns
        /// </summary>
        private void SetLoadScreenDefaults()
        {
            if (_allPages != null)
            {
                foreach (object current in _allPages)
                {
                    if (current is SmartObjectFilterOptions)
                    {
                        (current as SmartObjectFilterOptions).LoadCombos(_allPages);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the wizard pages for SetLoadScreenDefaults and, if loading is already over,
        /// enables Add and stops both loaders.
        /// </summary>
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            _allPages = allPages;

            if (!_showLoaderAnimation)
            {
                AddButton.IsEnabled = true;
                LoaderAnimation1.StopAnimation();
                LoaderAnimation2.StopAnimation();
            }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            // Returning false tells the host there is no asynchronous completion step to wait for.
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
        /// Invokes the host callback at once rather than after the service calls finish; the
        /// argument must be an OnPluginInitializationCompleted delegate.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted).Invoke();
        }

        public bool IsDesignTimeValueOptional
        {
            get { return _isDesignTimeValueOptional; }
            set { _isDesignTimeValueOptional = value; }
        }

        /// <summary>
        /// The text of DesignTimeValueTextBox, written into the Default element by GetResultXml and
        /// restored from it by the fields callback.
        /// </summary>
        public string DesignTimeValue
        {
            get { return DesignTimeValueTextBox.Text; }
        }

        #region Backspace key hack

        #region Textbox hack
        // Safari also does not allow capturing both backspace and delete character. 

        private void Backspace_KeyUp(object sender, KeyEventArgs e)
        {
            // The handler is attached only to DesignTimeValueTextBox, so sender is always a
            // TextBox.
            TextBox textbox = (TextBox)sender;

            // If the delete key was pressed, delete selected text.
            if (e.Key == Key.Back && textbox.Text.Length > 0)
            {
                int index = textbox.SelectionStart;
                // With no selection, the character before the caret is removed. Example: "abc"
                // with the caret at 2 becomes "ac" with the caret at 1. With a selection, the
                // selected range is removed instead. With the caret at 0 and no selection,
                // Remove(0, 0) leaves the text unchanged.
                if (textbox.SelectionLength == 0 && textbox.SelectionStart != 0)
                {
                    textbox.Text = textbox.Text.Remove(index - 1, 1);
                    textbox.SelectionStart = index - 1;
                }
                else
                {
                    textbox.Text = textbox.Text.Remove(index, textbox.SelectionLength);
                    textbox.SelectionStart = index;
                }
            }
        }

        #endregion
        #endregion

        #endregion




        /// <summary>
        /// A bracket span recorded only by its first and last lines; which lines lie inside it is
        /// worked out each time from their current positions in ItemsStack.
        /// </summary>
        internal class SmartObjectGrouping
        {
            private SmartObjectFilterLine _start;
            private SmartObjectFilterLine _stop;

            public SmartObjectGrouping(SmartObjectFilterLine start, SmartObjectFilterLine stop)
            {
                _start = start;
                _stop = stop;
            }

            public SmartObjectFilterLine Start
            {
                get { return this._start; }
            }

            public SmartObjectFilterLine Stop
            {
                get { return this._stop; }
            }
        }
    }
}
