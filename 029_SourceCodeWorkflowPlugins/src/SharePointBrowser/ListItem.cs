/*
 * Represents one node in the SharePoint browser tree: either a list or a folder inside a list,
 * depending on which constructor runs. ListRoot creates list nodes. A list node offers a refresh
 * verb and can be dragged, which yields a serialized value part holding the list title. When a
 * list node is expanded, OnLoadItems adds one folder child per folder of the list, sorted by name.
 * Each folder child is handed the parent list, so folder nodes also know their list. Folder nodes
 * cannot be queried or dragged and add no menu verbs.
 */
namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Linq;

	using SourceCode.Framework;
	using SourceCode.Framework.Design;
	using SourceCode.Framework.Serialization;
	using SourceCode.Hosting.Client.BaseAPI;
	using SourceCode.SharePoint.WebServices;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design;
	using SourceCode.Workflow.Design.EnvironmentSettings;
	using SourceCode.Workflow.Plugins.ObjectBrowser;
	using SourceCode.Workflow.Plugins.Properties;
	using SourceCode.Workflow.Plugins.SharePointBrowser.Resources;
	using SourceCode.Workflow.Plugins.UserBrowser;
	using SourceCode.Workflow.Serialization;
	using SourceCode.Workflow.SharePoint.Common;
	using SourceCode.Workflow.VisualDesigners.WizardHost;

  public class ListItem : ObjectBrowserItem
  {
		#region Members
    private SharePointBrowserPlugin _sharepointPlugin;
    private Browser _spBrowser;
    /// <summary>
    /// Created only by the list constructor, so it stays null for folder nodes; this is why
    /// QueryMenu adds it only when the node is a list.
    /// </summary>
    private ObjectBrowserVerb _refreshMenuItem;
    /// <summary>
    /// Set only for folder nodes.
    /// </summary>
    private K2SPFolder _folder;
    /// <summary>
    /// Set by the constructor for list nodes, and through ListInstance by OnLoadItems for folder
    /// children.
    /// </summary>
    private K2SPList _listInstance;
    /// <summary>
    /// Fixed at construction; it decides whether _folder or _listInstance drives the label, icon,
    /// menu, drag and child loading.
    /// </summary>
    private SPObjectType _nodeType;
		#endregion
		
		#region Constructors
    public ListItem(SharePointBrowserPlugin Plugin, Browser Browser, K2SPList K2SPList)
      : base(Plugin)
    {
      _sharepointPlugin = Plugin;
      _spBrowser = Browser;
      _nodeType = SPObjectType.List;

      _listInstance = K2SPList;

      _refreshMenuItem = new ObjectBrowserVerb(Resource.actionRefresh, new EventHandler(this.Refresh_Click));

      // Must run after _nodeType and _listInstance are set, because it reads both to choose the
      // text and icon.
      InitializeNameImage();
      AllowDrag = true;
    }

    public ListItem(SharePointBrowserPlugin Plugin, Browser Browser, K2SPFolder Folder)
      : base(Plugin)
    {
      _sharepointPlugin = Plugin;
      _spBrowser = Browser;
      _nodeType = SPObjectType.Folder;

      _folder = Folder;

      InitializeNameImage();
      // DragData also returns null for folders, so a folder never carries drag data.
      AllowDrag = false;
    }
		#endregion

		#region Properties
    public override string DragDataFormat
    {
      get
      {
        return ClipBoardFormats.CF_PersistableObjectFormat;
      }
    }

    public override object DragData
    {
      get
      {
        // Returns null for folder nodes and for a list node without a list. Any error is only
        // written to debug output, and null is returned.
        try
        {
          // We will only be dragging valuefields
          if (_listInstance != null && _nodeType.Equals(SPObjectType.List))
          {
            // The list title travels as a plain value, e.g. a list titled Tasks drops as the text
            // Tasks.
            var vtPart = new ValueTypePart(this._listInstance.Title);

            return vtPart.CloneToStream();
          }

          return null;
        }
        catch (Exception err)
        {
          System.Diagnostics.Debug.WriteLine("Drag Error: " + err.Message);
          return null;  
        }
      }
    }

    internal Browser BrowserInstance
    {
      get
      {
        return _spBrowser;
      }
    }
    public K2SPFolder Folder
    {
      get
      {
        return _folder;
      }
    }

    public K2SPList ListInstance
    {
      get
      {
        return _listInstance;
      }
      // Internal so that only code in this assembly, such as OnLoadItems, can attach the parent
      // list to a folder node.
      internal set
      {
        _listInstance = value;
      }
    }

    public SPObjectType NodeType
    {
      get
      {
        return _nodeType;
      }
    }
		#endregion

		#region Methods

    private void InitializeNameImage()
    {
      // Get the label
      if (_nodeType == SPObjectType.Folder)
      {
        this.Text = _folder.Name;
        this.AllowQuery = false;
        this.Image = new ObjectBrowserImage(Properties.Resources.ADContainer);  
      }
      else
      {
        // A list with no folders, whether the array is null or empty, is marked not queryable, so
        // it is not asked to load children.
        if (_listInstance.Folders == null || _listInstance.Folders.Length == 0)
        {
          this.AllowQuery = false;
        }
        
        this.Text = _listInstance.Title;
        this.Image = new ObjectBrowserImage(Properties.Resources.Document_library);  
      }

      
    }

    private void Refresh_Click(object sender, EventArgs e)
    {
      this.Refresh();
    }

    public override void QueryMenu(QueryMenuEventArgs e)
    {
      if (_nodeType == SPObjectType.List)
      {
        e.Verbs.Add(this._refreshMenuItem);
      }
    }

    /// <summary>
    /// Loads children only while the node has none, so a repeated expansion does not duplicate
    /// folders.
    /// </summary>
    protected override void OnLoadItems()
    {
      try
      {
        if (_nodeType == SPObjectType.List && Items.Count <= 0)
        {
          // Lists without a folder array simply get no children.
          if (_listInstance.Folders != null)
          {
            foreach (var item in this._listInstance.Folders.OrderBy(x => x.Name))
            {
              ListItem li = new ListItem(_sharepointPlugin, _spBrowser, item);
              // Folder children receive the parent list so their ListInstance is not null.
              li.ListInstance = _listInstance;
              Items.Add(li);
            }
          }
        }
      }
      catch (Exception err)
      {
        // Failures are shown in a SharePoint error dialog instead of propagating, and any children
        // added before the failure stay in place.
        BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), err.Message.ToString());
      }
    }

    /// <summary>
    /// Public access to the same value DragData builds.
    /// </summary>
    public object GetDragData()
    {
      return DragData;
    }

		#endregion

	}
}
