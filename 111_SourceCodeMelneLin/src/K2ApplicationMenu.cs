/*
 * Switches a menu panel in and out in place of the application host panel, driven by the ribbon's
 * application button and tab selection. The constructor puts a ctlApplicationMenu into the host's
 * menu panel, subscribes to the main form's resize and two ribbon events, and records the ribbon's
 * minimized height for sizing. Show and Hide both go through SetVisable, which swaps the two
 * panels under suspended layout. While the menu is open, SetVisable minimizes the ribbon and
 * disables the quick-access buttons, and it resets the menu control when the menu closes. The host
 * and ribbon are fetched through the application manager's service lookup on each access.
 */
using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ComponentFactory.Krypton.Ribbon;

using FrameworkElement = System.Windows.FrameworkElement;
using SourceCode.MelneLin;
using SourceCode.EnvironmentSettings.Client;


namespace SourceCode.MelneLin
{
  public class K2ApplicationMenu : SourceCode.MelneLin.Common.IAppicationFileMenu, IDisposable
  {
    private ctlApplicationMenu             _ctlApplicationMenu;
    /// <summary>
    /// Replaced in the constructor by the ribbon's height measured in minimized mode.
    /// </summary>
    private int                            _ribbonHeight = 80; 
    private System.Windows.Forms.Panel     _pnlApplicationMenu;
    private K2ApplicationManager _applicationmanager;
    private ComponentFactory.Krypton.Toolkit.KryptonPanel _pnlApplicationHost;
    private int            _height;
    
    #region Constructor
    
    public K2ApplicationMenu( K2ApplicationManager ApplicationManager )
    {
      this._applicationmanager = ApplicationManager;
      this._pnlApplicationMenu = K2Host.KryptonApplicationMenu;
      this._pnlApplicationHost = K2Host.KryptonApplicationHost;
      _applicationmanager.MainForm.Resize += new EventHandler(MainForm_Resize);

               
      this._ctlApplicationMenu = new ctlApplicationMenu(ApplicationManager);
       
      this._ctlApplicationMenu.Dock = DockStyle.Fill;
      this._pnlApplicationMenu.Controls.Add(_ctlApplicationMenu);

      K2RibbonService.KryptonRibbon.SelectedTabChanged += new EventHandler(KryptonRibbon_SelectedTabChanged);
      K2RibbonService.KryptonRibbon.AppButtonMenuOpening += new System.ComponentModel.CancelEventHandler(KryptonRibbon_AppButtonMenuOpening);

      K2RibbonService.KryptonRibbon.MinimizedMode = true;
      // The ribbon is switched to minimized mode only long enough to read its height, then
      // restored.
      this._ribbonHeight = this.K2RibbonService.KryptonRibbon.Height;
      K2RibbonService.KryptonRibbon.MinimizedMode = false;
      // Sizes the menu panel once at startup; the handler ignores both arguments, so nulls are
      // accepted.
      MainForm_Resize(null, null);
    }

    #endregion

    #region Procedures\Functions
    public void Show()
    {
       SetVisable(true);
    }

    public void Hide()
    {
        SetVisable(false);
    }

