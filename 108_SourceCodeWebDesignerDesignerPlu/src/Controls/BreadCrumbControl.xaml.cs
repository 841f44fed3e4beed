/*
 * Shows a list of item controls below a horizontal trail of crumb buttons, and keeps an XML "Path"
 * element in step with that trail so buttons can be found again by name and the trail can be
 * rebuilt later. Clicking a crumb, the up icon or the refresh icon copies a button's Data and Text
 * into the selection fields, sets clearCrumb to false and raises LinkButtonClicked so a listener
 * can reload the items. ClearItems empties the item list and, while clearCrumb is still true,
 * trims the trail back to its first button. BuildBreadCrumb recreates buttons from saved XML
 * through createButton. A DispatcherTimer, started when the pointer enters the trail and stopped
 * when it leaves, scrolls the trail when the pointer nears either edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.XPath;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.WizardIcons;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class BreadCrumbControl : UserControl,IDisposable, IContextMenu
    {

        #region Fields (16) 

        /// <summary>
        /// Backs both SelectedItemData and SelectedItemId, so setting either one changes the other.
        /// </summary>
        private string itemData = string.Empty;
        private string itemText = string.Empty;
        /// <summary>
        /// Backs both SelectedCrumbData and SelectedCrumbId in the same shared way.
        /// </summary>
        private string crumbItemData = string.Empty;
        private string crumbItemText = string.Empty;
        private string categoryType = string.Empty;
        private string _infoText = string.Empty;
        private bool _isPlainBreadCrumbControl = false;
        private double _infoControlHeight = 0;
        private double _infoControlWidth = 0;
        private bool _infoPanelEnabled = false;
        /// <summary>
        /// Set to true by BuildBreadCrumb once any drill-down item is added, and checked there
        /// before the click event is raised.
        /// </summary>
        private bool crumbBuild = false;
        /// <summary>
        /// Starts true. Every click path sets it to false before raising LinkButtonClicked, and
        /// ClearItems trims the trail only while it is true.
        /// </summary>
        private bool clearCrumb = true;
        private BreadCrumbItemControl _breadCrumbItem;
        /// <summary>
        /// Root "Path" element. Each crumb that createButton adds also appends an Item child whose
        /// name attribute equals the button's Name, which is how the XPath removals find it.
        /// </summary>
        private XElement _linkButtonsXml = new XElement("Path");
        /// <summary>
        /// Drives edge scrolling of the trail while the pointer is over it.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        private bool _isDisposed = false;

        // Scrolling points on the stackPanel ScrollViewer
        private Point point;
        /// <summary>
        /// Horizontal thresholds in linkButtonScroller coordinates: right of scrollRight scrolls
        /// forward, left of scrollLeft scrolls back.
        /// </summary>
        private double scrollRight;
        private double scrollLeft;
 
        #endregion Fields 

        #region Constructors (1) 

        public BreadCrumbControl()
        {
            InitializeComponent();
            // Leaves 50 units of the control's height for the trail area above the item list.
            stackListScroller.Height = Height - 50;
            // Relative names get the application root URL and "/images/" prefixed by
            // SetImageSource.
            SetImageSource("BreadCrumbUp.png", "SmartWizards/Refresh24.png", "BreadCrumbInfo.png");

            // The root crumb carries empty Data, so selecting it yields an empty id.
            btnRoot.Data = "";
            btnRoot.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.BreadCrumbRootButtonText;
            lblNoFields.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.NoFields;
            
        }

        #endregion Constructors 

        #region Properties (15) 
        public StackPanel Links
        {
            get { return LinkButtons; }
        }
        public UIElementCollection Items
        {
            get { return stackList.Children; }
        }
        public string SelectedItemData
        {
            get { return itemData; }
            set { itemData = value;  }
        }
        public string SelectedItemId
        {
            get { return itemData; }
            set { itemData = value; }
        }


        public string SelectedItemText
        {
            get { return itemText; }
            set { itemText = value;  }
        }

        public string SelectedCrumbData
        {
            get { return crumbItemData; }
            set { crumbItemData = value; }
        }

        public string SelectedCrumbText
        {
            get { return crumbItemText; }
            set { crumbItemText = value; }
        }

        public string SelectedCrumbId
        {
            get { return crumbItemData; }
            set { crumbItemData = value; }
        }


        public string CategoryType
        {
            get { return categoryType; }
            set { categoryType = value; }
        }
        public string InfoText
        {
            get { return _infoText; }
            set { _infoText = value; }
        }
        public double InfoControlHeight
        {
            get { return _infoControlHeight; }
            set { _infoControlHeight = value; }
        }
        public double InfoControlWidth
        {
            get { return _infoControlWidth; }
            set { _infoControlWidth = value; }
        }
        public bool InfoPanelEnabled
        {
            get { return _infoPanelEnabled; }
            set 
            {
                _infoPanelEnabled = value;
                if (!_infoPanelEnabled)
                {
                    infoContent.Visibility = Visibility.Collapsed;
                    Line.Visibility = Visibility.Collapsed;
                    // The bottom margin is zero because the info strip and its line are hidden.
                    stackListScroller.Margin = new Thickness(2, 52, 2, 0);
                }
                else
                {
                    infoContent.Visibility = Visibility.Visible;
                    Line.Visibility = Visibility.Visible;
                    // The 29-unit bottom margin keeps the item list clear of the visible info
                    // strip.
                    stackListScroller.Margin = new Thickness(2, 52, 2, 29);
                }

            }
        }

        public bool BreadCrumbBuild
        {
            get { return crumbBuild; }
            set { crumbBuild = value; }
        }

        public bool ClearBreadCrumb
        {
            get { return clearCrumb; }
            set { clearCrumb = value; }
        }

        public BreadCrumbItemControl SelectedItem
        {
            get
            {
                return _breadCrumbItem;
            }
            set
            {
                _breadCrumbItem = value;
                
                // Raised only for a non-null item whose FireEvent is set, so clearing the
                // selection with null never raises SelectedItemChanged.
                if (_breadCrumbItem != null && _breadCrumbItem.FireEvent && this.SelectedItemChanged != null)
                {
                    this.SelectedItemChanged(this, null);
                }


          }
        }
        public XElement LinkButtonsXml
        {
            get
            { 

                return _linkButtonsXml;
            }
            set
            {
                _linkButtonsXml = value; 
            }
        }

        #endregion Properties 

        #region Event Handlers (16) 

        /// <summary>
        /// This handler and the next two swap a failed icon image for a default icon in the
        /// matching fallback content control.
        /// </summary>
        private void imgIcon_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            imgIcon.Visibility = Visibility.Collapsed;
            FailSafeImage.Content = new DefaultWizardIcon16();
            FailSafeImage.Visibility = Visibility.Visible;
        }



        private void imgRefereshIcon_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            imgRefereshIcon.Visibility = Visibility.Collapsed;
            RefreshFailSafeImage.Content = new DefaultWizardIcon16();
            RefreshFailSafeImage.Visibility = Visibility.Visible;
        }

        private void imgInfoIcon_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            imgInfoIcon.Visibility = Visibility.Collapsed;
            InfoFailSafeImage.Content = new DefaultWizardIcon16();
            InfoFailSafeImage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Up icon: drops the last crumb button and its XML Item, then selects the new last button
        /// and raises LinkButtonClicked. The count check keeps at least one button. Example: with
        /// root, A and B, B is removed and A becomes the selected crumb.
        /// </summary>
        private void imgIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (LinkButtons.Children.Count > 1)
            {
           
                int n = LinkButtons.Children.Count;
    string myItem = (Links.Children[n - 1] as BreadCrumbButtonControl).Name;
    LinkButtons.Children.RemoveAt(n - 1);
    string itemToRemove = "Item[@name='"+myItem+"']";
    LinkButtonsXml.XPathSelectElement(itemToRemove).Remove();

    // Taken after the removal, so this is the crumb one level up.
    BreadCrumbButtonControl lastLinkButton = LinkButtons.Children.Last() as BreadCrumbButtonControl;
    (sender as Image).Tag = this.Tag;

    SelectedCrumbData = lastLinkButton.Data;
    SelectedCrumbText = lastLinkButton.Text;

    // Add these to the normal controls for later use (ie, refresh)
    SelectedItemData = lastLinkButton.Data;
    SelectedItemText = lastLinkButton.Text;

    if (LinkButtonClicked != null)
    {
        clearCrumb = false;
        LinkButtonClicked(sender, null);
    }

    // Cleared after listeners run. A null value never fires SelectedItemChanged.
    SelectedItem = null;


            }

        }

        private void LinkButtons_MouseMove(object sender, MouseEventArgs e)
        {
             // Get the mouse position to scroll the linkbuttons area
            point = e.GetPosition(linkButtonScroller);
        }

        /// <summary>
        /// Example: a 400-unit viewport gives a right threshold of 370 and a left threshold of 30.
        /// </summary>
        private void linkButtonScroller_Loaded(object sender, RoutedEventArgs e)
        {
             // Set the speed of the horizontal scrolling depending on the size of the control
            scrollRight = linkButtonScroller.ViewportWidth - 30;
            scrollLeft = 30;
        }

        private void LinkButtons_MouseEnter(object sender, MouseEventArgs e)
        {
            point = e.GetPosition(linkButtonScroller);

            // TimeSpan(10) is ten ticks, one microsecond, so the timer ticks about as often as the
            // dispatcher allows.
            timer.Interval = new TimeSpan(10);
            // Attached on every enter and detached on leave. The pairing matters, because a second
            // attachment would run timer_Tick twice per tick. Removing a new delegate works
            // because delegates compare equal by target and method.
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }

        /// <summary>
        /// Reads the last pointer position stored by the mouse handlers and moves the offset 5
        /// units per tick toward the edge the pointer is near.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            // Check if we need to horizontal scroll the LinkButtons area
            if (point.X >= scrollRight)
            {
                linkButtonScroller.ScrollToHorizontalOffset(linkButtonScroller.HorizontalOffset + 5);

            }
            // The X > 3 test stops backward scrolling when the pointer sits in the outermost 3
            // units of the left edge.
            if ((point.X <= scrollLeft) && (point.X > 3))
            {
                linkButtonScroller.ScrollToHorizontalOffset(linkButtonScroller.HorizontalOffset - 5);

            }


        }

        private void LinkButtons_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Tick -= new EventHandler(timer_Tick);
            }
        }

        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        #endregion Event Handlers 

        #region Methods (17) 

        // Public Methods (8) 

        public void Dispose()
        {
            // Makes repeated Dispose calls do nothing after the first.
            if (!_isDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        public event EventHandler LinkButtonClicked;
        public event EventHandler SelectedItemChanged;
        public event EventHandler DoubleClicked;

        public void OnContextMenu(ContextMenuEventArgs e)
        {

        }
        /// <summary>
        /// Selecting a crumb makes it both the selected item and the selected crumb. The event is
        /// raised before the trail is trimmed, so listeners still see the later buttons.
        /// </summary>
        public void linkButton_Click(object sender, MouseEventArgs e)
        {
            BreadCrumbButtonControl btn = sender as BreadCrumbButtonControl;
            SelectedItemData = btn.Data;
            SelectedItemText = btn.Text;

            SelectedCrumbData = btn.Data;
            SelectedCrumbText = btn.Text;
            btn.Tag = this.Tag;

            if (LinkButtonClicked != null)
            {
                clearCrumb = false;
                LinkButtonClicked(sender, null);
            }

            // Remove breadcrumbs which are after the clicked link
            int indexOfButton = LinkButtons.Children.IndexOf(btn) + 1;
            RemoveCrumbItems(indexOfButton);
            SelectedItem = null;
        }

        /// <summary>
        /// Keeps the first indexOfButton buttons and removes the rest, together with their XML
        /// Items. Passing 1 leaves only the first button.
        /// </summary>
        public void RemoveCrumbItems(int indexOfButton)
        {


            List<string> itemsToRemove = new List<string>();

            // i is a one-based position counted down from the end, so RemoveAt(i - 1) never shifts
            // a button that has not been visited yet.
            for (int i = LinkButtons.Children.Count; i > 0; i--)
            {
                



    // Remove Breadcrumb from the Control
    if (i > indexOfButton)
    {
        string myItem = (Links.Children[i - 1] as BreadCrumbButtonControl).Name;
        string itemToRemove = "Item[@name='" + myItem + "']";
        itemsToRemove.Add(itemToRemove);
        LinkButtons.Children.RemoveAt(i - 1);
    }


            }

            // Remove elements in same loop will cause inconsistencies
            foreach (string removeme in itemsToRemove)
            {
                LinkButtonsXml.XPathSelectElement(removeme).Remove();
            }
        }

        /// <summary>
        /// Each of the three images is handled the same way. A path starting with "http" (which
        /// includes "https") is used as is, and any other path is treated as a file under the root
        /// URL's images folder.
        /// </summary>
        private void SetImageSource(string Source, string RefreshImageSource, string InfoImageSource)
        {

            //Set Icon image source
            imgIcon.Visibility = Visibility.Visible;
            //Check if this is a http resource
            if (!Source.StartsWith("http", StringComparison.CurrentCultureIgnoreCase) && !Source.StartsWith("https", StringComparison.CurrentCultureIgnoreCase))
            {
                Source = MainApplicationControl.RootURL + "/images/" + Source;
            }

            ImageSourceConverter converter = new ImageSourceConverter();

            imgIcon.Source = converter.ConvertFromString(Source) as ImageSource;

            //Set refresh image source
            imgRefereshIcon.Visibility = Visibility.Visible;
            //Check if this is a http resource
            if (!RefreshImageSource.StartsWith("http", StringComparison.CurrentCultureIgnoreCase) && !RefreshImageSource.StartsWith("https", StringComparison.CurrentCultureIgnoreCase))
            {
                RefreshImageSource = MainApplicationControl.RootURL + "/images/" + RefreshImageSource;
            }

            converter = new ImageSourceConverter();
            imgRefereshIcon.Source = converter.ConvertFromString(RefreshImageSource) as ImageSource;

            //Set info image source
            imgInfoIcon.Visibility = Visibility.Visible;
            //Check if this is a http resource
            if (!InfoImageSource.StartsWith("http", StringComparison.CurrentCultureIgnoreCase) && !InfoImageSource.StartsWith("https", StringComparison.CurrentCultureIgnoreCase))
            {
                InfoImageSource = MainApplicationControl.RootURL + "/images/" + InfoImageSource;
            }

            converter = new ImageSourceConverter();
            imgInfoIcon.Source = converter.ConvertFromString(InfoImageSource) as ImageSource;
        }

        /// <summary>
        /// The item's DoubleClicked is forwarded through this control's own DoubleClicked event.
        /// </summary>
        public void AddItem(BreadCrumbItemControl BreadCrumbItemControl)
        {
            BreadCrumbItemControl.DoubleClicked += new EventHandler(BreadCrumbItemControl_DoubleClicked);
            SelectedItem = null;
            lblNoFields.Visibility = Visibility.Collapsed;
            stackList.Children.Add(BreadCrumbItemControl);

        }

        private void BreadCrumbItemControl_DoubleClicked(object sender, EventArgs e)
        {
            if (DoubleClicked != null)
            {
                DoubleClicked(sender, e);
            }
        }

        public void ClearItems()
        {
            // A plain control, or a click that set clearCrumb to false, keeps its trail.
            if (clearCrumb && !IsPlainBreadCrumbControl)
                RemoveCrumbItems(1);
            SelectedItem = null;
            this.stackList.Children.Clear();
            lblNoFields.Visibility = Visibility.Visible;
        }
        public void RemoveSelection()
        {
            // Each child must be a BreadCrumbItemControl; any other child makes the cast throw
            // InvalidCastException.
            foreach (UIElement selectedControl in stackList.Children)
            {
                BreadCrumbItemControl itemControl = (BreadCrumbItemControl)selectedControl;
                itemControl.IsSelected = false;
                itemControl.SelectionRectangle.Visibility = Visibility.Collapsed;
                itemControl.UpdateLayout();
            }
        }


        /// <summary>
        /// Each child element must contain Content, Id, Description and AllowDrillDown, or reading
        /// Value throws. bool.TryParse accepts "true" in any letter case, and anything else skips
        /// the item. Afterwards the last button in the trail is selected, and the click event is
        /// raised only if at least one item was added.
        /// </summary>
        public void BuildBreadCrumb(XElement linkButtonXml)
        {

            if (linkButtonXml != null)
            {

                foreach (XElement item in linkButtonXml.Elements())
                {
                    string content = item.Element("Content").Value;
                    string id = item.Element("Id").Value;
                    string description = item.Element("Description").Value;
                    string allowDrillDown = item.Element("AllowDrillDown").Value;

                    bool booDrillDown = false;
                    bool.TryParse(allowDrillDown, out booDrillDown);
                    if (booDrillDown)
                    {
                        BreadCrumbBuild = true;
                        createButton(content, id);

                    }

                }

                BreadCrumbButtonControl lastLinkButton = Links.Children.Last() as BreadCrumbButtonControl;
                // Indexed button click
                SelectedItemData = lastLinkButton.Data;
                SelectedItemText = lastLinkButton.Text;

                SelectedCrumbData = lastLinkButton.Data;
                SelectedCrumbText = lastLinkButton.Text;

                // Set the click event 
                if (BreadCrumbBuild && LinkButtonClicked != null)
                {
                    clearCrumb = false;
                    LinkButtonClicked(lastLinkButton, null);
                }
            }

        }

        /// <summary>
        /// Does nothing when a button with equal Data already exists, so each id appears once in
        /// the trail. A new button becomes the selected crumb and also gets an XML Item unless one
        /// with a name and the same Id is already present.
        /// </summary>
        public void createButton(string content, string data)
        {
            bool booAddButton = true;
            foreach (BreadCrumbButtonControl existingButton in Links.Children)
            {
                if (existingButton.Data.Equals(data))
                {
                    booAddButton = false;
                    break;
                }
            }

            if (booAddButton)
            {

            // Here we controll links values and appearance
            BreadCrumbButtonControl crumbBtnControl = new BreadCrumbButtonControl(false);

            // Example: with three buttons present, the new one is named "btnLink3". Buttons are
            // removed only from the end in this class, so count-based names stay unique among the
            // buttons still shown.
            crumbBtnControl.Name = "btnLink" + Links.Children.Count;  // Set a name so we can remove it later on

            crumbBtnControl.Text = content + "";
            crumbBtnControl.Data = data;
            crumbBtnControl.Tag = this.Tag;

            // Clicks on the new crumb go to linkButton_Click, which trims the trail after it.
            crumbBtnControl.MouseLeftButtonDown += new MouseButtonEventHandler(linkButton_Click);

            SelectedCrumbData = crumbBtnControl.Data;
            SelectedCrumbText = crumbBtnControl.Text;


            XElement xml = LinkButtonsXml;

            // Entries are looked up by comparing the Id element of each crumb Item (one with a
            // name, which is how its button is removed again) with the Data string.
            if (!xml.Elements("Item").Any(i => i.Attribute("name") != null && (string)i.Element("Id") == data))
            {
                // add element in xml
                XElement item = new XElement("Item");
                XElement xmlContent = new XElement("Content", content);
                XElement xmlID = new XElement("Id", data);
                XElement xmlDescription = new XElement("Description", "");
                XElement xmlAllowDrillDown = new XElement("AllowDrillDown", "True");
                item.Add(xmlID);
                item.Add(xmlContent);
                item.Add(xmlDescription);
                item.Add(xmlAllowDrillDown);
                item.Add(new XAttribute("name", crumbBtnControl.Name));

                xml.Add(item);

            }
            // add the xml back
            LinkButtonsXml = xml;

            Links.Children.Add(crumbBtnControl);

            // Layout is updated first so ViewportWidth reflects the added button before the right
            // scroll threshold is recomputed.
            UpdateLayout();
            scrollRight = linkButtonScroller.ViewportWidth - 30;

            }
        }

        /// <summary>
        /// Refresh: raises LinkButtonClicked for the current last crumb without changing the trail.
        /// Unlike the up icon, it leaves the SelectedCrumb fields as they are.
        /// </summary>
        private void imgRefereshIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
    BreadCrumbButtonControl lastLinkButton = LinkButtons.Children.Last() as BreadCrumbButtonControl;
    (sender as Image).Tag = this.Tag;

    // Add these to the normal controls for later use
    SelectedItemData = lastLinkButton.Data;
    SelectedItemText = lastLinkButton.Text;

    if (LinkButtonClicked != null)
    {
        clearCrumb = false;
        LinkButtonClicked(sender, null);
    }

    SelectedItem = null;
        }

        private void imgInfoIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
                // The info icon opens the same popup as clicking the info strip.
                infoContent_MouseLeftButtonUp(sender, null);
        }

        public bool IsPlainBreadCrumbControl
        {
            get { return _isPlainBreadCrumbControl; }
            set 
            { 
                _isPlainBreadCrumbControl = value;
                // Any assignment, true or false, changes the empty-list text to the folders
                // message.
                lblNoFields.Text = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.NoFolders;

            }
        }



        /// <summary>
        /// The isDisposing flag is not consulted. Both paths drop the layout root and the selected
        /// item, then mark the control disposed.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
                if (LayoutRoot != null)
                {
                    LayoutRoot = null;
                }
                _breadCrumbItem = null;
            _isDisposed = true;
        }

        /// <summary>
        /// Shows InfoText in a popup sized by InfoControlHeight and InfoControlWidth. When the
        /// message control closes, the handler closes the popup, unsubscribes itself and disposes
        /// the control. It then focuses the UserControl children of the second-to-last entry in
        /// MainPage._popups.
        /// </summary>
        private void infoContent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MessageControl mc = new MessageControl(this.InfoText, this.InfoControlHeight, this.InfoControlWidth);
            Popup popup = MainPage.ShowPopup(mc, null, true, false);
            // Declared as null first so the lambda can refer to itself and unsubscribe inside its
            // own body.
            EventHandler EH = null;
            EH = (a, b) =>
            {

                popup.IsOpen = false;

                mc.Closed -= EH;
                mc.Dispose();
                mc = null;

                // Set focus
                if (MainPage._popups.Count > 1)
                {
                    var pop = MainPage._popups[MainPage._popups.Count - 2];
                    if (pop.Child is System.Windows.Controls.Panel)
                    {
                        foreach (var item in ((Panel)pop.Child).Children)
                        {
                            if (item is System.Windows.Controls.UserControl)
                            {
                                (item as System.Windows.Controls.UserControl).Focus();
                            }
                        }
                    }
                }

                mc = null;
                popup.Child = null;
                popup = null;

                EH = null;

            };
            mc.Closed += EH;

           
        }
        #endregion Methods 

    }
}
