/*
 * Provides an object-browser tree node for a single environment field, or for a root node that
 * groups the fields of one type, and supplies its context menu, drag data and add, edit, remove
 * and set-default actions. A node stores only a field id and looks up the live field again on
 * every access through the plugin's settings manager and its current environment. The menu verbs
 * are built once at construction. Their handlers connect to the server, change the field, reload
 * the fields of every environment in the current template, disconnect and then refresh the tree.
 * Add and edit open a modal FieldCanvas window, and its FieldChanged event does the saving.
 */
namespace SourceCode.Workflow.Plugins.EnvironmentSettings
{
  #region Using Directives

  using SourceCode.Framework;
  using SourceCode.Framework.Design;
  using SourceCode.Hosting.Client.BaseAPI;
  using SourceCode.Workflow.Design;
  using SourceCode.Workflow.Plugins.ObjectBrowser;
  using SourceCode.Workflow.Plugins.Properties;
  using SourceCode.Workflow.VisualDesigners.WizardHost;
  using System;
  using System.ComponentModel.Design;
  using System.Windows.Input;

  using EnvSettingsHelper = SourceCode.EnvironmentSettings.Client.EnvironmentSettingsHelper;
  using Resx = SourceCode.Workflow.Plugins.EnvironmentSettings.Resources.Resources;

  #endregion Using Directives

  #region Class EnvironmentPluginField

  /// <summary>
  /// Abstract base for field nodes; EnvironmentPluginRoot derives from it to group fields of one
  /// type.
  /// </summary>
  public abstract class EnvironmentPluginField : ObjectBrowserItem
  {
    #region Private Members

    /// <summary>
    /// True only for nodes built with the field-type constructor; such nodes offer Add instead of
    /// Edit, Mark as default and Remove, and give no drag data.
    /// </summary>
    private bool _isRootNode;
    /// <summary>
    /// _fieldId is the key used to find the field in the current environment and stays empty for
    /// root nodes; _rootFieldType is either the field object's full CLR type name or the type
    /// passed to the root constructor, and AddNewServer_Click compares it case-insensitively with
    /// EnvironmentFieldType.FieldType.
    /// </summary>
    private string _rootFieldType, _fieldId;
    /// <summary>
    /// Set in InitializeFieldItem, either from the owning plugin itself or from the plugin's
    /// EnvironmentPluginRoot; stays null when neither applies.
    /// </summary>
    private EnvironmentPlugin _environmentPlugin;
    /// <summary>
    /// Created once per node and reused every time the context menu is queried.
    /// </summary>
    private ObjectBrowserVerb _addNewFieldMenuItem, _editFieldMenuItem, _setAsDefaultMenuItem, _removeMenuItem;
    private ObjectBrowserItem _environmentRoot;
    /// <summary>
    /// Holds the canvas of the most recent add or edit window opened from this node.
    /// </summary>
    private FieldCanvas fieldCanvas;
    #endregion Private Members

    #region Constructors

    /// <summary>
    /// A null field leaves the id and type null, so EnvironmentFieldInstance returns null and
    /// QueryMenu adds no field verbs to this non-root node.
    /// </summary>
    public EnvironmentPluginField(ObjectBrowserPlugin plugin, SourceCode.EnvironmentSettings.Client.EnvironmentField field)
        : base(plugin)
    {
      _isRootNode = false;
      if (field != null)
      {
        _fieldId = field.FieldId;
        _rootFieldType = field.GetType().ToString();
      }
      this.InitializeFieldItem();
    }

    public EnvironmentPluginField(ObjectBrowserPlugin plugin, string fieldType)
      : base(plugin)
    {
      _fieldId = string.Empty;
      _isRootNode = true;
      _rootFieldType = fieldType;
      this.InitializeFieldItem();
    }

    #endregion Constructors

    #region Internal Properties


    protected string FieldType
    {
      get { return _rootFieldType; }
      set { _rootFieldType = value; }
    }

