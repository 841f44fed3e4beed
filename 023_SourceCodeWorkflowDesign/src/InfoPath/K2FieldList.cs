using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Views;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;

namespace SourceCode.Workflow.Design.InfoPath
{
  /// <summary>
  /// Holds the form template settings as string key/value pairs. The key set is fixed in
  /// AddK2Fields, so every Set method first checks its key and does nothing when the key is absent.
  /// </summary>
  public class K2FieldList : Dictionary<string, string>, IDisposable
  {

    /// <summary>
    /// Initializes a new instance of the K2FieldList class.
    /// Calling this constructor will not execute the default key value pair gathering required to correctly populate the K2FieldList.
    /// </summary>
    public K2FieldList()
    {
      // Only the keys are added; all values stay as their initial defaults until FtEditor is
      // assigned.
      Initialize(false);
    }

    /// <summary>
    /// Initializes a new instance of the K2FieldList class.
    /// Calling this constructor is done from the Anonymous View so that KeyValuePairs can initially be added.
    /// </summary>
    public K2FieldList(WorkflowFormTemplateEditor ftEditor)
    {
      if (ftEditor != null)
        _ftEditor = ftEditor;

      // A null editor is skipped above, so with no editor the defaults and view list are not
      // filled and both flags stay false.
      Initialize(true);
    }

    private bool _hasK2DataDefaults;

    /// <summary>
    /// If set, this flag will determine whether or not to call the SetK2DataDefaultValues() method.
    /// </summary>
    public bool HasK2DataDefaults
    {
      get { return _hasK2DataDefaults; }
    }

    private bool _hasInfoPathViews;

    /// <summary>
    /// If set, this flag will determine whether or not to call the SetInfoPathViews() method.
    /// </summary>
    public bool HasInfoPathViews
    {
      get { return _hasInfoPathViews; }
    }

    private bool _isDisposed;

    private WorkflowFormTemplateEditor _ftEditor;
    /// <summary>
    /// What is the Xsn Form Template Editor
    /// </summary>
    public WorkflowFormTemplateEditor FtEditor { get { return _ftEditor; } set { _ftEditor = value; if (this.Count > 0) { _hasInfoPathViews = this.AddInfoPathViews(); _hasK2DataDefaults = false; _hasK2DataDefaults = this.AddK2DataDefaultValues(); } } }
    /// <summary>
    /// A list of the available views in the currently selected InfoPath Xsn
    /// </summary>
    private ViewCollection Views
    {
      // Returns null unless the editor, its Xsn, and an open Xsn are all present, so callers must
      // test for null before use.
      get
      {
        if (_ftEditor != null)
        {
          if (_ftEditor.Xsn != null)
          {
            if (_ftEditor.Xsn.IsOpen)
            {
              return _ftEditor.Xsn.Views;
            }
          }
        }

        return null;
      }
    }

    /// <summary>
    /// If set, this object will contain the currenlty set Default View in the InfoPath Xsn
    /// </summary>
    private View DefaultView
    {
      // Unlike Views, this does not require the Xsn to be open.
      get
      {
        if (_ftEditor != null)
        {
          if (_ftEditor.Xsn != null)
          {
            if (_ftEditor.Xsn.DefaultView != null)
            {
              return FtEditor.Xsn.DefaultView;
            }
          }
        }
        return null;
      }
    }

    /// <summary>
    /// Populates the key value pairs in the inherited Dictionary, which will be passed back to K2 when the Designer Saves
    /// </summary>
    private void Initialize(bool setValues)
    {
      // add the keys
      this.AddK2Fields();

      // The defaults run before the view list; each result is stored in its own flag.
      if (setValues)
      {
        _hasK2DataDefaults = AddK2DataDefaultValues();
        _hasInfoPathViews = this.AddInfoPathViews();
      }
    }

