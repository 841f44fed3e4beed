/*
 * Provides the shared base for list-item service objects over a SharePoint list or library. It
 * holds the connection context, the SharePoint list and content type with their wrapper models,
 * and adds folder and versioning methods to a service object definition. Constructors fill this
 * state in different combinations; the service-object constructor loads the list and content type
 * from that object's ListId and ContentTypeId properties. At run time, the folder get, permission,
 * create, rename and delete methods run the execution plan held by OperationContext, and all but
 * delete turn the result into a DataTable named ResultSet. Copy and move resolve the list, content
 * type and web URL themselves. Links are built by removing the web's relative path from the site
 * URL and appending the folder's server-relative URL.
 */
#region USINGS

#region System usings

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Globalization;

#endregion
#region SharePoint usings

using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Exceptions;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

#endregion
#region SmartObjectFramework New

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Managers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Data;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Schema;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Data.Content.SmoSPFields;
using Newtonsoft.Json;

#endregion

#endregion

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Base
{
    public abstract partial class ListItemExecutableObjectBase
    {
        #region TOKENS

        /// <summary>
        /// Brace-wrapped placeholders that the link templates at the end of this region are built
        /// from.
        /// </summary>
        internal const string FULLWEBURL = "{FULLWEBURL}";
        internal const string LISTNAME = "{LISTNAME}";
        internal const string LISTURL = "{LISTURL}";
        internal const string LISTID = "{LISTID}";
        internal const string FORMSURL = "{FORMSURL}";
        internal const string CONTENTTYPENAME = "{CONTENTTYPENAME}";
        internal const string CONTENTTYPEURL = "{CONTENTTYPEURL}";
        internal const string CONTENTTYPEID= "{CONTENTTYPEID}";
        internal const string LISTITEMID = "{LISTITEMID}";
        internal const string DOCUMENTURL = "{DOCUMENTURL}";
        internal const string DOCUMENTNAME = "{DOCUMENTNAME}";
        internal const string DOCUMENTSETNAME = "{DOCUMENTSETNAME}";
        internal const string FOLDERURL = "{FOLDERURL}";

        internal const string LinkToItem = FULLWEBURL + "/" + LISTURL + "/DispForm.aspx?ID=" + LISTITEMID;
        internal const string LinktoDocument = FULLWEBURL + "/" + DOCUMENTURL;
        /// <summary>
        /// Document set home page link; the path uses the LISTNAME token rather than LISTURL, and
        /// the query string carries LISTITEMID, LISTID and FOLDERURL as RootFolder.
        /// </summary>
        internal const string LinktoDocumentSet = FULLWEBURL + "/" + LISTNAME + "/Forms/" + CONTENTTYPENAME + "/docsethomepage.aspx?ID=" + LISTITEMID + "&List=" + LISTID + "&RootFolder=" + FOLDERURL;
        #endregion

        #region PRIVATE FIELDS

        private Context _context;
        private ServiceObject _serviceObject;
        /// <summary>
        /// The SharePoint list that the define and execute methods act on; DefineMethods reads its
        /// BaseType, versioning and folder flags, so it must be set before that call.
        /// </summary>
        private List _sourceList;
        /// <summary>
        /// Wrapper model for the list, set only by the execute-activity constructors and exposed
        /// through the K2List property.
        /// </summary>
        private K2List _k2SourceList;
        private ContentType _contentType;
        private IK2ContentType _k2ContentType;
        /// <summary>
        /// Field definitions that the folder method definitions search by internal name; it must
        /// contain a field named Folder before DefineRecycleFolderMethod runs, because
        /// Enumerable.First throws InvalidOperationException when nothing matches.
        /// </summary>
        private SmoSPFields _smoSPFields;
        /// <summary>
        /// Method groups that DefineMethods leaves out; only Versioning and Folder are checked
        /// there.
        /// </summary>
        internal MethodTypes[] _methodTypesToExclude;
        /// <summary>
        /// Set only by the internal constructor that takes a list model; it is a separate field
        /// from the one the K2List property returns.
        /// </summary>
        private K2List _k2List;


        #endregion

        #region PUBLIC PROPERTIES

        public Context Context
        {
            get { return _context; }
            set { _context = value; }
        }

        public ServiceObject ServiceObject
        {
            get { return _serviceObject; }
        }

        public List List
        {
            get { return _sourceList; }
            set { _sourceList = value; }
        }

        public K2List K2List
        {
            get { return _k2SourceList; }
        }

        public SmoSPFields SmoSPFields
        {
            get { return _smoSPFields;}
            internal set { _smoSPFields = value; }
        }
        public ContentType ContentType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }

        public IK2ContentType K2ContentType
        {
            get { return _k2ContentType; }
        }

        /// <summary>
        /// Compatibility with CALRELIO 5.x 
        /// </summary>
        public IOperationContext OperationContext { get; set; }

        #endregion

        #region CONSTRUCTORS

        internal ListItemExecutableObjectBase()
        {
            //Empty ctor for Create Smartobject wizard
        }

        internal ListItemExecutableObjectBase(K2List k2List)
        {
            _k2List = k2List;
        }


        /// <summary>
        /// Reads ListId and ContentTypeId from the service object's metadata. ListId must be a GUID
        /// string, or Guid.Parse throws FormatException. A missing or empty ContentTypeId leaves
        /// ContentType null instead of failing.
        /// </summary>
        protected ListItemExecutableObjectBase(Context context, ServiceObject serviceObject)
        {
            if (null == serviceObject)
                throw new ArgumentNullException("serviceObject");

            object contentTypeIdObject = serviceObject.MetaData.ServiceProperties["ContentTypeId"];
            string contentTypeId = null == contentTypeIdObject ? string.Empty : contentTypeIdObject.ToString();

            _context = context;
            _serviceObject = serviceObject;

            //Load List and Content Type
            _sourceList = new ListFunctions(context).GetListById(Guid.Parse(serviceObject.MetaData.ServiceProperties["ListId"].ToString()));
            if (!String.IsNullOrEmpty(contentTypeId))
            {
                //Get the SharePoint ContentType
                ContentTypeFunctions contentTypeFunctions = new ContentTypeFunctions(_context);
                _contentType = contentTypeFunctions.GetContentTypeById(_sourceList, contentTypeId);
            }
        }

        /// <summary>
        /// CTor with Context and List
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sourceList"></param>
        protected ListItemExecutableObjectBase(Context context, List sourceList)
        {
            _context = context;
            _sourceList = sourceList;
        }

        /// <summary>
        /// CTor with Context, List and Content Type
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sourceList"></param>
        /// <param name="contentType"></param>
        protected ListItemExecutableObjectBase(Context context, List sourceList, ContentType contentType)
        {
            _context = context;
            _sourceList = sourceList;
            _contentType = contentType;
        }

        /// <summary>
        /// Ctor for execute activities
        /// </summary>
        /// <param name="context"></param>
        /// <param name="spList"></param>
        /// <param name="k2List"></param>
        protected ListItemExecutableObjectBase(Context context, List spList, K2List k2List)
        {
            _context = context;
            _sourceList = spList;
            _k2SourceList = k2List;
        }

        /// <summary>
        /// Ctor for execute activities
        /// </summary>
        /// <param name="context"></param>
        /// <param name="spList"></param>
        /// <param name="k2List"></param>
        /// <param name="spContentType"></param>
        /// <param name="k2ContentType"></param>
        protected ListItemExecutableObjectBase(Context context, List spList, K2List k2List, ContentType spContentType, IK2ContentType k2ContentType)
        {
            _context = context;
            _sourceList = spList;
            _k2SourceList = k2List;
            _contentType = spContentType;
            _k2ContentType = k2ContentType;
        }
        #endregion

        /// <summary>
        /// Compatibility with CALRELIO 5.x 
        /// </summary>
        /// <param name="operationContext"></param>
        protected ListItemExecutableObjectBase(IOperationContext operationContext)
        {
            // Only the context is taken from the operation context; List and ContentType stay
            // unset until they are assigned through the properties or by the copy and move
            // methods.
            _context = operationContext.Context;
            OperationContext = operationContext;
        }

        #region SERVICEOBJECT METHODS

        /// <summary>
        /// Adds optional methods according to the list's settings. Versioning methods are added
        /// only for document libraries with versioning on and Versioning not excluded, and the
        /// minor-version pair only when minor versions are also enabled. The twelve folder and
        /// folder-permission methods are added only when folder creation is enabled and Folder is
        /// not excluded. For example, a library with major versions only gets five versioning
        /// methods.
        /// </summary>
        public virtual void DefineMethods(ServiceObject svcObj)
        {
            if (null == svcObj)
                throw new ArgumentNullException("svcObj");
            if (_sourceList.BaseType == BaseType.DocumentLibrary)
            {
                if (_sourceList.EnableVersioning && !_methodTypesToExclude.Contains(MethodTypes.Versioning))
                {
                    svcObj.Methods.Create(defineGetVersionsMethod());
                    svcObj.Methods.Create(defineGetVersionMethod());
                    svcObj.Methods.Create(defineRestoreVersionMethod());
                    svcObj.Methods.Create(defineDeleteVersionMethod());

                    if (_sourceList.EnableMinorVersions)
                    {
                        svcObj.Methods.Create(defineDeleteMinorVersionsMethod());
                        svcObj.Methods.Create(defineUnpublishVersionMethod());
                    }

                    // Placed after the minor-version block, so it is registered whether or not
                    // minor versions are on.
                    svcObj.Methods.Create(defineDeleteAllVersionsMethod());
                }
            }
            if (_sourceList.EnableFolderCreation)
            {
                if (!_methodTypesToExclude.Contains(MethodTypes.Folder))
                {
                    svcObj.Methods.Create(DefineGetFoldersMethod());
                    svcObj.Methods.Create(DefineCreateFolderMethod());
                    svcObj.Methods.Create(DefineRenameFolderMethod());
                    svcObj.Methods.Create(DefineDeleteFolderMethod());
                    svcObj.Methods.Create(DefineRecycleFolderMethod());
                    svcObj.Methods.Create(DefineRestoreFolderMethod());
                    svcObj.Methods.Create(DefineCopyFolderMethod());
                    svcObj.Methods.Create(DefineMoveFolderMethod());

                    svcObj.Methods.Create(DefineAddGroupOrUserPermissionToFolder());
                    svcObj.Methods.Create(DefineRemoveGroupOrUserPermissionFromFolder());
                    svcObj.Methods.Create(DefineStopInheritingPermissionOnFolder());
                    svcObj.Methods.Create(DefineGetPermissionsOnFolder());
                }
            }
        }

        private string GetIdField()
        {
            // Document libraries identify items by the LinkFilename field, and other lists by the
            // numeric ID field.
            return _sourceList.BaseType == BaseType.DocumentLibrary ? "LinkFilename" : "ID";
        }

        #region Execute Methods

        #region Folders
        public DataTable GetFolders()
        {
            // Runs the prepared plan and treats its result as a sequence of Folder objects.
            // FolderPath is read from the plan data through dynamic binding, so the plan data must
            // expose that member or a runtime binder exception is thrown.
            TransientPlanExecutor transientPlan = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);
            SPClientCommandResult spResult = transientPlan.ExecutePlan();
            IEnumerable<Folder> foundFolders = spResult.Value as IEnumerable<Folder>;
            dynamic data = this.OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            string folderPath = data.FolderPath;

            return BuildFolderLinkToItemTable(foundFolders, folderPath, OperationContext.Context.SiteUrl, OperationContext.Context.ClientContext.Web.ServerRelativeUrl);
        }

        /// <summary>
        /// Builds one row per role assignment, pairing the member's title with the names of its
        /// permission levels.
        /// </summary>
        public DataTable GetPermissionsOnFolder()
        {
            TransientPlanExecutor transientPlan = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);
            SPClientCommandResult spResult = transientPlan.ExecutePlan();
            DataTable resultSet = new DataTable("ResultSet");
            DataColumn column = new DataColumn("K2_Int_UserAndOrGroupDisplay");
            resultSet.Columns.Add(column);
            column = new DataColumn("K2_Int_PermissionLevelDisplay");
            resultSet.Columns.Add(column);

            foreach (var item in spResult.Value as RoleAssignmentCollection)
            {
                Principal member = item.Member;
                RoleDefinitionBindingCollection roleDefinitionBindings = item.RoleDefinitionBindings;
                DataRow row = resultSet.NewRow();
                StringBuilder roleDef = new StringBuilder();
                // Appends every binding except the last, each followed by a comma, then the last
                // one without a comma, so bindings Read and Contribute yield "Read,Contribute".
                for (int i = 0; i < roleDefinitionBindings.Count - 1; i++)
                {
                    var roleDefinition = roleDefinitionBindings[i];
                    roleDef.Append(roleDefinition.Name);
                    roleDef.Append(',');
                }
                roleDef.Append(roleDefinitionBindings[roleDefinitionBindings.Count - 1].Name);
                row["K2_Int_UserAndOrGroupDisplay"] = member.Title;
                row["K2_Int_PermissionLevelDisplay"] = roleDef.ToString();
                resultSet.Rows.Add(row);
            }
            return resultSet;
        }

        /// <summary>
        /// Creates a Folder/LinkToItem table. Each link is the site URL with the web's formatted
        /// relative path removed, joined to the folder's server-relative URL with a single slash,
        /// then unescaped.
        /// </summary>
        private static DataTable BuildFolderLinkToItemTable(IEnumerable<Folder> folders, string folderPath, string siteUrl, string webServerRelativeUrl)
        {
            DataTable resultSet = new DataTable("ResultSet");
            DataColumn column = new DataColumn("Folder");
            resultSet.Columns.Add(column);
            column = new DataColumn("LinkToItem");
            resultSet.Columns.Add(column);

            foreach (Folder folder in folders)
            {
                DataRow row = resultSet.NewRow();
                row["Folder"] = folder.Name;

                string formattedRelativeUrl = UrlFunctions.GetFormattedRelativeUrl(webServerRelativeUrl, true, false);
                if (siteUrl.EndsWith(formattedRelativeUrl, StringComparison.OrdinalIgnoreCase)
                    && !String.IsNullOrEmpty(formattedRelativeUrl))
                {
                    // siteUrl is reassigned here, so later folders start from the already
                    // shortened value.
                    siteUrl = siteUrl.Replace(formattedRelativeUrl, "");
                }

                // TrimEnd and TrimStart leave exactly one slash at the join, whatever either side
                // ends or starts with.
                row["LinkToItem"] = UrlFunctions.UnescapeUrl(siteUrl.TrimEnd('/') + "/" + folder.ServerRelativeUrl.TrimStart('/'));
                resultSet.Rows.Add(row);
            }

            return resultSet;
        }

        internal DataTable ExecuteCreateFolder()
        {
            TransientPlanExecutor transientPlan = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);
            SPClientCommandResult spResult = transientPlan.ExecutePlan();
            // The plan's result is the newly created Folder, and the method returns a single-row
            // table holding its full link.
            var folder = spResult.Value as Folder;

            using (var resultSet = new DataTable("ResultSet"))
                {
                    // The invariant locale keeps the table's culture-sensitive behaviour, such as
                    // sorting and string comparison, independent of the server culture.
                    resultSet.Locale = CultureInfo.InvariantCulture;
                    DataColumn column = new DataColumn("LinkToItem");
                    resultSet.Columns.Add(column);
                    DataRow row = resultSet.NewRow();
                    string siteUrl = UrlFunctions.GetFormattedUrl(OperationContext.Context.SiteUrl, false);
                    string formattedRelativeUrl = UrlFunctions.GetFormattedRelativeUrl(OperationContext.Context.ClientContext.Web.ServerRelativeUrl, true, false);
                    if (siteUrl.EndsWith(formattedRelativeUrl, StringComparison.OrdinalIgnoreCase)
                        && !String.IsNullOrEmpty(formattedRelativeUrl))
                    {
                        siteUrl = siteUrl.Replace(formattedRelativeUrl, "");
                    }
                    // Here the folder's server-relative URL is appended directly to the
                    // reformatted site URL without trimming, so the separator depends on
                    // GetFormattedUrl's output and on the folder path's leading slash.
                    row["LinkToItem"] = UrlFunctions.UnescapeUrl(UrlFunctions.GetFormattedUrl(siteUrl, false) + folder.ServerRelativeUrl);
                    resultSet.Rows.Add(row);
                    return resultSet;
                }
        }

        internal DataTable RenameFolder()
        {
            TransientPlanExecutor transientPlan = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);
            SPClientCommandResult spResult = transientPlan.ExecutePlan();
            // The plan's result is the renamed Folder; its link is built the same way as in
            // BuildFolderLinkToItemTable, for one folder.
            var folder = spResult.Value as Folder;

            var resultSet = new DataTable("ResultSet") { Locale = CultureInfo.InvariantCulture };
            var column = new DataColumn("LinkToItem");
            resultSet.Columns.Add(column);
            var row = resultSet.NewRow();
            string siteUrl = UrlFunctions.GetFormattedUrl(OperationContext.Context.SiteUrl, false);
            string formattedRelativeUrl = UrlFunctions.GetFormattedRelativeUrl(OperationContext.Context.ClientContext.Web.ServerRelativeUrl, true, false);
            if (siteUrl.EndsWith(formattedRelativeUrl, StringComparison.OrdinalIgnoreCase)
                && !String.IsNullOrEmpty(formattedRelativeUrl))
            {
                siteUrl = siteUrl.Replace(formattedRelativeUrl, "");
            }
            row["LinkToItem"] = UrlFunctions.UnescapeUrl(siteUrl.TrimEnd('/') + "/" + folder.ServerRelativeUrl.TrimStart('/'));
            resultSet.Rows.Add(row);

            return resultSet;
        }

        internal void ExecuteDeleteFolder(IList<Property> inputs)
        {
            // The deletion is carried out entirely by the execution plan, and the command result
            // is not inspected.
            TransientPlanExecutor transientPlan = new TransientPlanExecutor(this.OperationContext.ExecutionPlan);
            SPClientCommandResult spResult = transientPlan.ExecutePlan();
            return;
        }

        public DataTable ExecuteCopyFolder(IList<Property> inputs)
            {
                // Unlike the plan-based methods, copy reads its own inputs and calls
                // ListItemFunctions directly, after resolving the list and content type it acts
                // on.
                string folder = GetFolderValue(inputs);
                string destinationSiteUrl = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationSiteUrl", inputs);
                string destinationListTitle = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationListTitle", inputs);
                string destinationFolderPath = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationFolderPath", inputs);
                // Defaults to false when the input is absent.
                bool overwriteOrUpdateVersion = ServiceObjectHelper.GetPropertyValue("K2_Int_OverwriteOrUpdateVersion", inputs, false);
                // The value passed on is the negation of the K2_Int_IgnoreConflicts input, so an
                // absent input, which defaults to true, passes false.
                bool ignoreConflicts = !(ServiceObjectHelper.GetPropertyValue("K2_Int_IgnoreConflicts", inputs, true));

                Guid listIdGuid = Guid.Empty;
                // A non-empty list id from the dynamic parameters replaces List before the content
                // type lookup, so the content type is resolved against that list.
                listIdGuid = RuntimeHelper.GetDynamicParameterListId(this.OperationContext, true);
                if (listIdGuid != Guid.Empty)
                {
                    this.List = new ListFunctions(this.Context).GetListById(listIdGuid);
                }

                //ContentTypeId
                string contentTypeId = this.OperationContext.ServiceAssemblyBase.GetServiceProperties().GetServicePropertyValue(SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties.PropertyDefinitions.ContentTypeId.Name, (string)null);

                // With no ContentTypeId service property, ContentType keeps the value it already
                // had.
                if (!string.IsNullOrEmpty(contentTypeId))
                {
                    //Get the SharePoint ContentType
                    ContentTypeFunctions contentTypeFunctions = new ContentTypeFunctions(this.Context);
                    this.ContentType = contentTypeFunctions.GetContentTypeById(this.List, contentTypeId);
                }

                Folder spFolder;
                // Queues loading of the web's Url and ServerRelativeUrl. These are read only after
                // CopyFolder returns, so the query must have been executed by then for the link to
                // be built.
                this.Context.ClientContext.Load(this.Context.ClientContext.Web, w => w.Url, w => w.ServerRelativeUrl);
                //Execute CopyFolder
                spFolder = new ListItemFunctions(this.Context, this.List, this.ContentType).CopyFolder(folder, destinationSiteUrl, destinationListTitle, destinationFolderPath, overwriteOrUpdateVersion, ignoreConflicts);
              
                using (var resultSet = new DataTable("ResultSet"))
                {
                    resultSet.Locale = CultureInfo.InvariantCulture;
                    DataColumn column = new DataColumn("LinkToItem");
                    resultSet.Columns.Add(column);
                    DataRow row = resultSet.NewRow();
                    // The link starts from the current web's URL rather than Context.SiteUrl, and
                    // is then stripped and joined as in BuildFolderLinkToItemTable.
                    string siteUrl = UrlFunctions.GetFormattedUrl(Context.ClientContext.Web.Url, false);
                    string formattedRelativeUrl = UrlFunctions.GetFormattedRelativeUrl(Context.ClientContext.Web.ServerRelativeUrl, true, false);
                    if (siteUrl.EndsWith(formattedRelativeUrl, StringComparison.OrdinalIgnoreCase)
                        && !String.IsNullOrEmpty(formattedRelativeUrl))
                    {
                        siteUrl = siteUrl.Replace(formattedRelativeUrl, "");
                    }
                    row["LinkToItem"] = UrlFunctions.UnescapeUrl(siteUrl.TrimEnd('/') + "/" + spFolder.ServerRelativeUrl.TrimStart('/'));
                    resultSet.Rows.Add(row);
                    return resultSet;
                }
            }

        public DataTable ExecuteMoveFolder(IList<Property> inputs)
        {
              // Follows ExecuteCopyFolder step by step, with MoveFolder as the operation: input
              // defaults, the inverted conflict flag, list and content type resolution, and link
              // building all match.
              string folder = GetFolderValue(inputs);
              string destinationSiteUrl = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationSiteUrl", inputs);
              string destinationListTitle = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationListTitle", inputs);
              string destinationFolderPath = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationFolderPath", inputs);
              bool overwriteOrUpdateVersion = ServiceObjectHelper.GetPropertyValue("K2_Int_OverwriteOrUpdateVersion", inputs, false);
              bool ignoreConflicts = !(ServiceObjectHelper.GetPropertyValue("K2_Int_IgnoreConflicts", inputs, true));
                 
              Guid listIdGuid = Guid.Empty;
              listIdGuid = RuntimeHelper.GetDynamicParameterListId(this.OperationContext, true);
              if (listIdGuid != Guid.Empty)
              {
                  this.List = new ListFunctions(this.Context).GetListById(listIdGuid);
              }

              //ContentTypeId
              string contentTypeId = this.OperationContext.ServiceAssemblyBase.GetServiceProperties().GetServicePropertyValue(SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties.PropertyDefinitions.ContentTypeId.Name, (string)null);

              if (!string.IsNullOrEmpty(contentTypeId))
              {
                  //Get the SharePoint ContentType
                  ContentTypeFunctions contentTypeFunctions = new ContentTypeFunctions(this.Context);
                  this.ContentType = contentTypeFunctions.GetContentTypeById(this.List, contentTypeId);
              }

              Folder spFolder;
              // As in copy, the web's URL properties are queued before the move and read after it
              // returns.
              this.Context.ClientContext.Load(this.Context.ClientContext.Web, w => w.Url, w => w.ServerRelativeUrl);
              spFolder = new ListItemFunctions(this.Context, this.List, this.ContentType).MoveFolder(folder, destinationSiteUrl, destinationListTitle, destinationFolderPath, overwriteOrUpdateVersion, ignoreConflicts);
               
              using (var resultSet = new DataTable("ResultSet"))
              {
                  resultSet.Locale = CultureInfo.InvariantCulture;
                  DataColumn column = new DataColumn("LinkToItem");
                  resultSet.Columns.Add(column);
                  DataRow row = resultSet.NewRow();
                  string siteUrl = UrlFunctions.GetFormattedUrl(Context.ClientContext.Web.Url, false);
                  string formattedRelativeUrl = UrlFunctions.GetFormattedRelativeUrl(Context.ClientContext.Web.ServerRelativeUrl, true, false);
                  if (siteUrl.EndsWith(formattedRelativeUrl, StringComparison.OrdinalIgnoreCase)
                      && !String.IsNullOrEmpty(formattedRelativeUrl))
                  {
                      siteUrl = siteUrl.Replace(formattedRelativeUrl, "");
                  }
                  row["LinkToItem"] = UrlFunctions.UnescapeUrl(siteUrl.TrimEnd('/') + "/" + spFolder.ServerRelativeUrl.TrimStart('/'));
                  resultSet.Rows.Add(row);
                  return resultSet;
              }
         }
        #endregion


        #endregion

        #endregion
        #region SERVICEOBJECT METHODS DEFINITIONS

        #region Recycle Bin

        private Method DefineRecycleFolderMethod()
        {
            // Typed as a Create method; in a dynamic configuration it also takes a site URL method
            // parameter.
            var method = new Method("RecycleFolder");
            method.Type = MethodType.Create;
            method.MetaData.DisplayName = Properties.Resources.label_RecycleFolder;

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            // The Folder field's property serves as both a required property and an input
            // property.
            var folderProp = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();
            method.Validation.RequiredProperties.Add(folderProp);
            method.InputProperties.Add(folderProp);

            // The return is a recycle bin GUID property built by the same helper that
            // RestoreFolder uses for its input.
            method.ReturnProperties.Add(ServiceObjectHelper.RecycleBinGuidProp(Properties.Resources.label_RecycleBinGuid));

            return method;
        }

        private Method DefineRestoreFolderMethod()
        {
            // Also typed as Create; the recycle bin GUID is registered both as an input and as a
            // required property, each from its own helper call.
            var method = new Method("RestoreFolder");
            method.Type = MethodType.Create;
            method.MetaData.DisplayName = Properties.Resources.label_RestoreRecycleBinFolder;

            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }
            
            method.InputProperties.Add(ServiceObjectHelper.RecycleBinGuidProp(Properties.Resources.label_RecycleBinGuid));
            method.Validation.RequiredProperties.Add(ServiceObjectHelper.RecycleBinGuidProp(Properties.Resources.label_RecycleBinGuid));

            return method;
        }
        #endregion
        #endregion
    }
}
