/*
 * Shows a modal window in the wizard host where the user picks a SharePoint site, list and content
 * type, and writes the picks back through the ref K2Field arguments. Each Show overload stores its
 * read-only flags and browser types in fields, then calls ShowDialog, which builds a
 * K2SPDialogPage from those fields, opens it, wires the button handlers and calls Show on the
 * window. Once Show returns, the most recently clicked button decides the outcome: OK copies the
 * page's values into fields that are not read-only, and Reset clears their parts. Settings stay on
 * the instance between calls, so an overload that omits them reuses earlier values. Without a
 * wizard host every overload returns Cancel and opens nothing.
 */
namespace SourceCode.Workflow.Wizards.SharePoint
{
  using System;
  using System.Net;
  using SourceCode.Framework;
  using SourceCode.Workflow.Authoring;
  using SourceCode.Workflow.Wizards.SharePoint.Browser;

  public class K2SPDialog : IDisposable
  {
    #region Instance Data

    /// <summary>
    /// Browser type handed to the page; every Show overload overwrites it, so AllLists only applies
    /// if nothing else sets it first.
    /// </summary>
    private BrowserType _browserType = BrowserType.AllLists;
    /// <summary>
    /// Only the overload taking contentTypeBrowserType changes this, and only the read-only page
    /// constructor receives it.
    /// </summary>
    private BrowserType _contentTypeBrowserType = BrowserType.ContentTypes;
    private bool _bCanceled;
    private bool _bReset;
    /// <summary>
    /// Window from the latest ShowDialog call, kept so DetachEvents can unhook the handlers from
    /// it.
    /// </summary>
    private IModalWindow m_IModalWindow;

    //bool - Set to true if we want to use the readonly fields methods that exist below...
    private bool ImplementReadOnlyFields;
    /// <summary>
    /// When a flag is true, ShowDialog neither assigns nor clears the matching ref argument after
    /// the window closes.
    /// </summary>
    private bool _readOnlySite;
    private bool _readOnlyList;
    private bool _readOnlyContentType;
    private bool _requireContentType;

    /// <summary>
    /// A null host makes every Show overload return Cancel; Dispose(bool) sets it to null.
    /// </summary>
    private IWizardHostService _wizardHost;
    private CredentialCache _credentialCache;

