using System;
using System.Windows;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SimpleRules.DestinationRule;
using SourceCode.Workflow.Wizards.SimpleRules;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
  /// <summary>
  /// Advanced Dest set wizard page 2
  /// </summary>
  public partial class AddDestSetAdvPage2 : WizardPage
  {
    #region Member Vairables
    private DestinationSet _destSet;
    private bool _initialized = false;
    private IntPtr _hostWindowHandle = IntPtr.Zero;
    private Window _hostWindow;
    #endregion

    #region constructors
    /// <summary>
    /// default constructor
    /// </summary>
    public AddDestSetAdvPage2() : this(null, null)
    {
    }

    /// <summary>
    /// constructor
    /// </summary>
    public AddDestSetAdvPage2(Activity activity, DestinationSet destSet) : base(activity)
    {
      _destSet = destSet;
      InitializeComponent();
      InitializeResources();
      UpdateUI();
    }

    /// <summary>
    ///	Initializes the controls with resources
    /// </summary>
    private void InitializeResources()
    {
      this.PageHelpIndex = DestinationRule.Resources.AddDestSetAdvPage2_HelpIndex;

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

      return !errorFound;
    }

    /// <summary>
    /// updates the ui with the object model
    /// </summary>
    private void UpdateUI()
    {
    }

    /// <summary>
    /// updates the object model with the ui
    /// </summary>
    private void UpdateModel()
    {
      // Called only after validation passes; the page itself has no checks, so it always writes
      // the grid's rule into the set.
      _destSet.Rule = this.ruleEditorGrid.GetRule();
    }

    /// <summary>
    /// toggles the ui
    /// </summary>
    private void ToggleUI()
    {
    }
    #endregion

    #region Public Virtual methods
    /// <summary>
    /// Page validation called only if user goes to next page
    /// </summary>
    /// <returns></returns>
    protected override bool OnValidate()
    {
      bool retVal = Validate();
      if (retVal)
      {
        UpdateModel();
      }

      return retVal;
    }

    /// <summary>
    /// Initializes the ctl when loaded
    /// </summary>
    /// <param name="hostWindow"></param>
    /// <param name="wizardHostService"></param>
    public void Initialize(Window hostWindow, IWizardHostService wizardHostService)
    {
      _hostWindow = hostWindow;
      _hostWindow.Loaded += new System.Windows.RoutedEventHandler(this.hostWindow_Loaded);
    }

    internal void Initialize(IntPtr hostWindowHandle, IWizardHostService wizardHostService)
    {
      this._hostWindowHandle = hostWindowHandle;
    }

    protected override bool OnActivate()
    {
      if (!this._initialized)
      {
        this._initialized = true;
        // Assumes _destSet is not null; the default constructor leaves it null and activation
        // would then throw.
        this.ruleEditorGrid.Initialize(this._hostWindowHandle, this.DataObject, _destSet.Rule);
      }
      return base.OnActivate();
    }

    private void hostWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      IntPtr handle = new System.Windows.Interop.WindowInteropHelper(_hostWindow).Handle;
      // Whichever of activation or window load runs first initializes the grid; the other does
      // nothing, so the grid is set up once.
      if (!this._initialized)
      {
        this._initialized = true;
        this.ruleEditorGrid.Initialize(handle, this.DataObject, _destSet.Rule);
      }
      this._hostWindow.Loaded -= new System.Windows.RoutedEventHandler(hostWindow_Loaded);
    }

    #endregion
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _hostWindow = null;
        this.ruleEditorGrid = null;
        this.grdMain = null;
      }
      _destSet = null;
      base.Dispose(disposing);
    }
  }
}
