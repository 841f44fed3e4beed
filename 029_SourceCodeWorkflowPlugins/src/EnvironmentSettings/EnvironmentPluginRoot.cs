/*
 * Turns a field node into a root node that keeps a cached list of environment fields and builds a
 * child item for each one when it loads. With an empty field type it acts as the top node: it
 * shows the server host and port and asks the plugin to refresh everything. With a type name it
 * reloads from the server only the fields whose class name matches that type. Subclasses supply
 * CreateNewFieldContainer.
 */
namespace SourceCode.Workflow.Plugins.EnvironmentSettings
{
  #region Using Directives

  using SourceCode.EnvironmentSettings.Client;
  using SourceCode.Hosting.Client.BaseAPI;
  using SourceCode.Workflow.Plugins.ObjectBrowser;
  using SourceCode.Workflow.VisualDesigners.WizardHost;
  using System;
  using System.Collections;
  using System.Collections.Generic;

  using EnvSettingsHelper = SourceCode.EnvironmentSettings.Client.EnvironmentSettingsHelper;
  using Resx = SourceCode.Workflow.Plugins.EnvironmentSettings.Resources.Resources;

  #endregion Using Directives

  #region Class EnvironmentPluginRoot

  public abstract class EnvironmentPluginRoot : EnvironmentPluginField
  {
    #region Private Members

    private List<EnvironmentField> _environmentFields;
    private string _fieldType;
    /// <summary>
    /// Kept separately from the base class flag; true only when the field type passed in is null or
    /// empty.
    /// </summary>
    private bool _isRootNode;
    #endregion Private Members

    #region Constructors

    public EnvironmentPluginRoot(ObjectBrowserPlugin plugin, string fieldType)
      : base(plugin, fieldType)
    {
      if (string.IsNullOrEmpty(fieldType))
        _isRootNode = true;
      else
        _isRootNode = false;

      // A root node is its own EnvironmentRoot.
      this.EnvironmentRoot = this;
      this.EnvironmentFields = new List<EnvironmentField>();
      _fieldType = fieldType;
    }

    #endregion Constructors

    #region Internal Properties

    internal List<EnvironmentField> EnvironmentFields
    {
      get { return _environmentFields; }
      set { _environmentFields = value; }
    }

    /// <summary>
    /// The setter also updates the base FieldType, so the Add verb looks up the same type as this
    /// root's filter.
    /// </summary>
    public string RootFieldType
    {
      get
      {
        return _fieldType;
      }
      set
      {
        base.FieldType = value;
        _fieldType = value;
      }
    }
    #endregion Internal Properties

    #region Abstract Methods

    public abstract ObjectBrowserItem CreateNewFieldContainer(EnvironmentField field);

    #endregion Abstract Methods

    #region Overrides

    #region Public Methods

    /// <summary>
    /// Shows the "not connected" text when the manager reports Closed. The top root parses the
    /// connection string, so host srv and port 5555 give "srv:5555"; other roots, and an empty
    /// connection string, give empty text.
    /// </summary>
    public override string Description
    {
      get
      {
        if (this.EnvironmentPlugin != null)
        {
          if (this.EnvironmentPlugin.EnvironmentSettingsManager.ConnectionState == EnvSettingsHelper.ConnectionState.Closed)
            return Resx.labelNotConnected;

          string connectionString = this.EnvironmentPlugin.EnvironmentSettingsManager.ConnectionString;
          bool isEmpty = string.IsNullOrEmpty(connectionString);

          if (_isRootNode && !isEmpty)
          {
            SCConnectionStringBuilder s = new SCConnectionStringBuilder(this.EnvironmentPlugin.EnvironmentSettingsManager.ConnectionString);
            return s.Host + ":" + s.Port.ToString();
          }
          else return String.Empty;
        }

        return String.Empty;
      }
    }

    /// <summary>
    /// Builds the children from the cached EnvironmentFields through the plugin's GetRootItem,
    /// inserting each one at the position from GetInsertionIndex so the list is ordered before it
    /// is added to Items.
    /// </summary>
    protected override void OnLoadItems()
    {
      base.OnLoadItems();

      ArrayList items = new ArrayList();

      foreach (EnvironmentField field in this.EnvironmentFields)
      {
        ObjectBrowserItem objectBrowserItem = this.EnvironmentPlugin.GetRootItem(field.FieldId, field.FieldTypeId);
        items.Insert(ObjectBrowserItemCollection.GetInsertionIndex(items, objectBrowserItem),
            objectBrowserItem);
      }

      for (int i = 0; i < items.Count; i++)
      {
        Items.Add(items[i] as ObjectBrowserItem);
      }
    }

    /// <summary>
    /// The top root asks the plugin to refresh and shows any error in a modal message. A typed root
    /// empties its cache, fetches the fields of its type from the server, keeps the matching ones
    /// and refreshes parentItem.
    /// </summary>
    internal void RefreshRootFields(ObjectBrowserItem parentItem)
    {
      if (this.EnvironmentPlugin != null && this.EnvironmentPlugin.EnvironmentSettingsManager != null)
      {
        if (_isRootNode)
        {
          try
          {
            this.EnvironmentPlugin.NotifyRefresh(false);
          }
          catch (Exception ex)
          {
            string title = Resx.lblError;
            string body = string.Format(Resx.lblEnvironmentErrors + "\r\n\r\n{0}", ex.Message);
            SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.EnvironmentPlugin.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, title, body, ex.ToString(),
                new SourceCode.Framework.ModalWindowButtonTypes[] { SourceCode.Framework.ModalWindowButtonTypes.OK });
          }
        }
        else
        {
          this.EnvironmentFields.Clear();
          EnvironmentSettingsManager environmentSettingsManager = this.EnvironmentPlugin.EnvironmentSettingsManager;
          if(environmentSettingsManager != null)
          {
            environmentSettingsManager.ConnectToServer();
            environmentSettingsManager.GetTypedEnvironmentFields(environmentSettingsManager.CurrentEnvironment, this.RootFieldType);
            environmentSettingsManager.Disconnect();
            // Keeps only the fields whose full class name equals RootFieldType, compared
            // case-insensitively, from the current environment's field collection.
            foreach (EnvironmentField environmentField in environmentSettingsManager.CurrentEnvironment.EnvironmentFields)
            {
              if (((EnvironmentField)environmentField).GetType().ToString().Equals(this.RootFieldType, StringComparison.InvariantCultureIgnoreCase))
              {
                this.EnvironmentFields.Add(environmentField);
              }
            }
          }
          parentItem.Refresh();
        }
      }
    }
    #endregion Public Methods

    #region Internal Methods

    #endregion Internal Methods

    #endregion Overrides
  }

  #endregion Class EnvironmentPluginRoot
}
