/*
 * Builds the pages of a property wizard for a SharePoint sites event item and decides which of
 * them are shown. The six pages share the event item, event and wizard definition given to the
 * constructor, and ActionSelectionPage also receives this instance. InstantiatePages must run
 * before WizardHost is set or AddPagesToWizard and InitializePagesForDisplay are called, because
 * all three use the page fields, which stay null until then. InitializePages runs creation and
 * adding in that order.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces
{
  using System;
  using SourceCode.Framework;
  using SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces;
  using SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.Pages;
  using SourceCode.Workflow.WizardFramework;
  using SourceCode.Workflow.Wizards.SharePoint.Common;
  using SourceCode.Workflow.Common.SharePoint.SitesWorkspaces;

  public class SitesCommon : IDisposable
  {
    #region Instance Data

    private SitesEvent _clientEvent;
    private SitesEventItem _clientEventItem;
    private SitesPropertyWizardDefinition _propWizDefinition;
    private WelcomePage _welcomePage;
    private ActionSelectionPage _actionSelectionPage;
    private ConnectionSettingsPage _connectionSettingsPage;
    private SiteSettingsPage _siteSettingsPage;
    private ExtendedSiteSettingsPage _extendedSiteSettingsPage;
    private SummaryPage _summaryPage;
    private PropertyWizard _propertyWizard;
    private WizardData _wizardData;
    private bool _isDisposed = false;   
    #endregion

    #region Instance Properties

    /// <summary>
    /// Write-only; only the connection settings and site settings pages receive the host.
    /// </summary>
    public IWizardHostService WizardHost
    {
      set
      {
        _connectionSettingsPage.WizardHost = value;
        _siteSettingsPage.WizardHost = value;
      }
    }
    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Stores the arguments without checks; no pages exist until InstantiatePages or
    /// InitializePages runs.
    /// </summary>
    public SitesCommon(SitesEventItem clientEventItem, SitesEvent clientEvent, SitesPropertyWizardDefinition propWizDefinition, WizardData wizardData, PropertyWizard propertyWizard)
    {
      _clientEventItem = clientEventItem;
      _clientEvent = clientEvent;
      _propWizDefinition = propWizDefinition;
      _propertyWizard = propertyWizard;
      _wizardData = wizardData;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// With setStartupPage true the wizard opens on the connection settings page instead of the
    /// first page added.
    /// </summary>
    public void InitializePages(bool setStartupPage)
    {
      InstantiatePages();
      AddPagesToWizard();

      if (setStartupPage == true)
      {
        _propertyWizard.StartupPage = _connectionSettingsPage; 
      }
    }

    /// <summary>
    /// Each call creates new page objects and replaces the fields; pages already added to the
    /// wizard stay there.
    /// </summary>
    public void InstantiatePages()
    {
      _welcomePage = new WelcomePage(_clientEventItem, _propWizDefinition);
      _actionSelectionPage = new ActionSelectionPage(_clientEventItem, _clientEvent, _propWizDefinition, this);
      _connectionSettingsPage = new ConnectionSettingsPage(_clientEventItem, _clientEvent, _propWizDefinition);
      _siteSettingsPage = new SiteSettingsPage(_clientEventItem, _propWizDefinition, _clientEvent);
      _extendedSiteSettingsPage = new ExtendedSiteSettingsPage(_clientEventItem);
      _summaryPage = new SummaryPage(_clientEventItem);
    }


    /// <summary>
    /// Example: a Delete action hides both settings pages. Any other action in a mode other than
    /// Advanced shows site settings but hides extended settings.
    /// </summary>
    public void InitializePagesForDisplay()
    {
      if (_clientEventItem.ActionType == ActionType.Delete)
      {
        // Hide the site settings pages when the action type is delete.
        _siteSettingsPage.Enabled = false;
        _siteSettingsPage.Visible = false;
        _extendedSiteSettingsPage.Enabled = false;
        _extendedSiteSettingsPage.Visible = false;
      }
      else
      {
        // When it's not delete, we have to show the site settings page.
        _siteSettingsPage.Enabled = true;
        _siteSettingsPage.Visible = true;

        // If this is advanced mode.
        if (_wizardData.CurrentWizardMode == WizardModes.Advanced)
        {
          // When it's advanced mode, we have to show the extended site settings page.
          _extendedSiteSettingsPage.Enabled = true;
          _extendedSiteSettingsPage.Visible = true;
        }
        else
        {
          // And when it's not the advanced mode, we have to hide it.
          _extendedSiteSettingsPage.Enabled = false;
          _extendedSiteSettingsPage.Visible = false;
        }
      }
    }

    /// <summary>
    /// Pages are added in this fixed order, with no check for pages that were already added.
    /// </summary>
    public void AddPagesToWizard()
    {
      _propertyWizard.Pages.Add(_welcomePage);
      _propertyWizard.Pages.Add(_actionSelectionPage);
      _propertyWizard.Pages.Add(_connectionSettingsPage);
      _propertyWizard.Pages.Add(_siteSettingsPage);
      _propertyWizard.Pages.Add(_extendedSiteSettingsPage);
      _propertyWizard.Pages.Add(_summaryPage);
    }

    #region IDisposable Members

    /// <summary>
    /// Runs the same reference clearing as Dispose, since Dispose(bool) ignores its argument.
    /// </summary>
    ~SitesCommon()
    {
      Dispose(false);
      _isDisposed = true;
    }

    /// <summary>
    /// The _isDisposed guard makes repeated calls return without doing anything.
    /// </summary>
    public void Dispose()
    {
      if (_isDisposed)
      {
        return;
      }

      Dispose(true);
      GC.SuppressFinalize(this);

      _isDisposed = true;
    }

    #endregion

    /// <summary>
    /// Only drops references; the pages are not removed from _propertyWizard.Pages, and WizardHost
    /// or InitializePagesForDisplay will then throw NullReferenceException.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      _welcomePage = null;
      _actionSelectionPage = null;
      _connectionSettingsPage = null;
      _siteSettingsPage = null;
      _extendedSiteSettingsPage = null;
      _summaryPage = null;

      _clientEventItem = null;
      _clientEvent = null;
      _propWizDefinition = null;
      _propertyWizard = null;
      _wizardData = null;
    }

    public bool IsDisposed
    {
      get
      {
        return _isDisposed;
      }
    }

    #endregion
  }
}