    private bool _isDisposed = false;
    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Neither argument is checked here; a null host is handled at Show time.
    /// </summary>
    public K2SPDialog(IWizardHostService wizardHost, CredentialCache credentialCache)
    {
      _wizardHost = wizardHost;
      _credentialCache = credentialCache;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Unhooks all three handlers from the current window; the result itself is read in ShowDialog
    /// after Show returns.
    /// </summary>
    private void m_IModalWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
    {
      DetachEvents();
    }

    private void ModalWindow_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
    {
      DetachEvents();
    }

    /// <summary>
    /// Does nothing; clearing the fields on Reset happens in ShowDialog.
    /// </summary>
    private void ModalWindow_ResetClicked(object sender, ModalWindowButtonClickEventArgs e)
    {
    }

    /// <summary>
    /// Uses the web template "None" and keeps whatever content-type browser type is already stored.
    /// </summary>
    public ModalWindowButtonTypes Show(ref K2Field sharePointSite, bool readOnlySite, ref K2Field sharePointList, bool readOnlyList, ref K2Field sharePointContentType, bool readOnlyContentType, bool isContentTypeRequired, BrowserType browserType)
    {
      // Nothing sets this back to false, so later calls to the four-argument overload also use the
      // read-only page constructor.
      ImplementReadOnlyFields = true;

      _readOnlySite = readOnlySite;
      _readOnlyList = readOnlyList;
      _readOnlyContentType = readOnlyContentType;
      _browserType = browserType;
      _requireContentType = isContentTypeRequired;

      ModalWindowButtonTypes modalWindowButtonTypes;

      if (_wizardHost == null)
      {
        modalWindowButtonTypes = ModalWindowButtonTypes.Cancel;
      }
      else
      {
        modalWindowButtonTypes = ShowDialog(ref sharePointSite, ref sharePointList, ref sharePointContentType, "None");
      }

      return modalWindowButtonTypes;
    }

    /// <summary>
    /// Same as the overload above, but also replaces the stored content-type browser type.
    /// </summary>
    public ModalWindowButtonTypes Show(ref K2Field sharePointSite, bool readOnlySite, ref K2Field sharePointList, bool readOnlyList, ref K2Field sharePointContentType, bool readOnlyContentType, bool isContentTypeRequired, BrowserType browserType, BrowserType contentTypeBrowserType)
    {
      ImplementReadOnlyFields = true;

      _readOnlySite = readOnlySite;
      _readOnlyList = readOnlyList;
      _readOnlyContentType = readOnlyContentType;
      _browserType = browserType;
      _requireContentType = isContentTypeRequired;
      _contentTypeBrowserType = contentTypeBrowserType;

      ModalWindowButtonTypes modalWindowButtonTypes;

      if (_wizardHost == null)
      {
        modalWindowButtonTypes = ModalWindowButtonTypes.Cancel;
      }
      else
      {
        modalWindowButtonTypes = ShowDialog(ref sharePointSite, ref sharePointList, ref sharePointContentType, "None");
      }

      return modalWindowButtonTypes;
    }

    /// <summary>
    /// Passes the caller's webTemplate to the page instead of "None".
    /// </summary>
    public ModalWindowButtonTypes Show(ref K2Field sharePointSite, bool readOnlySite, ref K2Field sharePointList, bool readOnlyList, ref K2Field sharePointContentType, bool readOnlyContentType, bool isContentTypeRequired, BrowserType browserType, string webTemplate)
    {
      ImplementReadOnlyFields = true;

      _readOnlySite = readOnlySite;
      _readOnlyList = readOnlyList;
      _readOnlyContentType = readOnlyContentType;
      _browserType = browserType;
      _requireContentType = isContentTypeRequired;

      ModalWindowButtonTypes modalWindowButtonTypes;

      if (_wizardHost == null)
      {
        modalWindowButtonTypes = ModalWindowButtonTypes.Cancel;
      }
      else
      {
        modalWindowButtonTypes = ShowDialog(ref sharePointSite, ref sharePointList, ref sharePointContentType, webTemplate);
      }

      return modalWindowButtonTypes;
    }

    /// <summary>
    /// Uses whatever read-only state earlier calls left behind; the type argument sets the browser type.
    /// </summary>
    public ModalWindowButtonTypes Show(ref K2Field sharePointSite, ref K2Field sharePointList, ref K2Field sharePointContentType, BrowserType type)
    {
      // Only the browser type changes; read-only flags, the required flag and the content-type
      // browser type keep their values from earlier calls, or their defaults if there were none.
      _browserType = type;

      ModalWindowButtonTypes modalWindowButtonTypes;

      if (_wizardHost == null)
      {
        modalWindowButtonTypes = ModalWindowButtonTypes.Cancel;
      }
      else
      {
        modalWindowButtonTypes = ShowDialog(ref sharePointSite, ref sharePointList, ref sharePointContentType, "None");
      }

      return modalWindowButtonTypes;
    }

    /// <summary>
    /// Requires a non-null _wizardHost; the Show overloads check this before calling.
    /// </summary>
    ModalWindowButtonTypes ShowDialog(ref K2Field sharePointSite, ref K2Field sharePointList, ref K2Field sharePointContentType, string webTemplate)
    {
      ModalWindowButtonTypes buttonReturnEnum;

      try
      {
        K2SPDialogPage kpgLinkToSharePoint = null;

        // The read-only constructor also takes the read-only flags, the web template and the
        // content-type browser type.
        if (ImplementReadOnlyFields)
        {
          kpgLinkToSharePoint = new K2SPDialogPage(_wizardHost, ref sharePointSite, _readOnlySite, ref sharePointList, _readOnlyList, ref sharePointContentType, _readOnlyContentType, _requireContentType, _browserType, _credentialCache, webTemplate, _contentTypeBrowserType);
        }
        else
        {
          // Without read-only settings the page uses the current browser type and gets no web
          // template or content-type browser type.
          kpgLinkToSharePoint = new K2SPDialogPage(_wizardHost, ref sharePointSite, ref sharePointList, ref sharePointContentType, _requireContentType, _browserType, _credentialCache);
        }

        m_IModalWindow = _wizardHost.ShowModalWindow(new IWizardPage[] { kpgLinkToSharePoint }, new System.Drawing.Size(560, 170), false);
        // The three pickers get the host's WPF window as their parent; the casts need
        // AvalonWindowObject to be a System.Windows.Window.
        kpgLinkToSharePoint.K2TxTSharePointSite.ParentWindow = (System.Windows.Window)m_IModalWindow.AvalonWindowObject;
        kpgLinkToSharePoint.K2TxTSharePointList.ParentWindow = (System.Windows.Window)m_IModalWindow.AvalonWindowObject;
        kpgLinkToSharePoint.K2TxTSharePointContentType.ParentWindow = (System.Windows.Window)m_IModalWindow.AvalonWindowObject;

        //Enable Reset, OK and Cancel buttons...
        m_IModalWindow.ShowButton(ModalWindowButtonTypes.Reset);
        m_IModalWindow.ShowButton(ModalWindowButtonTypes.OK);
        m_IModalWindow.ShowButton(ModalWindowButtonTypes.Cancel);

        // Set Title
        m_IModalWindow.SetTitle("SharePoint Design Time Values");

        // OK and Cancel remove these handlers again through DetachEvents.
        m_IModalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(m_IModalWindow_OKClicked);
        m_IModalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_CancelClicked);
        m_IModalWindow.ResetClicked += new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_ResetClicked);

        // Show window
        m_IModalWindow.Show();

        // Example: with readOnlyList true and OK clicked, sharePointSite and sharePointContentType
        // take the page's values while sharePointList keeps the caller's object.
        if (m_IModalWindow.MostRecentButtonClicked == ModalWindowButtonTypes.OK)
        {
          //If the fields are readonly then we don't want to set these later one...
          if (!_readOnlySite)
          {
            sharePointSite = kpgLinkToSharePoint.NewSite;
          }
          if (!_readOnlyList)
          {
            sharePointList = kpgLinkToSharePoint.NewList;
          }
          if (!_readOnlyContentType)
          {
            sharePointContentType = kpgLinkToSharePoint.NewContentType;
          }
        }
        else if (m_IModalWindow.MostRecentButtonClicked == ModalWindowButtonTypes.Reset)
        {
          //If the fields are readonly then we don't want to clear them out...
          if (!_readOnlySite && sharePointSite != null)
          {
            sharePointSite.Parts.Clear();
          }
          if (!_readOnlyList && sharePointList != null)
          {
            sharePointList.Parts.Clear();
          }
          if (!_readOnlyContentType && sharePointContentType != null)
          {
            sharePointContentType.Parts.Clear();
          }
        }

        // Any other button, such as Cancel, leaves all three ref arguments as they were.
        buttonReturnEnum = m_IModalWindow.MostRecentButtonClicked;
      }
      catch (Exception err)
      {
        // The new exception keeps the message and the original's inner exception, but not the
        // caught exception's type or stack trace.
        throw new Exception(err.Message, err.InnerException);
      }

      return buttonReturnEnum;
    }

    /// <summary>
    /// Removing new delegate instances works because delegates compare equal by target and method.
    /// The null check covers calls made before any window was opened.
    /// </summary>
    void DetachEvents()
    {
      if (m_IModalWindow != null)
      {
        m_IModalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(m_IModalWindow_OKClicked);
        m_IModalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_CancelClicked);
        m_IModalWindow.ResetClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_ResetClicked);
      }
    }

    #region IDisposable Members

    /// <summary>
    /// _isDisposed makes repeated calls return at once.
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
    /// Only drops the host and credential cache references; after this every Show overload returns
    /// Cancel because the host is null.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      _wizardHost = null;
      _credentialCache = null;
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
