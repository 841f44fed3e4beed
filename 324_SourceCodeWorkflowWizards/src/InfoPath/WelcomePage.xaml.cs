using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Wizards;
using SourceCode.Workflow.Wizards.InfoPath.Resources;
using SourceCode.Workflow.WizardFramework;
using System.Drawing.Imaging;
using WizC = SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.InfoPath
{
  /// <summary>
  /// Interaction logic for WelcomePage.xaml
  /// </summary>
  public partial class WelcomePage : WizardPage
  {
    #region Member variables

    bool _isInitialized = false;
    WizardTypes _wizardType = WizardTypes.Client;
    #endregion Member variables

    #region Constructor

    /// <summary>
    /// Default constructor
    /// </summary>
    public WelcomePage( WizardTypes wizardType )
    {
      // The type must be stored before InitializeComponent, because OnInitialized runs during it
      // and reads _wizardType.
      _wizardType = wizardType;
      InitializeComponent();
    }

    #endregion

    #region WizardFramework methods

    /// <summary>
    /// Occurs when the page is first initialized, use this event to perform
    /// any forms based initialization
    /// </summary>
    /// <param name="e"></param>
    protected override void OnInitialized( EventArgs e )
    {
      base.OnInitialized( e );

      //Set up page settings
      this.Enabled = true;
      _isInitialized = true;

      // Server and any other type leave PageHelpIndex at its default value.
      switch( _wizardType )
      {
        case WizardTypes.Process:
          this.PageHelpIndex = "02001";
          break;
        case WizardTypes.Client:
          this.PageHelpIndex = "12001";
          break;
        case WizardTypes.Server:
          break;
        default:
          break;
      }

      //Initialize Resources
      Common.InitializeResources( this );
      //initialize Control Values
      InitializeResources();

      //set up actions
      Common.GetActionsStackPanel( this.spActions, _wizardType, WizardPageType.Welcome, false );
      // Only Process wizards show the header and footer messages; Hidden keeps their grid rows
      // reserved, so the layout does not shift.
      if( _wizardType != WizardTypes.Process )
      {
        this.txbWelcomePageMessage.Visibility = Visibility.Hidden;
        this.txbWelcomePageMessageFooter.Visibility = Visibility.Hidden;
      }
    }

    /// <summary>
    /// Occurs when the wizard frame is about to display the page.
    /// Use this event to perform custom initialization every time the
    /// page is shown
    /// </summary>
    /// <returns></returns>
    protected override bool OnActivate()
    {
      return true;
    }

    /// <summary>
    /// This occurs when the user tries to leave the page. Do not
    /// be afraid to warn users or return false here if you have
    /// important validation that must occur.
    /// </summary>
    /// <returns>Return false if the user is not allowed to leave the page</returns>
    protected override bool OnDeactivate()
    {
      return true;
    }

    /// <summary>
    /// Occurs before the wizard is about to finalize. Use this event to perform
    /// any final validation or setup before leaving. Returning false here will
    /// prevent the wizard from completing
    /// </summary>
    /// <returns>Return false if the user is not allowed to leave the page</returns>
    protected override bool OnValidate()
    {
      // Any exception from validation is shown to the user and blocks completion instead of
      // escaping to the wizard frame.
      try
      {
        return this.ValidatePage();
      }
      catch( Exception ex )
      {
        Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
        return false;
      }
    }

    #endregion

    #region Control events

    #region checkbox events

    /// <summary>
    /// These handlers only run from code here, because the checkbox is disabled as soon as the page
    /// loads.
    /// </summary>
    private void chkRunAdvancedMode_Checked( object sender, RoutedEventArgs e )
    {
      this.SetAdvancedMode( WizardModes.Advanced );
    }

    private void chkRunAdvancedMode_Unchecked( object sender, RoutedEventArgs e )
    {
      this.SetAdvancedMode( WizardModes.Normal );
    }

    #endregion checkbox events

    #region Wizard framework events

    #region Page events

    /// <summary>
    /// Occurs when the pages is loaded
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void WizardPage_Loaded( object sender, RoutedEventArgs e )
    {
      // Loaded can fire again when the page is re-added to the visual tree, so the lock and the
      // Process-mode switch are re-applied each time; errors are shown in the host window rather
      // than thrown out of the event handler.
      try
      {
        //do not allow the mode to be changed on page 1 for infopath
        chkRunAdvancedMode.IsEnabled = false;
        if( _wizardType == WizardTypes.Process )
        {
          // The mode is set directly before ticking the box, so Advanced is applied even if the
          // checkbox was already checked and no Checked event fires.
          this.SetAdvancedMode( WizardModes.Advanced );
          // Checking the box also raises chkRunAdvancedMode_Checked, which sets Advanced a second
          // time; this keeps the checkbox in step with the wizard mode shown to the user.
          this.chkRunAdvancedMode.IsChecked = true;
        }
      }
      catch( Exception ex )
      {
        Common.ShowMessage( this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message );
      }
    }

    #endregion Page events

    #endregion Wizard framework events

    #endregion

    #region General methods

    private void LoadAdvancedMode()
    {
      // The page can exist before it is attached to a wizard; without a wizard there is no mode to
      // read.
      if( this.Wizard == null )
      {
        return;
      }

      if( this.Wizard.WizardMode == WizardModes.Advanced )
      {
        chkRunAdvancedMode.IsChecked = true;
      }
      else
      {
        chkRunAdvancedMode.IsChecked = false;
      }
    }

    private void SetAdvancedMode( WizardModes mode )
    {
      // Without a wizard the requested mode is dropped, so the checkbox can disagree with the mode
      // that is later used.
      if( this.Wizard == null )
      {
        return;
      }
      this.Wizard.SetWizardMode( mode );
    }

    /// <summary>
    /// Validates the page before moving to the next page, always used when
    /// the OnValidate method is overridden
    /// </summary>
    private bool ValidatePage()
    {
      bool fSuccess = this.Visible;

      return true;
    }

    private void InitializeResources()
    {
      // Server wizards get no info bar text, but they still get the wizard picture below.
      switch (_wizardType)
      {
        case WizardTypes.Process:
          this.InfoBarContent = Wizards.InfoPath.Resources.Resource.pageWelcome_InfoBarContentProcess;
          break;
        case WizardTypes.Client:
          this.InfoBarContent = Wizards.InfoPath.Resources.Resource.pageWelcome_InfoBarContentClient;
          break;
        case WizardTypes.Server:
          break;
        default:
          break;
      }
      // The picture is converted to GIF and used as the page background, so it draws behind every
      // row of the grid.
      System.Drawing.Bitmap bmp = Common.GetImageForWizard(this._wizardType);
      Background = new System.Windows.Media.ImageBrush(WizC.CommonMethods.CreateBitmapFromSource(bmp, ImageFormat.Gif));
    }

    #endregion General methods
  }
}
