/*
 * Wizard page for a create-list-item event that lets the user pick a SharePoint list through the
 * hosted SharePointBrowser control. Initialize parses the activity's saved event XML and the
 * application's input data. It fills the browser with the saved list, site URL, folder and web
 * service address, then starts it. BeforeNext lets the wizard advance only when TryFinish finds a
 * chosen list. The list-change handlers set a flag, and Dispose releases the browser.
 */
namespace SourceCode.WebDesigner.Designer.Events.CreateListItem { 
using System; 
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Input;
using System.Collections.Generic; 
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.ServiceModel;
using System.Windows.Media.Animation;

public partial class CreateListItemPage1 : System.Windows.Controls.UserControl, IWizardControl, IEventWizardControl, IDisposable, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop 
{ 
	private WizardContainer _wizardContainer;
    /// <summary>
    /// Set by OnClose; Initialize reads it so that an error raised after the window has closed is
    /// not shown.
    /// </summary>
    private bool windowClosed = false;
    private string currentSiteListId = string.Empty;
    public bool isBack = false;
    private System.Xml.Linq.XDocument docSitesXML;

    public CreateListItemPage1() 
	{ 
        this.InitializeComponent(); 
		}
		
		#region IWizardControl Members 
		public bool WaitForAsynchronousIsComplete() 
		{
	        return false;			   
		}

		public void BeginAsynchronousIsComplete(bool showMessages, 
				Sourcecode.WebDesigner.Designer.WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) 
		{
		}

		public int HelpId
		{
			get
			{
				return -1;
			}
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
				return true;
			}
		}

		/// <summary>
		/// Always reads false; the setter only overwrites its own parameter, so assignments have no
		/// effect.
		/// </summary>
		public bool IsMinMaxButtonEnabled
		{
			get
			{
				return false;
			}
			set
			{
				value = false;
			}
		}

		public void OnPageSizeMaximized(Size newSize)
		{
		}

		public void OnPageSizeRestored()
		{
		}
        
		/// <summary>
		/// Always true; the check that a list was chosen runs in BeforeNext through TryFinish
		/// instead.
		/// </summary>
		public bool IsComplete(bool showMessages) 
		{ 
			return true; 
    } 