    /// <summary>
    /// Null when there is no plugin or settings manager; the template and field lookups below
    /// depend on this value.
    /// </summary>
    internal SourceCode.EnvironmentSettings.Client.EnvironmentInstance CurrentEnvironment
    {
      get
      {
        SourceCode.EnvironmentSettings.Client.EnvironmentInstance environment = null;

        if (_environmentPlugin != null && _environmentPlugin.EnvironmentSettingsManager != null)
          environment = _environmentPlugin.EnvironmentSettingsManager.CurrentEnvironment;

        return environment;
      }
    }

    internal SourceCode.EnvironmentSettings.Client.EnvironmentTemplate CurrentTemplate
    {
      get
      {
        SourceCode.EnvironmentSettings.Client.EnvironmentInstance environment = this.CurrentEnvironment;
        SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template = null;
        if (environment != null)
          template = environment.EnvironmentTemplate;
        return template;
      }
    }

    /// <summary>
    /// Looked up by id on each get, so a node whose field was removed or whose environment changed
    /// returns null instead of an old object; the setter ignores null, keeping the previous id.
    /// </summary>
    public SourceCode.EnvironmentSettings.Client.EnvironmentField EnvironmentFieldInstance
    {
      get
      {
        SourceCode.EnvironmentSettings.Client.EnvironmentField field = null;

        if (!string.IsNullOrEmpty(_fieldId) && this.CurrentEnvironment != null)
          field = this.CurrentEnvironment.EnvironmentFields.GetItemById(_fieldId);
        return field;
      }
      internal set
      {
        if (value != null)
          _fieldId = value.FieldId;
      }
    }

    internal EnvironmentPlugin EnvironmentPlugin
    {
      get { return _environmentPlugin; }
      set { _environmentPlugin = value; }
    }

    internal ObjectBrowserItem EnvironmentRoot
    {
      get { return _environmentRoot; }
      set { _environmentRoot = value; }
    }

    #endregion Internal Properties

    #region Public Properties

    /// <summary>
    /// Serializes the field through ArtifactLibraryFieldPart.CloneToStream for dragging; root
    /// nodes, unresolved fields and any exception while cloning all give null.
    /// </summary>
    public override object DragData
    {
      get
      {
        try
        {
          if (!_isRootNode && this.EnvironmentPlugin != null && this.EnvironmentFieldInstance != null)
            return new ArtifactLibraryFieldPart(this.EnvironmentFieldInstance).CloneToStream();
          return null;
        }
        catch (Exception)
        {
          return null;
        }
      }
    }

    public override string DragDataFormat
    {
      get { return ClipBoardFormats.CF_PersistableObjectFormat; }
    }

    #endregion Public Properties

    #region Overrides

    #region Public Methods

    /// <summary>
    /// Verbs are offered only when a current environment exists and is not read-only. For example,
    /// a non-root field that is already the default gets Edit and Remove but not Mark as default,
    /// while a root node gets only Add.
    /// </summary>
    public override void QueryMenu(QueryMenuEventArgs e)
    {
      base.QueryMenu(e);
      try
      {
        // A non-root node whose field can no longer be resolved keeps only the verbs added by the
        // base class.
        if (!_isRootNode && this.EnvironmentFieldInstance == null)
          return;

        if (this.CurrentEnvironment != null && !this.CurrentEnvironment.ReadOnly)
        {
          if (_isRootNode)
            e.Verbs.Add(_addNewFieldMenuItem);
          else
            e.Verbs.Add(_editFieldMenuItem);

          if (this.EnvironmentFieldInstance != null && !_isRootNode && !this.EnvironmentFieldInstance.IsDefaultField)
            e.Verbs.Add(_setAsDefaultMenuItem);

          if (!_isRootNode)
            e.Verbs.Add(_removeMenuItem);
        }
      }
      catch (System.Exception ex)
      {
        EnvironmentPluginHelper.ShowEnvironmentError(_environmentPlugin.WindowHandle, Resx.lblError, ex);
      }
    }

