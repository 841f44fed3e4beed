/*
 * Wraps a hosted SharePoint-item mapping view and a learn-more panel as a wizard page. The view
 * model is handed straight to the hosted view, and Activate reads its mapping target to build the
 * page title. SetProvider stores the parent provider and resolves the UI framework service from
 * it. Both must run before Activate or GetService is used, since those read these values without a
 * null check.
 */
using SourceCode.Management.Controls.ComponentModel.Framework;
using SourceCode.Management.Controls.Framework;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SourceCode.Management.Controls.ComponentModel
{
  public partial class MapSharePointItems : UserControl, IPage
  {
    #region Fields

    private IServiceProvider _provider;

    private IUIFrameworkService _uiService;

    #endregion

    #region Constructors

    public MapSharePointItems()
    {
      this.InitializeComponent();
      // Passes this page to the learn-more panel so the panel is tied to the page hosting it.
      this.learnMoreControl.SetParent(this);

      this.HelpID = 10;
    }

    #endregion

    #region UI events

    /// <summary>
    /// Write-only. The value goes to the hosted view, which Activate later reads.
    /// </summary>
    public MapSharePointItemsControlViewModel ViewModel
    {
      set { this.mapSharePointItems.ViewModel = value; }
    }

    #endregion

    #region IPage Implementation

    public string Description
    {
      get { return "DDD"; }
      set { }
    }

    public int HelpID { get; set; }

    public bool IsDirty
    {
      get { return false; }
    }

    public bool SetMinimumSizeToInitialSize { get; set; } = true;

    public void Activate()
    {
      // Needs the ViewModel set first, because the title's placeholder is filled with the mapping
      // target's display name.
      Text = string.Format(Resources.MapSharePointItems, mapSharePointItems.ViewModel.ServiceInstanceMapping.Target.DisplayName);
      learnMoreControl.Description = Resources.MapSharePointItemsLearnMoreDescription;
    }

    public bool Cancel()
    {
      return true;
    }

    public void Deactivate()
    {
    }

    public bool Finish()
    {
      return true;
    }

    /// <summary>
    /// A null provider also clears the UI service, so the two fields stay in step.
    /// </summary>
    public void SetProvider(IServiceProvider parentProvider)
    {
      _provider = parentProvider;
      if (_provider != null)
      {
        _uiService = _provider.GetRequiredService<IUIFrameworkService>();
        return;
      }

      _uiService = null;
    }

    public bool ValidateAccept()
    {
      return true;
    }

    public bool ValidateCancel()
    {
      return true;
    }

    public bool ValidateClose()
    {
      return true;
    }

    object IServiceProvider.GetService(Type serviceType)
    {
      // Forwards every request to the stored provider, so SetProvider must have supplied a
      // non-null one.
      return _provider.GetService(serviceType);
    }

    #endregion
  }
}