    /// <summary>
    /// These keys must be based on the keys that were defined when the item was built its design DLL on K2 server.
    /// </summary>
    private void AddK2Fields()
    {
      //************************************
      // originals from k2 object browser
      //************************************
      this.Add("SN", string.Empty);
      // Add throws on a duplicate key, so this method must run only once per instance. It is
      // called only from Initialize, which only the constructors call.
      this.Add("ConnectionString", string.Empty);
      this.Add("DocumentView", string.Empty);
      this.Add("DocumentViews", string.Empty);
      this.Add("ExtraInfo", string.Empty);
      this.Add("Folio", string.Empty);
      this.Add("FolioField", string.Empty);
      this.Add("ActionName", string.Empty);
      // The only key with a non-empty initial value; the others start as empty strings.
      this.Add("SleepActionSeconds", "0");
      this.Add("RedirectActionUserName", string.Empty);

      // used for viewing the flow from vs designer
      this.Add("ViewFlowData", string.Empty);
      this.Add("ViewFlowURL", string.Empty);
      this.Add("DestinationUser", string.Empty);
      this.Add("CreateViewFlowLink", string.Empty);
      this.Add("UseChachedViewFlowData", string.Empty);
      this.Add("DisableSubmitButtonDestination", string.Empty);
    }

    /// <summary>
    /// Sets values in the dictionary that are associated with K2's FolioField, ConnectionString and DefaultView properties
    /// </summary>
    private bool AddK2DataDefaultValues()
    {
      // The && chain stops at the first false. For example, if no default view is found, the
      // submit, folio, cached-flow, link and URL values are never written and the flag is false,
      // even though ConnectionString was already set.
      if (_ftEditor != null)
        return this.SetConnectionString() && this.SetDefaultView() && this.SetDisableSubmitButton() && this.SetFolioField() && this.SetShowCachedFlow() && this.SetShowViewFlowLink() && this.SetViewFlowUrl();
      return false;
    }

    /// <summary>
    /// Uses the found Views in the View Collection of the selected Xsn to create a list containing all the InfoPath view names.
    /// </summary>
    private bool AddInfoPathViews()
    {
      if (this.Views != null)
        return this.SetInfoPathViews();
      return false;
    }

    /// <summary>
    /// Sets the k2 View Flow ConnectionString associated with the InfoPath Xsn.
    /// </summary>
    /// <returns></returns>
    private bool SetConnectionString()
    {
      if (!this.ContainsKey("ConnectionString"))
        return false; // if it doesn't have the key, there is nothing to set

      // The check covers server and process name but not the project name or xml field name, so
      // those can appear empty in the result. With server S, project P, process Q and field X, the
      // result is "k2Server=S;k2Process=P\Q;xmlFieldName=X".
      if (string.IsNullOrEmpty(this._ftEditor.FtObj.K2Server) || string.IsNullOrEmpty(this._ftEditor.FtObj.ProcessName))
        return false;
      string connectionString = "k2Server=" + this._ftEditor.FtObj.K2Server + ";k2Process=" + this._ftEditor.FtObj.ProjectName + @"\" + this._ftEditor.FtObj.ProcessName + ";xmlFieldName=" + this._ftEditor.FtObj.XmlFieldName;
      this["ConnectionString"] = connectionString;
      return true;
    }

    /// <summary>
    /// Sets the InfoPath View Name associated with the K2 DefaultView property.
    /// </summary>
    /// <returns></returns>
    private bool SetDefaultView()
    {
      if (!this.ContainsKey("DocumentView"))
        return false; // if it doesn't have the key, there is nothing to set

      bool hasDefaultView = this.DefaultView != null;
      // Views is indexed only when it is available. Only a non-empty selected name reaches the indexer,
      // and it must name an existing view to count.
      bool hasSelectedDefaultView = !string.IsNullOrEmpty(this._ftEditor.FtObj.DefaultView) && this.Views != null && this.Views[this._ftEditor.FtObj.DefaultView] != null;

      // Returning false here also stops the rest of the AddK2DataDefaultValues chain.
      if (!hasDefaultView && !hasSelectedDefaultView)
        return false;

      // the selected view name takes precedence over the default view.
      if (!hasSelectedDefaultView && hasDefaultView)
        this["DocumentView"] = this.DefaultView.Name;
      else
        this["DocumentView"] = this._ftEditor.FtObj.DefaultView;

      return true;
    }