    /// <summary>
    /// Empty, so this page writes nothing back to the activity.
    /// </summary>
    public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity) 
    { 
		} 

    public void SetWizardContainer(WizardContainer wizardContainer) 
    { 
        _wizardContainer = wizardContainer;
		}

		public void OnActivated()
		{
		}

		public void OnDeactivated()
		{
		}

    public string PageTitle 
    {
        get { return Events.Resources.WizardStepHeading; } 
    } 

    public string PageHeading 
    { 
        // Empty until Initialize copies the activity's DisplayName into activityName.
        get { return activityName; } 
    }

    #endregion 

    /// <summary>
    /// Fixed page size of 558 by 329.
    /// </summary>
    public double RequiredHeight
    {
      get	{ return 329; }
    }
    
    public double RequiredWidth
    {
      get {	return 558; }
    }

    public bool RequiresContextBrowser
    {
        get { return true; }
    }

    public bool RequiresIcon
    {
      get {	return true; }
    }

    public bool RequiresUsersSearch
    {
      get { return false; }
    }

    /// <summary>
    /// Returning false keeps the wizard on this page, which happens when no list is selected.
    /// </summary>
    public bool BeforeNext()
    {
      return TryFinish();
		}

    public bool BeforeBack()
    {
      return true;
    }
		
    public bool ForceAllowNextButton()
    {
			return false;
		}
		
    public bool ForceAllowBackButton()
    {
			return false;
		}

    /// <summary>
    /// Returns true only when SharePointBrowser.List is non-empty. An empty or null list shows the
    /// select-list message and returns false, and any exception has its message shown and also
    /// returns false.
    /// </summary>
    public bool TryFinish()
    {
        try
        {
            if (string.IsNullOrEmpty(SharePointBrowser.List))
            {
                MainPage.ShowMessage(Events.Resources.CreateListItemSelectListMessage.ToString(), false);
            }
            else
            {
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            MainPage.ShowMessage(e.Message, false);
            return false;
        }
    }

    /// <summary>
    /// The setter ignores its value and the getter always returns a new point at (0,0).
    /// </summary>
    public Point Location
    {
      set {	}
      get
      {
				return new Point();
      }
		}

    public void OnClose()
    {
      windowClosed = true;
    }

    public bool ContextBrowserUsesSilverlightDragDrop 
    {
			get {	return true; }
		} 
		
		public string ContextBrowserType 
		{ 
			get { return "";} 
		} 
		
		public string ContextBrowserHeading 
		{ 
			get { return ""; }  
		}

		public void SetDragPanel(Panel panel)
		{
		}
		
		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			// The callback runs at once, so the host is told the page is ready before Initialize
			// has configured the browser.
			onInitializationCompleted(this);
		}
		
		public void SetPages(List<IWizardControl> eventWizardPages)
		{
		}
		
		/// <summary>
		/// Requires MainApplicationControl.InputData and activity.WizardEventXml to be well-formed
		/// XML. Any exception ends the setup early and skips SharePointBrowser.Initialize, and its
		/// message is shown unless the window was already closed.
		/// </summary>
		public void Initialize(Process process, Activity activity)
		{
			    XDocument xmlDoc = null;
                XDocument xmlInputDoc = null;

                try
                {
                    xmlInputDoc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                    xmlDoc = XDocument.Parse(activity.WizardEventXml);
                    activityName = activity.DisplayName;
 
                    //Heading
                    SharePointBrowser.Heading = Events.Resources.CreateListItemHeading.ToString();

                    //Helper text
                    SharePointBrowser.HelperText = Events.Resources.CreateListItemsListHeading.ToString();

                    //SharePointHeading
                    SharePointBrowser.SharePointSiteHeading = Events.Resources.SiteUrl;

                    //Set the type of browser as List Browser
                    SharePointBrowser.SharePointBrowserType = SourceCode.WebDesigner.DesignerPlugin.General.Controls.SharePointBrowser.BrowserType.List;

                    //Set Saved List
                    SharePointBrowser.SavedList = MainApplication.SelectSingleNode(xmlDoc.Root, "/Event/EventItemProperties/Property/Property[Name='ListName']/Value").Value.ToString();

                    //Site collection URL
                    SharePointBrowser.SavedSharePointSiteURL = MainApplication.SelectSingleNode(xmlDoc.Root, "/Event/EventItemProperties/Property/Property[Name='SPSUrl']/Value").Value.ToString();
                    SharePointBrowser.SavedFolder = MainApplication.SelectSingleNode(xmlDoc.Root, "/Event/EventItemProperties/Property/Property[Name='ListFolder']/Value").Value.ToString();
                    SharePointBrowser.ExcludeDocSets = false;

                    //get the list which was saved. This is used to correct the current list name. Prefix in the current and saved list name may be different. 
                     if ((from tmp in xmlInputDoc.Root.Elements("Property").Elements()
                         where tmp.Name == "Name" && tmp.Value == "ListId"
                         select tmp).Count() > 0)
                     {
                         currentListName = (((from tmp in xmlInputDoc.Root.Elements("Property").Elements()
                                             where tmp.Name == "Name" && tmp.Value == "ListName"
                                             select tmp).Single()).Parent.Element("Value").Value);
                     }

                    // The existing value is concatenated as is, so RootURL and the relative path
                    // must agree on the joining slash. For example, a root without a trailing
                    // slash needs a path that starts with one.
                    string remoteAccessServiceURL = MainApplication.SelectSingleNode(xmlDoc.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
                    // A relative service address is joined to the application root URL. The check
                    // ignores case and also matches https. Absolute addresses are used as they
                    // are.
                    if (!remoteAccessServiceURL.ToLower().StartsWith("http"))
                    {
                        SharePointBrowser.WebServiceAddressUrl = MainApplication.MainApplicationControl.RootURL + remoteAccessServiceURL;
                    }
                    else
                    {
                        SharePointBrowser.WebServiceAddressUrl = remoteAccessServiceURL;
                    }

                    // Called last so the browser starts with every saved value and the service
                    // address already set.
                    SharePointBrowser.Initialize();
                }

                catch (Exception ex)
                {
                    if (!windowClosed)
                    {
                        MainPage.ShowMessage(ex.Message, false);
                    }
                }

                finally
                {
                    if (xmlInputDoc != null)
                    {
                        xmlInputDoc = null;
                    }
                    if (xmlDoc != null)
                    {
                        xmlDoc = null;
                    }
                }
    }
    
    /// <summary>
    /// Only marks the selection as changed; ListSelectionChanged starts true and nothing in this
    /// class sets it back to false.
    /// </summary>
    private void ListTree_SelectionChanged(object sender, EventArgs e)
    {
        ListSelectionChanged = true;

    }

    #region IDisposable Members

    private bool _isDisposed;

    public bool IsDisposed
    {
      get 
        { 
        return this._isDisposed; 
        }
    }

    /// <summary>
    /// The disposed flag is set before the browser is released. A second call disposes
    /// SharePointBrowser again.
    /// </summary>
    public void Dispose()
    {
      this._isDisposed = true;
        if (docSitesXML != null)
        {
            docSitesXML = null;
        }
      SharePointBrowser.Dispose();
    }

    # endregion

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      
    }

    public bool ListSelectionChanged = true;
    public string activityName = string.Empty;
    /// <summary>
    /// Stays empty unless the input data carries a ListId entry.
    /// </summary>
    public string currentListName = string.Empty;

		public void OnDragLeave(object dragdata, MouseEventArgs e)
		{ 
			
		}
		
		public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{ 
			// The browser decides the drag target; OnDragLeave and OnDrop do nothing on this page.
			return SharePointBrowser.OnDragOver(dragData, e); 
		}
		
		public void OnDrop(object dragData, MouseEventArgs e) 
		{ 
		}

    /// <summary>
    /// Same effect as ListTree_SelectionChanged: any value change in the browser sets the flag.
    /// </summary>
    private void SharePointBrowser_ValueChanged(object sender, EventArgs e)
    {
        ListSelectionChanged = true;
    }
	}
}