    /// <summary>
    /// Runs when the add or edit window is confirmed; a non-null OriginalField means an edit,
    /// otherwise a non-null ModifiedField means a new field.
    /// </summary>
    private void FieldCanvas_FieldChanged(object sender, FieldChangeEventArgs e)
    {
      SourceCode.EnvironmentSettings.Client.EnvironmentInstance environment = _environmentPlugin.EnvironmentSettingsManager.CurrentEnvironment;

      FieldCanvas canvas = sender as FieldCanvas;
      try
      {
        if (environment != null)
        {
          // Shows the wait cursor; the finally block restores the arrow on every path.
          canvas.Cursor = Cursors.Wait;

          if (e.OriginalField != null)
          {
            _environmentPlugin.EnvironmentSettingsManager.ConnectToServer();

            // check for duplicate field
            if (this.EnvironmentFieldInstance.IsDuplicateEnvironmentField(e.ModifiedField.FieldName, e.ModifiedField.FieldId, environment))               
            {
                  // Disconnects before throwing because the throw skips the Disconnect further
                  // down; the catch then marks the window event cancelled and shows the
                  // duplicate-name message in the canvas.
                  _environmentPlugin.EnvironmentSettingsManager.Disconnect();
                  throw new System.Exception(Properties.Resources.errorDuplicateField);
            }

            // Copies the edited values onto the field found by its original id and saves it; if
            // that id is no longer present, nothing is saved but the reload and refresh still run.
            SourceCode.EnvironmentSettings.Client.EnvironmentField originalField = _environmentPlugin.EnvironmentSettingsManager.CurrentEnvironment.EnvironmentFields[e.OriginalField.FieldId];
            if (originalField != null)
            {
              originalField.CopyFieldData(e.ModifiedField, true);
              originalField.SaveUpdate();
            }

            // Fetches the field list of each environment in the template again so that all of them
            // reflect the change.
            foreach (SourceCode.EnvironmentSettings.Client.EnvironmentInstance envInstance in _environmentPlugin.EnvironmentSettingsManager.CurrentTemplate.Environments)
            {
              _environmentPlugin.EnvironmentSettingsManager.GetEnvironmentFields(envInstance);
            }

            _environmentPlugin.EnvironmentSettingsManager.Disconnect();
            // On edit, the plugin's field nodes and cache are cleared before the refresh so the
            // nodes are rebuilt from the reloaded data; the add path below only refreshes the
            // root.
            _environmentPlugin.ClearPluginFields();
            _environmentPlugin.ClearCache();
            _environmentPlugin.RootItem.Refresh();
          }
          else if (e.ModifiedField != null)
          {
            _environmentPlugin.EnvironmentSettingsManager.ConnectToServer();
            environment.EnvironmentFields.Add(e.ModifiedField);

            foreach (SourceCode.EnvironmentSettings.Client.EnvironmentInstance envInstance in _environmentPlugin.EnvironmentSettingsManager.CurrentTemplate.Environments)
            {
              _environmentPlugin.EnvironmentSettingsManager.GetEnvironmentFields(envInstance);
            }

            _environmentPlugin.EnvironmentSettingsManager.Disconnect();
            _environmentPlugin.RootItem.Refresh();
          }
        }
      }
      catch (Exception ex)
      {
        // Marks the window event as cancelled and shows the error text inside the canvas.
        e.WindowEventArgs.Cancelled = true;
        canvas.ShowErrorMessage(ex.Message);
      }
      finally
      {
        canvas.Cursor = Cursors.Arrow;
      }
    }

