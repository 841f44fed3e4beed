/*
 * Builds the tree nodes an object browser shows for SmartObjects, both from a server environment
 * and from the local project. Server category nodes open a connection from the environment field's
 * connection string, list subcategories and then the category's SmartObject definitions, each
 * group sorted, and close the connection afterwards. Local nodes pick a project from the plugin
 * context, group its SmartObject definition files by the top folder below the current node, and
 * listen to project add and remove events until disposed. List method nodes expand into their
 * return properties and, when dragged, serialize a field part bound to a server setting. Load and
 * menu errors are reported in a modal message box rather than thrown.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using System.ComponentModel;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using System.Collections;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects;
using SourceCode.Framework.Serialization;
using System.IO;
using System.Diagnostics;
using System.Security.Policy;
using SourceCode.EnvironmentSettings.Client;
using System.Windows.Forms;
using System.Drawing.Design;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Hosting.Client.BaseAPI;
using VMenu = SourceCode.Workflow.VisualDesigners.Menu;
using VWizardHost = SourceCode.Workflow.VisualDesigners.WizardHost;
using VControls = SourceCode.Workflow.VisualDesigners.Controls;
using WFDesign = SourceCode.Workflow.Design;
using System.Xml.Schema;
using SourceCode.Workflow.Common.HostedServers;
using SourceCode.Plugins.SmartObjectBrowser.Framework;
using SourceCode.Workflow.ItemReferences.Base;
using ItemChangeEventArgs = SourceCode.Framework.ItemChangeEventArgs;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;

namespace SourceCode.Workflow.Plugins.SmartObjectBrowser.PreviousVersion
{
  /// <summary>
  /// Represents a SmartObject Category in an Environment
  /// </summary>
  public class SmartObjectBrowserCategoryItem : EnvironmentPluginField
  {
    /// <summary>
    /// Category whose Id drives both the subcategory lookup and the SmartObject lookup in
    /// OnLoadItems, and whose parent is used when deleting; set once by the constructor.
    /// </summary>
    private SourceCode.Categories.Client.Category _categoryinfo = null;

    /// <summary>
    /// Reads category.Metadata.DisplayName directly, so category must not be null. Category nodes
    /// can be expanded but never dragged.
    /// </summary>
    public SmartObjectBrowserCategoryItem(
      ObjectBrowserPlugin plugin, SmartObjectField environmentfield,
      SourceCode.Categories.Client.Category category)
      : base(plugin, environmentfield)
    {
      Text = category.Metadata.DisplayName;
      Image = ObjectBrowserPlugin.Images["CategoryItem"];
      CollapsedImage = ObjectBrowserPlugin.CollapsedImages["CategoryItemCollapsed"];
      AllowDrag = false;
      AllowQuery = true;
      CategoryInfo = category;
    }

    private SourceCode.Categories.Client.Category CategoryInfo
    {
      get
      {
        return _categoryinfo;
      }
      set
      {
        _categoryinfo = value;
      }
    }

    /// <summary>
    /// Cast to the SmartObject Environment Field
    /// </summary>
    private SmartObjectField SOEnvironmentField
    {
      get
      {
        return (SmartObjectField)this.EnvironmentFieldInstance;
      }
    }

    /// <summary>
    /// Offers Refresh and Delete; Delete only removes categories that are not the root and have a
    /// parent Category.
    /// </summary>
    public override void QueryMenu(QueryMenuEventArgs e)
    {
      e.Verbs.Add(new ObjectBrowserVerb(Properties.Resources.MenuItemText_Refresh, new EventHandler(RefreshClick)));
      e.Verbs.Add(new ObjectBrowserVerb(Properties.Resources.MenuItemText_DeleteCategory, new EventHandler(DeleteClick)));

    }

    /// <summary>
    /// Connects with the environment field's connection string, then adds children in two sorted
    /// groups: subcategories of CategoryInfo.Id first, then the SmartObjects assigned to that
    /// category. An exception stops loading and shows its message, so children already added before
    /// the failure stay in the tree.
    /// </summary>
    protected override void OnLoadItems()
    {
      BaseAPIConnection conn = null;
      SourceCode.Workflow.Common.HostedServers.Categories categories = null;
      try
      {
        conn = SourceCode.Workflow.Common.HostedServers.Common.GetConnection(SOEnvironmentField.ConnectionString);
        categories = new SourceCode.Workflow.Common.HostedServers.Categories(conn, "SmartObject Categories");

        //Add all the sub categories first in alphabetic order,
        //and then add all the methods below them also in alphabetic order

        ArrayList list = new ArrayList();

        foreach (SourceCode.Categories.Client.Category theCategory in categories.GetCategories(this.CategoryInfo.Id))
        {
          SmartObjectBrowserCategoryItem methodItem =
            new SmartObjectBrowserCategoryItem(this.ObjectBrowserPlugin, this.SOEnvironmentField, theCategory);
          // Inserting at the computed index keeps the temporary list ordered as it grows; Items
          // only receives the nodes after the loop, in that sorted order.
          list.Insert(ObjectBrowserItemCollection.GetInsertionIndex(list, methodItem), methodItem);
        }

        for (int i = 0; i < list.Count; i++)
        {
          this.Items.Add(list[i] as ObjectBrowserItem);
        }

        SourceCode.Workflow.Common.HostedServers.SmartObjects smartObjectsService = new SourceCode.Workflow.Common.HostedServers.SmartObjects(conn);
        ArrayList SOList = new ArrayList();

        // Fetches the GUIDs of the SmartObjects in this category and then their definitions
        // through the same connection; the false passed to each node marks it as a server
        // SmartObject rather than a local one.
        foreach (SmartObjectDefinition soDefinition in smartObjectsService.GetSmartObjectDefinitions(smartObjectsService.GetSmartObjectGuidCollectionForCategory(this.CategoryInfo.Id), true))
        {
          SmartObjectBrowserSmartObjectItem methodItem =
            new SmartObjectBrowserSmartObjectItem(this.ObjectBrowserPlugin, this.SOEnvironmentField, soDefinition, false);
          SOList.Insert(ObjectBrowserItemCollection.GetInsertionIndex(SOList, methodItem), methodItem);
        }

        for (int i = 0; i < SOList.Count; i++)
        {
          this.Items.Add(SOList[i] as ObjectBrowserItem);
        }
      }
      catch (Exception ex)
      {
        VWizardHost.ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Properties.Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
      }
      finally
      {
        // Runs on success and on failure: the connection is closed only if it is still open, and
        // the categories service is disposed.
        if (conn != null)
        {
          if (conn.IsConnected) conn.Close();
          conn = null;
        }
        if (categories != null)
        {
          categories.Dispose();
          categories = null;
        }
      }
    }

    public override string DragDataFormat
    {
      get
      {
        return ClipBoardFormats.CF_PersistableObjectFormat;
      }
    }

    /// <summary>
    /// Items is emptied first because OnLoadItems only appends children.
    /// </summary>
    private void RefreshClick(object sender, EventArgs e)
    {
      this.Items.Clear();
      this.Refresh();
    }

    /// <summary>
    /// Asks for Yes/No confirmation, opens a new category server connection with the environment
    /// field's connection string, deletes this category under its parent's Id, then refreshes the
    /// parent node. Choosing No does nothing and opens no connection.
    /// </summary>
    private void DeleteClick(object sender, EventArgs e)
    {
      BaseAPIConnection conn = null;
      SourceCode.Workflow.Common.HostedServers.Categories categories = null;
      try
      {
        if (VWizardHost.ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Question, Properties.Resources.MessageBoxTitle_General, Properties.Resources.MessageBox_DeleteCategory, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes)
        {

          SourceCode.Categories.Client.CategoryServer catServer = new SourceCode.Categories.Client.CategoryServer();
          catServer.CreateConnection();
          conn = catServer.Connection;
          catServer.Connection.Open(this.SOEnvironmentField.ConnectionString);

          //para esto debemos saber si la categoria actual tiene padre para decidir cual utilizar
          SourceCode.Categories.Client.Category parentCategory = this.CategoryInfo.ParentCategory as SourceCode.Categories.Client.Category;
          // A root category, or one whose parent is not a Category, is left in place without a
          // message; the parent node is still refreshed below.
          if (CategoryInfo.IsRoot == false && parentCategory != null)
          {
            catServer.DeleteCategory(this.CategoryInfo, parentCategory.Id);
          }
          if (this.Parent != null) this.Parent.Refresh();
        }
      }
      catch (Exception ex)
      {
        VWizardHost.ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Properties.Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
      }
      finally
      {
        // The connection is non-null only when the user confirmed, so it is closed only in that
        // case, even if the delete threw.
        if (conn != null)
        {
          if (conn.IsConnected) conn.Close();
          conn = null;
        }
        if (categories != null)
        {
          categories.Dispose();
          categories = null;
        }
      }
    }
  }

  /// <summary>
  /// Represents a Folder in an Offline Environment
  /// </summary>
  public class SmartObjectBrowserFolderItem : ObjectBrowserItem
  {
    /// <summary>
    /// Project folder this node represents; OnLoadItems adds no children when it is null.
    /// </summary>
    private IProjectFolder _folder;

    public SmartObjectBrowserFolderItem(ObjectBrowserPlugin plugin, IProjectFolder folder) : base(plugin)
    {
      _folder = folder;
      Text = folder.Name;
      Image = ObjectBrowserPlugin.Images["CategoryItem"];
      CollapsedImage = ObjectBrowserPlugin.CollapsedImages["CategoryItemCollapsed"];
      AllowDrag = false;
      AllowQuery = true;
    }

    /// <summary>
    /// Splits the SmartObject definitions found under the folder into those directly in it and
    /// those deeper down; the deeper ones are represented only by the child folder that contains
    /// them, so only folders leading to at least one SmartObject appear.
    /// </summary>
    protected override void OnLoadItems()
    {
      try
      {
        if (_folder != null)
        {
          SmartObjectDefinition[] soArr = _folder.FindFilesOfType<SmartObjectDefinition>(true);

          ArrayList categories = new ArrayList();
          ArrayList SOList = new ArrayList();

          foreach (SmartObjectDefinition soDefinition in soArr)
          {
            if (soDefinition.ProjectFile.ParentFolder == _folder)
            {
              SOList.Add(soDefinition);
            }
            else
            {
              // Walks up from the file's folder until reaching the folder whose parent is this
              // node's folder; for a file in X/Y/Z below it the walk goes Z, Y, X and X becomes
              // the child node, and the Contains check keeps X from being added twice.
              IProjectFolder cat = soDefinition.ProjectFile.ParentFolder;
              while (cat.ParentFolder != _folder) cat = cat.ParentFolder;

              if (!categories.Contains(cat)) categories.Add(cat);
            }
          }

          //Add all the sub categories first
          foreach (IProjectFolder category in categories)
          {
            Items.Add(new SmartObjectBrowserFolderItem(ObjectBrowserPlugin, category));
          }

          //and then add all the smartobjects below them
          foreach (SmartObjectDefinition soDefinition in SOList)
          {
            // The null environment field and the true flag mark these as local SmartObjects with
            // no server binding of their own.
            Items.Add(new SmartObjectBrowserSmartObjectItem(ObjectBrowserPlugin, null, soDefinition, true));
          }
        }

        base.OnLoadItems ();
      }
      catch (Exception ex)
      {
        VWizardHost.ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Properties.Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
      }
    }

    public override void QueryMenu(QueryMenuEventArgs e)
    {
      e.Verbs.Add(new ObjectBrowserVerb(Properties.Resources.MenuItemText_Refresh, new EventHandler(RefreshClick)));
    }

    private void RefreshClick(object sender, EventArgs e)
    {
      this.Items.Clear();
      this.Refresh();
    }
  }

  /// <summary>
  /// Tree node for one list method of a SmartObject; it expands into the method's return properties
  /// and drags as a list-method field part.
  /// </summary>
  public class SmartObjectBrowserListMethodItem : EnvironmentPluginField
  {
    SmartListMethod _listmethod = null;
    private bool _isLocal = false;

    public SmartObjectBrowserListMethodItem(
      ObjectBrowserPlugin plugin, SmartObjectField environmentfield,
      SmartListMethod listmethod)
      : base(plugin, environmentfield)
    {
      Text = listmethod.Metadata.DisplayName;
      Image = ObjectBrowserPlugin.Images["MethodItem"];
      AllowDrag = true;
      // A method with no return properties is made non-expandable, since OnLoadItems would add
      // nothing under it.
      if (listmethod.ReturnProperties.Count > 0)
        AllowQuery = true;
      else
        AllowQuery = false;
      ListMethod = listmethod;
    }
    /// <summary>
    /// Copied onto each property child when the node loads, so it must be set before the node is
    /// expanded.
    /// </summary>
    internal bool LocalSmartObject
    {
      get
      {
        return _isLocal;
      }
      set
      {
        _isLocal = value;
      }
    }
    /// <summary>
    /// Cast to the SmartObject Environment Field
    /// </summary>
    private SmartObjectField SOEnvironmentField
    {
      get
      {
        return (SmartObjectField)this.EnvironmentFieldInstance;
      }
    }

    private SmartListMethod ListMethod
    {
      get
      {
        return _listmethod;
      }
      set
      {
        _listmethod = value;
      }
    }

    /// <summary>
    /// Built anew on every read and null when the node has no environment field, which is what
    /// selects the default-field fallback in GetDragDataObject.
    /// </summary>
    private ArtifactLibraryFieldPart EnvironmentFieldPart
    {
      get
      {
        ArtifactLibraryFieldPart part = null;
        if (this.EnvironmentFieldInstance != null)
        {
          part = new ArtifactLibraryFieldPart(
            this.EnvironmentFieldInstance);
        }
        return part;
      }
    }

    public override void QueryMenu(QueryMenuEventArgs e)
    {
    }

    protected override void OnLoadItems()
    {
      try
      {
        foreach (SmartProperty property in ListMethod.ReturnProperties)
        {
          // The true flag and the method name tell the property node that it belongs to this list
          // method.
          SmartObjectBrowserPropertyItem newItem = new SmartObjectBrowserPropertyItem(this.ObjectBrowserPlugin, this.SOEnvironmentField, property, true, ListMethod.Name);
          newItem.LocalSmartObject = _isLocal;
          this.Items.Add(newItem);
        }
      }
      catch (Exception ex)
      {
        VWizardHost.ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Properties.Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
      }
    }

    public override object DragData
    {
      get
      {
        return GetDragDataObject();
      }
    }

    /// <summary>
    /// Returns null when dragging is off. Otherwise serializes a field part naming the SmartObject
    /// and this method, with true marking a list method. The server comes from this node's
    /// environment field, or else from the current environment's default SmartObject field; when
    /// neither exists the part is serialized with no server set.
    /// </summary>
    private object GetDragDataObject()
    {
      object obj = null;
      MemoryStream ms = null;
      if (this.AllowDrag)
      {
        WFDesign.SmartObjectFieldPart part = new WFDesign.SmartObjectFieldPart(ListMethod.SmartObject, ListMethod.Name, true);
        if (this.EnvironmentFieldPart != null)
          part.Server = new K2Field(new K2FieldPart[] { this.EnvironmentFieldPart });
        else
        {
          EnvironmentField field = EnvironmentPlugin.EnvironmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(SmartObjectField));
          if (field != null)
          {
            // Need to copy the environment field(smartobject) settings for the Workflow Field
            ArtifactLibraryFieldPart cloneField = new ArtifactLibraryFieldPart(field);
            part.Server = new K2Field(new K2FieldPart[] { cloneField });
          }

        }
        ms = part.CloneToStream();
      }
      obj = ms;
      return obj;
    }
  }  

  /// <summary>
  /// Grouping node under a SmartObject that holds its list methods; each child created on expansion
  /// receives this node's local flag.
  /// </summary>
  public class SmartObjectBrowserListMethodRootItem : EnvironmentPluginField
  {
    SmartListMethodCollection _listmethodcollection = null;
    private bool _isLocal = false;

    public SmartObjectBrowserListMethodRootItem(
      ObjectBrowserPlugin plugin,
      SmartObjectField environmentfield,
      SmartListMethodCollection listmethodcollection)
      : base(plugin, environmentfield)
    {
      Text = Properties.Resources.SmartObjectListMethod;
      CollapsedImage = ObjectBrowserPlugin.CollapsedImages["CategoryItemCollapsed"];
      Image = ObjectBrowserPlugin.Images["MethodRootItem"];
      AllowDrag = false;
      AllowQuery = true;
      ListMethodCollection = listmethodcollection;
    }

    /// <summary>
    /// Passed to each list method node in OnLoadItems, so set it before the node is expanded.
    /// </summary>
    internal bool LocalSmartObject
    {
      get
      {
        return _isLocal;
      }
      set
      {
        _isLocal = value;
      }
    }

    /// <summary>
    /// Cast to the SmartObject Environment Field
    /// </summary>
    private SmartObjectField SOEnvironmentField
    {
      get
      {
        return (SmartObjectField)this.EnvironmentFieldInstance;
      }
    }

    private SmartListMethodCollection ListMethodCollection
    {
      get
      {
        return _listmethodcollection;
      }
      set
      {
        _listmethodcollection = value;
      }
    }

    public override void QueryMenu(QueryMenuEventArgs e)
    {
    }

    protected override void OnLoadItems()
    {
      try
      {
        foreach (SourceCode.SmartObjects.Client.SmartListMethod method in ListMethodCollection)
        {
          SmartObjectBrowserListMethodItem listmethodItem = new SmartObjectBrowserListMethodItem(this.ObjectBrowserPlugin, this.SOEnvironmentField, method);
          listmethodItem.LocalSmartObject = _isLocal;
          this.Items.Add(listmethodItem);
        }
      }
      catch (Exception ex)
      {
        VWizardHost.ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Properties.Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
      }
    }
  }

  public partial class SmartObjectBrowserLocalItem : ObjectBrowserItem
  {
    /// <summary>
    /// Project chosen in OnLoadItems; it raises the add and remove events this node listens to, and
    /// Dispose unsubscribes from it before clearing it.
    /// </summary>
    IProject _project;
    private const string smartObjectFileExtension = ".sodx";

    public SmartObjectBrowserLocalItem(ObjectBrowserPlugin plugin) : base(plugin)
    {
      Text = Properties.Resources.LocalsTreeViewItem;
      Image = ObjectBrowserPlugin.Images["SmartObjectLocalItem"];
      AllowDrag = false;
      AllowQuery = true;
    }

    public override void QueryMenu(QueryMenuEventArgs e)
    {
      e.Verbs.Add(new ObjectBrowserVerb(Properties.Resources.MenuItemText_Refresh, new EventHandler(RefreshClick)));
    }

    /// <summary>
    /// Chooses the project in priority order: the project of an open Process, the project of an
    /// open SmartObject definition, else the first project from the IEnvironment service. If none
    /// is found, no children are added.
    /// </summary>
    protected override void OnLoadItems()
    {
      try
      {
        if (ObjectBrowserPlugin.Context is SourceCode.Workflow.Authoring.Process && ((SourceCode.Workflow.Authoring.Process)ObjectBrowserPlugin.Context).Project != null)
        {
          _project = ((SourceCode.Workflow.Authoring.Process)ObjectBrowserPlugin.Context).Project;
        }
        else if (ObjectBrowserPlugin.Context is SourceCode.SmartObjects.Authoring.SmartObjectDefinition)
        {
          _project = ((SmartObjectDefinition)ObjectBrowserPlugin.Context).Project as IProject;
        }
        else
        {
          IEnvironment env = ObjectBrowserPlugin.GetService(typeof(IEnvironment)) as IEnvironment;
          if (env != null && env.Projects.Count > 0) _project = env.Projects[0];
        }

        if (_project != null)
        {
          // Only projects that are persistable containers raise the item events; other projects
          // are still listed but not watched.
          if (_project is PersistableContainerObject)
          {
            (_project as PersistableContainerObject).AnyItemAdded += new EventHandler<ItemChangeEventArgs>(SmartObjectBrowserLocalItem_AnyItemAdded);
            (_project as PersistableContainerObject).AnyItemRemoved += new EventHandler<ItemChangeEventArgs>(SmartObjectBrowserLocalItem_AnyItemRemoved);
          }

          SmartObjectDefinition[] soArr = _project.FindFilesOfType<SmartObjectDefinition> (true);

          ArrayList categories = new ArrayList();
          ArrayList SOList = new ArrayList();

          foreach (SmartObjectDefinition soDefinition in soArr)
          {
            if (soDefinition.ProjectFile.ParentFolder == null)
            {
              SOList.Add(soDefinition);
            }
            else
            {
              // Climbs to the top-level folder, whose ParentFolder is null, so every SmartObject
              // inside a folder tree is reached through one node for that root folder; for
              // A/B/Customer the node added here is A.
              IProjectFolder cat = soDefinition.ProjectFile.ParentFolder;
              while (cat.ParentFolder != null) cat = cat.ParentFolder;

              if (!categories.Contains(cat)) categories.Add(cat);
            }
          }

          //Add all the sub categories first
          foreach (IProjectFolder category in categories)
          {
            Items.Add(new SmartObjectBrowserFolderItem(ObjectBrowserPlugin, category));
          }

          //and then add all the smartobjects below them
          foreach (SmartObjectDefinition soDefinition in SOList)
          {
            Items.Add(new SmartObjectBrowserSmartObjectItem(ObjectBrowserPlugin, null, soDefinition, true));
          }

        }
        base.OnLoadItems ();
      }
      catch (Exception ex)
      {
        VWizardHost.ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Properties.Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
      }
    }

    /// <summary>
    /// Removes the first child whose text equals the removed file's name up to its first dot, so
    /// Customer.sodx matches a node titled Customer. Items that are not project files, or names
    /// with no matching child, change nothing.
    /// </summary>
    void SmartObjectBrowserLocalItem_AnyItemRemoved(object sender, ItemChangeEventArgs e)
    {
      if (e.Item is IProjectFile)
      {
        IProjectFile projectFile = e.Item as IProjectFile;
        for (int i = 0; i < Items.Count; i++)
        {
          IObjectBrowserItem item = Items[i];
          string[] objectname = projectFile.Name.Split('.');
          if (objectname.Length > 0 && objectname[0].Equals(item.Text))
          {
            this.Items.Remove(item as ObjectBrowserItem);
            return;
          }
        }
      }
    }



    public override string DragDataFormat
    {
      get
      {
        return ClipBoardFormats.CF_PersistableObjectFormat;
      }
    }

    private void RefreshClick(object sender, EventArgs e)
    {
      this.Items.Clear();
      this.Refresh();
    }

    /// <summary>
    /// Unsubscribes with new delegates for the same handlers, which .NET delegate equality matches
    /// by target and method, so the subscriptions made in OnLoadItems are removed before the
    /// project reference is dropped.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (_project is PersistableContainerObject)
        {
          (_project as PersistableContainerObject).AnyItemAdded -= new EventHandler<ItemChangeEventArgs>(SmartObjectBrowserLocalItem_AnyItemAdded);
          (_project as PersistableContainerObject).AnyItemRemoved -= new EventHandler<ItemChangeEventArgs>(SmartObjectBrowserLocalItem_AnyItemRemoved);
        }
      }
      _project = null;
      base.Dispose(disposing);
    }

  }

}
