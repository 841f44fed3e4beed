/*
 * Turns a SharePoint list or library, optionally narrowed to one content type, into a SmartObject
 * service object definition, and runs folder and version operations against it at run time. A
 * constructor records the broker, context, list and optional content type. CreateDefinition must
 * run next: it builds the SmoSPFields collection that DiscoverSchema, DefineProperties and every
 * define* method read. CreateServiceObject then sets the name and service properties, adds
 * properties and adds methods, in that order. The execute* methods read input Property values,
 * call ListFunctions, DocumentFunctions or ListItemFunctions, and return DataTables keyed by
 * property name; shared helpers turn client field values into strings and fill the link templates.
 */
using System.Collections.Generic;
using System.Data;
using System;
using System.Text;
using System.Xml;
using System.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint.Client;
using SourceCode.SmartObjects.Services.SharePoint.Common;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
  public abstract class SmoSPListItemBase
  {
    #region static definitions
    /// <summary>
    /// Tokens inside the link templates below. The Get*Value link helpers near the end of the class
    /// swap them for real values with string.Replace, so each token must appear verbatim in a
    /// template to be filled.
    /// </summary>
    internal const string FULLWEBURL = "{FULLWEBURL}";
    internal const string LISTNAME = "{LISTNAME}";
    internal const string LISTURL = "{LISTURL}";
    internal const string LISTID = "{LISTID}";
    internal const string FORMSURL = "{FORMSURL}";
    internal const string CONTENTTYPENAME = "{CONTENTTYPENAME}";
    internal const string CONTENTTYPEURL = "{CONTENTTYPEURL}";
    internal const string CONTENTTYPEID = "{CONTENTTYPEID}";
    internal const string LISTITEMID = "{LISTITEMID}";
    internal const string DOCUMENTURL = "{DOCUMENTURL}";
    internal const string DOCUMENTNAME = "{DOCUMENTNAME}";
    internal const string DOCUMENTSETNAME = "{DOCUMENTSETNAME}";
    internal const string FOLDERURL = "{FOLDERURL}";

    /// <summary>
    /// Item display-form link. Example: the site root, the list path "Lists/Tasks" and item 7 give
    /// "&lt;root&gt;/Lists/Tasks/DispForm.aspx?ID=7".
    /// </summary>
    internal const string LinkToItem = FULLWEBURL + "/" + LISTURL + "/DispForm.aspx?ID=" + LISTITEMID;
    internal const string LinktoDocument = FULLWEBURL + "/" + DOCUMENTURL;
    /// <summary>
    /// Document-set home page link; GetLinkToDocumentSetValue fills all six of its tokens, taking
    /// the folder token from FileDirRef and FileLeafRef.
    /// </summary>
    internal const string LinktoDocumentSet = FULLWEBURL + "/" + LISTNAME + "/Forms/" + CONTENTTYPENAME + "/docsethomepage.aspx?ID=" + LISTITEMID + "&List=" + LISTID + "&RootFolder=" + FOLDERURL;
    #endregion

    #region private variables
    /// <summary>
    /// Client context wrapper; each ListFunctions, DocumentFunctions, ListItemFunctions and
    /// ContentTypeFunctions instance here is built from it, and the URL code reads its
    /// ClientContext site and web.
    /// </summary>
    private Context _context;
    private ContentService _contentService;
    private ServiceObject _serviceObject;
    private List _sourceList;
    private ContentType _contentType;
    /// <summary>
    /// Stays null until CreateDefinition runs, so any define*, DefineProperties or DiscoverSchema
    /// call before that fails on a null collection.
    /// </summary>
    private SmoSPFields _smoSPFields;
    /// <summary>
    /// Method groups that DefineMethods must leave out. CreateDefinition always sets it; because
    /// its parameter is a params array, a call with no arguments stores an empty array rather than
    /// null.
    /// </summary>
    internal MethodTypes[] _methodTypesToExclude;

    #endregion

    #region various defines

    /// <summary>
    /// List-type method that returns only the "Folder" property. First throws
    /// InvalidOperationException when SmoSPFields has no field with that internal name. The same
    /// holds for the other define* methods below that look up "Folder" or "LinkToItem".
    /// </summary>
    internal Method defineGetFoldersMethod()
    {
      Method m = new Method("GetFolders");

      m.Type = MethodType.List;

      m.MetaData.DisplayName = Resources.label_GetFolders;

      // In Dynamic mode each method gets a site URL parameter, so the site is supplied with the
      // call and not fixed in the definition.
      if (ContentService.Settings.Dynamic)
      {
        m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
      }

      m.ReturnProperties.Add(_smoSPFields.First(f => f.InternalName.Equals("Folder")).GetProperty());

      return m;
    }

    /// <summary>
    /// Create-type method: the "Folder" property is both a required input and the only input, and
    /// the new folder's link comes back in "LinkToItem".
    /// </summary>
    internal Method defineCreateFolderMethod()
    {
      Method m = new Method("CreateFolder");

      m.Type = MethodType.Create;

      m.MetaData.DisplayName = Resources.label_CreateFolder;

      if (ContentService.Settings.Dynamic)
      {
        m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
      }

      Property prop = _smoSPFields.First(f => f.InternalName.Equals("Folder")).GetProperty();
      m.Validation.RequiredProperties.Add(prop);
      m.InputProperties.Add(prop);

      m.ReturnProperties.Add(_smoSPFields.First(f => f.InternalName.Equals("LinkToItem")).GetProperty());
      return m;
    }

    /// <summary>
    /// Update-type method that needs the folder path and the new-name property built by
    /// NewNameProp. Both go into the required and the input lists.
    /// </summary>
    internal Method defineRenameFolderMethod()
    {
      Method m = new Method("RenameFolder");

      Property newNamePropr = ServiceObjectHelper.NewNameProp(Resources.label_NewName);

      if (ContentService.Settings.Dynamic)
      {
        m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
      }

      m.Type = MethodType.Update;
      m.MetaData.DisplayName = Resources.label_RenameFolder;
      m.InputProperties.Add(newNamePropr);
      Property prop = _smoSPFields.First(f => f.InternalName.Equals("Folder")).GetProperty();
      m.Validation.RequiredProperties.Add(prop);
      m.Validation.RequiredProperties.Add(newNamePropr);
      m.InputProperties.Add(prop);

      m.ReturnProperties.Add(_smoSPFields.First(f => f.InternalName.Equals("LinkToItem")).GetProperty());

      return m;
    }

    /// <summary>
    /// Delete-type method with the folder path as its only required input and no return properties;
    /// executeDeleteFolder returns nothing to match.
    /// </summary>
    internal Method defineDeleteFolderMethod()
    {
      Method m = new Method("DeleteFolder");

      m.Type = MethodType.Delete;

      m.MetaData.DisplayName = Resources.label_DeleteFolder;

      if (ContentService.Settings.Dynamic)
      {
        m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
      }

      var prop = _smoSPFields.First(f => f.InternalName.Equals("Folder")).GetProperty();
      m.Validation.RequiredProperties.Add(prop);
      m.InputProperties.Add(prop);

      return m;
    }
    #endregion

    /// <summary>
    /// Ignores inputs and enumerates every folder of this.List through ListFunctions. It writes one
    /// row per folder with the path relative to the list root and an escaped absolute link.
    /// </summary>
    internal DataTable executeGetFolders(Property[] inputs)
    {
      var fx = new ListFunctions(_context);


      DataTable dt = new DataTable("ResultSet");

      DataColumn dc = null;
      DataRow newRow = null;

      dc = new DataColumn("Folder");
      dt.Columns.Add(dc);

      dc = new DataColumn("LinkToItem");
      dt.Columns.Add(dc);

      foreach (var folder in fx.GetFolders(this.List))
      {
        newRow = dt.NewRow();
        newRow["Folder"] = this.getFolderPath(List, folder);
        // Builds the host part of the link by cutting the web's relative path off the site URL,
        // because folder.ServerRelativeUrl already starts at the server root and would otherwise
        // repeat the web path.
        string portalUrl = UrlFunctions.GetFormattedUrl(this.Context.ClientContext.Site.Url, false);
        string trimPortalUrl = UrlFunctions.GetFormattedRelativeUrl(this.Context.ClientContext.Web.ServerRelativeUrl, true, false);
        // For a web at the server root the relative path is empty and EndsWith("") is true. The
        // IsNullOrEmpty test stops string.Replace from being called with an empty old value, which
        // throws ArgumentException.
        if (portalUrl.EndsWith(trimPortalUrl) && !string.IsNullOrEmpty(trimPortalUrl))
        {
          portalUrl = portalUrl.Replace(trimPortalUrl, "");
        }
        
        newRow["LinkToItem"] = UrlFunctions.EscapeUrl(portalUrl + "/" + folder.ServerRelativeUrl);
        dt.Rows.Add(newRow);
      }

      return dt;
    }

    /// <summary>
    /// Cuts the list root path out of the folder path and drops the leading slash. Example: root
    /// "/sites/a/Docs" and folder "/sites/a/Docs/Reports/Q1" give "/Reports/Q1", then "Reports/Q1".
    /// The folder must lie below the root: for the root itself the string is empty and Substring
    /// throws.
    /// </summary>
    private string getFolderPath(List list, Folder folder)
    {
      string strippedFolder = folder.ServerRelativeUrl.Replace(list.RootFolder.ServerRelativeUrl, "");
      return strippedFolder.Substring(1, strippedFolder.Length - 1);
    }

    /// <summary>
    /// Passes the "Folder" input straight to ListFunctions.CreateFolder and returns a one-row table
    /// holding the created folder's link.
    /// </summary>
    internal DataTable executeCreateFolder(Property[] inputs)
    {
      string folderUrl = ServiceObjectHelper.GetProperty("Folder", inputs).Value.ToString();

      var fx = new ListFunctions(_context);
      Folder newfolder = fx.CreateFolder(List, folderUrl);

      DataTable dt = new DataTable("ResultSet");

      DataColumn dc = new DataColumn("LinkToItem");
      DataRow newRow = null;

      dt.Columns.Add(dc);

      newRow = dt.NewRow();
      string portalUrl = UrlFunctions.GetFormattedUrl(this.Context.ClientContext.Site.Url, false);
      string trimPortalUrl = UrlFunctions.GetFormattedRelativeUrl(this.Context.ClientContext.Web.ServerRelativeUrl, true, false);
      if (portalUrl.EndsWith(trimPortalUrl) && !string.IsNullOrEmpty(trimPortalUrl))
      {
        portalUrl = portalUrl.Replace(trimPortalUrl, "");
      }

      // Here the host is passed through GetFormattedUrl and joined to the server-relative path
      // with no extra slash, unlike executeGetFolders and executeRenameFolder, which insert "/".
      newRow["LinkToItem"] = UrlFunctions.EscapeUrl(UrlFunctions.GetFormattedUrl(portalUrl, false) + newfolder.ServerRelativeUrl);
      dt.Rows.Add(newRow);
      return dt;
    }

    internal DataTable executeRenameFolder(Property[] inputs)
    {
      string folderUrl = ServiceObjectHelper.GetProperty("Folder", inputs).Value.ToString();
      // Reads the new name by the literal property name "K2_Int_NewName"; if the property built by
      // NewNameProp is named differently, this lookup will not find its value.
      string newName = ServiceObjectHelper.GetPropertyValue("K2_Int_NewName", inputs);

      var fx = new ListFunctions(_context);
      Folder renamedFolder = fx.RenameFolder(List, folderUrl, newName);
      
      DataTable dt = new DataTable("ResultSet");

      DataColumn dc = new DataColumn("LinkToItem");
      DataRow newRow = null;
      dt.Columns.Add(dc);
      newRow = dt.NewRow();
      string portalUrl = UrlFunctions.GetFormattedUrl(this.Context.ClientContext.Site.Url, false);
      string trimPortalUrl = UrlFunctions.GetFormattedRelativeUrl(this.Context.ClientContext.Web.ServerRelativeUrl, true, false);
      if (portalUrl.EndsWith(trimPortalUrl) && !string.IsNullOrEmpty(trimPortalUrl))
      {
        portalUrl = portalUrl.Replace(trimPortalUrl, "");
      }

      newRow["LinkToItem"] = UrlFunctions.EscapeUrl(portalUrl + "/" + renamedFolder.ServerRelativeUrl);
      dt.Rows.Add(newRow);
      return dt;
    }

    /// <summary>
    /// Deletes the folder named by the "Folder" input through ListFunctions and returns no table.
    /// </summary>
    internal void executeDeleteFolder(Property[] inputs)
    {
      string folderUrl = ServiceObjectHelper.GetProperty("Folder", inputs).Value.ToString();

      var fx = new ListFunctions(_context);
      fx.DeleteFolder(List, folderUrl);

      return;
    }    

    #region properties
    /// <summary>
    /// The property setters are internal, so only code in this assembly, mainly the constructors,
    /// assigns them.
    /// </summary>
    public Context Context
    {
      get { return _context; }
      internal set { _context = value; }
    }

    public ContentService ContentService
    {
      get { return _contentService; }
      internal set { _contentService = value; }
    }

    public ServiceObject ServiceObject
    {
      get { return _serviceObject; }
      internal set { _serviceObject = value; }
    }

    public List List
    {
      get { return _sourceList; }
      internal set { _sourceList = value; }
    }

    public SmoSPFields SmoSPFields
    {
      get { return _smoSPFields; }
      internal set { _smoSPFields = value; }
    }

    public ContentType ContentType
    {
      get { return _contentType; }
      internal set { _contentType = value; }
    }

    #endregion properties

    #region constructors
    /// <summary>
    /// Rebuilds the object from a stored service object, reading the "ListTitle" and
    /// "ContentTypeId" service properties that CreateServiceObject writes. The list is resolved
    /// again by title. A null or empty content type id means the object covers the whole list.
    /// SmoSPFields is not built here, so CreateDefinition is still needed.
    /// </summary>
    public SmoSPListItemBase(ContentService broker, Context context, ServiceObject serviceObject)
    {
      object contentTypeIdObject = serviceObject.MetaData.ServiceProperties["ContentTypeId"];
      this.ContentService = broker;
      this.Context = context;
      this.ServiceObject = serviceObject;

      string listTitle = serviceObject.MetaData.ServiceProperties["ListTitle"].ToString();
      // An absent ContentTypeId comes back from the indexer as null; mapping it to an empty string
      // lets the IsNullOrEmpty test below treat absent and empty the same way.
      string contentTypeId = (contentTypeIdObject == null) ? string.Empty : contentTypeIdObject.ToString();

      this._sourceList = new ListFunctions(context).GetListByTitle(listTitle);
      if (!string.IsNullOrEmpty(contentTypeId))
      {
        var contentTypeFx = new ContentTypeFunctions(_context);
        this._contentType = contentTypeFx.GetContentTypeById(_sourceList, contentTypeId);
      }
    }

    /// <summary>
    /// Whole-list form: ContentType stays null, so naming, type selection and field discovery all
    /// use the list alone.
    /// </summary>
    public SmoSPListItemBase(ContentService broker, Context context, List sourceList)
    {
      this.ContentService = broker;
      this.Context = context;
      this.List = sourceList;
    }

    /// <summary>
    /// Content-type form: the name, display name, type and field set later include this content
    /// type.
    /// </summary>
    public SmoSPListItemBase(ContentService broker, Context context, List sourceList, ContentType contentType)
    {
      this.ContentService = broker;
      this.Context = context;
      this.List = sourceList;
      this.ContentType = contentType;
    }
    #endregion constructors

    #region Create Metadata
    /// <summary>
    /// Must run before DiscoverSchema, CreateServiceObject or any define* method. It stores the
    /// exclusions and builds the field collection, limited to the content type's fields when one is
    /// set.
    /// </summary>
    public void CreateDefinition(params MethodTypes[] methodTypesToExclude)
    {
      this._methodTypesToExclude = methodTypesToExclude;
      if (this._contentType == null)
      {
        this._smoSPFields = new SmoSPFields(this.ContentService, this.Context, this.List);
      }
      else
      {
        this._smoSPFields = new SmoSPFields(this.ContentService, this.Context, this.List, this.ContentType);
      }

    }

    /// <summary>
    /// Copies list attributes onto the caller's element; booleans are written with bool.ToString,
    /// so as "True" or "False". It then appends one "Fields" child that each field fills in turn,
    /// and returns the same element it was given.
    /// </summary>
    public XmlElement DiscoverSchema(XmlElement xList, XmlDocument schema)
    {
      XmlElement xFields = schema.CreateElement("Fields");

      xList.SetAttribute("name", this._sourceList.RootFolder.Name);
      xList.SetAttribute("title", this._sourceList.Title);
      xList.SetAttribute("description", this._sourceList.Description);
      xList.SetAttribute("hidden", this._sourceList.Hidden.ToString());
      xList.SetAttribute("enableattachments", this._sourceList.EnableAttachments.ToString());
      xList.SetAttribute("enablefoldercreation", this._sourceList.EnableFolderCreation.ToString());
      xList.SetAttribute("enableminorversions", this._sourceList.EnableMinorVersions.ToString());

      foreach (SmoSPField field in SmoSPFields)
      {
        field.DiscoverSchema(schema, xFields);
      }

      xList.AppendChild(xFields);

      return xList;
    }

    /// <summary>
    /// Builds the full definition. The ContentTypeId service property is an empty string for a
    /// whole-list object, which the first constructor maps back to no content type. Properties are
    /// defined before methods; both steps are virtual, so subclasses can add to them.
    /// </summary>
    public ServiceObject CreateServiceObject()
    {
      ServiceObject svcObj = new ServiceObject();

      svcObj.Name = getName();
      svcObj.MetaData.DisplayName = getDisplayName();
      svcObj.MetaData.Description = _sourceList.Description;
      svcObj.MetaData.ServiceProperties.Add("ListId", _sourceList.Id);
      svcObj.MetaData.ServiceProperties.Add("ListTitle", _sourceList.Title);
      svcObj.MetaData.ServiceProperties.Add("ListName", _sourceList.RootFolder.Name);
      // "Type" takes the getServiceObjectType spelling ("DocumentSet"), while svcObj.Type below
      // takes getServiceObjectOOTBType ("Document Set"); the two strings differ and are used in
      // different places.
      svcObj.MetaData.ServiceProperties.Add("Type", getServiceObjectType());
      svcObj.MetaData.ServiceProperties.Add("ContentTypeId", ((this._contentType == null) ? string.Empty : this._contentType.Id.ToString()));
      svcObj.MetaData.ServiceProperties.Add("BaseType", _sourceList.BaseType.ToString());
      svcObj.MetaData.ServiceProperties.Add("BaseTemplate", _sourceList.BaseTemplate.ToString());
      svcObj.MetaData.ServiceProperties.Add("Relationships", getRelationships());
      svcObj.MetaData.ServiceProperties.Add("ImageUrl", _sourceList.ImageUrl);

      svcObj.Active = true;

      svcObj.Type = getServiceObjectOOTBType();

      DefineProperties(svcObj);

      DefineMethods(svcObj);

      return svcObj;
    }

    /// <summary>
    /// Select is lazy, so GetProperty runs only inside the foreach, after the fixed helper
    /// properties have been added. A field whose property name is already taken by one of them is
    /// skipped, so the helper properties win any name clash.
    /// </summary>
    public virtual void DefineProperties(ServiceObject svcObj)
    {
      var properties =
        SmoSPFields.Select(fields => fields.GetProperty());

      svcObj.Properties.Add(ServiceObjectHelper.RowLimitProp(Resources.label_RowLimit));
      svcObj.Properties.Add(ServiceObjectHelper.RecursiveProp(Resources.label_Recursive));
      svcObj.Properties.Add(ServiceObjectHelper.NewNameProp(Resources.label_NewName));
      svcObj.Properties.Add(ServiceObjectHelper.DestinationSiteUrlProp(Resources.DestinationSiteUrl));
      svcObj.Properties.Add(ServiceObjectHelper.DestinationListTitleProp(Resources.DestinationList));
      svcObj.Properties.Add(ServiceObjectHelper.DestinationFolderPathProp(Resources.DestinationFolder));      

      // With versioning the overwrite property gets the create-new-version label and a version
      // comments property is added; without it the same property gets the overwrite label and no
      // comments property exists.
      if (List.EnableVersioning)
      {
        svcObj.Properties.Add(ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_CreateNewVersion));
        svcObj.Properties.Add(ServiceObjectHelper.VersionCommentsProp(Resources.label_VersionComments));
      }
      else
      {
        svcObj.Properties.Add(ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_OverwriteExistingDocument));
      }

      svcObj.Properties.Add(ServiceObjectHelper.FileLocationProp(Resources.label_FileLocation));
      svcObj.Properties.Add(ServiceObjectHelper.CheckOutDocumentProp(Resources.label_CheckOutDocument));
      svcObj.Properties.Add(ServiceObjectHelper.RetainCheckoutProp(Resources.label_RetainCheckOut));
      svcObj.Properties.Add(ServiceObjectHelper.OverwriteMinorVersionProp(Resources.label_OverwriteCurrentMinorVersion));
      svcObj.Properties.Add(ServiceObjectHelper.IgnoreIfExistProp(Resources.label_IgnoreIfExist));
      svcObj.Properties.Add(ServiceObjectHelper.OverwriteExistingFileProp(Resources.label_OverwriteExistingFile));

      foreach (Property prop in properties)
      {
        // Display names are made unique by adding a counter. Example: if "Status" is already
        // shown, the field becomes "Status (1)", and "Status (2)" if that is also taken. The Where
        // query is rebuilt on each pass because the lambda captures the changed name.
        if (!svcObj.Properties.Contains(prop.Name))
        {
          string propertyDisplayName = prop.MetaData.DisplayName;
          var result = svcObj.Properties.Where(f => f.MetaData.DisplayName.Equals(propertyDisplayName));
          int count = 0;
          while (result.Count() > 0)
          {
            count++;
            propertyDisplayName = prop.MetaData.DisplayName + " (" + count + ")";
            result = svcObj.Properties.Where(f => f.MetaData.DisplayName.Equals(propertyDisplayName));
          }

          // The display name is changed on the field's own Property object before it is added.
          prop.MetaData.DisplayName = propertyDisplayName;
          svcObj.Properties.Add(prop);
        }
      }
    }

    /// <summary>
    /// Version methods are added only for document libraries with versioning on, unless
    /// MethodTypes.Versioning was excluded in CreateDefinition; the two minor-version methods also
    /// need EnableMinorVersions. Folder methods are added for any list that allows folder creation.
    /// </summary>
    public virtual void DefineMethods(ServiceObject svcObj)
    {
      if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
      {
        if (_sourceList.EnableVersioning && !_methodTypesToExclude.Contains(MethodTypes.Versioning))
        {
          svcObj.Methods.Add(defineGetVersionsMethod());
          svcObj.Methods.Add(defineGetVersionMethod());
          svcObj.Methods.Add(defineRestoreVersionMethod());
          svcObj.Methods.Add(defineDeleteVersionMethod());

          if (_sourceList.EnableMinorVersions)
          {
            svcObj.Methods.Add(defineDeleteMinorVersionsMethod());
            svcObj.Methods.Add(defineUnpublishVersionMethod());
          }

          svcObj.Methods.Add(defineDeleteAllVersionsMethod());
        }
      }

      if (_sourceList.EnableFolderCreation)
      {
        svcObj.Methods.Add(defineGetFoldersMethod());
        svcObj.Methods.Add(defineCreateFolderMethod());
        svcObj.Methods.Add(defineRenameFolderMethod());
        svcObj.Methods.Add(defineDeleteFolderMethod());
      }
    }

    /// <summary>
    /// Picks the fields a document-create method may take as input: not LinkToItem, not ID, and
    /// neither read-only nor hidden. With a content type set, fields whose internal name starts
    /// with "ContentType" are dropped as well. ToArray runs the deferred query once.
    /// </summary>
    internal ISmoSPField[] getDocumentCreateMethodInputFields()
    {

      IEnumerable<ISmoSPField> createDocMethodInputFields =
        this.SmoSPFields.Where(field => field.InternalName != "LinkToItem")
          .Where(field => field.InternalName != "ID")
          .Where(field => (field.ReadOnly.Equals(false) && field.Hidden.Equals(false)));
        
      if (this.ContentType != null)
      {
        createDocMethodInputFields = createDocMethodInputFields.Where(field => !field.InternalName.StartsWith("ContentType"));
      }

      return createDocMethodInputFields.ToArray();

    }

    #endregion Create Metadata

     #region Create ServiceObject
    /// <summary>
    /// Service object name from the list's root folder name, e.g. "Tasks", or "Tasks_Issue" for
    /// content type "Issue".
    /// </summary>
    private string getName()
    {
      if (_contentType == null)
      {
        return _sourceList.RootFolder.Name + "";
      }
      else
      {
        return _sourceList.RootFolder.Name + "_" + _contentType.Name;
      }
    }

    /// <summary>
    /// Display name from the list title, e.g. "Tasks", or "Tasks - Issue" when a content type is
    /// set.
    /// </summary>
    private string getDisplayName()
    {
      if (_contentType == null)
      {
        return _sourceList.Title;
      }
      else
      {
        return _sourceList.Title + " - " + _contentType.Name;
      }
    }

    /// <summary>
    /// Returns "ListItem", "Document", or "DocumentSet" for a library whose content type id starts
    /// with the prefix tested below. The result is stored in the "Type" service property.
    /// </summary>
    private string getServiceObjectType()
    {
      string serviceObjectType = "ListItem";
      if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
      {
        serviceObjectType = "Document";

        if (_contentType != null && _contentType.Id.ToString().StartsWith("0x0120D520"))
        {
          serviceObjectType = "DocumentSet";
        }
      }

      return serviceObjectType;
    }

    /// <summary>
    /// Same choice as getServiceObjectType but with the spellings "List", "Document" and "Document
    /// Set"; the result goes into ServiceObject.Type.
    /// </summary>
    private string getServiceObjectOOTBType()
    {
      string serviceObjectType = "List";

      if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
      {
        // service object type for document
        serviceObjectType = "Document";

        // service object type for document set
        if (_contentType != null && _contentType.Id.ToString().StartsWith("0x0120D520"))
        {
          serviceObjectType = "Document Set";
        }
      }

      return serviceObjectType;
    }

    /// <summary>
    /// Chooses the identifying property for the version methods that call it; the get-version
    /// definitions make the same choice inline.
    /// </summary>
    private string getIdField()
    {
      if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
      {
        // LinkFilename is the service object property for the File-Name.
        return "LinkFilename";
      }
      else
      {
        // ID is the service object property for the item id.
        return "ID";
      }
    }

    /// <summary>
    /// Joins the target list of every lookup field that has one, each followed by ";". Example:
    /// lookups to L1 and L2 give "L1;L2;", and no lookups give "". The cast runs only after the
    /// type test passes, because &amp;&amp; short-circuits, and a list used by two lookups appears
    /// twice.
    /// </summary>
    private string getRelationships()
    {
      string relationships = string.Empty;
      foreach (string list in _smoSPFields.Where(field => (field.TypeAsString == "Lookup" || field.TypeAsString.Equals("LookupMulti")) && ((SmoSPLookupField)field).LookupList != "").Select(field => ((SmoSPLookupField)field).LookupList))
      {
        relationships += list + ";";
      }

      return relationships;
    }

    // Build a set of results for a table
    internal DataTable buildReturnResultTable(ListItem[] listItemColl, Property[] returns)
    {
      // Result columns come from the return properties; each list item adds one row through
      // createTableRowForFields.
      DataTable dt = RuntimeHelper.instantiateResultTable(returns);

      foreach (ListItem listItem in listItemColl)
      {
        createTableRowForFields(dt, listItem, returns);
      }
      return dt;
    }

    // Build a set of results for a table
    internal DataTable buildReturnResultTable(FileInfoStruct[] documentsColl, Property[] returns)
    {
      // Document form: each FileInfoStruct row can also carry the file's contents in File-typed
      // columns.
      DataTable dt = RuntimeHelper.instantiateResultTable(returns);

      foreach (FileInfoStruct document in documentsColl)
      {
        createTableRowForFields(dt, document, returns);
      }
      return dt;
    }

    internal DataTable buildReturnResultTable(File[] fileColl, Property[] returns)
    {
      // File form: values come from each file's ListItemAllFields, which must be loaded for its
      // fields to be found.
      DataTable dt = RuntimeHelper.instantiateResultTable(returns);

      foreach (File file in fileColl)
      {
        createTableRowForFields(dt, file.ListItemAllFields, returns);
      }
      return dt;
    }

    /// <summary>
    /// One-row table with the item id and its display-form link from GetLinkToItemValue.
    /// </summary>
    internal DataTable buildIdAndLinkToItemResultTable(ListItem item)
    {
      DataRow newRow;
      DataTable dt = new DataTable("ResultTable");

      newRow = dt.NewRow();
      dt.Columns.Add("ID");
      dt.Columns.Add("LinkToItem");

      newRow["ID"] = item.Id.ToString();
      newRow["LinkToItem"] = GetLinkToItemValue(List, item);

      dt.Rows.Add(newRow);

      return dt;
    }

    /// <summary>
    /// Pairs the file name with the document link built from the file's list item fields.
    /// </summary>
    internal DataTable buildFilenameAndLinkResultTable(File file)
    {
      return buildFilenameAndLinkResultTable(file.Name, GetLinktoDocumentValue(file.ListItemAllFields));

    }

    /// <summary>
    /// One row holding the given file name and link, in columns LinkFilename and LinkToItem.
    /// </summary>
    internal DataTable buildFilenameAndLinkResultTable(string linkFilename, string linkToItem)
    {
      DataRow newRow;
      DataTable dt = new DataTable("ResultSet");

      newRow = dt.NewRow();
      dt.Columns.Add("LinkFilename");
      dt.Columns.Add("LinkToItem");

      newRow["LinkFilename"] = linkFilename;
      newRow["LinkToItem"] = linkToItem;

      dt.Rows.Add(newRow);

      return dt;
    }

    /// <summary>
    /// Uses the private attachment row builder, which writes the fixed columns ID, Title,
    /// LinkFilename, FileLeafRef and LinkToItem, so the returns must create all five or the DataRow
    /// indexer throws ArgumentException.
    /// </summary>
    internal DataTable buildAttachmentResultTable(FileInfoStruct[] attachments, Property[] returns)
    {
      DataTable dt = RuntimeHelper.instantiateResultTable(returns);

      foreach (FileInfoStruct attachment in attachments)
      {
        createTableRowForFields(dt, attachment);
      }
      return dt;
    }

    /// <summary>
    /// One-row table with only the display-form link of a list item.
    /// </summary>
    internal DataTable buildLinkToItemTable(ListItem listItem)
    {
      DataRow newRow;
      DataTable dt = new DataTable("ResultSet");

      newRow = dt.NewRow();
      dt.Columns.Add("LinkToItem");
      newRow["LinkToItem"] = GetLinkToItemValue(List, listItem);

      dt.Rows.Add(newRow);

      return dt;
    }

    /// <summary>
    /// The link is built from the file's list item FileRef, not from the file object itself.
    /// </summary>
    internal DataTable buildLinkToItemTable(File file)
    {
      DataRow newRow;
      DataTable dt = new DataTable("ResultSet");

      newRow = dt.NewRow();
      dt.Columns.Add("LinkToItem");

      newRow["LinkToItem"] = GetLinktoDocumentValue(file.ListItemAllFields);

      dt.Rows.Add(newRow);

      return dt;
    }

    /// <summary>
    /// The link is built from the file's own ServerRelativeUrl through the File overload of
    /// GetLinktoDocumentValue.
    /// </summary>
    internal DataTable buildLinkToAttachmentTable(File file)
    {
      DataRow newRow;
      DataTable dt = new DataTable("ResultSet");

      newRow = dt.NewRow();
      dt.Columns.Add("LinkToItem");

      newRow["LinkToItem"] = GetLinktoDocumentValue(file);

      dt.Rows.Add(newRow);

      return dt;
    }

    /// <summary>
    /// For each return property, special and service-defined handling runs first. If it reports
    /// that it handled the property, or the item has no loaded value under that name, the generic
    /// converter is skipped. Columns that nothing writes stay DBNull.
    /// </summary>
    internal void createTableRowForFields(DataTable dt, ListItem listItem, Property[] returns)
    {
      DataRow newRow = dt.NewRow();

      foreach (Property prop in returns)
      {
        if (AddSpecialFieldValue(listItem, newRow, prop) || !((Dictionary<string, object>)listItem.FieldValues).ContainsKey(prop.Name))
          continue;

        AddFieldValue(newRow, prop, listItem);
      }

      dt.Rows.Add(newRow);
    }
    
    /// <summary>
    /// File-typed properties receive a FileProperty holding the file name and base64 contents. All
    /// other properties go through the same path as the list item overload, using the document's
    /// list item. The type comes from "SPField.Type" or, failing that, "typeasstring"; if both are
    /// null, ToString throws.
    /// </summary>
    internal void createTableRowForFields(DataTable dt, FileInfoStruct document, Property[] returns)
    {
      DataRow newRow = dt.NewRow();

      foreach (Property prop in returns)
      {
        if (((prop.MetaData.ServiceProperties["SPField.Type"] ?? prop.MetaData.ServiceProperties["typeasstring"]).ToString().Equals("File")))
        {
          FileProperty fileProperty = new FileProperty(prop.Name, new MetaData(), document.File.Name, System.Convert.ToBase64String(document.FileContents));
          newRow[prop.Name] = fileProperty.Value;
        }
        else
        {
          if (AddSpecialFieldValue(document.ListItem, newRow, prop) || !((Dictionary<string, object>)document.ListItem.FieldValues).ContainsKey(prop.Name))
            continue;
          AddFieldValue(newRow, prop, document.ListItem);
        }

      }
      dt.Rows.Add(newRow);
    }

    /// <summary>
    /// Builds one attachment row with fixed column names, no matter what the returns list contains.
    /// The Title indexer throws KeyNotFoundException when Title is not among the loaded field
    /// values.
    /// </summary>
    private void createTableRowForFields(DataTable dt, FileInfoStruct attachment)
    {
      DataRow newRow = dt.NewRow();
      FileProperty fileProperty = new FileProperty("File", new MetaData(), attachment.File.Name, System.Convert.ToBase64String(attachment.FileContents));

      newRow["ID"] = attachment.ListItem.Id;
      newRow["Title"] = ((Dictionary<string, object>)attachment.ListItem.FieldValues)["Title"].ToString();
      newRow["LinkFilename"] = attachment.File.Name;
      newRow["FileLeafRef"] = fileProperty.Value;

      // The same host trimming as the folder methods. No slash is inserted below because the
      // file's server-relative URL already starts with one.
      string portalUrl = UrlFunctions.GetFormattedUrl(this.Context.ClientContext.Site.Url, false);
      string trimPortalUrl = UrlFunctions.GetFormattedRelativeUrl(this.Context.ClientContext.Web.ServerRelativeUrl, true, false);
      if (portalUrl.EndsWith(trimPortalUrl) && !string.IsNullOrEmpty(trimPortalUrl))
      {
        portalUrl = portalUrl.Replace(trimPortalUrl, "");
      }

      newRow["LinkToItem"] = UrlFunctions.EscapeUrl(portalUrl + attachment.File.ServerRelativeUrl);


      dt.Rows.Add(newRow);
    }

    /// <summary>
    /// Chooses the conversion by the runtime type name; for example, a multi-value lookup arrives
    /// as FieldLookupValue[], whose Type.Name is "FieldLookupValue[]". A null value returns early
    /// and leaves the column DBNull. Types not matched here fall back to the SharePoint field type.
    /// </summary>
    internal void AddFieldValue(DataRow newRow, Property prop, ListItem listItem)
    {
      object fieldValue = ((Dictionary<string, object>)listItem.FieldValues)[prop.Name];

      if (fieldValue == null)
        return;

      string fieldValueType = fieldValue.GetType().Name;
      switch (fieldValueType)
      {
        case "FieldLookupValue[]":
          addFieldLookupValueMulti(newRow, prop, fieldValue);
          break;
        case "FieldLookupValue":
          addFieldLookupValue(newRow, prop, fieldValue);
          break;
        case "FieldUrlValue":
          newRow[prop.Name] = GetUrlFieldValue(fieldValue);
          break;
        case "FieldUserValue[]":
          addFieldUserValueMulti(newRow, prop, fieldValue);
          break;
        // A single user goes through ParseLookupField with the user's lookup id and display value,
        // as a relationship lookup does.
        case "FieldUserValue":
          FieldUserValue fieldUser = (FieldUserValue)fieldValue;
          RuntimeHelper.ParseLookupField(ContentService.Settings.ParseLookupFieldValues, newRow, prop.Name,
            fieldUser.LookupId.ToString(), fieldUser.LookupValue);
          break;
        default:
          assignFromTypeAsString(newRow, prop, listItem, fieldValue);
          break;
      }
    }

    // Handle the case where the information can only be gathered based on the sharepoint fieldtype.
    protected void assignFromTypeAsString(DataRow newRow, Property prop, ListItem listItem, object fieldValue)
    {
      // Needs the SharePoint type name in "SPField.Type" or "typeasstring"; the value has already
      // failed the CLR-type tests in AddFieldValue.
      string typeAsString = ((prop.MetaData.ServiceProperties["SPField.Type"] ?? prop.MetaData.ServiceProperties["typeasstring"]).ToString());
      switch (typeAsString)
      {
        case "BusinessData":
          addBusinessDataValue(newRow, prop, listItem, fieldValue);
          break;
        // Joins the choices and drops the final ";": {"Red","Blue"} gives "Red;Blue;", then
        // "Red;Blue". An empty array gives "", and Substring(0, -1) then throws.
        case "MultiChoice":
          string multiChoiceValue = string.Empty;
          foreach (var value in fieldValue as string[])
          {
            multiChoiceValue += value + ";";
          }
          newRow[prop.Name] = multiChoiceValue.Substring(0, multiChoiceValue.Length - 1);
          break;
        // Decimals and Percentage come from service properties and default to 0 and false. The
        // unboxing casts require them to be stored as int and bool.
        case "Number":
        case "Currency":
          var decimals = 0;
          var percent = false;
          if (prop.MetaData.ServiceProperties["Decimals"] != null)
            decimals = (int)prop.MetaData.ServiceProperties["Decimals"];
          if (prop.MetaData.ServiceProperties["Percentage"] != null)
            percent = (bool)prop.MetaData.ServiceProperties["Percentage"];

          if (percent)
          {
            // Percent values are multiplied by 100. Decimals -1 keeps every significant digit with
            // group separators, so 0.123456 shows as 12.3456. Otherwise "N" formatting rounds:
            // 0.125 with Decimals 1 shows as 12.5.
            if (decimals == -1)
              newRow[prop.Name] = ((double)fieldValue * 100).ToString("#,#.#############################", System.Globalization.CultureInfo.CurrentCulture);
            else
              newRow[prop.Name] = ((double)fieldValue * 100).ToString("N" + decimals);
          }
          else
          {
            // Round-trips the value through decimal with NumberStyles.Any, which allows exponents,
            // so a value that double.ToString writes as 1E-05 comes out as 0.00001.
            fieldValue = decimal.Parse(fieldValue.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.CurrentInfo).ToString();

            newRow[prop.Name] = fieldValue;
          }
          break;
        case "TaxonomyFieldType":
          addTaxonomyFieldValue(newRow, prop, fieldValue);
          break;
        case "TaxonomyFieldTypeMulti":
          addTaxonomyFieldValueMulti(newRow, prop, fieldValue);
          break;
        default:
          newRow[prop.Name] = fieldValue.ToString();
          break;
      }
    }

    /// <summary>
    /// Combines the related field's value with this value as "related;#value", e.g. "42;#North". If
    /// the related field is missing, the column gets the "&lt;...&gt;" invalid placeholder. If it
    /// is present but null, ParseLookupField receives that placeholder instead of a combined
    /// string.
    /// </summary>
    private void addBusinessDataValue(DataRow newRow, Property prop, ListItem listItem, object fieldValue)
    {
      string relatedFieldName = ((prop.MetaData.ServiceProperties["relatedfieldinternalname"])).ToString();
      string lookupValue = "<" + Resources.Invalid + ">";


      if (((Dictionary<string, object>)listItem.FieldValues).ContainsKey(relatedFieldName))
      {
        object relatedFieldValue = listItem[relatedFieldName];

        if (relatedFieldValue != null)
          lookupValue = relatedFieldValue.ToString() + ";#" + fieldValue.ToString();

        RuntimeHelper.ParseLookupField(ContentService.Settings.ParseLookupFieldValues, newRow, prop.Name, lookupValue, fieldValue.ToString());
      }
      else
      {
        newRow[prop.Name] = lookupValue;
      }
    }
    

    /// <summary>
    /// With ParseLookupFieldValues on, ids and display values are collected separately, e.g. "3;5"
    /// and "A;B". With it off, they are interleaved, as in "3;#A;5;#B". Each string loses its final
    /// ";" before it is written.
    /// </summary>
    private void addFieldLookupValueMulti(DataRow newRow, Property prop, object fieldValue)
    {
      string value = string.Empty;
      string valueOnly = string.Empty;

      StringBuilder sb = new StringBuilder();
      StringBuilder sbOnlyValues = new StringBuilder();

      FieldLookupValue[] fieldValueColl = fieldValue as FieldLookupValue[];

      bool isRelationship = false;
      // The flag is read as text and parsed, so the stored value must be "true" or "false" in any
      // case, or bool.Parse throws FormatException.
      if (prop.MetaData.ServiceProperties["isrelationship"] != null)
      {
        isRelationship = bool.Parse(prop.MetaData.ServiceProperties["isrelationship"].ToString().ToLower());
      }

      foreach (FieldLookupValue field in fieldValueColl)
      {
        if (ContentService.Settings.ParseLookupFieldValues)
        {
          sb.Append(field.LookupId.ToString());
          sb.Append(";");

          sbOnlyValues.Append(field.LookupValue);
          sbOnlyValues.Append(";");
        }
        else
        {
          sb.Append(field.LookupId.ToString());
          sb.Append(";#");
          sb.Append(field.LookupValue);
          sb.Append(";");
        }
      }

      if (sbOnlyValues.Length > 0)
      {
        valueOnly = sbOnlyValues.ToString();
        valueOnly = (valueOnly.Length > 0) ? valueOnly.Substring(0, valueOnly.Length - 1) : string.Empty;
      }

      // A relationship lookup stores the id string under the property name; when parsing is on, it
      // also stores the display values in the "<name>_Value" column, which the result table must
      // contain.
      if (isRelationship)
      {
        value = sb.ToString();
        value = (value.Length > 0) ? value.Substring(0, value.Length - 1) : string.Empty;
        newRow[prop.Name] = value;
        if (ContentService.Settings.ParseLookupFieldValues)
        {
          newRow[prop.Name + "_Value"] = valueOnly;
        }
      }
      else
      {
        newRow[prop.Name] = valueOnly;
      }
    }

    /// <summary>
    /// A relationship lookup passes both the id and the display value to ParseLookupField; any
    /// other lookup stores only the display value.
    /// </summary>
    private void addFieldLookupValue(DataRow newRow, Property prop, object fieldValue)
    {
      FieldLookupValue lookup = (FieldLookupValue)fieldValue;

      bool isRelationship = false;
      if (prop.MetaData.ServiceProperties["isrelationship"] != null)
      {
        isRelationship = bool.Parse(prop.MetaData.ServiceProperties["isrelationship"].ToString().ToLower());
      }

      if (isRelationship)
      {
        RuntimeHelper.ParseLookupField(ContentService.Settings.ParseLookupFieldValues, newRow, prop.Name, lookup.LookupId.ToString(), lookup.LookupValue);
      }
      else
      {
        newRow[prop.Name] = lookup.LookupValue;
      }
    }

    /// <summary>
    /// Always writes the id string and, when parsing is on, the names to "&lt;name&gt;_Value".
    /// Example: users 11 "UserA" and 12 "UserB" give "11;12" and "UserA;UserB", or
    /// "11;#UserA;12;#UserB" when parsing is off.
    /// </summary>
    private void addFieldUserValueMulti(DataRow newRow, Property prop, object fieldValue)
    {
      FieldUserValue[] col = fieldValue as FieldUserValue[];
      string value = string.Empty;
      string valueOnlyNames = string.Empty;

      StringBuilder sb = new StringBuilder();
      StringBuilder sbOnlyNames = new StringBuilder();

      foreach (FieldUserValue user in col)
      {
        if (ContentService.Settings.ParseLookupFieldValues)
        {
          sb.Append(user.LookupId);
          sb.Append(";");

          sbOnlyNames.Append(user.LookupValue);
          sbOnlyNames.Append(";");
        }
        else
        {
          sb.Append(user.LookupId);
          sb.Append(";#");
          sb.Append(user.LookupValue);
          sb.Append(";");
        }
      }

      value = sb.ToString();
      value = (value.Length > 0) ? value.Substring(0, value.Length - 1) : string.Empty;
      newRow[prop.Name] = value;

      if (ContentService.Settings.ParseLookupFieldValues)
      {
        valueOnlyNames = sbOnlyNames.ToString();
        valueOnlyNames = (valueOnlyNames.Length > 0) ? valueOnlyNames.Substring(0, valueOnlyNames.Length - 1) : string.Empty;
        newRow[prop.Name + "_Value"] = valueOnlyNames;
      }
    }

    /// <summary>
    /// The value's text is split on '|'. Element 1 is passed as the id and element 0 as the display
    /// value; text without a '|' makes GetValue(1) throw IndexOutOfRangeException.
    /// </summary>
    private void addTaxonomyFieldValue(DataRow newRow, Property prop, object fieldValue)
    {
      string[] values = fieldValue.ToString().Split('|');
      RuntimeHelper.ParseLookupField(ContentService.Settings.ParseLookupFieldValues, newRow, prop.Name, values.GetValue(1).ToString(), values.GetValue(0).ToString());
    }

    /// <summary>
    /// With parsing on, each term adds its part after '|' to the id list and its part before '|' to
    /// the name list. With parsing off, each term's full text is joined with ";". Trailing
    /// separators are removed, as in the lookup converters.
    /// </summary>
    private void addTaxonomyFieldValueMulti(DataRow newRow, Property prop, object fieldValue)
    {
      StringBuilder sb = new StringBuilder();
      StringBuilder sbOnlyNames = new StringBuilder();

      string value = string.Empty;
      string valueOnlyNames = string.Empty;

      foreach (object taxonomyField in fieldValue as object[])
      {
        if (ContentService.Settings.ParseLookupFieldValues)
        {
          string[] splitValues = taxonomyField.ToString().Split('|');
          sb.Append(splitValues.GetValue(1).ToString());
          sb.Append(";");

          sbOnlyNames.Append(splitValues.GetValue(0).ToString());
          sbOnlyNames.Append(";");
        }
        else
        {
          sb.Append(taxonomyField.ToString());
          sb.Append(";");
        }
      }

      value = sb.ToString();
      value = (value.Length > 0) ? value.Substring(0, value.Length - 1) : string.Empty;
      newRow[prop.Name] = value;

      if (ContentService.Settings.ParseLookupFieldValues)
      {
        valueOnlyNames = sbOnlyNames.ToString();
        valueOnlyNames = (valueOnlyNames.Length > 0) ? valueOnlyNames.Substring(0, valueOnlyNames.Length - 1) : string.Empty;
        newRow[prop.Name + "_Value"] = valueOnlyNames;
      }
    }

    /// <summary>
    /// Writes the two values that need special reading, then returns the service-defined result. So
    /// for a non-service-defined ContentType or LinkFilename, the caller may still run the generic
    /// converter if the item has a loaded value under that name.
    /// </summary>
    internal bool AddSpecialFieldValue(ListItem listItem, DataRow newRow, Property prop)
    {
      if (prop.Name.Equals("ContentType"))
      {
        // Check if content is loaded or if it just returns a URL.
        if (listItem.ContentType.IsPropertyAvailable("Name"))
        {
          newRow[prop.Name] = listItem.ContentType.Name;
          newRow[prop.Name + "Id"] = listItem.ContentType.Id.ToString();
        }
        else
        {
          newRow[prop.Name + "Id"] = listItem["ContentTypeId"].ToString();
        }
      }
      else if (prop.Name.Equals("LinkFilename"))
      {
        newRow[prop.Name] = listItem["FileLeafRef"].ToString();
      }

      return AddServiceDefinedFieldValue(listItem, newRow, prop);
    }

    /// <summary>
    /// Returns true for every property flagged "servicedefined", even for types with no case below,
    /// so the caller never runs the generic converter for them. The flag is unboxed directly, so it
    /// must be present as a bool.
    /// </summary>
    internal bool AddServiceDefinedFieldValue(ListItem listItem, DataRow newRow, Property prop)
    {
      bool result = false;
      if ((bool)prop.MetaData.ServiceProperties["servicedefined"])
      {
        switch ((prop.MetaData.ServiceProperties["SPField.Type"] ?? prop.MetaData.ServiceProperties["typeasstring"]).ToString())
        {
          case "Folder":
            // Folder is FileDirRef minus the list root path: "/sites/a/Docs/Sub" with root
            // "/sites/a/Docs" gives "/Sub" before formatting.
            newRow[prop.Name] = UrlFunctions.GetFormattedRelativeUrl(((Dictionary<string, object>)listItem.FieldValues)["FileDirRef"].ToString().Replace(_sourceList.RootFolder.ServerRelativeUrl, ""), false);
            break;
          case "Link":
            if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
            {
              newRow[prop.Name] = GetLinktoDocumentValue(listItem);
            }
            else
            {
              newRow[prop.Name] = GetLinkToItemValue(List, listItem);
            }
            break;
        }
        result = true;
      }
      return result;
    }

    /// <summary>
    /// Turns a URL field into the escaped hyperlink value built from its description and URL. An
    /// empty URL returns null.
    /// </summary>
    internal object GetUrlFieldValue(object fieldValue)
    {
      object result = null;
      HyperlinkProperty hlp = new HyperlinkProperty();
      FieldUrlValue fxv = fieldValue as FieldUrlValue;

      if (fxv.Url.Length > 0)
      {
        hlp.Display = fxv.Description;
        hlp.Link = fxv.Url;
        result = UrlFunctions.EscapeUrl(hlp.Value.ToString());
      }
      return result;
    }

    #endregion Create ServiceObject

    #region common
    /// <summary>
    /// Takes the value of the first "Folder" input that is not null, as text; with no such input it
    /// returns an empty string.
    /// </summary>
    internal string GetFolderValue(Property[] inputs)
    {
      var hitElements = from input in inputs where input.Name == "Folder" where input.Value != null select input;

      string value = string.Empty;

      if (!hitElements.Count().Equals(0))
      {
        value = hitElements.First().Value.ToString();
      }

      return value;
    }

    /// <summary>
    /// Fills LinkToItem from the context root, the list root folder path and the item id, then
    /// escapes the whole link.
    /// </summary>
    internal string GetLinkToItemValue(List list, ListItem listItem)
    {
      return UrlFunctions.EscapeUrl(LinkToItem.Replace(FULLWEBURL, UrlFunctions.RemoveSubSite(Context)).Replace(SmoSPListItemBase.LISTURL, UrlFunctions.GetFormattedRelativeUrl(list.RootFolder.ServerRelativeUrl, false, false)).Replace(SmoSPListItemBase.LISTITEMID, listItem.Id.ToString()));
    }

    /// <summary>
    /// Builds the document link from the item's FileRef field, which must be loaded.
    /// </summary>
    internal string GetLinktoDocumentValue(ListItem listItem)
    {
      return UrlFunctions.EscapeUrl(LinktoDocument.Replace(SmoSPListItemBase.FULLWEBURL, UrlFunctions.RemoveSubSite(Context)).Replace(SmoSPListItemBase.DOCUMENTURL, UrlFunctions.GetFormattedRelativeUrl(listItem["FileRef"].ToString(), false, false)));
    }

    /// <summary>
    /// Builds the document link from the file's own ServerRelativeUrl, with the root passed through
    /// GetFormattedUrl first.
    /// </summary>
    internal string GetLinktoDocumentValue(File file)
    {
      return UrlFunctions.EscapeUrl(LinktoDocument.Replace(SmoSPListItemBase.FULLWEBURL, UrlFunctions.GetFormattedUrl(UrlFunctions.RemoveSubSite(Context), false)).Replace(SmoSPListItemBase.DOCUMENTURL, UrlFunctions.GetFormattedRelativeUrl(file.ServerRelativeUrl, false)));
    }

    /// <summary>
    /// Unlike the other link helpers, this one takes the root from Settings.SiteUrl and does not
    /// escape the result. The folder token gets FileDirRef + "/" + FileLeafRef, e.g.
    /// "/sites/a/Docs" and "Set1" give "/sites/a/Docs/Set1".
    /// </summary>
    internal string GetLinkToDocumentSetValue(ListItem listItem, ContentType docSetCT)
    {
      return LinktoDocumentSet.Replace(SmoSPListItemBase.FULLWEBURL, this.ContentService.Settings.SiteUrl)
                                      .Replace(SmoSPListItemBase.LISTNAME, this.List.RootFolder.Name)
                                      .Replace(SmoSPListItemBase.CONTENTTYPENAME, docSetCT.Name)
                                      .Replace(SmoSPListItemBase.LISTITEMID, listItem.Id.ToString())
                                      .Replace(SmoSPListItemBase.LISTID, this.List.Id.ToString())
                                      .Replace(SmoSPListItemBase.FOLDERURL, ((Dictionary<string, object>)listItem.FieldValues)["FileDirRef"] + "/" + ((Dictionary<string, object>)listItem.FieldValues)["FileLeafRef"]);
    }


    // DOCUMENT
    internal void executeApproveContent(int id, ListItemFunctions listItemFunctions, Property[] inputs)
    {
      string comment = ServiceObjectHelper.GetPropertyValue("_ModerationComments", inputs);
      string status = ServiceObjectHelper.GetPropertyValue("_ModerationStatus", inputs);

      // The status text is matched to ContentApprovalTypes case-insensitively; a null or unmatched
      // value makes Enum.Parse throw before ApproveContent is called.
      ContentApprovalTypes moderationStatus = (ContentApprovalTypes)Enum.Parse(typeof(ContentApprovalTypes), status, true);

      listItemFunctions.ApproveContent(id, comment, moderationStatus);
    }

    #endregion common

    #region versioning
    #region define ServiceObject methods
    /// <summary>
    /// List-type method keyed by LinkFilename for libraries or ID otherwise; in this class it is
    /// called only from the document-library branch of DefineMethods. Folder is an optional input,
    /// and _CheckinComment is returned only for libraries. The property names here must match the
    /// columns the executor writes.
    /// </summary>
    private Method defineGetVersionsMethod()
    {
      bool isDocLibrary = _sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary;
      string idField = isDocLibrary ? "LinkFilename" : "ID";

      Method m = new Method("GetVersions");

      m.Type = MethodType.List;

      m.MetaData.DisplayName = Resources.label_GetVersions;

      if (ContentService.Settings.Dynamic)
      {
        m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
      }

      Property idProperty = _smoSPFields.First(f => f.InternalName.Equals(idField)).GetProperty();

      Property folderProperty = _smoSPFields.First(f => f.InternalName.Equals("Folder")).GetProperty();

      Property uiVersionStringProperty = ServiceObjectHelper.TryAndAddGetPropertyFromSmoSPField(_smoSPFields, "_UIVersionString");

      Property modifiedProperty = ServiceObjectHelper.TryAndAddGetPropertyFromSmoSPField(_smoSPFields, "Modified");

      Property editorProperty = ServiceObjectHelper.TryAndAddGetPropertyFromSmoSPField(_smoSPFields, "Editor");

      Property editorValueProperty = ServiceObjectHelper.TryAndAddGetPropertyFromSmoSPField(_smoSPFields, "Editor_Value");

      // Presetvalues
      ServiceObjectHelper.AssignRequiredProperty(m, idProperty);
      if (isDocLibrary)
      {
        ServiceObjectHelper.AssignNonRequiredProperty(m, folderProperty);
      }

      ServiceObjectHelper.AssignReturnProperty(m, idProperty);
      ServiceObjectHelper.AssignReturnProperty(m, uiVersionStringProperty);
      ServiceObjectHelper.AssignReturnProperty(m, modifiedProperty);
      ServiceObjectHelper.AssignReturnProperty(m, editorProperty);
      ServiceObjectHelper.AssignReturnProperty(m, editorValueProperty);

      if (isDocLibrary)
      {
        Property checkInCommentProperty = _smoSPFields.First(f => f.InternalName.Equals("_CheckinComment")).GetProperty();
        m.ReturnProperties.Add(checkInCommentProperty);
      }

      return m;
    }

    /// <summary>
    /// Read-type method like GetVersions, but the version label _UIVersionString is also a required
    /// input. It is looked up with First, so that field must exist.
    /// </summary>
    private Method defineGetVersionMethod()
    {
      bool isDocLibrary = _sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary;
      string idField = isDocLibrary ? "LinkFilename" : "ID";

      Method m = new Method("GetVersion");

      m.Type = MethodType.Read;

      m.MetaData.DisplayName = Resources.label_GetVersion;

      if (ContentService.Settings.Dynamic)
      {
        m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
      }

      Property idProperty = _smoSPFields.First(f => f.InternalName.Equals(idField)).GetProperty();

      Property folderProperty = _smoSPFields.First(f => f.InternalName.Equals("Folder")).GetProperty();

      Property uiVersionStringProperty = _smoSPFields.First(f => f.InternalName.Equals("_UIVersionString")).GetProperty();

      Property modifiedProperty = ServiceObjectHelper.TryAndAddGetPropertyFromSmoSPField(_smoSPFields, "Modified");

      Property editorProperty = ServiceObjectHelper.TryAndAddGetPropertyFromSmoSPField(_smoSPFields, "Editor");

      Property editorValueProperty = ServiceObjectHelper.TryAndAddGetPropertyFromSmoSPField(_smoSPFields, "Editor_Value");

      // Presetvalues
      ServiceObjectHelper.AssignRequiredProperty(m, idProperty);
      if (isDocLibrary)
      {
        ServiceObjectHelper.AssignNonRequiredProperty(m, folderProperty);
      }

      ServiceObjectHelper.AssignRequiredProperty(m, uiVersionStringProperty);
      ServiceObjectHelper.AssignReturnProperty(m, idProperty);
      ServiceObjectHelper.AssignReturnProperty(m, uiVersionStringProperty);
      ServiceObjectHelper.AssignReturnProperty(m, modifiedProperty);
      ServiceObjectHelper.AssignReturnProperty(m, editorProperty);
      ServiceObjectHelper.AssignReturnProperty(m, editorValueProperty);

      if (isDocLibrary)
      {
        Property checkInCommentProperty = _smoSPFields.First(f => f.InternalName.Equals("_CheckinComment")).GetProperty();
        m.ReturnProperties.Add(checkInCommentProperty);
      }

      return m;
    }

    /// <summary>
    /// Execute-type method with no return properties; the item id and version label are required,
    /// and Folder is optional for libraries.
    /// </summary>
    private Method defineRestoreVersionMethod()
    {
      bool isDocLibrary = _sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary;

      Method m = new Method("RestoreVersion");

      m.Type = MethodType.Execute;

      m.MetaData.DisplayName = Resources.label_RestoreVersion;

      if (ContentService.Settings.Dynamic)
      {
        m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
      }

      Property idProperty = _smoSPFields.First(f => f.InternalName.Equals(getIdField())).GetProperty();

      Property folderProperty = _smoSPFields.First(f => f.InternalName.Equals("Folder")).GetProperty();

      Property uiVersionStringProperty = _smoSPFields.First(f => f.InternalName.Equals("_UIVersionString")).GetProperty();

      /* Set required/not required properties */
      // Required
      ServiceObjectHelper.AssignRequiredProperty(m, idProperty);
      if (isDocLibrary)
      {
        ServiceObjectHelper.AssignNonRequiredProperty(m, folderProperty);
      }

      ServiceObjectHelper.AssignRequiredProperty(m, uiVersionStringProperty);

      return m;
    }

    /// <summary>
    /// Delete-type method with the same inputs as RestoreVersion: item id and version label
    /// required, Folder optional.
    /// </summary>
    private Method defineDeleteVersionMethod()
    {
      bool isDocLibrary = _sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary;

      Method m = new Method("DeleteVersion");

      m.Type = MethodType.Delete;

      m.MetaData.DisplayName = Resources.label_DeleteVersion;

      if (ContentService.Settings.Dynamic)
      {
        m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
      }

      Property idProperty = _smoSPFields.First(f => f.InternalName.Equals(getIdField())).GetProperty();

      Property folderProperty = _smoSPFields.First(f => f.InternalName.Equals("Folder")).GetProperty();

      Property uiVersionStringProperty = _smoSPFields.First(f => f.InternalName.Equals("_UIVersionString")).GetProperty();

      /* Set required/not required properties */
      // Required
      ServiceObjectHelper.AssignRequiredProperty(m, idProperty);
      if (isDocLibrary)
      {
        ServiceObjectHelper.AssignNonRequiredProperty(m, folderProperty);
      }

      ServiceObjectHelper.AssignRequiredProperty(m, uiVersionStringProperty);

      return m;
    }

    /// <summary>
    /// Needs only the item id (Folder optional), since every version of that item is removed.
    /// </summary>
    private Method defineDeleteAllVersionsMethod()
    {
      bool isDocLibrary = _sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary;

      Method m = new Method("DeleteAllVersions");

      m.Type = MethodType.Delete;

      m.MetaData.DisplayName = Resources.label_DeleteAllVersions;

      if (ContentService.Settings.Dynamic)
      {
        m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
      }

      Property idProperty = _smoSPFields.First(f => f.InternalName.Equals(getIdField())).GetProperty();

      Property folderProperty = _smoSPFields.First(f => f.InternalName.Equals("Folder")).GetProperty();

      /* Set required/not required properties */
      // Required
      ServiceObjectHelper.AssignRequiredProperty(m, idProperty);
      if (isDocLibrary)
      {
        ServiceObjectHelper.AssignNonRequiredProperty(m, folderProperty);
      }

      return m;
    }

    /// <summary>
    /// Same inputs as DeleteAllVersions; DefineMethods adds it only when the library tracks minor
    /// versions.
    /// </summary>
    private Method defineDeleteMinorVersionsMethod()
    {
      bool isDocLibrary = _sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary;

      Method m = new Method("DeleteMinorVersions");

      m.Type = MethodType.Delete;

      m.MetaData.DisplayName = Resources.label_DeleteMinorVersions;

      if (ContentService.Settings.Dynamic)
      {
        m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
      }

      Property idProperty = _smoSPFields.First(f => f.InternalName.Equals(getIdField())).GetProperty();

      Property folderProperty = _smoSPFields.First(f => f.InternalName.Equals("Folder")).GetProperty();

      /* Set required/not required properties */
      // Required
      ServiceObjectHelper.AssignRequiredProperty(m, idProperty);
      if (isDocLibrary)
      {
        ServiceObjectHelper.AssignNonRequiredProperty(m, folderProperty);
      }

      return m;
    }
    /// <summary>
    /// Execute-type method needing the item id and version label; it is added only with minor
    /// versions enabled.
    /// </summary>
    private Method defineUnpublishVersionMethod()
    {
      bool isDocLibrary = _sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary;

      Method m = new Method("UnpublishVersion");

      m.Type = MethodType.Execute;

      m.MetaData.DisplayName = Resources.label_UnpublishVersion;

      if (ContentService.Settings.Dynamic)
      {
        m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
      }

      Property idProperty = _smoSPFields.First(f => f.InternalName.Equals(getIdField())).GetProperty();

      Property folderProperty = _smoSPFields.First(f => f.InternalName.Equals("Folder")).GetProperty();

      Property uiVersionStringProperty = _smoSPFields.First(f => f.InternalName.Equals("_UIVersionString")).GetProperty();

      /* Set required/not required properties */
      // Required
      ServiceObjectHelper.AssignRequiredProperty(m, idProperty);
      if (isDocLibrary)
      {
        ServiceObjectHelper.AssignNonRequiredProperty(m, folderProperty);
      }
      ServiceObjectHelper.AssignRequiredProperty(m, uiVersionStringProperty);

      return m;
    }
    #endregion define ServiceObject methods

    #region executeMethods
    /// <summary>
    /// Adds one row per historical version, then one last row for the current version built from
    /// the item, so the table always ends with the current state. The written columns must all
    /// exist in the table built from the returns.
    /// </summary>
    public DataTable executeGetVersionsMethod(Property[] inputs, Property[] returns, Method method)
    {
      DataTable dt = RuntimeHelper.instantiateResultTable(returns);
      string idFieldName = string.Empty;
      string idFieldValue = string.Empty;
      FileVersionCollection versions = null;
      ListItem currentVersion = null;

      if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
      {
        var fx = new DocumentFunctions(_context, _sourceList);

        string linkFilename = ServiceObjectHelper.GetPropertyValue("LinkFilename", inputs);
        string folder = GetFolderValue(inputs);
        idFieldName = "LinkFilename";
        idFieldValue = linkFilename;

        // versioning
        versions = fx.GetVersions(linkFilename, folder);

        // base for creating current version row
        currentVersion = fx.GetDocumentItem(linkFilename, folder);
      }
      else
      {
        var fx = new ListItemFunctions(_context, _sourceList);

        // A missing or non-numeric ID input makes int.Parse throw before any call to SharePoint is
        // made.
        int itemId = int.Parse(ServiceObjectHelper.GetPropertyValue("ID", inputs));
        idFieldName = "ID";
        idFieldValue = itemId.ToString();

        // versioning
        versions = fx.GetVersions(itemId);

        // base for creating current version row
        currentVersion = fx.GetListItem(itemId);
      }

      foreach (FileVersion version in versions)
      {
        DataRow versionRow = dt.NewRow();
        versionRow[idFieldName] = idFieldValue;
        Principal versionUserValue = version.CreatedBy;

        versionRow["_UIVersionString"] = version.VersionLabel;
        // Historical rows take Editor as the creator's principal id and Editor_Value as the login
        // name, and Modified is formatted by DateTime.ToString in the current culture.
        versionRow["Modified"] = version.Created.ToString();
        versionRow["Editor"] = versionUserValue.Id.ToString();
        versionRow["Editor_Value"] = versionUserValue.LoginName;
        versionRow["_CheckinComment"] = version.CheckInComment;

        dt.Rows.Add(versionRow);
      }

      createCurrentVersionRow(dt, idFieldName, idFieldValue, currentVersion);

      return dt;
    }

    /// <summary>
    /// For libraries, fetches the version matching the _UIVersionString label for the named file
    /// and folder, and returns it as a single row with the same columns as GetVersions.
    /// </summary>
    public DataTable executeGetVersionMethod(Property[] inputs, Property[] returns, Method method)
    {
      DataTable dt = RuntimeHelper.instantiateResultTable(returns);
      string idFieldName = string.Empty;
      string idFieldValue = string.Empty;
      K2FileVersion version = null;

      string versionString = ServiceObjectHelper.GetPropertyValue("_UIVersionString", inputs);
      if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
      {
        var fx = new DocumentFunctions(_context, _sourceList);

        string linkFilename = ServiceObjectHelper.GetPropertyValue("LinkFilename", inputs);
        string folder = GetFolderValue(inputs);
        idFieldName = "LinkFilename";
        idFieldValue = linkFilename;

        // Get version
        version = fx.GetVersion(linkFilename, folder, versionString);
      }
      else
      {
        var fx = new ListItemFunctions(_context, _sourceList);

        int itemId = int.Parse(ServiceObjectHelper.GetPropertyValue("ID", inputs));
        idFieldName = "ID";
        idFieldValue = itemId.ToString();
      }

      DataRow newRow = dt.NewRow();
      newRow[idFieldName] = idFieldValue;

      Principal versionUserValue = version.CreatedBy;

      newRow["_UIVersionString"] = version.VersionLabel;
      newRow["Modified"] = version.Created.ToString();
      newRow["Editor"] = versionUserValue.Id;
      newRow["Editor_Value"] = versionUserValue.LoginName;
      newRow["_CheckinComment"] = version.CheckInComment;

      dt.Rows.Add(newRow);


      return dt;
    }

    /// <summary>
    /// Restores the labelled version of the named file; for lists that are not document libraries,
    /// the method returns without doing anything.
    /// </summary>
    public void executeRestoreVersionMethod(Property[] inputs)
    {
      if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
      {
        var fx = new DocumentFunctions(_context, _sourceList);
        string linkFilename = ServiceObjectHelper.GetPropertyValue("LinkFilename", inputs);
        string folder = GetFolderValue(inputs);
        string version = ServiceObjectHelper.GetPropertyValue("_UIVersionString", inputs);
        fx.RestoreVersion(linkFilename, folder, version);
      }
    }

    /// <summary>
    /// Deletes the single labelled version of the named file; like the other version executors, it
    /// acts only on document libraries.
    /// </summary>
    public void executeDeleteVersionMethod(Property[] inputs)
    {
      if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
      {
        var fx = new DocumentFunctions(_context, _sourceList);
        string linkFilename = ServiceObjectHelper.GetPropertyValue("LinkFilename", inputs);
        string folder = GetFolderValue(inputs);
        string version = ServiceObjectHelper.GetPropertyValue("_UIVersionString", inputs);
        fx.DeleteVersion(linkFilename, folder, version);
      }
    }

    /// <summary>
    /// Removes every version of the named file in the optional folder through DocumentFunctions.
    /// </summary>
    public void executeDeleteAllVersionsMethod(Property[] inputs)
    {
      if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
      {
        var fx = new DocumentFunctions(_context, _sourceList);
        string linkFilename = ServiceObjectHelper.GetPropertyValue("LinkFilename", inputs);
        string folder = GetFolderValue(inputs);
        fx.DeleteAllVersions(linkFilename, folder);
      }
    }

    /// <summary>
    /// Removes the minor versions of the named file through DocumentFunctions.
    /// </summary>
    public void executeDeleteMinorVersionMethod(Property[] inputs)
    {
      if (_sourceList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
      {
        var fx = new DocumentFunctions(_context, _sourceList);
        string linkFilename = ServiceObjectHelper.GetPropertyValue("LinkFilename", inputs);
        string folder = GetFolderValue(inputs);
        fx.DeleteMinorVersions(linkFilename, folder);
      }
    }
    /// <summary>
    /// Builds the current-version row from the item's fields. FieldValues must hold Editor,
    /// _CheckinComment, _UIVersionString, Modified and Modified_x0020_By, or the indexer throws.
    /// Editor must hold a FieldUserValue, or the as-cast gives null and LookupId throws.
    /// </summary>
    private void createCurrentVersionRow(DataTable dt, string idFieldName, string idFieldValue, ListItem currentVersion)
    {

      DataRow newRow = dt.NewRow();
      FieldUserValue userValue = (currentVersion.FieldValues["Editor"]) as FieldUserValue;

      FieldLookupValue checkInCommentValue = (currentVersion.FieldValues["_CheckinComment"]) as FieldLookupValue;
      newRow[idFieldName] = idFieldValue;
      newRow["_UIVersionString"] = currentVersion.FieldValues["_UIVersionString"];
      newRow["Modified"] = currentVersion.FieldValues["Modified"];
      newRow["Editor"] = userValue.LookupId.ToString();

      // Editor_Value takes Modified_x0020_By when that field has a value and falls back to the
      // editor's display value otherwise.
      if (currentVersion.FieldValues["Modified_x0020_By"] == null)
      {
        newRow["Editor_Value"] = userValue.LookupValue;
      }
      else
      {
        newRow["Editor_Value"] = currentVersion.FieldValues["Modified_x0020_By"].ToString();
      }

      newRow["_CheckinComment"] = checkInCommentValue.LookupValue;

      dt.Rows.Add(newRow);
    }
    #endregion executeMethods
    #endregion versioning
  }
}