    private void FieldCanvas_FieldChangeCanceled(object sender, EventArgs e)
    {
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Any exception here is swallowed, so whichever of the plugin and verb fields were not yet
    /// assigned stay null.
    /// </summary>
    private void InitializeFieldItem()
    {
      try
      {
        // A node hosted directly by an EnvironmentPlugin uses that plugin; a node under another
        // object-browser plugin reaches it through an EnvironmentPluginRoot root item.
        if (this.ObjectBrowserPlugin is EnvironmentPlugin)
        {
          _environmentPlugin = this.ObjectBrowserPlugin as EnvironmentPlugin;
        }
        else if (this.ObjectBrowserPlugin.RootItem is EnvironmentPluginRoot)
        {
          _environmentPlugin = (this.ObjectBrowserPlugin.RootItem as EnvironmentPluginRoot).EnvironmentPlugin;
        }
        string addCaption = Resx.labelAddField + Resx.labelEllipses;
        string editCaption = Resx.labelEditField + Resx.labelEllipses;

        _addNewFieldMenuItem = new ObjectBrowserVerb(addCaption, new EventHandler(AddNewServer_Click));
        _editFieldMenuItem = new ObjectBrowserVerb(editCaption, new EventHandler(EditServer_Click));
        _setAsDefaultMenuItem = new ObjectBrowserVerb(Resx.labelMarkAsDefault, new EventHandler(MarkAsDefault_Click));
        _removeMenuItem = new ObjectBrowserVerb(Resx.labelRemove, new EventHandler(Remove_Click));
      }
      catch
      {
        // Ignore the exceptions
      }
    }

    /// <summary>
    /// Makes this field the default for its type on the server and always disconnects in finally;
    /// on failure it shows the error and returns before any refresh.
    /// </summary>
    private void MarkAsDefault_Click(object sender, EventArgs e)
    {
      if (this.EnvironmentPlugin != null && this.EnvironmentPlugin.EnvironmentSettingsManager != null)
      {
        try
        {
          this.EnvironmentPlugin.EnvironmentSettingsManager.ConnectToServer();
          this.EnvironmentFieldInstance.SetAsDefaultField();
        }
        catch (System.Exception ex)
        {
          EnvironmentPluginHelper.ShowEnvironmentError(_environmentPlugin.WindowHandle, Resx.lblError, ex);
          return;
        }
        finally
        {
          this.EnvironmentPlugin.EnvironmentSettingsManager.Disconnect();
        }
      }
      // Refreshes the plugin that shows this field type, reloading the root's cached field list
      // first so the change of default appears.
      ObjectBrowserPlugin objectBrowser = this.EnvironmentPlugin.GetPlugin(this.EnvironmentFieldInstance.FieldTypeId);
      if (objectBrowser != null)
      {
        if (objectBrowser.RootItem is EnvironmentPluginRoot)
          (objectBrowser.RootItem as EnvironmentPluginRoot).RefreshRootFields(objectBrowser.RootItem);

        objectBrowser.RootItem.Refresh();
      }
    }

    /// <summary>
    /// Removal needs a live connection first; if connecting fails, the user gets an information
    /// message and nothing is changed.
    /// </summary>
    private void Remove_Click(object sender, EventArgs e)
    {
      try
      {
        _environmentPlugin.EnvironmentSettingsManager.ConnectToServer();
      }
      catch
      {
        EnvironmentPluginHelper.ShowEnvironmentInformation(_environmentPlugin.WindowHandle, "Remove field",
            "No connection could be made. Please make sure connection is active or contact your administrator.");
        return;
      }

      try
      {
        // The type and the owning plugin are taken before Remove because, once removed, the field
        // may no longer be found by its id.
        Type fieldInstanceType = ((SourceCode.EnvironmentSettings.Client.EnvironmentField)this.EnvironmentFieldInstance).GetType();
        ObjectBrowserPlugin plugin = this.EnvironmentPlugin.GetPlugin(this.EnvironmentFieldInstance.FieldTypeId);

        this.CurrentEnvironment.EnvironmentFields.Remove(this.EnvironmentFieldInstance);

       foreach (SourceCode.EnvironmentSettings.Client.EnvironmentInstance envInstance in _environmentPlugin.EnvironmentSettingsManager.CurrentTemplate.Environments)
       {
         this.EnvironmentPlugin.EnvironmentSettingsManager.GetEnvironmentFields(envInstance);
       }

        this.EnvironmentPlugin.EnvironmentSettingsManager.Disconnect();
        // Counts the remaining fields of the removed field's type. With one or none left, the
        // whole plugin root is refreshed; with more, only that type's plugin reloads its root
        // fields. For example, removing one of three fields leaves two, so the type's root is
        // refreshed.
        if (this.CurrentEnvironment.GetCountFieldType(fieldInstanceType) <= 1)
          this.EnvironmentPlugin.RootItem.Refresh();
        else
        {
          ObjectBrowserPlugin objectBrowser = plugin;
          if (objectBrowser != null)
          {
            if (objectBrowser.RootItem is EnvironmentPluginRoot)
              (objectBrowser.RootItem as EnvironmentPluginRoot).RefreshRootFields(objectBrowser.RootItem);

            objectBrowser.RootItem.Refresh();
          }
        }
      }
      catch (System.Exception ex)
      {
        EnvironmentPluginHelper.ShowEnvironmentError(_environmentPlugin.WindowHandle, "Remove field", ex);
      }
    }
    #endregion Private Methods

    /// <summary>
    /// Opens the edit window for the live field; nothing opens if the field cannot be resolved.
    /// </summary>
    private void EditServer_Click(object sender, EventArgs e)
    {
      SourceCode.EnvironmentSettings.Client.EnvironmentField environmentField = this.EnvironmentFieldInstance;
      if (environmentField == null) return;
      fieldCanvas = new FieldCanvas(_environmentPlugin.EnvironmentSettingsManager, _environmentPlugin.Context, environmentField);
      fieldCanvas.FieldChanged += new FieldCanvas.FieldChangedEventHandler(FieldCanvas_FieldChanged);
      fieldCanvas.FieldChangeCanceled += new EventHandler(FieldCanvas_FieldChangeCanceled);

      this.ShowFieldWindow(fieldCanvas, true);
    }

    /// <summary>
    /// Needs the plugin's site to supply an IWizardService, and without one no window appears; the
    /// window sizes to its content and has OK and Cancel buttons, and confirmation reaches
    /// FieldCanvas_FieldChanged through the canvas.
    /// </summary>
    private void ShowFieldWindow(FieldCanvas fieldCanvas, bool isEditing)
    {
      if (this.ObjectBrowserPlugin.Site != null)
      {
        IWizardService wizardService = this.ObjectBrowserPlugin.Site.GetService(typeof(IWizardService)) as IWizardService;
        if (wizardService != null)
        {
          IModalWindow window = wizardService.CreateModalWindow(this.EnvironmentPlugin.WindowHandle, fieldCanvas);
          ((System.Windows.Window)window.AvalonWindowObject).SizeToContent = System.Windows.SizeToContent.WidthAndHeight;

          if (isEditing)
            window.SetTitle(Resx.labelEditField);
          else
            window.SetTitle(Resx.labelAddField);

          window.CreateButtonArea(true);
          window.ShowButton(ModalWindowButtonTypes.Cancel);
          window.ShowButton(ModalWindowButtonTypes.OK);
          window.Show();
        }
      }
    }

    /// <summary>
    /// Chooses the type of the new field: with a stored type name, the first manager type whose
    /// FieldType matches it case-insensitively; without one, the first registered type. No
    /// field-type list or no match means no window opens.
    /// </summary>
    private void AddNewServer_Click(object sender, EventArgs e)
    {
      if (_environmentPlugin.EnvironmentSettingsManager.EnvironmentFieldTypes == null)
        return;

      SourceCode.EnvironmentSettings.Client.EnvironmentFieldType environmentFieldType = null;
      if (!string.IsNullOrEmpty(_rootFieldType))
      {
        foreach (SourceCode.EnvironmentSettings.Client.EnvironmentFieldType fieldType in _environmentPlugin.EnvironmentSettingsManager.EnvironmentFieldTypes)
        {
          if (fieldType.FieldType.Equals(_rootFieldType, StringComparison.InvariantCultureIgnoreCase))
          {
            environmentFieldType = fieldType;
            break;
          }
        }
      }
      else
      {
        if (_environmentPlugin.EnvironmentSettingsManager.EnvironmentFieldTypes.Count > 0)
        {
          environmentFieldType = _environmentPlugin.EnvironmentSettingsManager.EnvironmentFieldTypes[0];
        }
      }

      if (environmentFieldType != null)
      {
        fieldCanvas = new FieldCanvas(_environmentPlugin.EnvironmentSettingsManager, _environmentPlugin.Context, environmentFieldType);
        fieldCanvas.FieldChanged += new FieldCanvas.FieldChangedEventHandler(FieldCanvas_FieldChanged);
        fieldCanvas.FieldChangeCanceled += new EventHandler(FieldCanvas_FieldChangeCanceled);

        this.ShowFieldWindow(fieldCanvas, false);
      }
    }

    /// <summary>
    /// Returns the same value as the DragData property.
    /// </summary>
    public object GetDragData()
    {
      return this.DragData;
    }
    #endregion Overrides
  }

  #endregion Class EnvironmentPluginField
}