    /// <summary>
    /// Sets the InfoPath Identifier field name associated with the K2 FolioField property.
    /// </summary>
    /// <returns></returns>
    private bool SetFolioField()
    {
      if (!this.ContainsKey("FolioField"))
        return false; // if it doesn't have the key, there is nothing to set

      this["FolioField"] = this._ftEditor.FtObj.FolioField;
      return true;
    }

    /// <summary>
    /// Sets the K2 View Flow Web URL which will be used by the List SmartObject during the Execution phase of the K2 Workflow.
    /// </summary>
    /// <returns></returns>
    private bool SetViewFlowUrl()
    {
      if (!this.ContainsKey("ViewFlowURL"))
        return false;

      // The check is on SiteUrl, but the value written is ViewFlowUrl.
      if (string.IsNullOrEmpty(this._ftEditor.FtObj.Service.SiteUrl))
        return false;

      this["ViewFlowURL"] = this._ftEditor.FtObj.Service.ViewFlowUrl;
      return true;
    }

    /// <summary>
    /// Sets the flag that determines whether or not to display the K2 WorkFlow View Process Flow hyperlink in the form.
    /// </summary>
    /// <returns></returns>
    private bool SetShowViewFlowLink()
    {
      if (!this.ContainsKey("CreateViewFlowLink"))
        return false; // if it doesn't have the key, there is nothing to set

      // bool.ToString gives "True" or "False".
      this["CreateViewFlowLink"] = this._ftEditor.FtObj.ShowViewProcessFlowLink.ToString();
      return true;
    }

    /// <summary>
    /// Sets the flag that determines whether or not the InfoPath task process flow data is cached on the client.
    /// </summary>
    /// <returns></returns>
    private bool SetShowCachedFlow()
    {
      if (!this.ContainsKey("UseChachedViewFlowData"))
        return false; // if it doesn't have the key, there is nothing to set

      this["UseChachedViewFlowData"] = this._ftEditor.FtObj.ShowCachedFlow.ToString();
      return true;
    }

    /// <summary>
    /// Sets the flag that determines whether or not the InfoPath task is to automatically be submitted after a defined K2 event is fired.
    /// </summary>
    /// <returns></returns>
    private bool SetDisableSubmitButton()
    {
      if (!this.ContainsKey("DisableSubmitButtonDestination"))
        return false;

      this["DisableSubmitButtonDestination"] = this._ftEditor.FtObj.DisableSubmitButton.ToString();
      return true;
    }

    /// <summary>
    /// Sets the list of views defined in the InfoPath Xsn.
    /// </summary>
    /// <returns></returns>
    private bool SetInfoPathViews()
    {
      if (!this.ContainsKey("DocumentViews"))
        return false;

      // With no views the key keeps its previous value and the method reports false.
      if (this.Views.Count == 0)
        return false;

      string @string = string.Empty;
      foreach (View view in this.Views)
      {
        // Each name is followed by ';' and the trailing one is trimmed. Views A and B give "A;B".
        @string = string.Format("{0}{1};", @string, view.Name);
      }
      @string = @string.TrimEnd(';');

      this["DocumentViews"] = @string;
      return true;
    }


    #region IDisposable Members
    /// <summary>
    /// Required for the IDisposable interface
    /// </summary>
    ~K2FieldList()
    {
      // The finalizer passes false, but Dispose(bool) clears the editor reference either way.
      Dispose(false);
      _isDisposed = true;
    }

    /// <summary>
    /// Required for the IDisposable interface
    /// </summary>
    public void Dispose()
    {
      // Repeated Dispose calls return here, so Dispose(bool) runs at most once through this path.
      if (_isDisposed)
        return;

      Dispose(true);
      GC.SuppressFinalize(this);

      _isDisposed = true;
    }

    /// <summary>
    /// Required for the IDisposable interface
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      _ftEditor = null;
    }

    /// <summary>
    /// Required for the IDisposable interface
    /// </summary>
    public bool IsDisposed
    {
      get { return _isDisposed; }
    }
    #endregion
  }
}