    public void SetVisable(bool value)
    {

        if (value == true)
        {
            if (ApplicationManager.MainForm.Visible)
            {
                // Double buffering is turned on before the panels swap when showing, and off only
                // after the swap when hiding, and only while the main form is visible.
                ApplicationManager.DoubleBuffer = value;
            }
        }
        
        if (value == false)
        {
            // When hiding, the ribbon is restored from minimized mode before the layout is
            // rebuilt.
            K2RibbonService.KryptonRibbon.MinimizedMode = false;
        }

        K2Host.MainWindow.SuspendLayout();
        K2Host.MainWindow.BeginInit();

        _pnlApplicationHost.SuspendLayout();
        _pnlApplicationHost.BeginInit();
        // The host panel is always the inverse of the menu panel, so exactly one of them is shown.
        _pnlApplicationHost.Visible = value == true ? false : true;
        _pnlApplicationHost.EndInit();
        _pnlApplicationHost.ResumeLayout();

        _ctlApplicationMenu.RecentItemsControl.SuspendLayout();
        _pnlApplicationMenu.Visible = value;
        _ctlApplicationMenu.RecentItemsControl.ResumeLayout();
        
        
        if (value == true)
        {
            System.Threading.Thread.Sleep(1);
            // Clearing SelectedTab leaves no ribbon tab active while the menu covers the window.
            K2RibbonService.KryptonRibbon.MinimizedMode = true;
            K2RibbonService.KryptonRibbon.SelectedTab = null;
        }

        K2Host.MainWindow.EndInit();
        K2Host.MainWindow.ResumeLayout();

        foreach (KryptonRibbonQATButton control in K2RibbonService.KryptonRibbon.QATButtons)
            control.Enabled = value == true ? false : true; 

        if (value == false)
        {
            ApplicationMenuControl.Reset();
        }

        if (value == false)
        {
            if (ApplicationManager.MainForm.Visible)
            {
                ApplicationManager.DoubleBuffer = value;
            }
        }
    }

    #endregion 

    #region Properties
    public bool Visable
    {
        get { return this._pnlApplicationMenu.Visible; }
        set
        {
            if (value == true)
                Show();
            else
                Hide();
        }
    }

    public K2Ribbon K2RibbonService
    {
        get {
            // Throws InvalidCastException if the registered IRibbon service is not a K2Ribbon.
            return (K2Ribbon)ApplicationManager.GetService(typeof(SourceCode.MelneLin.Common.IRibbon));
        }
    }

    public ctlApplicationMenu ApplicationMenuControl
    {
        get { return _ctlApplicationMenu; }
        set { _ctlApplicationMenu = value; }
    }

    public K2ApplicationManager ApplicationManager
    {
        get { return _applicationmanager; }
        set { _applicationmanager = value; }
    }

    public K2Host K2Host
    {
        get { return (K2Host)ApplicationManager.GetService(typeof(SourceCode.MelneLin.Common.IPanelHost)); }
    }


    #endregion

    #region Events

    private void KryptonRibbon_SelectedTabChanged(object sender, EventArgs e)
    {
      // Picking a ribbon tab while the menu is open closes the menu and expands the ribbon again.
      if ((this.Visable == true) && (K2RibbonService.KryptonRibbon.SelectedTab != null))
      {
        K2RibbonService.KryptonRibbon.MinimizedMode = false;
        System.Threading.Thread.Sleep(100);
        this.Hide();
      }
    }

    private void KryptonRibbon_AppButtonMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Cancelling stops the ribbon from opening its own application menu, so the button instead
      // switches this panel on or off.
      e.Cancel = true;
      if (this.Visable == true)
        this.Hide();
      else
        this.Show();
    }

    
    private void MainForm_Resize(object sender, EventArgs e)
    {
      // Panel height is the form height minus (2 × ribbon height + 3 − 25); with a ribbon height
      // of 80 and a form height of 800, that is 800 − 138 = 662.
      this._height = this._applicationmanager.MainForm.Height - (((2 * _ribbonHeight) + 3) - 25);
      this._pnlApplicationMenu.Height = this._height;
    }
    #endregion
    #region vars
    private bool _disposed = false;
    #endregion


    #region Public methods
    /// <summary>
    /// Immediately performs all clean-up because the object is no longer needed.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
    #endregion

    #region Protected methods

    /// <summary>
    /// Performs all clean-up when object no longer needed.
    /// </summary>
    /// <param name="disposing">Called from Dispose (explicit dispose) or from Finalize (lazy dispose)?</param>
    protected virtual void Dispose(bool disposing)
    {
      if (this._disposed == false)
      {
       
      }
    }
    #endregion


  }
}
