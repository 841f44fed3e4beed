/*
 * Lets the user pick the recipients of a workflow activity, or a standalone list of destinations,
 * by searching and by dragging entries between a results list and a selection list. The
 * constructor fixes one of two modes. In activity mode the control edits the Activity passed to
 * Initialize, lays itself out against the main content scroller, and OK writes the selection into
 * the activity's first destination set. In user-search mode the browser host page supplies and
 * receives the destinations as XML through script calls. Show and Hide run roll-out and roll-back
 * storyboards guarded by _isBusy, and their Completed handlers raise Shown and Hidden.
 * AddDestination is the single path that places an entry, and _dropTargetIsSelection decides which
 * list it lands in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Collections;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Browser;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using System.Text;

namespace Sourcecode.WebDesigner.Designer {
    public partial class ActivityWhoControl : UserControl, IDisposable, IDragDrop, IKeyboardReceiver {
        /// <summary>
        /// Activity whose recipients are edited. It can stay null until OK asks the parent to
        /// create one, which happens only when something is ticked or selected.
        /// </summary>
        Activity _activity;
        /// <summary>
        /// Owning activity control, used for placement, z-order and CreateActivity. It is set only
        /// by Initialize, so in activity mode Initialize must run before Loaded fires, because the
        /// Loaded handler reads its transform.
        /// </summary>
        ActivityControl _parent;
        /// <summary>
        /// Height captured on Loaded, restored when the search section rolls back.
        /// </summary>
        double _origHeight;
        /// <summary>
        /// Mode chosen in the constructor: true means the destinations come from and go back to the
        /// host page instead of an Activity.
        /// </summary>
        bool _isUserSearch;
        /// <summary>
        /// Root attributes of the host's destination XML, written back onto the Destinations
        /// element by GetXMLForUserSearch. They are set only in user-search mode.
        /// </summary>
        IEnumerable<XAttribute> _userSearchAttributes;
        /// <summary>
        /// True while a roll-out or roll-back storyboard runs. Show and Hide ignore calls until the
        /// storyboard's Completed handler clears it.
        /// </summary>
        bool _isBusy;
        bool _isDisposed;
        /// <summary>
        /// Whether the search and selection area is expanded. ShowResult and the look-in button
        /// keep it in step with the storyboards.
        /// </summary>
        bool _isSearchOpen = false;
        /// <summary>
        /// Chooses the list that AddDestination fills: true for the selection list, false for the
        /// results list. OnDragOver sets it, and the bulk loaders force it to true and back to
        /// false.
        /// </summary>
        bool _dropTargetIsSelection;
        /// <summary>
        /// Records a runtime-users drop made while no activity exists yet. OK applies it to the
        /// activity it creates, and unticking the runtime check clears it.
        /// </summary>
        bool _mustSpecifyUsersAtRuntime = false;

        /// <summary>
        /// Raised after the roll-back storyboard ends and the control is collapsed.
        /// </summary>
        public event EventHandler Hidden;
        public event EventHandler Shown;

        /// <summary>
        /// userSearch picks the mode for the life of the control.
        /// </summary>
        public ActivityWhoControl(bool userSearch)
        {
            _isUserSearch = userSearch;
            // Required to initialize variables
            InitializeComponent();

            Text1.Text = Sourcecode.WebDesigner.Designer.Resources.ActivityWhoControl_Text1;
            Text2.Text = Sourcecode.WebDesigner.Designer.Resources.ActivityWhoControl_Text2;
            Text3.Text = Sourcecode.WebDesigner.Designer.Resources.ActivityWhoControl_Text3;
            Text4.Text= Sourcecode.WebDesigner.Designer.Resources.ActivityWhoControl_Text4;
            Text5.Text = Sourcecode.WebDesigner.Designer.Resources.ActivityWhoControl_Text5;
            SpecifyUsersCheck.Content = Sourcecode.WebDesigner.Designer.Resources.ActivityWhoControl_Text6;
            AddFavouriteUsersCheck.Content = Sourcecode.WebDesigner.Designer.Resources.ActivityWhoControl_Text7;
            SerialActivityCheck.Content = Sourcecode.WebDesigner.Designer.Resources.ActivityWhoControl_Text8;
            NotifyPeople.Content = Sourcecode.WebDesigner.Designer.Resources.ActivityWhoControl_Text9;

            OKButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_OK;
            CancelButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_Cancel;
                        
            // The control and both lists start collapsed. Show and ShowResult make them visible.
            SearchResultScroller.Visibility = Visibility.Collapsed;
            SelectionScroller.Visibility = Visibility.Collapsed;
            Visibility = Visibility.Collapsed;

            //Animation support
            OnRollBack.Completed += new EventHandler(OnRollBack_Completed);
            // The Completed handlers finish each animation: they clear the busy flag, raise the
            // events and fix the height once a storyboard ends.
            OnRollOut.Completed += new EventHandler(OnRollOut_Completed);

            OnSearchBack.Completed += new EventHandler(OnSearchBack_Completed);

            OnSearchDown.Completed += new EventHandler(OnSearchDown_Completed);


            // searchBTN.SetParent(this) hands the search button this control.
            searchBTN.SetParent(this);

            // In activity mode the search options come straight from the main application. In
            // user-search mode they are fetched asynchronously, and the Options panel is hidden,
            // so the lists and borders are stretched down into its space.
            if (!_isUserSearch)
                searchBTN.SetSearchOptions(MainApplication.MainApplicationControl.DestinationSearchOptions);
            else
            {
                GetDestinationSearchOptions();

                // Each bottom margin shrinks by Options.Height. For example, a bottom margin of 40
                // with Options.Height 30 becomes 10, so the element grows 30 units downward into
                // the collapsed panel's room.
                SearchResultScroller.Margin = new Thickness(SearchResultScroller.Margin.Left, SearchResultScroller.Margin.Top, SearchResultScroller.Margin.Right,
                    SearchResultScroller.Margin.Bottom - Options.Height);
                SelectionScroller.Margin = new Thickness(SelectionScroller.Margin.Left, SelectionScroller.Margin.Top, SelectionScroller.Margin.Right,
                    SelectionScroller.Margin.Bottom - Options.Height);
                Selectedborder1.Margin = new Thickness(Selectedborder1.Margin.Left, Selectedborder1.Margin.Top, Selectedborder1.Margin.Right,
                    Selectedborder1.Margin.Bottom - Options.Height);
                SelectedBorder2.Margin = new Thickness(SelectedBorder2.Margin.Left, SelectedBorder2.Margin.Top, SelectedBorder2.Margin.Right,
                    SelectedBorder2.Margin.Bottom - Options.Height);
                ResultsBorder1.Margin = new Thickness(ResultsBorder1.Margin.Left, ResultsBorder1.Margin.Top, ResultsBorder1.Margin.Right,
                    ResultsBorder1.Margin.Bottom - Options.Height);
                ResultsBorder2.Margin = new Thickness(ResultsBorder2.Margin.Left, ResultsBorder2.Margin.Top, ResultsBorder2.Margin.Right,
                    ResultsBorder2.Margin.Bottom - Options.Height);
                Options.Visibility = Visibility.Collapsed;


                // The host's current destinations are loaded synchronously here, while the control
                // is still being built.
                PopulateForUserSearch();


                
            }

            // The drop-down does the searching. Its events go to the handlers that open the
            // results, fill them and stop the loader.
            DropDown.SetParent(this);
            DropDown.SetIsExpanded(true);
            searchBTN.SetIsExpanded(true);
            DropDown.SearchClicked += new EventHandler(searchBTN_SearchClicked);
            DropDown.SearchCompleted += new EventHandler<SearchCompletedEventArgs>(searchBTN_SearchCompleted);
            DropDown.SearchException += new EventHandler(searchBTN_SearchException);
            DropDown.AddResultsToTopBar = false;

            // Pressing search in the text box runs the drop-down search on the typed text with an
            // empty extra-data argument.
            textBox.SearchInvoked += new EventHandler(textBox_SearchInvoked);

            // In activity mode, when the main application does not display runtime users, the
            // runtime option is disabled and dimmed. User-search mode leaves it enabled.
            if (!_isUserSearch && !MainApplication.MainApplicationControl.DisplayRuntimeUsers)
            {
                SpecifyUsersCheck.IsEnabled = false;
                SpecifyUsersCheck.Opacity = 0.4;
            }

            // Placement and loading of existing recipients wait for Loaded, when ActualHeight and
            // the parent's transform are available.
            this.Loaded += new RoutedEventHandler(ActivityWhoControl_Loaded);

        }

        /// <summary>
        /// A failed search only stops the loader animation. No message is shown from here.
        /// </summary>
        void searchBTN_SearchException(object sender, EventArgs e)
        {
            LoaderAnimation.StopAnimation();
        }

        /// <summary>
        /// Once the search section has expanded, the height becomes fixed. In activity mode, if the
        /// panel's bottom plus 60 units would pass the visible height of the content scroller, the
        /// designer's MinHeight grows so the panel can be scrolled into view.
        /// </summary>
        void OnSearchDown_Completed(object sender, EventArgs e)
        {
            this.Height = 292.375;

            if (!_isUserSearch)
            {
                // OffsetY is the parent's top edge within the content scroller. For example,
                // OffsetY 500 and ActualHeight 700 give 500 + 292.375 + 60 = 852.375 > 700, so
                // difference = 60 + 292.375 - (700 - 500) = 152.375. MinHeight grows by that
                // amount only if less than 152.375 is still left to scroll.
                MatrixTransform mt = (MatrixTransform)_parent.TransformToVisual(MainApplication.MainApplicationControl.ContentScroller);
                double resultMargin = 0;

                if (mt.Matrix.OffsetY + this.Height + 60 > MainApplication.MainApplicationControl.ContentScroller.ActualHeight)
                {
                    double difference = 60 + this.Height -
                        (MainApplication.MainApplicationControl.ContentScroller.ActualHeight - mt.Matrix.OffsetY);

                    if ((MainApplication.MainApplicationControl.ContentScroller.ScrollableHeight - MainApplication.MainApplicationControl.ContentScroller.VerticalOffset) < difference)
                        MainApplication.MainApplicationControl.Designer.MinHeight += difference;
                }
                // With resultMargin at zero, the top margin is always 29 and the bottom margin 0.
                this.Margin = new Thickness(0, 29 - resultMargin, this.Margin.Right, 0);
            }
        }

        /// <summary>
        /// Returns to the height measured on Loaded.
        /// </summary>
        void OnSearchBack_Completed(object sender, EventArgs e)
        {
            this.Height = _origHeight;
        }

        /// <summary>
        /// The roll-out has finished, so Show and Hide work again. In user-search mode the search
        /// area opens at once, without the loader, so the preloaded selection is visible.
        /// </summary>
        void OnRollOut_Completed(object sender, EventArgs e)
        {
            _isBusy = false;

            if (Shown != null)
                Shown(this, EventArgs.Empty);

            textBox.SetFocus();

            if(_isUserSearch)
                ShowResult(false);
        }

        /// <summary>
        /// The roll-back has finished, so the control is collapsed and unlocked before Hidden is
        /// raised.
        /// </summary>
        void OnRollBack_Completed(object sender, EventArgs e)
        {
            Visibility = Visibility.Collapsed;
            _isBusy = false;

            if (Hidden != null)
                Hidden(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the selection list from XML returned by the host's "GetDestinationXml" script
        /// function. The target flag is forced to true so that AddDestination fills SelectionStack,
        /// and it is reset to false afterwards.
        /// </summary>
        private void PopulateForUserSearch()
        {
            _dropTargetIsSelection = true;

            // Call out to get Destination stuff
            XDocument xDoc = XDocument.Parse((string)HtmlPage.Window.Invoke("GetDestinationXml"));


            // Kept so that Save and Cancel can write the same root attributes back.
            _userSearchAttributes = xDoc.Root.Attributes();

            foreach (var element in xDoc.Root.Elements())
            {
                IEnumerable<XAttribute> elementAttributes = element.Attributes();

                // Text before the first colon is the domain, and the rest becomes the name. For
                // "dom:a\b", the domain is "dom", the name is "a\b", and the display name is "b",
                // taken after the last backslash of the whole text. With no colon the domain is
                // empty; with no backslash LastIndexOf gives -1, so the whole text is shown.
                string name = element.Value;
                string domain = name.IndexOf(':') > -1 ? name.Substring(0, name.IndexOf(':')) : string.Empty;
                if (!string.IsNullOrEmpty(domain))
                    name = name.Substring(name.IndexOf(':') + 1);


                Destination destination = new Destination(domain);
                destination.DisplayName = element.Value.Substring(element.Value.LastIndexOf('\\') + 1);
                destination.Name = name;
                destination.ImageName = string.Empty;

                // Attributes are read only for a non-empty name. A missing type attribute defaults
                // to "ORIGINATOR", while a missing email or resolver keeps the Destination's own
                // value.
                if (!string.IsNullOrEmpty(destination.Name))
                {
                    if (elementAttributes.Where(tmp => tmp.Name == "email").Count() > 0)
                        destination.Email = elementAttributes.First(tmp => tmp.Name == "email").Value;

                    if (elementAttributes.Count(tmp => tmp.Name == "type") > 0)
                        destination.Type = elementAttributes.First(tmp => tmp.Name == "type").Value;
                    else
                        destination.Type = "ORIGINATOR";


                    if (elementAttributes.Count(tmp => tmp.Name == "resolver") > 0)
                        destination.Resolver = elementAttributes.First(tmp => tmp.Name == "resolver").Value;



                }
                // Every element becomes an entry with id -1, including one whose name is empty. A
                // plugin object is built only when PluginData is non-empty.
                DestinationTemplate dest = new DestinationTemplate(-1, destination.Name, destination.DisplayName, destination.Type, destination.DisplayType, destination.DestinationType,
                    destination.Email,
                     destination.Label,

                        destination.Resolver,
                         destination.Data,
                         !string.IsNullOrEmpty(destination.PluginData) ? new ContextTemplatePlugin(destination.PluginData) : null, destination.ImageName);

                AddDestination(dest);
            }            

            _dropTargetIsSelection = false;
        }

        /// <summary>
        /// Starts the asynchronous fetch of user-search options, which c_CollectSearchDataCompleted
        /// handles. If creating the client or starting the call throws, the handler is called
        /// directly with the exception as Error, so it takes its error branch and returns.
        /// </summary>
        private void GetDestinationSearchOptions()
        {
            try
            {
                FrameworkInteropSoapClient webService = Page.GetFrameworkInteropSoapClient();

                webService.CollectSearchDataCompleted += new EventHandler<CollectSearchDataCompletedEventArgs>(c_CollectSearchDataCompleted);
                webService.CollectSearchDataAsync(MainApplication.MainApplicationControl.SiteURL);
            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + ex.Message, false);

                c_CollectSearchDataCompleted(null, new CollectSearchDataCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
            }
        }

        /// <summary>
        /// Stops the loader, then reports a transport error or an error root element and returns.
        /// Otherwise it finds the one root child whose Name child is "UserSearch" and hands the
        /// DestTypes elements under its Value children to the search button. Single throws when
        /// zero or more than one child matches.
        /// </summary>
        void c_CollectSearchDataCompleted(object sender, CollectSearchDataCompletedEventArgs e)
        {
            LoaderAnimation.StopAnimation();

            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message, false);

                return;
            }

            XDocument resultXml = XDocument.Parse(e.Result);



            if (resultXml.Root.Name == "error" || resultXml.Root.Name == "Error")
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ControlCouldNotBeInitialized + "\r" + Page.GetErrorMessage(resultXml), false);

                return;
            }

            IEnumerable<XElement> dataElements = resultXml.Root.Elements().Single(tmp => tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "UserSearch").Count() > 0).Elements().Where(tmp => tmp.Name == "Value").Elements().Where(tmp => tmp.Name == "DestTypes");

            searchBTN.SetSearchOptions(dataElements);
        }

        /// <summary>
        /// In activity mode, this widens the designer when the panel plus a 250-unit margin would
        /// pass the scroller's visible width. It then records the height and loads the activity's
        /// current recipients into the selection list.
        /// </summary>
        void ActivityWhoControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isUserSearch)
            {
                MatrixTransform mt = (MatrixTransform)_parent.TransformToVisual(MainApplication.MainApplicationControl.ContentScroller);
                double width = this.Width;

                // For example, OffsetX 600, Width 300 and ActualWidth 1000 give 1150 > 1000, so
                // difference = 250 + 300 - (1000 - 600) = 150. MinWidth grows only when less than
                // 150 remains to scroll horizontally.
                if (mt.Matrix.OffsetX + width + 250 > MainApplication.MainApplicationControl.ContentScroller.ActualWidth)
                {
                    double difference = 250 + width -
                        (MainApplication.MainApplicationControl.ContentScroller.ActualWidth - mt.Matrix.OffsetX);

                    if ((MainApplication.MainApplicationControl.ContentScroller.ScrollableWidth - MainApplication.MainApplicationControl.ContentScroller.HorizontalOffset) < difference)
                        MainApplication.MainApplicationControl.Designer.MinWidth += difference;
                }

                _origHeight = this.ActualHeight;

                if (_activity != null)
                {
                    // Loading happens only when the first set has a destination or runtime users
                    // are on. It then walks every set, not just the first.
                    if ((_activity.DestinationSets.Count > 0 && _activity.DestinationSets[0].Destinations.Count > 0) || _activity.SpecifyUsersAtRuntime)
                    {
                        // Sends each AddDestination call below to the selection list.
                        _dropTargetIsSelection = true;

                        foreach (DestinationSet item in _activity.DestinationSets)
                        {
                            foreach (Destination destination in item.Destinations)
                            {
                                DestinationTemplate template = new DestinationTemplate(-1, destination.Name, destination.DisplayName, destination.Type, destination.DisplayType, destination.DestinationType, destination.Email,
                                destination.Label,
                         destination.Resolver,
                         destination.Data,
                         !string.IsNullOrEmpty(destination.PluginData) ? new ContextTemplatePlugin(destination.PluginData) : null, destination.ImageName);
                                AddDestination(template);
                            }
                        }

                        _dropTargetIsSelection = false;

                        // Opens the search section without the loader so the loaded recipients are
                        // shown.
                        ShowResult(false);
                    }
                }
            }
            else
                _origHeight = this.ActualHeight;
        }

        /// <summary>
        /// Runs the drop-down search on the text typed in the box.
        /// </summary>
        void textBox_SearchInvoked(object sender, EventArgs e)
        {
            DropDown.DoSearch(textBox.SearchText.Text, false, string.Empty);
        }

        /// <summary>
        /// Turns the search response into result entries. An empty response or an error root shows
        /// a message. Otherwise each root node is read as an element that must carry exactly one
        /// each of type, displaytype, destinationtype, resolver and label, or Single throws. Email
        /// and displayname are optional and default to "". The element text is the name.
        /// </summary>
        void searchBTN_SearchCompleted(object sender, SearchCompletedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Result))
            {
                XDocument doc = XDocument.Parse(e.Result);

                if (doc.Root.Name == "error" || doc.Root.Name == "Error")
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToPerformSearch + "\r\r" + Page.GetErrorMessage(doc), false);
                else
                {

                    foreach (var node in doc.Root.Nodes())
                    {
                        string searchType = (node as XElement).Attributes().Single(tmp => tmp.Name == "type").Value;

                        string searchResultDisplayType = (node as XElement).Attributes().Single(tmp => tmp.Name == "displaytype").Value;
                        string searchResultDestType = (node as XElement).Attributes().Single(tmp => tmp.Name == "destinationtype").Value;
                        string searchResultResolver = (node as XElement).Attributes().Single(tmp => tmp.Name == "resolver").Value;


                        string searchResultLabel = (node as XElement).Attributes().Single(tmp => tmp.Name == "label").Value;

                        string searchResultName = (node as XElement).Value;

                        string searchResultEmail = (node as XElement).Attributes().Where(tmp => tmp.Name == "email").Count() > 0 ? (node as XElement).Attributes().Single(tmp => tmp.Name == "email").Value : "";

                        string searchResultDisplayName = (node as XElement).Attributes().Where(tmp => tmp.Name == "displayname").Count() > 0 ? (node as XElement).Attributes().Single(tmp => tmp.Name == "displayname").Value : "";

                        UserControl ico = null;
                        UserControl ico2 = null;

                        // The match ignores case. Any type not listed, including an originator,
                        // gets the originator icon.
                        switch (searchType.ToUpper())
                        {
                            case "ROLE":
                                ico = new PeopleIcons.RoleIcon();
                                ico2 = new PeopleIcons.RoleIcon();
                                break;
                            case "GROUP":
                                ico = new PeopleIcons.UserGroupIcon();
                                ico2 = new PeopleIcons.UserGroupIcon();

                                break;
                            case "USER":
                                ico = new PeopleIcons.UserIcon();
                                ico2 = new PeopleIcons.UserIcon();
                                break;
                            case "ORIGINATORMANAGER":
                                ico = new PeopleIcons.OriginatorManagerIcon();
                                ico2 = new PeopleIcons.OriginatorManagerIcon();
                                break;
                            default:
                                ico = new PeopleIcons.OriginatorIcon();
                                ico2 = new PeopleIcons.OriginatorIcon();
                                break;
                        }


                        DestinationTemplate template = new DestinationTemplate(-1, searchResultName, searchResultDisplayName, searchType, searchResultDisplayType, searchResultDestType,
                         searchResultEmail,
                            searchResultLabel,
                            searchResultResolver,
                        string.Empty,
                         null, string.Empty);

                        // Each entry is an outer result control wrapping an always-selected inner
                        // one, and each needs its own icon because a UI element can have only one
                        // parent.
                        ActivityWhoResultControl control = new ActivityWhoResultControl(ico2, null, template, null);
                        control.SetAlwaysSelected();

                        ActivityWhoResultControl control2 = new ActivityWhoResultControl(ico, control, template, null);
                        SearchResultStack.Children.Add(control2);

                    }
                }

            }
            else
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToPerformSearch, false);

            // The loader stops after the response is handled, whichever branch ran.
            LoaderAnimation.StopAnimation();
        }

        /// <summary>
        /// Opens the search area, clears old results and starts the loader while the search runs.
        /// </summary>
        void searchBTN_SearchClicked(object sender, EventArgs e)
        {
            ShowResult(true);
        }

        /// <summary>
        /// Ignored while an animation runs. Otherwise it makes the control visible, rolls it out
        /// and raises the parent in z-order. OnRollOut_Completed clears the busy flag.
        /// </summary>
        internal void Show()
        {
            if (_isBusy)
                return;

            _isBusy = true;

            Visibility = Visibility.Visible;
            ((Storyboard)OnRollOut).Begin();

            if (_parent != null)
                _parent.SetZOrder();
        }

        /// <summary>
        /// Ignored while an animation runs. OnRollBack_Completed collapses the control and raises
        /// Hidden.
        /// </summary>
        public void Hide()
        {
            if (_isBusy)
                return;

            _isBusy = true;
            OnRollBack.Begin();

            if (_parent != null)
                _parent.ResetZOrder();
        }

        /// <summary>
        /// Stores the parent and activity and copies the activity's three option flags into the
        /// check boxes. The subscription keeps the runtime check box in step when the activity
        /// changes elsewhere.
        /// </summary>
        private void Init(ActivityControl parent, Activity activity)
        {
            _parent = parent;
            _activity = activity;

            if (_activity != null)
                _activity.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(_activity_PropertyChanged);

            if (_activity != null)
            {
                //load default values
                SpecifyUsersCheck.IsChecked = _activity.SpecifyUsersAtRuntime;
                SerialActivityCheck.IsChecked = _activity.SerialActivity;
                NotifyPeople.IsChecked = _activity.Notification;
            }
        }

        /// <summary>
        /// Only SpecifyUsersAtRuntime is mirrored, and its NewValue is cast to bool.
        /// </summary>
        void _activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SpecifyUsersAtRuntime":
                    SpecifyUsersCheck.IsChecked = (bool)e.NewValue;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Entry point used by the owner before the control loads.
        /// </summary>
        internal void Initialize(ActivityControl parent, Activity activity)
        {
            Init(parent, activity);
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Marks the control disposed and detaches both handlers. Removing through a new delegate
        /// instance works because delegates compare equal by target and method.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            if (_activity != null)
                _activity.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(_activity_PropertyChanged);

            this.Loaded -= new RoutedEventHandler(ActivityWhoControl_Loaded);
        }

        /// <summary>
        /// In activity mode the first destination set is rebuilt from the selection list and the
        /// check boxes are copied onto the activity. The control is not hidden here. In user-search
        /// mode the selection goes to the host's "SaveDestinationXml" function and the control
        /// rolls back.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_isUserSearch)
            {
                if (_activity != null)
                    _activity.DestinationSets[0].Destinations.Clear();


                // An activity is created only when an option box is ticked or recipients are selected. The
                // _mustSpecifyUsersAtRuntime flag from an earlier runtime drop is copied onto the
                // new activity.
                if (_activity == null)
                    if (SpecifyUsersCheck.IsChecked.Value || SerialActivityCheck.IsChecked.Value || NotifyPeople.IsChecked.Value || SelectionStack.Children.Count > 0)
                    {
                        // The parent creates the new activity, and the code below relies on it
                        // having a DestinationSets[0].
                        _activity = _parent.CreateActivity();

                        if (_mustSpecifyUsersAtRuntime)
                            _activity.SpecifyUsersAtRuntime = true;
                    }

                // _activity is non-null here, because a non-empty selection makes the block above
                // create one when it is missing.
                if (SelectionStack.Children.Count > 0)
                {
                    foreach (ActivityWhoResultControl item in SelectionStack.Children)
                    {
                        // A runtime entry only sets the runtime flag and is never stored as a
                        // destination. The check box value applied below still decides the final
                        // flag.
                        if (item.DestinationTemplate.Type == "<RUNTIME>")
                            _activity.SpecifyUsersAtRuntime = true;
                        else
                        {
                            // The Destination constructor takes the template's label, and the
                            // remaining template fields are copied across one by one.
                            Destination destination = new Destination(item.DestinationTemplate.Label);
                            destination.Name = item.DestinationTemplate.Name;
                            destination.Email = item.DestinationTemplate.Email;
                            destination.Resolver = item.DestinationTemplate.Resolver;
                            destination.ImageName = item.DestinationTemplate.ImageName;
                            destination.Data = item.DestinationTemplate.Data;
                            destination.PluginData = item.DestinationTemplate.Plugin != null ? item.DestinationTemplate.Plugin.GetXml() : string.Empty;
                            destination.Type = item.DestinationTemplate.Type;
                            destination.DisplayType = item.DestinationTemplate.DisplayType;
                            destination.DestinationType = item.DestinationTemplate.DestinationType;
                            destination.DisplayName = item.DestinationTemplate.DisplayName;
                            _activity.DestinationSets[0].Destinations.Add(destination);
                        }
                    }
                }


                // The check boxes are applied after the destinations, so their state overrides the
                // flag set by any runtime entry.
                if (_activity != null)
                {
                    _activity.SerialActivity = SerialActivityCheck.IsChecked.Value;
                    _activity.SpecifyUsersAtRuntime = SpecifyUsersCheck.IsChecked.Value;
                    _activity.Notification = NotifyPeople.IsChecked.Value;
                }

                // Every destination now in the first set is saved as a favourite, not only newly
                // added ones.
                if (AddFavouriteUsersCheck.IsChecked.Value && _activity != null)
                {
                    foreach (Destination item in _activity.DestinationSets[0].Destinations)
                    {
                        MainApplication.MainApplicationControl.TopRibbon.SaveFavourite(item);
                    }
                }
            }
            else
            {
                HtmlPage.Window.Invoke("SaveDestinationXml", GetXMLForUserSearch());

                Hide();

            }
        }

        /// <summary>
        /// Builds the XML text sent back to the host. The stored root attributes are written as
        /// name="value" pairs, then each selected entry is written through Destination.GetXml. For
        /// example, attributes a="1" and b="2" produce &lt;Destinations a="1" b="2" &gt; followed
        /// by the entries.
        /// </summary>
        private string GetXMLForUserSearch()
        {
            StringBuilder doc = new StringBuilder(); 
            doc.Append("<Destinations ");

            // _userSearchAttributes is set only by PopulateForUserSearch, so this method is called
            // only in user-search mode.
            foreach (var item in _userSearchAttributes)
            {
                doc.Append(item.Name + "=\"" + item.Value + "\" ");
            }
            
            doc.Append(">");

            foreach (ActivityWhoResultControl item in SelectionStack.Children)
            {
                Destination destination = new Destination(item.DestinationTemplate.Label);
                destination.Name = item.DestinationTemplate.Name;
                destination.Email = item.DestinationTemplate.Email;
                destination.Resolver = item.DestinationTemplate.Resolver;
                destination.PluginData = item.DestinationTemplate.Plugin != null ? item.DestinationTemplate.Plugin.GetXml() : string.Empty;
                destination.Data = item.DestinationTemplate.Data;
                destination.ImageName = item.DestinationTemplate.ImageName;
                destination.Type = item.DestinationTemplate.Type;
                destination.DisplayType = item.DestinationTemplate.DisplayType;
                destination.DestinationType = item.DestinationTemplate.DestinationType;
                destination.DisplayName = item.DestinationTemplate.DisplayName;
                doc.Append(destination.GetXml());
            }

            doc.Append("</Destinations>");

            return doc.ToString();
        }

        /// <summary>
        /// Only user-search mode reacts: it passes the current selection to the host's
        /// "CancelDestinationXml" function and rolls back. In activity mode Cancel does nothing.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isUserSearch)
            {
                HtmlPage.Window.Invoke("CancelDestinationXml", GetXMLForUserSearch());

                Hide();

            }
        }

        /// <summary>
        /// The first call shows both lists and runs the expand storyboard. Every call clears the
        /// search results and marks the area open, and the loader starts only when asked.
        /// </summary>
        private void ShowResult(bool showLoader)
        {
            if (!_isSearchOpen)
            {
                SearchResultScroller.Visibility = Visibility.Visible;
                SelectionScroller.Visibility = Visibility.Visible;
                ((Storyboard)OnSearchDown).Begin();
            }

            SearchResultStack.Children.Clear();
            _isSearchOpen = true;

            if (showLoader)
                LoaderAnimation.StartAnimation();
        }

        /// <summary>
        /// Toggles the search area between expanded and restored height and flips the flag to
        /// match.
        /// </summary>
        private void ActivityWhoLookinButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_isSearchOpen)
                ((Storyboard)OnSearchDown).Begin();
            else
                ((Storyboard)OnSearchBack).Begin();

            _isSearchOpen = !_isSearchOpen;
        }

        /// <summary>
        /// Clears the typed text and sets the type, label and extra data that the next drop-down
        /// search uses.
        /// </summary>
        internal void SetSearchType(string display, string searchType, string label, string extraData)
        {
            textBox.SearchText.Text = "";
            textBox.SetSearchType(display);
            DropDown.SetSearchType(searchType, label, extraData);
        }

        #region IDragDrop Members

        /// <summary>
        /// Accepts only destination templates. Over the selection list it returns this unless an
        /// equal or matching entry is already there. Over the results list it checks only for the
        /// same reference. The flag it sets tells the following OnDrop which list AddDestination
        /// should fill.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            if (dragData is DestinationTemplate)
            {
                Point pos = e.GetPosition(SelectionScroller);

                // The pointer position is relative to the scroller, so it is inside when 0 <= X <=
                // ActualWidth and 0 <= Y <= ActualHeight.
                if (pos.X >= 0 && pos.X <= SelectionScroller.ActualWidth && pos.Y >= 0 && pos.Y <= SelectionScroller.ActualHeight)
                {
                    foreach (ActivityWhoResultControl item in SelectionStack.Children)
                    {
                        if (item.DestinationTemplate == (dragData as DestinationTemplate) ||
                            item.DestinationTemplate.IsTheSameAs(dragData as DestinationTemplate))
                            return null;
                    }

                    _dropTargetIsSelection = true;
                    return this;
                }

                pos = e.GetPosition(SearchResultScroller);

                if (pos.X >= 0 && pos.X <= SearchResultScroller.ActualWidth && pos.Y >= 0 && pos.Y <= SearchResultScroller.ActualHeight)
                {
                    foreach (ActivityWhoResultControl item in SearchResultStack.Children)
                        if (item.DestinationTemplate == (dragData as DestinationTemplate))
                            return null;

                    _dropTargetIsSelection = false;
                    return this;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds the template to the list chosen by _dropTargetIsSelection, then removes every
        /// matching entry from the other list, so dragging moves an entry rather than copying it.
        /// </summary>
        public void AddDestination(DestinationTemplate destination)
        {
            StackPanel parentPanel = SearchResultStack;
            StackPanel removePanel = SelectionStack;

            if (_dropTargetIsSelection)
            {
                parentPanel = SelectionStack;
                removePanel = SearchResultStack;
            }
            UserControl ico = null;
            UserControl ico2 = null;

            // A null type counts as empty and gets the originator icon.
            switch ((destination.Type != null ? destination.Type : string.Empty).ToUpper())
            {
                case "ROLE":
                    ico = new PeopleIcons.RoleIcon();
                    ico2 = new PeopleIcons.RoleIcon();
                    break;
                case "GROUP":
                    ico = new PeopleIcons.UserGroupIcon();
                    ico2 = new PeopleIcons.UserGroupIcon();
                    break;
                case "USER":
                    ico = new PeopleIcons.UserIcon();
                    ico2 = new PeopleIcons.UserIcon();
                    break;
                case "ORIGINATORMANAGER":
                    ico = new PeopleIcons.OriginatorManagerIcon();
                    ico2 = new PeopleIcons.OriginatorManagerIcon();
                    break;
                default:
                    ico = new PeopleIcons.OriginatorIcon();
                    ico2 = new PeopleIcons.OriginatorIcon();
                    break;
            }

            // The inner control is always selected and the outer control wraps it, with a separate
            // icon for each.
            ActivityWhoResultControl control = new ActivityWhoResultControl(ico2, null, destination, null);

            control.SetAlwaysSelected();

            ActivityWhoResultControl control2 = new ActivityWhoResultControl(ico, control, destination, null);
            parentPanel.Children.Add(control2);

            // The scan restarts after each removal because changing Children during a foreach
            // would break the enumeration. It ends when a full pass finds no match.
            while (true)
            {
                UIElement found = null;
                foreach (ActivityWhoResultControl res in removePanel.Children)
                {
                    if (res.DestinationTemplate == destination ||
                        res.DestinationTemplate.IsTheSameAs(destination))
                    {
                        found = res;
                        break;
                    }
                }

                if (found != null)
                {
                    removePanel.Children.Remove(found);
                    continue;
                }
                return;
            }

        }

        /// <summary>
        /// A runtime template is never added as an entry. It turns on runtime users on the
        /// activity, or, with no activity yet, records the pending flag and ticks the check box.
        /// Other templates go to the list chosen by the last OnDragOver.
        /// </summary>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
            if (dragData is DestinationTemplate)
            {
                if ((dragData as DestinationTemplate).Type == "<RUNTIME>")
                {
                    if (_activity != null)
                        _activity.SpecifyUsersAtRuntime = true;
                    else
                    {
                        _mustSpecifyUsersAtRuntime = true;
                        SpecifyUsersCheck.IsChecked = true;
                    }
                }
                else
                    AddDestination(dragData as DestinationTemplate);
            }
        }

        private void SpecifyUsersCheck_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Unticking drops any pending runtime request so that OK will not force it onto a new
        /// activity.
        /// </summary>
        private void SpecifyUsersCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            _mustSpecifyUsersAtRuntime = false;
        }

        private void SerialActivityCheck_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void SerialActivityCheck_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void AddFavouriteUsersCheck_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void AddFavouriteUsersCheck_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// Escape acts as Cancel and Enter as OK. Both handlers ignore their sender and event
        /// arguments, so null is passed.
        /// </summary>
        public void OnKeyDown(Key key)
        {
            if (key == Key.Escape)
                CancelButton_Click(null, null);
            else if (key == Key.Enter)
                OKButton_Click(null, null);

            
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Opens the help page for this screen.
        /// </summary>
        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            MainApplication.MainApplicationControl.OpenHelp(MainApplication.MainApplicationControl.GetHelpId(HelpIdScreens.ActivityWho));
        }

        /// <summary>
        /// Always reports a non-domain search.
        /// </summary>
        internal bool IsDomainSearch()
        {
            return false;
        }

        /// <summary>
        /// Always returns an empty domain.
        /// </summary>
        internal string GetSelectedDomain()
        {
            return string.Empty;
        }
    }
}
