/*
 * Edits the filter rows and nested groups of a conditional start rule as a wizard page. The
 * constructor copies the saved FilterLine entries, reads list and site settings from the host's
 * input XML, builds a SOAP client and calls Initialize, which requests the list's fields
 * asynchronously. When PopulateFieldsCompleted receives them, it turns the saved lines into row
 * controls in ItemsStack and rebuilds the saved groups as UIGroup objects. The button handlers
 * then add, insert, remove, group and ungroup rows, and most of them end with RenderGroupings and
 * CheckButtons to redraw the brackets and refresh the buttons. IsComplete validates every row, and
 * GetData turns the rows back into a ConditionalStartRule.
 */
using SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties;
using SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.Page;
using System.Xml.XPath;
using Sourcecode.WebDesigner.Designer.Loaders;
using SourceCode.SharePoint15.WorkflowIntegration.Objects;

namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings
{
    public partial class ConditionalStartFilterPlugin : UserControl, IPlugin, IDragDrop, IWizardControl
    {
        private WizardContainer _wizardContainer;
        /// <summary>
        /// Fields returned by the list-fields call, read by rows through FilterFields. Dispose sets
        /// this to null, which makes a late service reply return early.
        /// </summary>
        private List<SharePointField> _filterFields;
        /// <summary>
        /// Groups currently shown. Each holds its bounding rows by reference, so their positions
        /// are recomputed with IndexOf after rows move.
        /// </summary>
        private List<UIGroup> _uiGroupings;
        private readonly SharePoint15ServiceSoapClient _soapClient;
        /// <summary>
        /// Kept so the completion handler is attached to the client only once, however often
        /// Initialize runs.
        /// </summary>
        private EventHandler<GetSPListFieldsCompletedEventArgs> _getSPListFieldsCompletedEventArgs;
        private bool _isLoadingInputs;
        private bool _isLoadingFields;
        /// <summary>
        /// Saved lines from the incoming rule. They become row controls only after the field list
        /// has arrived.
        /// </summary>
        private List<FilterLine> _filterLines;
        private readonly string _hostServerConnectionString = string.Empty;
        private string _siteUrl = string.Empty;
        private string _extraData = string.Empty;
        private bool _okClicked;
        private string _objectData = string.Empty;
        public bool IsDocumentLibraryEvent;
        /// <summary>
        /// Cleared when loading has ended with an error. UserControl_Loaded and OnActivate then
        /// enable Add instead of leaving the loader running.
        /// </summary>
        private bool _showLoaderAnimation = true;
        private bool _isComplete = true;
        private string _droppedType = string.Empty;
        public bool IsItemUpdatedEvent;
        private bool _isDesignTimeValueOptional = true;
        private string _sharePointRootWebUrl;
        private string _sharePointSubSiteUrl;

        public ConditionalStartRule ConditionalStartRule
        {
            get; set;
        }

        public Guid ListId { get; set; }

        internal List<SharePointField> FilterFields
        {
            get { return _filterFields; }
        }

        /// <summary>
        /// Takes the page title, the rule being edited (which may be null) and an event type. It
        /// reads settings and starts the field request; rows appear only when the reply arrives.
        /// </summary>
        public ConditionalStartFilterPlugin(string pageTitle, ConditionalStartRule conditionalStartRule, int eventType)
        {
            InitializeComponent();

            PageTitle = pageTitle;
            ConditionalStartRule = conditionalStartRule;
            _filterLines = new List<FilterLine>();
            _uiGroupings = new List<UIGroup>();
            _filterFields = new List<SharePointField>();
            // The event type argument decides this flag only when no rule is given; a non-null
            // rule's own EventType overrides it below.
            IsItemUpdatedEvent = eventType == 10002;



            if (conditionalStartRule != null)
            {
                IsItemUpdatedEvent = conditionalStartRule.EventType == 10002;
                // load the active params
                foreach (IResolvable resolvable in conditionalStartRule.Filters)
                {
                    // Only FilterLine entries become rows; other IResolvable filters in the rule
                    // are not kept here.
                    if (resolvable is FilterLine)
                    {
                        _filterLines.Add(resolvable as FilterLine);
                    }
                }
            }

            // InputData is expected to be XML with an InputData root holding Property elements,
            // each with a Name and a Value child.
            XDocument xDocument = XDocument.Parse(MainApplicationControl.InputData);

            // The sub-site and root web URLs are optional. Each is read only when its property
            // exists; otherwise the field stays null and is passed that way to the service.
            if (xDocument.XPathSelectElement("InputData/Property[Name='SharePointSiteRelativeUrl']") != null)
            {
                XElement subSiteUrl = xDocument.XPathSelectElement("InputData/Property[Name='SharePointSiteRelativeUrl']").Element("Value");
                if (subSiteUrl != null)
                {
                    _sharePointSubSiteUrl = subSiteUrl.Value;
                }
            }


            if (xDocument.XPathSelectElement("InputData/Property[Name='SharePointRootWebUrl']") != null)
            {
                XElement rootWebUrl = xDocument.XPathSelectElement("InputData/Property[Name='SharePointRootWebUrl']").Element("Value");
                if (rootWebUrl != null)
                {
                    _sharePointRootWebUrl = rootWebUrl.Value;
                }
            }

            // capture the Document Liabrary property and any other event that we need for sending to the web service
            XElement docLibProperty = xDocument.XPathSelectElement("InputData/Property[Name='IsDocLib']").Element("Value");
            // The IsDocLib lookup above, and those for SmartObjectServer, SharePointListID and
            // SharePointSiteURL below, call Element on the property without first checking that it
            // exists. The input must therefore contain all four, and only a missing Value child is
            // tolerated. Boolean.Parse accepts "true" or "false" in any case.
            if (docLibProperty != null)
            {
                IsDocumentLibraryEvent = Boolean.Parse(docLibProperty.Value);
            }

            XElement smartObjectServer = xDocument.XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value");
            if (smartObjectServer != null)
            {
                _hostServerConnectionString = smartObjectServer.Value;
            }

            XElement prop = xDocument.XPathSelectElement("InputData/Property[Name='SharePointListID']").Element("Value");
            if (prop != null)
            {
                // new Guid throws a FormatException when the text is not a GUID. An absent Value
                // leaves ListId as Guid.Empty.
                ListId = new Guid(prop.Value);
            }

            XElement siteURLProperty = xDocument.XPathSelectElement("InputData/Property[Name='SharePointSiteURL']").Element("Value");
            if (siteURLProperty != null)
            {
                _siteUrl = siteURLProperty.Value;
            }

            AddButton.Content = new IconTextContentControlSmall(new AddIcon14(), "Add");
            RemoveButton.Content = new IconTextContentControlSmall(new DeleteIcon14(), "Remove");
            InsertButton.Content = new IconTextContentControlSmall(new AddIcon14(), "Insert");
            GroupButton.Content = new IconTextContentControlSmall(new GroupIcon14(), "Group");
            UngroupButton.Content = new IconTextContentControlSmall(new UngroupIcon14(), "UnGroup");

            // These are disabled for this version
            MoveUpButton.Visibility = Visibility.Collapsed;
            MoveDownButton.Visibility = Visibility.Collapsed;
            MoveUpSeparator.Visibility = Visibility.Collapsed;
            UngroupSeparator.Visibility = Visibility.Collapsed;

            // The service address is the application root URL followed by the service path from
            // resources. An address starting with https selects transport security; anything else
            // uses none.
            EndpointAddress address = new EndpointAddress(MainApplicationControl.RootURL + Properties.Resources.SharePointServiceLocation);
            var smo = Common.GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            // Created before the Initialize call at the end of the constructor, which needs this
            // client and the connection, URL and list values read above to start the field
            // request.
            _soapClient = new SharePoint15ServiceSoapClient(smo, address);


            // call Initialize the control
            Initialize(string.Empty, string.Empty);
        }

        /// <summary>
        /// Removes every selected row. Any group whose first or last row is removed is dissolved
        /// and its marker taken off every row in its span, while groups that only contain a removed
        /// row in their interior keep their bounds. Groups are resolved and rows disposed before
        /// any row leaves ItemsStack, so IndexOf still finds the bounds. UpdateGroupIndexes then
        /// renumbers the groups that remain.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            List<ConditionalStartFilterLine> collection = new List<ConditionalStartFilterLine>();
            foreach (ConditionalStartFilterLine item in ItemsStack.Children)
            {
                if (item.IsSelected) collection.Add(item);
            }

            foreach (ConditionalStartFilterLine filterItem in collection)
            {
                foreach (UIGroup g in _uiGroupings.ToList())
                {
                    if (g.Start == filterItem || g.Stop == filterItem)
                    {
                        int start = ItemsStack.Children.IndexOf(g.Start);
                        int stop = ItemsStack.Children.IndexOf(g.Stop);
                        for (int i = start; i <= stop; i++)
                        {
                            ((ConditionalStartFilterLine)ItemsStack.Children[i]).RemoveGroup(g);
                        }

                        // The loop runs over a copy because _uiGroupings is modified here, so every
                        // group bounded by this row is dissolved.
                        _uiGroupings.Remove(g);
                    }
                }
                filterItem.Dispose();
            }
            foreach (ConditionalStartFilterLine item in collection)
            {
                ItemsStack.Children.Remove(item);
            }
            collection.Clear();
            UpdateGroupIndexes();

            CheckButtons();
            RenderGroupings();
        }

        /// <summary>
        /// Inserts a new empty row above the first selected row. When nothing is selected,
        /// insertPosition stays -1 and only the buttons are refreshed.
        /// </summary>
        private void InsertButton_Click(object sender, RoutedEventArgs e)
        {
            int insertPosition = -1;
            foreach (ConditionalStartFilterLine item in ItemsStack.Children)
            {
                if (item.IsSelected)
                {
                    insertPosition = ItemsStack.Children.IndexOf(item);
                    break;
                }
            }

            if (insertPosition > -1)
            {
                ConditionalStartFilterLine newLine = new ConditionalStartFilterLine(this);
                ItemsStack.Children.Insert(insertPosition, newLine);

                // A row at the top has no row before it to join, so its and/or choice is disabled,
                // and the row it pushed down gets one.
                if (insertPosition == 0)
                {
                    ((ConditionalStartFilterLine)ItemsStack.Children[insertPosition + 1]).EnableAndOr();
                    newLine.DisableAndOr();
                }
                else
                {
                    // Positions here are read after the insert, so a group's stop has already
                    // moved down. Example: a group on rows 0-2 ("Group 1-3") with an insert at 1
                    // gives start 0 and stop 3, so the new row joins and the group gets a new
                    // FilterGroup named "Group 1-4". Inserting at a group's own start pushes that
                    // start down and leaves the new row outside the group.
                    foreach (UIGroup g in _uiGroupings)
                    {
                        int stack1 = ItemsStack.Children.IndexOf(g.Start);
                        int stack2 = ItemsStack.Children.IndexOf(g.Stop);

                        if (stack1 < insertPosition && stack2 > insertPosition)
                        {
                            int createGroupStart = stack1 + 1;
                            int createGroupStop = stack2 + 1;

                            FilterGroup fg = new FilterGroup("Group " + createGroupStart + "-" + createGroupStop);
                            fg.StartIndex = createGroupStart;
                            fg.StopIndex = createGroupStop;
                            g.FilterGroup = fg;
                            newLine.AddGroup(g);
                        }
                    }
                }

                UpdateGroupIndexes();

                UpdateLayout();
                RenderGroupings();
            }

            CheckButtons();
        }

        /// <summary>
        /// Rewrites each group's 1-based StartIndex and StopIndex from the current positions of its
        /// rows. The text passed to the FilterGroup constructor is not updated.
        /// </summary>
        private void UpdateGroupIndexes()
        {
            foreach (UIGroup g in _uiGroupings)
            {
                g.FilterGroup.StartIndex = ItemsStack.Children.IndexOf(g.Start) + 1;
                g.FilterGroup.StopIndex = ItemsStack.Children.IndexOf(g.Stop) + 1;
            }
        }

        /// <summary>
        /// Groups the span from the first to the last selected row, including any unselected rows
        /// between them. At least two rows must be selected (stop &gt; start); otherwise only the
        /// display and the buttons refresh. Example: selected rows at positions 1 and 3 create a
        /// UIGroup over rows 1-3 whose FilterGroup is "Group 2-4", with StartIndex 2 and StopIndex
        /// 4.
        /// </summary>
        private void GroupButton_Click(object sender, RoutedEventArgs e)
        {
            // Starting at Int32.MaxValue and 0 lets the first selected position replace both
            // bounds.
            int start = Int32.MaxValue;
            int stop = 0;

            foreach (ConditionalStartFilterLine item in ItemsStack.Children)
            {
                if (item.IsSelected)
                {
                    int position = ItemsStack.Children.IndexOf(item);
                    if (position < start)
                    {
                        start = position;
                    }

                    if (position > stop)
                    {
                        stop = position;
                    }
                }
            }

            if (stop > start)
            {
                ConditionalStartFilterLine top = (ConditionalStartFilterLine)ItemsStack.Children[start];
                ConditionalStartFilterLine bottom = (ConditionalStartFilterLine)ItemsStack.Children[stop];

                UIGroup ug = new UIGroup(top, bottom);

                int createGroupStart = start + 1;
                int createGroupStop = stop + 1;

                FilterGroup fg = new FilterGroup("Group " + createGroupStart + "-" + createGroupStop);
                fg.StartIndex = createGroupStart;
                fg.StopIndex = createGroupStop;
                ug.FilterGroup = fg;

                _uiGroupings.Add(ug);

                for (int i = start; i <= stop; i++)
                {
                    ((ConditionalStartFilterLine)ItemsStack.Children[i]).AddGroup(ug);
                }
            }

            RenderGroupings();
            CheckButtons();
        }

        /// <summary>
        /// Removes only the group whose bounds are exactly the first and last selected rows. A
        /// selection that covers part of a group, or lies inside it, removes nothing.
        /// </summary>
        private void UngroupButton_Click(object sender, RoutedEventArgs e)
        {
            int start = Int32.MaxValue;
            int stop = 0;

            foreach (ConditionalStartFilterLine item in ItemsStack.Children)
            {
                if (item.IsSelected)
                {
                    int position = ItemsStack.Children.IndexOf(item);
                    if (position < start)
                    {
                        start = position;
                    }

                    if (position > stop)
                    {
                        stop = position;
                    }
                }
            }

            // With nothing selected, start stays at Int32.MaxValue, so no group is searched.
            if (start <= stop)
            {
                foreach (UIGroup g in _uiGroupings)
                {
                    if (g.Start == ItemsStack.Children[start] && g.Stop == ItemsStack.Children[stop])
                    {
                        // The list changes inside the foreach, but break follows at once, so the
                        // enumerator is never advanced after the change.
                        _uiGroupings.Remove(g);

                        foreach (ConditionalStartFilterLine item in ItemsStack.Children)
                        {
                            item.RemoveGroup(g);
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

        /// <summary>
        /// Appends a new row at the bottom and scrolls to it. UpdateLayout runs first so that
        /// ScrollableHeight includes the new row. The first row in an empty list has its and/or
        /// disabled because nothing precedes it.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            ConditionalStartFilterLine line = new ConditionalStartFilterLine(this, null);

            if (ItemsStack.Children.Count == 0)
            {
                line.DisableAndOr();
            }

            ItemsStack.Children.Add(line);

            UpdateLayout();
            MainScroller.ScrollToVerticalOffset(MainScroller.ScrollableHeight);

            CheckButtons();
        }

        /// <summary>
        /// Recomputes which toolbar buttons are enabled from the current selection, then sets the
        /// header and row column layout for the and/or column.
        /// </summary>
        public void CheckButtons()
        {
            Button add = AddButton;
            Button remove = RemoveButton;
            Button insert = InsertButton;
            Button group = GroupButton;
            Button ungroup = UngroupButton;

            // Every button starts disabled, and only the checks below turn any back on. Add is
            // always re-enabled.
            AddButton.IsEnabled = RemoveButton.IsEnabled = InsertButton.IsEnabled = GroupButton.IsEnabled
                = UngroupButton.IsEnabled = MoveUpButton.IsEnabled = MoveDownButton.IsEnabled = false;

#pragma warning disable 168
            AddButton.IsEnabled = true;
            int selectedCount = 0;
            bool hasGroupedSelected = false;
            bool upButtonDisabled = false;
            bool downButtonDisabled = false;
            int firstSelectedPosition = -1;
            int lastSelectedPosition = -1;
            bool contiguousSelection = true;
            foreach (ConditionalStartFilterLine item in ItemsStack.Children)
            {
                if (item.IsSelected)
                {
                    int position = ItemsStack.Children.IndexOf(item);
                    if (firstSelectedPosition == -1)
                    {
                        firstSelectedPosition = position;
                    }
                    if (position > lastSelectedPosition)
                    {
                        lastSelectedPosition = position;
                    }

                    selectedCount++;
                    if (selectedCount > 1)
                    {
                        // Contiguity is checked by requiring the row just before each later
                        // selected row to be selected too. Example: selections at 1 and 2 are
                        // contiguous; at 1 and 3, row 2 is unselected, so contiguousSelection
                        // becomes false.
                        if (!((ConditionalStartFilterLine)ItemsStack.Children[position - 1]).IsSelected)
                        {
                            contiguousSelection = false;
                        }
                    }
                }

                // Set when any row in the list is grouped, whether or not it is selected, and that
                // alone enables Ungroup below.
                if (item.IsItemGrouped) hasGroupedSelected = true;

                if (item == ItemsStack.Children[0] && item.IsSelected) upButtonDisabled = true;
                if (item == ItemsStack.Children[ItemsStack.Children.Count - 1] && item.IsSelected) downButtonDisabled = true;
            }

            if (selectedCount > 0)
            {
                RemoveButton.IsEnabled = true;
                InsertButton.IsEnabled = true;
            }
            // With two or more contiguous rows selected, Ungroup is offered when a group spans
            // exactly those rows; otherwise Group is offered.
            if (selectedCount > 1 & contiguousSelection)
            {
                bool groupMinusGroup = true;
                foreach (UIGroup g in _uiGroupings)
                {
                    if (g.Start == (ConditionalStartFilterLine)ItemsStack.Children[firstSelectedPosition] && g.Stop == (ConditionalStartFilterLine)ItemsStack.Children[lastSelectedPosition])
                    {
                        groupMinusGroup = false;
                        UngroupButton.IsEnabled = true;
                        break;
                    }
                }
                if (groupMinusGroup)
                {
                    GroupButton.IsEnabled = true;
                }
            }


            if (hasGroupedSelected)
            {
                UngroupButton.IsEnabled = true;
            }

            // Move up and down need exactly one selected row, not at the matching end of the list,
            // and no grouped rows. Both buttons stay collapsed from the constructor.
            if (!upButtonDisabled && selectedCount == 1 && !hasGroupedSelected)
            {
                MoveUpButton.IsEnabled = true;
            }

            if (!downButtonDisabled && selectedCount == 1 && !hasGroupedSelected)
            {
                MoveDownButton.IsEnabled = true;
            }
#pragma warning restore 168

            // With two or more rows, the and/or header column is shown at 60 pixels, and the first
            // row gets true as its second UpdateColumns argument while the others get false. With
            // one row or none, the and/or and group header columns are set to zero width.
            if (ItemsStack.Children.Count > 1)
            {
                AndOrLabel.Visibility = Visibility.Visible;
                AndOrSeparator.Visibility = Visibility.Visible;
                HeadingGrid.ColumnDefinitions[2].Width = new GridLength(60, GridUnitType.Pixel);
                int count = 0;
                foreach (ConditionalStartFilterLine item in ItemsStack.Children)
                {
                    if (count == 0)
                    {
                        item.UpdateColumns(true, true);
                    }
                    else
                    {
                        item.UpdateColumns(true, false);
                    }

                    count++;
                }
            }
            else
            {
                AndOrLabel.Visibility = Visibility.Collapsed;
                AndOrSeparator.Visibility = Visibility.Collapsed;
                HeadingGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                HeadingGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
                foreach (ConditionalStartFilterLine item in ItemsStack.Children)
                {
                    item.UpdateColumns(false, false);
                }
            }



        }

        /// <summary>
        /// Fills currentGroup.parentGroups with groups that share one bound with it and extend past
        /// the other. Example: for a group on rows 2-3, a group on rows 2-5 (same start, later
        /// stop) or on rows 0-3 (earlier start, same stop) is added. A group on rows 0-5, which
        /// encloses it on both sides, is not added by these tests.
        /// </summary>
        internal void GetParentGroupCount(List<UIGroup> allGroups, UIGroup currentGroup)
        {
            int currentStart = ItemsStack.Children.IndexOf(currentGroup.Start);
            int currentStop = ItemsStack.Children.IndexOf(currentGroup.Stop);

            foreach (UIGroup group in allGroups)
            {
                if (currentGroup.Start != group.Start || currentGroup.Stop != group.Stop)
                {
                    int checkStart = ItemsStack.Children.IndexOf(group.Start);
                    int checkStop = ItemsStack.Children.IndexOf(group.Stop);

                    if ((currentStart == checkStart && currentStop < checkStop) ||
                        (currentStart > checkStart && currentStop == checkStop))
                    {
                        currentGroup.parentGroups.Add(group);
                    }
                }
            }
        }

        /// <summary>
        /// Fills currentGroup.childGroups with groups that start at or after its start and end at
        /// or before its stop, other than one with identical bounds. Example: for a group on rows
        /// 1-4, groups on rows 1-2, 2-3 and 3-4 are children, and a group on rows 0-2 is not. Level
        /// is computed from these lists.
        /// </summary>
        internal void GetChildGroupCount(List<UIGroup> allGroups, UIGroup currentGroup)
        {
            int currentStart = ItemsStack.Children.IndexOf(currentGroup.Start);
            int currentStop = ItemsStack.Children.IndexOf(currentGroup.Stop);

            foreach (UIGroup group in allGroups)
            {
                if (currentGroup.Start != group.Start || currentGroup.Stop != group.Stop)
                {
                    int checkStart = ItemsStack.Children.IndexOf(group.Start);
                    int checkStop = ItemsStack.Children.IndexOf(group.Stop);

                    if ((currentStart == checkStart && currentStop >= checkStop) ||
                        (currentStart < checkStart && currentStop >= checkStop))
                    {
                        currentGroup.childGroups.Add(group);
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the bracket markers beside the rows. It recomputes every group's child and
        /// parent lists and finds the deepest Level. It then sizes each row's grouping area for
        /// that depth and draws each group's start, middle and end rows at the group's own level.
        /// Finally it widens every row's group canvas, and the header column, to the widest one so
        /// the rows line up.
        /// </summary>
        internal void RenderGroupings()
        {
            // get grouping info
            if (_uiGroupings.Count > 0)
            {
                foreach (var group in _uiGroupings)
                {
                    group.childGroups.Clear();
                    group.parentGroups.Clear();
                    GetChildGroupCount(_uiGroupings, group);
                    GetParentGroupCount(_uiGroupings, group);
                }
            }


            // reset grouping count and rendered groups
            foreach (ConditionalStartFilterLine item in ItemsStack.Children)
            {
                item.ClearRenderedGroupings();
            }

            int maxLevel = 0;
            if (_uiGroupings.Count > 0)
            {
                // Level is 1 for a group with no children and one more than its deepest child
                // otherwise. Example: groups on rows 1-4 and 2-3 give levels 2 and 1, so maxLevel
                // is 2; with no groups it stays 0.
                maxLevel = _uiGroupings.Max(x => x.Level);
            }
            else
            {
                maxLevel = 0;
            }


            // update the group widths
            foreach (ConditionalStartFilterLine item in ItemsStack.Children) item.UpdateGroupingWidth2(maxLevel);

            // clear the group display data
            foreach (ConditionalStartFilterLine item in ItemsStack.Children) item.ClearRenderedGroupings();

            // loop through each UIGrouping
            foreach (UIGroup g in _uiGroupings)
            {
                // work out rendering level

                int renderCount = 0;
                for (int i = ItemsStack.Children.IndexOf(g.Start); i <= ItemsStack.Children.IndexOf(g.Stop); i++)
                {
                    int count = ((ConditionalStartFilterLine)ItemsStack.Children[i]).GroupRenderCount;
                    if (count > renderCount)
                    {
                        renderCount = count;
                    }
                }
                renderCount++;

                // start
                g.Start.RenderGroupStart(maxLevel, g.Level);

                // middle
                for (int i = ItemsStack.Children.IndexOf(g.Start) + 1; i <= ItemsStack.Children.IndexOf(g.Stop) - 1; i++)
                {
                    ((ConditionalStartFilterLine)ItemsStack.Children[i]).RenderGroupMiddle(maxLevel, g.Level);
                }

                // end
                g.Stop.RenderGroupEnd(maxLevel, g.Level);
            }


            // NaN canvas widths are skipped. When no row has a positive width, nothing is resized.
            double totalGroupWidth = 0;
            foreach (ConditionalStartFilterLine item in ItemsStack.Children)
            {
                if (!Double.IsNaN(item.GroupCanvasWidth) && item.GroupCanvasWidth > totalGroupWidth)
                {
                    totalGroupWidth = item.GroupCanvasWidth;
                }
            }

            if (totalGroupWidth > 0)
            {
                foreach (ConditionalStartFilterLine item in ItemsStack.Children)
                {
                    item.GroupCanvasWidth = totalGroupWidth;
                }

                HeadingGrid.ColumnDefinitions[1].Width = new GridLength(totalGroupWidth, GridUnitType.Pixel);
            }
        }

        public void PopulateFields()
        {
        }

        /// <summary>
        /// Handles the asynchronous list-fields reply. A reply that arrives after Dispose finds
        /// FilterFields null and is ignored.
        /// </summary>
        public void PopulateFieldsCompleted(object sender, GetSPListFieldsCompletedEventArgs e)
        {
            if (FilterFields == null)
            {
                return;
            }

            // A failure comes either as an exception in e.Error or as a result string beginning
            // with "<Error>". The shown message is the exception message or the text content of
            // that error XML, and the saved rows are not built.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                _showLoaderAnimation = false;
                LoaderAnimation1.StopAnimation();
                string message;
                if (e.Error != null)
                {
                    message = e.Error.Message;
                }
                else
                {
                    message = XElement.Parse(e.Result).Value;
                }

                MainPage.ShowMessage(message, false);
                return;
            }

            // The result holds SharePointField elements under a SharePointFieldsCollection
            // element, and each one becomes a SharePointField in FilterFields.
            if (!String.IsNullOrEmpty(e.Result))
            {
                foreach (var element in XElement.Parse(e.Result).Element("SharePointFieldsCollection").Elements("SharePointField"))
                {
                    var sharePointField = SharePointField.Parse(element);

                    FilterFields.Add(sharePointField);

                    // For a document library with the item-updated flag set, a field gets a copy
                    // when its SourceId parses as this list's Guid and it is not already a before
                    // value. The copy is marked BeforeProperty, titled with the field title plus a
                    // resource suffix, and added right after the field.
                    if (IsDocumentLibraryEvent && IsItemUpdatedEvent)
                    {
                        // if this is a document library, get changed fields as well
                        Guid changeListId = Guid.Empty;
                        if (Guid.TryParse(sharePointField.SourceId, out changeListId) &&
                            changeListId.Equals(ListId) &&
                            sharePointField.BeforeProperty == false) // only makes sense for values that will change
                        {
                            SharePointField fieldBefore = sharePointField.Clone();
                            fieldBefore.Title = sharePointField.FieldTitle + " " + Properties.Resources.FilterBeforePropertyDisplayText;
                            fieldBefore.BeforeProperty = true;
                            FilterFields.Add(fieldBefore);
                        }
                    }
                }
            }

            // Rows are built only once the field list is filled; each saved FilterLine becomes a
            // row bound to this plugin.
            foreach (FilterLine filter in _filterLines)
            {
                ConditionalStartFilterLine line = new ConditionalStartFilterLine(this, filter);

                if (ItemsStack.Children.Count == 0)
                {
                    line.DisableAndOr();
                }

                ItemsStack.Children.Add(line);
            }

            // Saved group indexes are 1-based, so 1 is subtracted to get ItemsStack positions, and
            // both must fall within the rows just added. Example: StartIndex 2 and StopIndex 4
            // cover rows 1-3.
            if (ConditionalStartRule != null)
            {
                foreach (FilterGroup fg in ConditionalStartRule.Groups)
                {
                    int start = fg.StartIndex - 1;
                    int stop = fg.StopIndex - 1;

                    ConditionalStartFilterLine top = (ConditionalStartFilterLine)ItemsStack.Children[start];
                    ConditionalStartFilterLine bottom = (ConditionalStartFilterLine)ItemsStack.Children[stop];

                    UIGroup ug = new UIGroup(top, bottom);
                    ug.FilterGroup = fg;

                    for (int i = start; i <= stop; i++)
                    {
                        ((ConditionalStartFilterLine)ItemsStack.Children[i]).AddGroup(ug);
                    }

                    _uiGroupings.Add(ug);
                }
            }

            // Clearing the rule keeps its groups from being applied a second time. IsComplete
            // later sets it to the result of GetData.
            ConditionalStartRule = null;

            UpdateLayout();
            RenderGroupings();
            MainScroller.ScrollToVerticalOffset(MainScroller.ScrollableHeight);

            CheckButtons();
            AddButton.IsEnabled = true;

            LoaderAnimation1.StopAnimation();

        }


        /// <summary>
        /// Starts a load: disables Add, shows the loader, then requests the fields for ListId with
        /// GetSPListFieldsAsync. The reply is delivered to PopulateFieldsCompleted.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            CheckButtons();
            AddButton.IsEnabled = false;
            LoaderAnimation1.StartAnimation();

            // The stored delegate prevents the handler from being attached twice, which would
            // process each reply twice.
            if (_getSPListFieldsCompletedEventArgs == null)
            {
                _getSPListFieldsCompletedEventArgs = PopulateFieldsCompleted;
                _soapClient.GetSPListFieldsCompleted += _getSPListFieldsCompletedEventArgs;
            }

            _soapClient.GetSPListFieldsAsync(_hostServerConnectionString, _sharePointRootWebUrl, _sharePointSubSiteUrl, ListId.ToString(), "default", false);

        }


        public string DroppedItemType
        {
            get { return _droppedType; }
        }

        private void CheckFinishedLoading()
        {
            if (!_isLoadingInputs && !_isLoadingFields)
            {
                _showLoaderAnimation = false;
                if (!_isLoadingFields)
                {
                    LoaderAnimation1.StopAnimation();
                }
            }

        }
        private void DisableButtons()
        {
        }

        #region IPlugin Members

        public event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>
        /// Asks each row in order to validate itself. The first failing row stops the check and
        /// marks the page incomplete; with no rows the result is true.
        /// </summary>
        public bool CanFinish(bool showMessage)
        {
            foreach (ConditionalStartFilterLine line in ItemsStack.Children)
            {
                if (!line.CanFinish(showMessage))
                {
                    _isComplete = false;
                    return false;
                }
            }
            return true;
        }

        public string GetResultXml()
        {
            return string.Empty;

        }

        /// <summary>
        /// Builds a new rule from the rows in display order. It keeps each row's FilterLine and
        /// adds each FilterGroup the rows reference, skipping those Contains already finds.
        /// </summary>
        public ConditionalStartRule GetData()
        {
            string Name = string.Empty;
            ConditionalStartRule csr = new ConditionalStartRule();

            foreach (FilterLine line in from UIElement c in ItemsStack.Children where c is ConditionalStartFilterLine select (ConditionalStartFilterLine)c into csLine where csLine != null select csLine.GetData())
            {
                string andOr = (line.LogicalOperator == LogicalOperator.None) ? "" : line.LogicalOperator.ToString();
                // Name collects " {operator} ({row name}) " for each row, and each line's Name is
                // set to the trimmed text so far. Example: row A with no operator and row B with
                // And give line names "(A)" and "(A)  And (B)", and the rule name "(A)  And (B)".
                Name += string.Format(" {0} {1}{2}{3} ", andOr, "(", line.Name, ")");

                // TrimStart and TrimEnd with an empty array remove white space.
                line.Name = Name.TrimStart(new char[] { }).TrimEnd(new char[] { });

                csr.Filters.Add(line);

                line.FilterGroups.ForEach(x =>
                {
                    if (!csr.Groups.Contains(x))
                    {
                        csr.Groups.Add(x);
                    }
                });
            }

            // With no rows, the rule gets the default title from resources.
            if (string.IsNullOrWhiteSpace(Name))
            {
                csr.Name = Properties.Resources.FilterTitleDefault;
            }
            else
            {
                csr.Name = Name.TrimStart(new char[] { }).TrimEnd(new char[] { });
            }

            Name = string.Empty;

            return csr;
        }

        public string GetResultDisplayText()
        {
            return string.Empty;
        }

        public int HelpId
        {
            get
            {
                return 10163;
            }
        }

        public string ContextBrowserType
        {
            get { return "Plugin"; }
        }

        public bool RequiresContextBrowser
        {
            get
            {
                return false;
            }
        }

        private bool _isDisposed;
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        private object[] _allPages;

        /// <summary>
        /// Marks the page disposed, then disposes and removes every row. It also sets the field
        /// list to null, so a pending field reply returns without adding rows.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            _allPages = null;

            foreach (ConditionalStartFilterLine sFilterLine in ItemsStack.Children)
            {
                sFilterLine.Dispose();
            }

            ItemsStack.Children.Clear();
            _filterFields = null;
        }

        /// <summary>
        /// Offers the drag to each row in order and returns the first one that accepts it, or null
        /// when none does.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;
            if (result == null)
            {
                foreach (ConditionalStartFilterLine c in ItemsStack.Children)
                {
                    result = c.OnDragOver(dragData, e);
                    if (result != null)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Every row is told that the drag has left, not just a row that accepted it.
        /// </summary>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            foreach (ConditionalStartFilterLine c in ItemsStack.Children)
            {
                c.OnDragLeave(dragdata, e);
            }
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }

        /// <summary>
        /// A span of adjacent rows held by references to its first and last row, so it keeps its
        /// bounds when rows are inserted or removed elsewhere. RenderGroupings rebuilds
        /// parentGroups and childGroups, and FilterGroup carries the saved 1-based indexes.
        /// </summary>
        internal class UIGroup
        {
            private ConditionalStartFilterLine _start;
            private ConditionalStartFilterLine _stop;

            public List<UIGroup> parentGroups { get; set; }

            public List<UIGroup> childGroups { get; set; }

            /// <summary>
            /// Recurses through childGroups, so it reflects the lists as last refreshed by
            /// RenderGroupings.
            /// </summary>
            public int Level
            {
                get
                {
                    if (childGroups.Count > 0)
                    {
                        return childGroups.Max(x => x.Level) + 1;
                    }
                    return 1;

                }
            }

            public UIGroup(ConditionalStartFilterLine start, ConditionalStartFilterLine stop)
            {
                parentGroups = new List<UIGroup>();
                childGroups = new List<UIGroup>();
                _start = start;
                _stop = stop;
            }

            public ConditionalStartFilterLine Start
            {
                get
                {
                    return _start;
                }
            }

            public ConditionalStartFilterLine Stop
            {
                get
                {
                    return _stop;
                }
            }

            public FilterGroup FilterGroup { get; set; }
        }
        #endregion

        /// <summary>
        /// Without Ctrl, a click selects only the clicked row and deselects all the others. With
        /// Ctrl held, it toggles the clicked row and leaves the rest. CheckMouseOver is called with
        /// the mouse event on rows that lose their selection.
        /// </summary>
        internal void Select(ConditionalStartFilterLine smartObjectFilterLine, MouseEventArgs e)
        {
            bool controlDown = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);

            foreach (ConditionalStartFilterLine item in ItemsStack.Children)
            {
                if (item != smartObjectFilterLine && !controlDown)
                {
                    item.IsSelected = false;
                    item.CheckMouseOver(e);
                }

                if (item == smartObjectFilterLine)
                {
                    if (item.IsSelected && controlDown)
                    {
                        item.IsSelected = false;
                        item.CheckMouseOver(e);
                    }
                    else
                    {
                        item.IsSelected = true;
                    }
                }
            }
            CheckButtons();
        }



        #region IWizardControl Members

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
            get
            {
                return true;
            }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }
        #endregion

        #region IWizardControl Members

        public bool RequiresUsersSearch
        {
            get { return false; }
        }
        private bool _loaded = false;
        /// <summary>
        /// The first Loaded event only records that the control has loaded. On later ones, once
        /// _showLoaderAnimation has been cleared, Add is enabled and the loader hidden.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                _loaded = true;
            }
            else
            {
                if (!_showLoaderAnimation)
                {
                    AddButton.IsEnabled = true;
                    LoaderAnimation1.Visibility = Visibility.Collapsed;
                }
            }

        }

        private void SetLoadScreenDefaults()
        {
        }

        // Executes when the user navigates to this page.
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            // Keeps the wizard pages. When loading has already ended, the loader is stopped and
            // Add enabled.
            _allPages = allPages;
            if (!_showLoaderAnimation)
            {
                AddButton.IsEnabled = true;
                LoaderAnimation1.StopAnimation();
            }
        }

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

        #endregion

        #region IWizardControl Members


        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {

        }

        /// <summary>
        /// The argument must be an OnPluginInitializationCompleted delegate, which is invoked at
        /// once. With any other type, the as cast yields null and the call throws.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted)();
        }

        public bool IsDesignTimeValueOptional
        {
            get { return _isDesignTimeValueOptional; }
            set { _isDesignTimeValueOptional = value; }
        }
        #endregion

        /// <summary>
        /// Handles Backspace on key up by editing Text directly. With no selection and the caret
        /// past the start, it deletes the character before the caret; otherwise it deletes the
        /// selected text. Example: "abc" with the caret at 2 becomes "ac" with the caret at 1, and
        /// with the caret at 0 and no selection nothing is removed.
        /// </summary>
        private void Backspace_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox sub = (TextBox)sender;

            if (e.Key == Key.Back && sub.Text.Length > 0)
            {
                int position = sub.SelectionStart;

                if (sub.SelectionLength == 0 && sub.SelectionStart != 0)
                {
                    sub.Text = sub.Text.Remove(position - 1, 1);
                    sub.SelectionStart = position - 1;
                }
                else
                {
                    sub.Text = sub.Text.Remove(position, sub.SelectionLength);
                    sub.SelectionStart = position;
                }
            }
        }

        #region IWizardControl Members

        public void ApplyToActivity(Activity activity)
        {

        }

        public bool BeforeBack()
        {
            return false;
        }

        public bool BeforeNext()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {

        }

        public bool ForceAllowBackButton()
        {
            return true;
        }

        public bool ForceAllowNextButton()
        {
            return true;
        }

        /// <summary>
        /// Validates every row. When all pass, it stores a rule built by GetData in
        /// ConditionalStartRule; on failure the previous value is kept.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            if (CanFinish(showMessages))
            {
                ConditionalStartRule = GetData();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The explicit interface version ignores assigned values and always reports false, like
        /// the public property.
        /// </summary>
        bool IWizardControl.IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public Point Location
        {
            get
            {
                return new Point(0, 0);
            }
            set
            {

            }
        }

        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {

        }

        public void OnActivated()
        {
        }

        public void OnClose()
        {
        }

        public void OnDeactivated()
        {
        }

        public string PageHeading
        {
            get
            {
                return Properties.Resources.FilterDialogTile;
            }
        }

        private string _pageTitle;
        public string PageTitle
        {
            get
            {
                return _pageTitle;
            }
            set
            {
                _pageTitle = value;
            }
        }

        public double RequiredHeight
        {
            get
            {
                return 360;
            }
        }

        public double RequiredWidth
        {
            get
            {
                return 570;
            }
        }

        public bool RequiresIcon
        {
            get
            {
                return false;
            }
        }

        private System.Windows.Controls.Panel _dragDropPanel;
        public void SetDragPanel(System.Windows.Controls.Panel panel)
        {
            _dragDropPanel = panel;
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        public bool TryFinish()
        {
            return true;
        }
        #endregion


        public string ContextBrowserHeading
        {
            get { return "ContextBrowserHeading"; }
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }
    }
}
