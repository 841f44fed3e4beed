/*
 * Collects connection settings in a borderless window, validates them and turns them into a
 * connection string built with SCConnectionStringBuilder. On each Loaded event a BackgroundWorker
 * runs host discovery and fetches labels through the role manager. It passes each entry to the UI
 * thread with Dispatcher.BeginInvoke and enables the host combo once the worker completes. OK
 * checks the fields in a fixed order; on success it stores ConnectionString, hides the window and
 * raises OkClick. Setting ConnectionString fills the controls from the string, so callers can
 * prefill the form. Validation messages appear as K2Error popups, cached one per control in
 * _k2errList.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.UserRoleManager;
using System.ComponentModel;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Configuration;
using SourceCode.Workflow.Client;
using System.Threading;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls
{
  /// <summary>
  /// Interaction logic for K2ConnectionWindow.xaml
  /// </summary>

  public partial class K2ConnectionWindow : Window, IDisposable
  {
    #region Public Event Handlers

    /// <summary>
    /// Raised only after validation passes and ConnectionString has been stored, so handlers can
    /// read the new value.
    /// </summary>
    public event RoutedEventHandler OkClick;
    public event RoutedEventHandler CancelClick;
    public event RoutedEventHandler CloseClick;

    #endregion

    #region Private Fields

    /// <summary>
    /// Holds one K2Error per control, so repeated failures on the same field update and reshow one
    /// popup instead of stacking new ones.
    /// </summary>
    private List<K2Error> _k2errList;
    /// <summary>
    /// Port passed to DiscoverHost.Seek when looking for hosts.
    /// </summary>
    private const int _cdiscoPort = 49599;
    /// <summary>
    /// Labels from the last GetServerData run, filled on the worker thread.
    /// </summary>
    private string[] _labels;
    private UserRoleManagerServer _userRoleManagerServer;
    /// <summary>
    /// Created on the first Loaded and reused, so its handlers are attached only once.
    /// </summary>
    private BackgroundWorker _worker;
    /// <summary>
    /// Gates the Enter and Escape handling in OnPreviewKeyDown; starts true.
    /// </summary>
    private bool _enableDefaultAction = true;
    /// <summary>
    /// Written only when OK validation passes or through the ConnectionString setter.
    /// </summary>
    private string _connectionString;
    private bool _isDisposed;

    #endregion

    public K2ConnectionWindow()
    {
      InitializeComponent();

      // Load button images.
      imgClose.Source = CommonMethods.CreateBitmapFromSource(WizardFramework.Resources.CloseWizardHost, System.Drawing.Imaging.ImageFormat.Png);

      // Integrated security starts checked, so ServerDataLoaded leaves cboLabel disabled unless
      // the box is cleared before discovery finishes.
      cbIntegratedSecurity.IsChecked = true;
      _k2errList = new List<K2Error>();
      brdClose.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(brdClose_MouseLeftButtonDown);
      btnCancel.Click += new System.Windows.RoutedEventHandler(btnCancel_Click);
      btnOk.Click += new System.Windows.RoutedEventHandler(btnOk_Click);
      cboHostName.SelectionChanged += new SelectionChangedEventHandler(HostNames_SelectionChanged);
      // With no system title bar, OnMouseDown supplies dragging and brdClose supplies closing.
      SizeToContent = SizeToContent.WidthAndHeight;
      AllowsTransparency = true;
      WindowStyle = WindowStyle.None;

      this.Loaded += new RoutedEventHandler(K2ConnectionWindow_Loaded);
      this.Unloaded += new RoutedEventHandler(K2ConnectionWindow_Unloaded);
    }

    /// <summary>
    /// Hides rather than closes, so the instance and its typed values stay available for reuse.
    /// </summary>
    void brdClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      this.Visibility = System.Windows.Visibility.Hidden;

      if (CloseClick != null)
      {
        CloseClick(this, e);
      }
    }

    void btnOk_Click(object sender, RoutedEventArgs e)
    {
      // A fresh builder is made on every click, with Authenticate and IsPrimaryLogin always true.
      SCConnectionStringBuilder _connectionStringBuilder = new SCConnectionStringBuilder();
      _connectionStringBuilder.Authenticate = true;
      _connectionStringBuilder.IsPrimaryLogin = true;
      
      // Every failed check follows the same pattern: show the error, focus the field, mark the
      // event handled and return without hiding the window or raising OkClick.
      if (!string.IsNullOrEmpty(cboHostName.Text.Trim()))
      {
        _connectionStringBuilder.Host = cboHostName.Text.Trim();
      }
      else
      {
        ShowK2Error(cboHostName, WizardFramework.Resources.errorHostName);
        cboHostName.Focus();
        e.Handled = true;
        return;
      }

      if (!string.IsNullOrEmpty(txtHostPort.Text.Trim()))
      {
        // The port must parse as UInt32: "49599" passes, while "abc", "-1" or "70000000000" throw
        // (format or overflow) and land in the catch.
        try
        {
          UInt32 port = UInt32.Parse(txtHostPort.Text.Trim());
          _connectionStringBuilder.Port = port;
        }
        catch
        {
          ShowK2Error(txtHostPort, WizardFramework.Resources.errorHostPort);
          txtHostPort.Focus();
          e.Handled = true;
          return;
        }
      }
      else
      {
        ShowK2Error(txtHostPort, WizardFramework.Resources.errorHostPort);
        txtHostPort.Focus();
        e.Handled = true;
        return;
      }

      bool integrated = cbIntegratedSecurity.IsChecked.Value;
      _connectionStringBuilder.Integrated = integrated;

      // Label, user, password and domain are optional when the builder is filled; the flags record
      // which are empty for the credential rules below.
      if (!string.IsNullOrEmpty(cboLabel.Text.Trim()))
      {
        _connectionStringBuilder.SecurityLabelName = cboLabel.Text.Trim();
      }

      bool isUserIdEmpty = true;
      if (!string.IsNullOrEmpty(txtUserId.Text.Trim()))
      {
        _connectionStringBuilder.UserID = txtUserId.Text.Trim();
        isUserIdEmpty = false;
      }

      bool isPasswordEmpty = true;
      if (!string.IsNullOrEmpty(txtPassword.Text.Trim()))
      {
        _connectionStringBuilder.Password = txtPassword.Text.Trim();
        isPasswordEmpty = false;
      }
      
      bool isDomainEmpty = true;
      if (!string.IsNullOrEmpty(txtDomain.Text.Trim()))
      {
        _connectionStringBuilder.WindowsDomain = txtDomain.Text.Trim();
        isDomainEmpty = false;
      }

      // With integrated security, credentials are all or nothing. Traces: user "a", password "b",
      // no domain gives errorDomain; user "a", no password gives errorPassword; password only
      // gives errorUserId; domain only gives errorNoDomain; all three empty passes.
      if (integrated)
      {
        if (!isUserIdEmpty || !isPasswordEmpty)
        {
          if (!isUserIdEmpty && !isPasswordEmpty && isDomainEmpty)
          {
            ShowK2Error(txtDomain, WizardFramework.Resources.errorDomain);
            txtDomain.Focus();
            e.Handled = true;
            return;
          }

          if (isUserIdEmpty)
          {
            ShowK2Error(txtUserId, WizardFramework.Resources.errorUserId);
            txtUserId.Focus();
            e.Handled = true;
            return;
          }

          if (isPasswordEmpty)
          {
            ShowK2Error(txtPassword, WizardFramework.Resources.errorPassword);
            txtPassword.Focus();
            e.Handled = true;
            return;
          }
        }

        if (!isDomainEmpty && isUserIdEmpty && isPasswordEmpty)
        {
          ShowK2Error(txtDomain, WizardFramework.Resources.errorNoDomain);
          txtDomain.Focus();
          e.Handled = true;
          return;
        }
      }
      else
      {
        // Without integrated security, user and password are both required and the domain stays
        // optional.
        if (isUserIdEmpty)
        {
          ShowK2Error(txtUserId, WizardFramework.Resources.errorUserId);
          txtUserId.Focus();
          e.Handled = true;
          return;
        }

        if (isPasswordEmpty)
        {
          ShowK2Error(txtPassword, WizardFramework.Resources.errorPassword);
          txtPassword.Focus();
          e.Handled = true;
          return;
        }
      }

      // Reached only when every rule passed; the window is hidden before OkClick fires.
      _connectionString = _connectionStringBuilder.ConnectionString;
      this.Visibility = System.Windows.Visibility.Hidden;
      _connectionStringBuilder = null;


      if (OkClick != null)
      {
        OkClick(this, e);
      }
    }

    /// <summary>
    /// Cancel leaves any earlier _connectionString untouched.
    /// </summary>
    void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      this.Visibility = System.Windows.Visibility.Hidden;
      if (CancelClick != null)
      {
        CancelClick(this, e);
      }
    }

    /// <summary>
    /// Only a picked ComboBoxItem counts, not typed text. Its Tag, which holds the second
    /// '|'-separated part of the discovered entry, is copied into txtHostPort.
    /// </summary>
    void HostNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (cboHostName.SelectedItem is ComboBoxItem)
        {
          ComboBoxItem content = cboHostName.SelectedItem as ComboBoxItem;
          if (content.Tag != null)
          {
            txtHostPort.Text = content.Tag.ToString();
          }
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// Every load clears both lists and disables the host combo until ServerDataLoaded runs. It
    /// then fills the captions from resources and starts discovery again.
    /// </summary>
    void K2ConnectionWindow_Loaded(object sender, RoutedEventArgs e)
    {
      cboHostName.IsEnabled = false;
      cboHostName.Items.Clear();
      cboLabel.Items.Clear();

      lblHostName.Content = WizardFramework.Resources.lblHostName;
      lblHostPort.Content = WizardFramework.Resources.lblHostPort;
      lblLabel.Content = WizardFramework.Resources.lblLabel;
      lblDomain.Content = WizardFramework.Resources.lblDomain;
      lblPassword.Content = WizardFramework.Resources.lblPassword;
      lblUserId.Content = WizardFramework.Resources.lblUserId;
      lblIntegratedSecurity.Content = WizardFramework.Resources.lblIntegrated;

      if (_worker == null)
      {
        _worker = new BackgroundWorker();
        _worker.WorkerSupportsCancellation = true;
        _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ServerDataLoaded);
        _worker.DoWork += new DoWorkEventHandler(GetServerData);
      }
      _worker.RunWorkerAsync();
    }

    /// <summary>
    /// Nulling the field means the next read of UserRoleManagerServer opens a new connection;
    /// cancellation is only requested, not awaited.
    /// </summary>
    void K2ConnectionWindow_Unloaded(object sender, RoutedEventArgs e)
    {
      if (_userRoleManagerServer != null)
      {
        UserRoleManagerServer.Connection.Close();
        UserRoleManagerServer = null;
      }

      if (_worker != null && _worker.IsBusy)
      {
        _worker.CancelAsync();
      }
    }

    /// <summary>
    /// Dragging works only inside the strip from x 4 to 374 and y 4 to 29, which stands in for a
    /// title bar; DragMove exceptions are swallowed.
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      base.OnMouseDown(e);
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        try
        {
          Point p = e.GetPosition(this);
          if (p.X > 4 && p.X < 374 && p.Y > 4 && p.Y < 29)
          {
            this.DragMove();
          }
        }
        catch { }
      }
    }

    /// <summary>
    /// Enter runs btnOk_Click, which validates, sets ConnectionString, hides the window and raises
    /// OkClick. Escape raises CancelClick directly and does not hide the window.
    /// </summary>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      base.OnPreviewKeyDown(e);

      if (e.Key == Key.Return)
      {
        // Neither key does anything when EnableDefaultButtonAction is false or the matching event
        // has no subscriber. Enter goes through full validation with a new RoutedEventArgs.
        if (EnableDefaultButtonAction)
        {
          if (OkClick != null)
          {
            RoutedEventArgs args = new RoutedEventArgs(e.RoutedEvent);
            btnOk_Click(this, args);
          }
        }
      }

      if (e.Key == Key.Escape)
      {
        if (EnableDefaultButtonAction)
        {
          if (CancelClick != null)
          {
            RoutedEventArgs args = new RoutedEventArgs(e.RoutedEvent);
            CancelClick(this, args);
          }
        }
      }
    }

    #region Class Methods
    
    /// <summary>
    /// Matches cached popups by reference equality on PlacementControl, updating the first match.
    /// Otherwise it creates a popup, placed on applyToControl cast with as, and caches it.
    /// </summary>
    public void ShowK2Error(object applyToControl, string ErrorMessage)
    {
      bool found = false;

      foreach (K2Error error in _k2errList)
      {
        if (error.PlacementControl == applyToControl)
        {
          error.ErrorMessage = ErrorMessage;
          error.Header = "Error";
          error.Show();
          found = true;
          break;
        }
      }

      if (!found)
      {
        K2Error temp = new K2Error(applyToControl as Control);
        temp.ErrorMessage = ErrorMessage;
        temp.Header = "Error";
        temp.Show();

        _k2errList.Add(temp);
      }
    }

    /// <summary>
    /// Closes the popup but keeps it in _k2errList, so a later ShowK2Error for the same control
    /// finds it and calls Show on it again.
    /// </summary>
    public void HideK2Error(object applyToControl)
    {
      foreach (K2Error error in _k2errList)
      {
        if (error.PlacementControl == applyToControl)
        {
          error.Close();
          break;
        }
      }
    }

    /// <summary>
    /// Connects to ConfigurationManager.HostServer from configuration, not to the host typed in
    /// this window.
    /// </summary>
    private UserRoleManagerServer InitializeRoleManagerServer()
    {
      // Create a new Role Manager instance.
      UserRoleManagerServer server = new UserRoleManagerServer();

      SCConnectionStringBuilder _connectionStringBuilder = new SCConnectionStringBuilder();

      server.CreateConnection();
      server.Connection.Open(ConfigurationManager.HostServer);

      return server;
    }

    /// <summary>
    /// Retrieves a specified plug-in setting from the configuration.
    /// </summary>
    /// <param name="PlugInName">Plug-in name in which the setting resides.</param>
    /// <param name="Setting">Name of the setting.</param>
    /// <returns>Value of the retrieved setting.</returns>
    private string GetPluginSettings(string PlugInName, string Setting)
    {
      // Returns an empty string when the plugin is missing or the setting's value is null or
      // empty.
      string strOut = string.Empty;

      SourceCode.Configuration.PluginElement plugin = ConfigurationManager.Plugins[PlugInName];
      if (plugin != null)
      {
        strOut = plugin.Settings[Setting].Value;
        if (string.IsNullOrEmpty(strOut))
        {
          strOut = string.Empty;
        }
      }

      return strOut;
    }

    #region Worker Thread Methods

    /// <summary>
    /// Runs on the UI thread after GetServerData returns; the label combo is enabled only while
    /// integrated security is unchecked.
    /// </summary>
    void ServerDataLoaded(object sender, RunWorkerCompletedEventArgs e)
    {
      cboHostName.IsEnabled = true;
      if (!cbIntegratedSecurity.IsChecked.Value)
      {
        cboLabel.IsEnabled = true;
      }
    }

    /// <summary>
    /// Signature used to marshal each discovered host or label onto the UI thread.
    /// </summary>
    delegate void UpdateUserInterfaceDelegate(string content, string tag);
    
    /// <summary>
    /// Updates K2 server combo control.
    /// </summary>
    void UpdateHostServerNameData(string content, string tag)
    {
      try
      {
        ComboBoxItem newItem = new ComboBoxItem();
        newItem.Content = content;
        newItem.Tag = tag;
        cboHostName.Items.Add(newItem);

        // The first host added becomes the shown text only when the box is empty, so a host
        // already in the box is kept.
        if (string.IsNullOrEmpty(cboHostName.Text))
        {
          cboHostName.Text = content;
        }
      }
      catch
      {
        throw;
      }
    }

    /// <summary>
    /// Tag receives content and Content receives tag; GetServerData passes the same label for both.
    /// </summary>
    void UpdateLabelData(string content, string tag)
    {
      try
      {
        ComboBoxItem newItem = new ComboBoxItem();
        newItem.Tag = content;
        newItem.Content = tag;
        cboLabel.Items.Add(newItem);
      }
      catch
      {
        throw;
      }
    }

    /// <summary>
    /// Parses _connectionString back into the controls. If parsing or any assignment throws,
    /// _connectionString is reset to empty, while controls set before the failure keep their new
    /// values.
    /// </summary>
    private void SetCurrentConnectionDetails()
    {
      try
      {
        SCConnectionStringBuilder _connectionStringBuilder = new SCConnectionStringBuilder(_connectionString);
        cbIntegratedSecurity.IsChecked = _connectionStringBuilder.Integrated;
        cboHostName.Text = _connectionStringBuilder.Host;
        txtHostPort.Text = _connectionStringBuilder.Port.ToString();
        cboLabel.Text = _connectionStringBuilder.SecurityLabelName;
        txtDomain.Text = _connectionStringBuilder.WindowsDomain;
        txtUserId.Text = _connectionStringBuilder.UserID;
        txtPassword.Text = _connectionStringBuilder.Password;
      }
      catch
      {
        _connectionString = string.Empty;
      }
    }

    /// <summary>
    /// Drops exact duplicates and then sorts with the default string comparer; for example, ["b|2",
    /// "a|1", "b|2"] becomes ["a|1", "b|2"].
    /// </summary>
    private List<string> SortServers(List<string> unsortedServers)
    {
      List<string> ipList = new List<string>();
      foreach (string server in unsortedServers)
      {
        if (!ipList.Contains(server))
        {
          ipList.Add(server);
        }
      }

      ipList.Sort();
      return ipList;
    }

    /// <summary>
    /// Runs on the worker thread, so controls are touched only through Dispatcher.BeginInvoke at
    /// Send priority.
    /// </summary>
    private void GetServerData(object sender, DoWorkEventArgs e)
    {
      List<string> servers = SourceCode.Hosting.Client.BaseAPI.DiscoverHost.Seek(_cdiscoPort, 1000);

      servers = SortServers(servers);

      foreach (string server in servers)
      {
        // Entries without '|' are skipped; "alpha|beta" adds an item showing alpha with Tag beta.
        if (server.Contains("|"))
        {
          string name = server.Split('|')[0];
          string address = server.Split('|')[1];

          this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
            new UpdateUserInterfaceDelegate(UpdateHostServerNameData), name, address);
        }
      }

      // Reading the property here can open the role manager connection on the worker thread.
      _labels = UserRoleManagerServer.GetLabels();

      List<string> labelList = new List<string>();
      foreach (string lbl in _labels)
      {
        labelList.Add(lbl);
      }
      labelList.Sort();

      foreach (string lbl in labelList)
      {
        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
          new UpdateUserInterfaceDelegate(UpdateLabelData), lbl, lbl);
      }
    }
    #endregion

    #endregion

    #region Class Properties
    
    /// <summary>
    /// Created lazily and recreated whenever Connection.IsConnected is false, so any read may open
    /// a new connection.
    /// </summary>
    private UserRoleManagerServer UserRoleManagerServer
    {
      get
      {
        if (_userRoleManagerServer == null)
          _userRoleManagerServer = InitializeRoleManagerServer();

        if (_userRoleManagerServer != null)
        {
          if (!_userRoleManagerServer.Connection.IsConnected)
          {
            _userRoleManagerServer = InitializeRoleManagerServer();
          }
        }
        return _userRoleManagerServer;
      }
      set
      {
        _userRoleManagerServer = value;
      }
    }

    /// <summary>
    /// The setter fills the controls at once through SetCurrentConnectionDetails; a successful OK
    /// overwrites the stored value.
    /// </summary>
    public string ConnectionString
    {
      get { return _connectionString; }
      set 
      { 
        _connectionString = value;
        SetCurrentConnectionDetails();
      }
    }
    
    public bool EnableDefaultButtonAction
    {
      get { return _enableDefaultAction; }
      set { _enableDefaultAction = value; }
    }

    /// <summary>
    /// The getter returns the native handle, which stays zero until the window has one; the setter
    /// makes the given native handle this window's owner.
    /// </summary>
    public IntPtr WindowHandle
    {
      get
      {
        System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
        return helper.Handle;
      }

      set
      {
        System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
        helper.Owner = value;
      }
    }

    public string Header
    {
      get { return txbHeader.Text; }
      set { txbHeader.Text = value; }
    }

    /// <summary>
    /// Write-only; it enables or disables the OK button.
    /// </summary>
    public bool OkEnabled
    {
      set
      {
        btnOk.IsEnabled = value;
      }
    }

    public string OkCaption
    {
      get { return btnOk.Content.ToString(); }
      set { btnOk.Content = value; }
    }

    public string CancelCaption
    {
      get { return btnCancel.Content.ToString(); }
      set { btnCancel.Content = value; }
    }

    public bool CancelEnabled
    {
      set
      {
        btnCancel.IsEnabled = value;
      }
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// The finalizer path runs Dispose(false), which only drops references and event subscribers.
    /// </summary>
    ~K2ConnectionWindow()
    {
      Dispose(false);
      _isDisposed = true;
    }
 
    /// <summary>
    /// Repeated calls return early once _isDisposed is set.
    /// </summary>
    public void Dispose()
    {
      if (_isDisposed)
        return;
      Dispose(true);
      GC.SuppressFinalize(this);
      _isDisposed = true;
    }

    /// <summary>
    /// With disposing true, it unhooks handlers, disposes the error popups and the worker, deletes
    /// the role manager connection and drops the control fields. Both paths clear the worker,
    /// server and popup list and all three public events.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        #region Unhook Event Handlers

        this.Loaded -= new RoutedEventHandler(K2ConnectionWindow_Loaded);

        this.Unloaded -= new RoutedEventHandler(K2ConnectionWindow_Unloaded);

        if (btnOk != null)
          btnOk.Click -= new System.Windows.RoutedEventHandler(btnOk_Click);

        if (btnCancel != null)
          btnCancel.Click -= new System.Windows.RoutedEventHandler(btnCancel_Click);

        if (cboHostName != null)
          cboHostName.SelectionChanged -= new SelectionChangedEventHandler(HostNames_SelectionChanged);

        if (_worker != null)
          _worker.DoWork -= new System.ComponentModel.DoWorkEventHandler(GetServerData);

        if (brdClose != null)
          brdClose.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(brdClose_MouseLeftButtonDown);

        if (_worker != null)
        {
          _worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(ServerDataLoaded);
          _worker.DoWork -= new DoWorkEventHandler(GetServerData);
          
        }
        #endregion

        if (_k2errList != null)
        {
          foreach (K2Error err in _k2errList)
          {
            err.Dispose();
          }

          _k2errList.Clear();
        }
        if (_userRoleManagerServer != null)
          _userRoleManagerServer.DeleteConnection();

        if (_worker != null)
          _worker.Dispose();

        // After this the control fields are null, so the window can't be shown or used again.
        _labels = null;
        btnOk = null;
        btnCancel = null;
        cboHostName = null;
        brdClose = null;
        brdTitleBar = null;
        cbIntegratedSecurity = null;
        cboHostName = null;
        cboLabel = null;
        grdButtonContent = null;
        imgClose = null;
        lblDomain = null;
        lblHostName = null;
        lblHostPort = null;
        lblIntegratedSecurity = null;
        lblLabel = null;
        lblPassword = null;
        lblUserId = null;
        txbHeader = null;
        txtDomain = null;
        txtHostPort = null;
        txtPassword = null;
        txtUserId = null;
        brdContent = null;

      }
      _worker = null;
      _userRoleManagerServer = null;
      _k2errList = null;
      CancelClick = null;
      CloseClick = null;
      OkClick = null;
    }

    /// <summary>
    /// Gets whether the object has been disposed or not.
    /// </summary>
    public bool IsDisposed
    {
      get { return _isDisposed; }
    }

    #endregion
  }

}
