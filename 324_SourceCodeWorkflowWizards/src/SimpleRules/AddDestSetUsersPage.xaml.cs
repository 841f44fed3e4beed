/*
 * Wizard page that hosts a DestSetUsersControl for a destination set. It passes the control a flag
 * saying whether destinations are required, and the two-argument constructor passes false. Once
 * the page has loaded, the page gives the control the wizard host's window handle. On validation,
 * the control checks itself and, only if that succeeds, writes its users back to the set.
 */
using System.Windows;
using System.Security.Permissions;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SimpleRules.DestinationRule;
using SourceCode.Workflow.Wizards.SimpleRules;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Management;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
    using Activity = SourceCode.Workflow.Authoring.Activity;
  /// <summary>
  /// Wizard Page for DestinationUsers for DestinationSet
  /// </summary>
  public partial class AddDestSetUsersPage : WizardPage
  {
    #region Member Vairables
    /// <summary>
    /// Kept only so it can be released on dispose; the embedded control does all reading and
    /// writing of the set.
    /// </summary>
    private DestinationSet _destSet;
    private DestSetUsersControl _destSetUsersControl;
    #endregion

    #region constructors
    /// <summary>
    /// default constructor
    /// </summary>
    public AddDestSetUsersPage() : this(null, null)
    {
    }

    /// <summary>
    /// constructor
    /// </summary>
    public AddDestSetUsersPage(Activity activity, DestinationSet destSet) : this(activity, destSet, false)
    {
    }

    /// <summary>
    /// constructor
    /// </summary>
    public AddDestSetUsersPage(Activity activity, DestinationSet destSet, bool destinationsRequired) : base(activity)
    {
      _destSet = destSet;
      InitializeComponent();
      InitializeResources();

      // Added after InitializeComponent so gridMain already exists to receive the control.
      _destSetUsersControl = new DestSetUsersControl(activity, destSet, destinationsRequired);
      this.gridMain.Children.Add(_destSetUsersControl);
      this.Loaded += new System.Windows.RoutedEventHandler(this.AddDestSetUsersPage_Loaded);
    }

    private void AddDestSetUsersPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      // The host handle is read at Loaded, when the page belongs to a wizard. The control is then
      // asked to refresh its window handles.
      _destSetUsersControl.WindowHandle = Wizard.Host.WindowHandle;
      _destSetUsersControl.UpdateWindowHandles();
    }

    /// <summary>
    ///	Initializes the controls with resources
    /// </summary>
    private void InitializeResources()
    {
      this.PageHelpIndex = SourceCode.Workflow.Wizards.SimpleRules.DestinationRule.Resources.AddDestSetUsersPage_HelpIndex;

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

      // validate users rule
      errorFound = !_destSetUsersControl.Validate(this);

      return !errorFound;
    }

    /// <summary>
    /// updates the object model with the ui
    /// </summary>
    private void UpdateModel()
    {
      _destSetUsersControl.UpdateModel();
    }

    #endregion

    #region Public Virtual methods

    /// <summary>
    /// Page activated
    /// </summary>
    /// <returns>True if successful</returns>
    protected override bool OnActivate()
    {
      // No work beyond the base class, because handle setup happens in the Loaded handler.
      return base.OnActivate();
    }

    /// <summary>
    /// Page validated
    /// </summary>
    /// <returns>True if successful</returns>
    protected override bool OnValidate()
    {
      // Validation runs before UpdateModel, so a failing page leaves the set unchanged.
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
        this.gridMain = null;
        this._destSetUsersControl = null;
      }
      // Cleared on both the dispose and finalize paths, while the control references are dropped
      // only when disposing.
      this._destSet = null;

      base.Dispose(disposing);
    }
  }
}
