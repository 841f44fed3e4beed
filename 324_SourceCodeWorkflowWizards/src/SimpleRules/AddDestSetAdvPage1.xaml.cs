/*
 * Wizard page that edits a destination set's name and the users it targets. The constructor embeds
 * a DestSetUsersControl in the grid and fills the name box from the set. The host then calls one
 * of the two Initialize overloads: one gives the host service and a Window whose Loaded event
 * supplies the handle, the other gives a raw handle, which OnActivate passes on. OnValidate checks
 * the name and the users control, and writes both back to the set only when every check passes.
 * Errors are shown through the host service, so nothing is shown unless an Initialize call
 * supplied one.
 */
using System;
using System.Windows;
using System.Security.Permissions;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SimpleRules.DestinationRule;
using SourceCode.Workflow.Wizards.SimpleRules;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Common.Configuration;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
  /// <summary>
  /// Wizard page for advanced destination set
  /// </summary>
  public partial class AddDestSetAdvPage1 : WizardPage
  {
    #region Member Vairables
    /// <summary>
    /// Embedded control that edits the set's users; it is validated and written back together with
    /// the name.
    /// </summary>
    private DestSetUsersControl _destSetUsersCtl;
    /// <summary>
    /// The set being edited; when null, UpdateUI and UpdateModel do nothing and OnValidate passes
    /// without any checks.
    /// </summary>
    private DestinationSet _destSet;
    /// <summary>
    /// Set by both Initialize overloads; ShowError stays silent while it is null.
    /// </summary>
    private IWizardHostService _wizardHostService;
    private Window _hostWindow;
    /// <summary>
    /// Stays Zero unless the internal Initialize overload sets it, and OnActivate passes it to the
    /// users control.
    /// </summary>
    private IntPtr _hostWindowHandle = IntPtr.Zero;
    /// <summary>
    /// Shared by OnActivate and hostWindow_Loaded so that OnActivate does not initialize the users
    /// control again once either path has run.
    /// </summary>
    private bool _initialized = false;
    #endregion

    #region constructors
    /// <summary>
    /// default constructor
    /// </summary>
    public AddDestSetAdvPage1() : this(null, null)
    {
    }

    /// <summary>
    /// constructor
    /// </summary>
    public AddDestSetAdvPage1(Activity activity, DestinationSet destSet) : base(activity)
    {
      _destSetUsersCtl = new DestSetUsersControl(activity, destSet);
      _destSet = destSet;
      InitializeComponent();
      // Limits the name box to plain value parts, which matches the single-part field UpdateUI
      // builds and the DesignTimeValue that is read back.
      this.txtSetName.FieldPartFilter = new Type[] { typeof(ValueTypePart) };
      this.grdDestinations.Children.Add(_destSetUsersCtl);
      InitializeResources();
      UpdateUI();
    }

    /// <summary>
    ///	Initializes the controls with resources
    /// </summary>
    private void InitializeResources()
    {
      this.PageHelpIndex = DestinationRule.Resources.AddDestSetAdvPage1_HelpIndex;

      using (ResManager resManager = new ResManager("SourceCode.Workflow.Wizards.SimpleRules.DestinationRule.Resources"))
      {
        resManager.InitializeResources(this);
      }
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Validates page for user input
    /// </summary>
    /// <returns>True if successful</returns>
    private bool Validate()
    {
      bool errorFound = false;
      String setName = this.txtSetName.K2Field.DesignTimeValue;

      // check for empty dest set name
      if (String.IsNullOrEmpty(setName))
      {
        ShowError(this.txtSetName, global::SourceCode.Workflow.Wizards.SimpleRules.Resources.Error_SetNameCannotBeEmpty);
        errorFound = true;
      }
      else if (base.DataObject != null && base.DataObject is Activity)
      {
        // validate duplicate name exist
        Activity activity = base.DataObject as Activity;
        // Duplicate names are only checked when the activity uses a simple destination rule; other
        // rule types skip the check.
        if ((activity.DestinationRule != null) && (activity.DestinationRule is SimpleDestinationRule))
        {
          SimpleDestinationRule simpleDestRule = activity.DestinationRule as SimpleDestinationRule;
          if (simpleDestRule.DestinationSets.Contains(setName))
          {
            // A name match is an error only when it is a different object. For example,
            // re-validating the set "Approvers" while it is being edited finds that same set and
            // passes.
            if (simpleDestRule.DestinationSets[setName] != _destSet)
            {
              ShowError(this.txtSetName, global::SourceCode.Workflow.Wizards.SimpleRules.Resources.Error_SetAlreadyExist);
              errorFound = true;
            }
          }
        }
      }

      // validate user rule control
      if (!_destSetUsersCtl.Validate(this))
      {
        errorFound = true;
      }

      return !errorFound;
    }

    /// <summary>
    /// updates the ui with the object model
    /// </summary>
    private void UpdateUI()
    {
      if (_destSet == null)
      {
        return;
      }

      // Wraps the set's current name in a one-part field so the text box shows it as a plain
      // value.
      this.txtSetName.K2Field = new K2Field(new K2FieldPart[] { new ValueTypePart(_destSet.Name) });
    }

    /// <summary>
    /// updates the object model with the ui
    /// </summary>
    private void UpdateModel()
    {
      if (_destSet == null)
      {
        return;
      }
      // Copies the name first, then lets the users control write its own part of the set.
      _destSet.Name = this.txtSetName.K2Field.DesignTimeValue;
      _destSetUsersCtl.UpdateModel();

    }

    /// <summary>
    /// Shows a message box with the specified error
    /// </summary>
    /// <param name="error"></param>
    private void ShowError(object control, string error)
    {
      if (_wizardHostService == null || control == null || String.IsNullOrEmpty(error))
      {
        return;
      }
      _wizardHostService.ShowK2Error(control, error);
    }

    #endregion

    #region Public Virtual methods
    /// <summary>
    /// Initializes the ctl when loaded
    /// </summary>
    /// <param name="hostWindow"></param>
    /// <param name="wizardHostService"></param>
    public void Initialize(Window hostWindow, IWizardHostService wizardHostService)
    {
      _wizardHostService = wizardHostService;
      _hostWindow = hostWindow;
      // The handle is taken from the window once it has loaded, so initialization of the users
      // control is deferred to that event.
      _hostWindow.Loaded += new System.Windows.RoutedEventHandler(hostWindow_Loaded);
    }

    internal void Initialize(IntPtr hostWindowHandle, IWizardHostService wizardHostService)
    {
      _hostWindowHandle = hostWindowHandle;
      _wizardHostService = wizardHostService;
    }

    protected override bool OnActivate()
    {
      // Initializes the users control once, with the handle from the internal Initialize overload,
      // unless the host window's Loaded handler has already given it the real handle.
      if (!this._initialized)
      {
        this._initialized = true;
        _destSetUsersCtl.Initialize(this._hostWindowHandle);
      }
      return base.OnActivate();
    }

    private void hostWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      // WindowInteropHelper yields the Win32 handle behind the WPF window, which the users control
      // needs as a parent.
      IntPtr handle = new System.Windows.Interop.WindowInteropHelper(_hostWindow).Handle;
      _destSetUsersCtl.Initialize(handle);
      // Sets the flag so a later OnActivate does not initialize the control a second time.
      this._initialized = true;
      _destSetUsersCtl.UpdateWindowHandles();
      // Removing a new delegate instance works because delegate equality compares target and
      // method, so the handler runs only for the first Loaded.
      _hostWindow.Loaded -= new System.Windows.RoutedEventHandler(hostWindow_Loaded);
    }

    protected override bool OnValidate()
    {
      if (_destSet == null)
      {
        return true;
      }

      // Validation runs before UpdateModel, so a rejected page leaves the set untouched.
      bool retVal = Validate();
      if (retVal)
      {
        UpdateModel();
      }

      return retVal;
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.txtSetName != null)
        {
          this.txtSetName.Dispose();
        }
        this.grdDestinations = null;
        this.grdMain = null;
        this.lblSetName = null;
        this.txtSetName = null;
        _destSetUsersCtl = null;
        _hostWindow = null;
      }
      // The set and host service references are cleared on both the dispose and finalize paths;
      // the controls are released only when disposing.
      _destSet = null;
      _wizardHostService = null;
      base.Dispose(disposing);
    }
  }
}
