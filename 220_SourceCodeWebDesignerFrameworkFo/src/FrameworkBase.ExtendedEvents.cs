/*
 * Runs the designer's server-side chores: it saves, deletes and toggles extended events through
 * stored procedures, builds category trees of SmartObjects, maps SmartObject field types to .NET
 * type names, resolves users, and checks or changes workflow rights. The database methods open a
 * fresh SqlConnection per call and report failure by returning error XML instead of throwing. The
 * host-server helpers share one open connection per connection string through a cache, and the
 * user, rights and permission methods all obtain their connection from it.
 * EnsureProcessStartRights and RevokeProcessStartRights form a pair: the rightsChanged and
 * processSetId values from the first tell a caller whether, and where, to call the second.
 */
#region Imports
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Data;
using System.Data.SqlClient;

using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Management;
using SourceCode.Hosting.Client.BaseAPI;

using SourceCode.Categories.Client;

using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;

using SourceCode.WebDesigner.Utils;

using SourceCode.EventBus.ClientAPI;
#endregion

namespace SourceCode.WebDesigner.FrameworkForms
{
    /// <summary>
    /// FrameworkBase
    /// </summary>
    public partial class FrameworkBase : IFramework
    {
        /// <summary>
        /// GetDisplayType
        /// </summary>
        /// <param name="MethodType"></param>
        /// <returns></returns>
        private string GetDisplayType(string MethodType)
        {
            // Capitalises the first character and lowercases the rest, so "sELECT" becomes
            // "Select". A null or empty input throws, because Substring(0, 1) needs at least one
            // character.
            return MethodType.Substring(0, 1).ToUpper() + MethodType.Substring(1, MethodType.Length - 1).ToLower().ToLower();
        }

        /// <summary>
        /// SaveExtendedEvent
        /// </summary>
        /// <param name="ConnectionString"></param>
        /// <param name="Id"></param>
        /// <param name="Name"></param>
        /// <param name="Description"></param>
        /// <param name="Xml"></param>
        /// <param name="Image"></param>
        /// <param name="DropImage"></param>
        /// <param name="WizardImage"></param>
        /// <param name="TooltipImage"></param>
        /// <param name="ExtendType"></param>
        /// <returns></returns>
        public virtual string SaveExtendedEvent(string ConnectionString, int Id, string Name, string Description, string Xml, string Image, string DropImage, string WizardImage, string TooltipImage, int ExtendType)
        {
            // Holds the <Event> XML on success or the error XML built from a caught exception, so
            // callers always get a string back.
            string resultXml = string.Empty;
            // Declared outside the try so that the finally block can reach it; the reader is not
            // in a using block of its own.
            SqlDataReader drImageDetail = null;
            try
            {
                using (SqlConnection con = new SqlConnection(ConnectionString))
                {
                    con.Open();
                    // The stored procedure both saves the event and returns the saved row, which
                    // is read back below to report the event's Id.
                    using (SqlCommand sqlCommand = new SqlCommand("[Designer].[ProcessSaveExtendedEvent]", con))
                    {
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.Parameters.AddWithValue("@Id", Id);
                        sqlCommand.Parameters.AddWithValue("@Name", Name);
                        sqlCommand.Parameters.AddWithValue("@Description", Description);
                        sqlCommand.Parameters.AddWithValue("@Xml", Xml);
                        sqlCommand.Parameters.AddWithValue("@Image", Image);
                        sqlCommand.Parameters.AddWithValue("@DropImage", DropImage);
                        sqlCommand.Parameters.AddWithValue("@WizardImage", WizardImage);
                        sqlCommand.Parameters.AddWithValue("@TooltipImage", TooltipImage);
                        sqlCommand.Parameters.AddWithValue("@ExtendType", ExtendType);

                        drImageDetail = sqlCommand.ExecuteReader();
                        XElement element = new XElement("Event");
                        // Only the first row is used. If the procedure returns no row, the result
                        // is an empty <Event /> element with no children.
                        if (drImageDetail.Read())
                        {
                            XElement eventIdElement = new XElement("Id");
                            eventIdElement.Value = drImageDetail["Id"].ToString();
                            element.Add(eventIdElement);
                            XElement eventNameElement = new XElement("Name");
                            eventNameElement.Value = drImageDetail["Name"].ToString();
                            element.Add(eventNameElement);
                            XElement eventDescriptionElement = new XElement("Description");
                            eventDescriptionElement.Value = drImageDetail["Description"].ToString();
                            element.Add(eventDescriptionElement);
                        }
                        // Element values set through XElement are escaped when serialised, so
                        // names or descriptions containing markup characters stay valid XML.
                        resultXml = element.ToString();
                        // The reader is closed here, while its connection is still open, before
                        // the using block disposes the connection.
                        if (drImageDetail != null && !drImageDetail.IsClosed)
                        {
                            drImageDetail.Close();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a failed Open or a procedure error, becomes error XML
                // rather than an exception.
                resultXml = GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                drImageDetail = null;
            }
            return resultXml;
        }

        /// <summary>
        /// DeleteExtendedEvent
        /// </summary>
        /// <param name="ConnectionString"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public virtual string DeleteExtendedEvent(string ConnectionString, int Id)
        {
            // An empty string means success; callers can tell failure apart by a non-empty error
            // XML result.
            string resultXml = string.Empty;
            try
            {
                using (SqlConnection con = new SqlConnection(ConnectionString))
                {
                    using (SqlCommand sqlCommand = new SqlCommand("[Designer].[ProcessDeleteExtendedEvent]", con))
                    {
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.Parameters.AddWithValue("@Id", Id);
                        // The connection is opened only after the command is configured; both are
                        // disposed by the using blocks even when execution throws.
                        con.Open();
                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                resultXml = GeneralUtils.BuildErrorFromException(ex);
            }
            return resultXml;
        }
        /// <summary>
        /// ExcludeIncludeExtendedEvent
        /// </summary>
        /// <param name="ConnectionString"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public virtual string ExcludeIncludeExtendedEvent(string ConnectionString, int Id)
        {
            // Follows the same contract as DeleteExtendedEvent: an empty string on success, error
            // XML on failure. Whether the event ends up excluded or included is decided by the
            // stored procedure from the Id alone.
            string resultXml = string.Empty;
            try
            {
                using (SqlConnection con = new SqlConnection(ConnectionString))
                {
                    using (SqlCommand sqlCommand = new SqlCommand("[Designer].[ProcessExcludeIncludeExtendedEvent]", con))
                    {
                        sqlCommand.CommandType = CommandType.StoredProcedure;
                        sqlCommand.Parameters.AddWithValue("@Id", Id);
                        con.Open();
                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                resultXml = GeneralUtils.BuildErrorFromException(ex);
            }
            return resultXml;
        }

        /// <summary>
        /// GetAllChildCategories
        /// </summary>
        /// <param name="ParentNode"></param>
        /// <param name="catManager"></param>
        /// <param name="CatId"></param>
        /// <param name="smartObjectManagementServer"></param>
        /// <param name="listOfSmartObject"></param>
        private void GetAllChildCategories(XElement ParentNode, SourceCode.Categories.Client.CategoryManager catManager, int CatId, SmartObjectManagementServer smartObjectManagementServer, SmartObjectExplorer listOfSmartObject)
        {
            Guid tempGuid;
            // Walks the category tree depth-first from CatId, adding one <Category Name="...">
            // element under ParentNode for each child category. The CatId category itself gets no
            // element; only its descendants do.
            foreach (SourceCode.Categories.Client.Category category in catManager.Categories.GetCategoryById(CatId).GetChildCategories())
            {
                XElement categoryElement = new XElement("Category");
                XAttribute categoryNameAttribute = new XAttribute("Name", category.Name);
                categoryElement.Add(categoryNameAttribute);
                // The element is attached before its contents are known; it is detached again
                // below if it ends up with no child elements.
                ParentNode.Add(categoryElement);

                List<Guid> smartObjectGuids = new List<Guid>();
                foreach (SourceCode.Categories.Client.CategoryData data in category.DataList)
                {
                    if (data.DataType == SourceCode.Categories.Client.CategoryServer.dataType.SmartObject)
                    {
                        // Category data entries whose text does not match a GUID format are
                        // skipped silently.
                        if (GuidTryParse(data.Data, out tempGuid))
                        {
                            smartObjectGuids.Add(tempGuid);
                        }
                    }
                }

                // Matches the category's GUIDs against the explorer's SmartObject list, so a GUID
                // with no matching SmartObject adds nothing.
                if (smartObjectGuids.Count > 0)
                {
                    foreach (SmartObjectInfo so in listOfSmartObject.SmartObjects)
                    {
                        // SmartObjects with no methods are left out.
                        if (smartObjectGuids.Contains(so.Guid) && so.Methods.Count > 0)
                        {
                            // Prevents a duplicate <SmartObject> when the same GUID appears twice
                            // in one category. The name test runs first, so Attribute("Guid") is
                            // only read on SmartObject elements, which always carry it.
                            if (categoryElement.Descendants().Where(x => x.Name == "SmartObject" && x.Attribute("Guid").Value == so.Guid.ToString()).SingleOrDefault() == null)
                            {
                                XElement smartObjectElement = new XElement("SmartObject");
                                XAttribute smartObjectGuidAttri = new XAttribute("Guid", so.Guid.ToString());
                                smartObjectElement.Add(smartObjectGuidAttri);
                                XAttribute smartObjectNameAttri = new XAttribute("Name", so.Name);
                                smartObjectElement.Add(smartObjectNameAttri);
                                XAttribute smartObjectDisplayAttri = new XAttribute("DisplayName", so.Metadata.DisplayName);
                                smartObjectElement.Add(smartObjectDisplayAttri);

                                categoryElement.Add(smartObjectElement);
                            }
                        }
                    }
                }
                // Recursion runs after this category's SmartObjects are added, so nested
                // categories follow the SmartObject elements in document order.
                GetAllChildCategories(categoryElement, catManager, category.Id, smartObjectManagementServer, listOfSmartObject);
                // Prunes empty branches. A category with no qualifying SmartObjects and no
                // surviving subcategories is removed, and because children are pruned first, a
                // chain of empty categories disappears from the bottom up.
                if (categoryElement.Elements().Count() == 0)
                {
                    categoryElement.Remove();
                }
            }
        }

        /// <summary>
        /// GetAllChildCategories
        /// </summary>
        /// <param name="smartObjectGuids"></param>
        /// <param name="catManager"></param>
        /// <param name="CatId"></param>
        private void GetAllChildCategories(List<Guid> smartObjectGuids, SourceCode.Categories.Client.CategoryManager catManager, int CatId)
        {
            Guid tempGuid;
            // Collects the SmartObject GUIDs of every descendant of CatId into the caller's list,
            // depth-first, without building XML. The CatId category's own data is not read, and a
            // GUID found in several categories is added once per occurrence.
            foreach (SourceCode.Categories.Client.Category category in catManager.Categories.GetCategoryById(CatId).GetChildCategories())
            {
                foreach (SourceCode.Categories.Client.CategoryData data in category.DataList)
                {
                    if (data.DataType == SourceCode.Categories.Client.CategoryServer.dataType.SmartObject)
                    {
                        if (GuidTryParse(data.Data, out tempGuid))
                        {
                            smartObjectGuids.Add(tempGuid);
                        }
                    }
                }
                GetAllChildCategories(smartObjectGuids, catManager, category.Id);
            }

        }
        /// <summary>
        /// GuidTryParse
        /// </summary>
        /// <param name="s">string to convert to guid</param>
        /// <param name="result">parsed guid</param>
        /// <returns>true if s was converted successfully; otherwise, false.</returns>
        public static bool GuidTryParse(string s, out Guid result)
        {
            // Unlike Guid.TryParse, a null input throws instead of returning false.
            if (s == null)
                throw new ArgumentNullException("s");

            // Accepts 32 bare hex digits, the hyphenated 8-4-4-4-12 form optionally wrapped in
            // braces or parentheses, or a comma-separated hex-list form in braces. Only a string
            // that matches is passed to the Guid constructor.
            Regex format = new Regex("^[A-Fa-f0-9]{32}$|^({|\\()?[A-Fa-f0-9]{8}-([A-Fa-f0-9]{4}-){3}[A-Fa-f0-9]{12}(}|\\))?$|^({)?[0xA-Fa-f0-9]{3,10}(, {0,1}[0xA-Fa-f0-9]{3,6}){2}, {0,1}({)([0xA-Fa-f0-9]{3,4}, {0,1}){7}[0xA-Fa-f0-9]{3,4}(}})$");
            Match match = format.Match(s);
            if (match.Success)
            {
                result = new Guid(s);
                return true;
            }
            else
            {
                // On no match, result is Guid.Empty and false is returned, mirroring the TryParse
                // pattern.
                result = Guid.Empty;
                return false;
            }
        }

        /// <summary>
        /// RemoveSpecialCharacters
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string RemoveSpecialCharacters(string str)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                // Keeps only ASCII digits, ASCII letters, spaces and hyphens; every other
                // character is dropped.
                if ((str[i] >= '0' && str[i] <= '9') || (str[i] >= 'A' && str[i] <= 'Z') || (str[i] >= 'a' && str[i] <= 'z') || (str[i] == ' ' || str[i] == '-'))
                {
                    sb.Append(str[i]);
                }
                // A dot is turned into a space rather than dropped, so "My.Object_1!" becomes "My
                // Object1".
                if (str[i] == '.')
                {
                    sb.Append(" ");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// GetDotNetType
        /// </summary>
        /// <param name="SOType"></param>
        /// <returns></returns>
        internal string GetDotNetType(string SOType)
        {
            // Unknown or unlisted type names fall through the switch and keep this System.String
            // default. A null SOType throws on ToLower.
            string methodType = "System.String";
            // Matching is case-insensitive because the input is lowercased first, so "YesNo" and
            // "yesno" both give System.Boolean.
            switch (SOType.ToLower())
            {
                case "text":
                    {
                        methodType = "System.String";
                        break;
                    }
                case "number":
                    {
                        methodType = "System.Int64";
                        break;
                    }
                case "autonumber":
                    {
                        methodType = "System.Int64";
                        break;
                    }
                case "autoguid":
                    {
                        methodType = "System.String";
                        break;
                    }
                case "guid":
                    {
                        methodType = "System.String";
                        break;
                    }
                case "decimal":
                    {
                        methodType = "System.Decimal";
                        break;
                    }
                case "memo":
                    {
                        methodType = "System.String";
                        break;
                    }
                // Both date-only and date-time fields map to System.DateTime. Time-only fields map
                // to System.TimeSpan instead.
                case "datetime":
                case "date":
                    {
                        methodType = "System.DateTime";
                        break;
                    }
                case "time":
                    {
                        methodType = "System.TimeSpan";
                        break;
                    }
                case "hyperlink":
                    {
                        methodType = "System.String";
                        break;
                    }
                case "file":
                    {
                        methodType = "System.String";
                        break;
                    }
                case "image":
                    {
                        methodType = "System.String";
                        break;
                    }
                case "multivalue":
                    {
                        methodType = "System.String";
                        break;
                    }
                case "yesno":
                    {
                        methodType = "System.Boolean";
                        break;
                    }
            }
            return methodType;
        }

        /// <summary>
        /// GetHostServerConnection
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        protected BaseAPIConnection GetHostServerConnection(string connectionString)
        {
            // The cache is created lazily on first use and then shared by every host-server call
            // on this instance.
            if (_connectionCache == null)
            {
                _connectionCache = new Dictionary<string, BaseAPIConnection>();
            }
            // One opened connection is kept per distinct connection string and reused on later
            // calls; nothing here closes or removes it. If Open throws, Add is never reached, so
            // no entry is cached for that string.
            if (!_connectionCache.ContainsKey(connectionString))
            {
                var ht = new BaseAPI();
                ht.CreateConnection();
                ht.Connection.Open(connectionString);
                _connectionCache.Add(connectionString, ht.Connection);
            }
            return _connectionCache[connectionString];
        }

        /// <summary>
        /// ResolveUser
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        protected string ResolveUser(string connectionString, string name)
        {
            // Looks up the account's user ID. The server's default label is tried first, then
            // every other label in the order GetLabels returns them.
            UserRoleManagerServer urm = new UserRoleManagerServer();
            urm.Connection = GetHostServerConnection(connectionString);

            SourceCode.Hosting.Server.Interfaces.IUser user = null;
            string defaultLabel = urm.GetDefaultLabelName();
            string[] labels = urm.GetLabels();

            user = urm.GetUser(name, defaultLabel, null);
            if (user != null) return user.UserID;

            // try the other labels
            foreach (string label in labels)
            {
                if (!label.Equals(defaultLabel, StringComparison.OrdinalIgnoreCase))
                {
                    user = urm.GetUser(name, label, null);
                    if (user != null) return user.UserID;
                }
            }

            // When no label knows the name, the input comes back unchanged, so callers cannot tell
            // a resolved ID from an unresolved name by the result alone.
            return name;
        }

        /// <summary>
        /// GetDesignerUser
        /// </summary>
        /// <param name="InputData"></param>
        /// <param name="LoggedInName"></param>
        /// <returns></returns>
        private string GetDesignerUser(string InputData, string LoggedInName)
        {
            string result = null;

            try
            {
                XmlDocument xd = new XmlDocument();
                // InputData must be an XML document of Property elements with Name and Value
                // children. Malformed XML throws here and ends up as error XML from the last
                // catch.
                xd.LoadXml(InputData);

                string impersonateUser = GeneralUtils.GetXmlNodeAsString(xd, "//Property[Name = 'LoggedInUser']/Value");
                string securityLabel = GeneralUtils.GetXmlNodeAsString(xd, "//Property[Name = 'SecurityLabel']/Value");
                // A user with no label gets the security label prefixed; for example, "user1" with
                // label "LBL" becomes "LBL:user1". A value that already contains a colon is kept
                // as is.
                impersonateUser = impersonateUser.Contains(":") ? impersonateUser : securityLabel + ":" + impersonateUser;
                // When the impersonated user differs from the logged-in name (case-insensitively),
                // the result is LoggedInName resolved through the server named by the ExportServer
                // property. Otherwise LoggedInName is returned unchanged.
                if (!string.IsNullOrEmpty(impersonateUser) && !LoggedInName.Equals(impersonateUser, StringComparison.OrdinalIgnoreCase))
                {
                    string connectionString = GeneralUtils.GetXmlNodeAsString(xd, "//Property[Name = 'ExportServer']/Value");
                    result = ResolveUser(connectionString, LoggedInName);
                }
                else
                {
                    result = LoggedInName;
                }
            }
            catch (System.Net.Sockets.SocketException sex)
            {
                // Socket error 10061 gets a fixed resource message, and any other socket error
                // keeps its own message. Both are wrapped in a minimal <Error> document, so the
                // result is either a user name or error XML.
                if (sex.ErrorCode == 10061)
                {
                    XmlDocument xdErrorDocumentOuter = new XmlDocument();
                    xdErrorDocumentOuter.LoadXml("<Error></Error>");
                    xdErrorDocumentOuter.SelectSingleNode("/Error").InnerText = Resources.K2Server;
                    result = xdErrorDocumentOuter.OuterXml;
                }
                else
                {
                    XmlDocument xdErrorDocumentOuter = new XmlDocument();
                    xdErrorDocumentOuter.LoadXml("<Error></Error>");
                    xdErrorDocumentOuter.SelectSingleNode("/Error").InnerText = sex.Message;
                    result = xdErrorDocumentOuter.OuterXml;
                }
            }
            catch (Exception ex)
            {
                result = GeneralUtils.BuildErrorFromException(ex);
            }

            return result;
        }

        /// <summary>
        /// CheckServerRights
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="userFqn"></param>
        /// <param name="admin"></param>
        /// <param name="export"></param>
        /// <param name="impersonate"></param>
        /// <returns></returns>
        protected bool CheckServerRights(string connectionString, string userFqn, bool? admin, bool? export, bool? impersonate)
        {
            // Reads the server-wide admin permission list through the cached host connection.
            WorkflowManagementServer workflowManagementServer = new WorkflowManagementServer
            {
                Connection = GetHostServerConnection(connectionString)
            };
            AdminPermissions permissions = workflowManagementServer.GetAdminPermissions();

            bool success = false;
            // Only the first entry whose user name equals userFqn (case-insensitively) decides the
            // result. A user with no entry gets false.
            foreach (SourceCode.Workflow.Management.AdminPermission adminPermission in permissions)
            {
                if (adminPermission.UserName.Equals(userFqn, StringComparison.OrdinalIgnoreCase))
                {
                    // Each flag that is null is not checked; a non-null flag must equal the stored
                    // value. For example, admin = true with export = null succeeds only if the
                    // entry has Admin set, whatever its Export value. Any mismatch leaves success
                    // false.
                    if (admin != null && !(adminPermission.Admin == admin)) break;
                    if (export != null && !(adminPermission.Export == export)) break;
                    if (impersonate != null && !(adminPermission.CanImpersonate == impersonate)) break;
                    success = true;
                    break;
                }
            }
            return success;
        }

        /// <summary>
        /// EnsureProcessStartRights
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="processName"></param>
        /// <param name="userFqn"></param>
        /// <param name="rightsChanged"></param>
        /// <param name="processSetId"></param>
        protected void EnsureProcessStartRights(string connectionString, string processName, string userFqn, out bool rightsChanged, out int processSetId)
        {
            // The out values are set first, so they hold false and -1 if the process lookup below
            // throws.
            rightsChanged = false;
            processSetId = -1;

            WorkflowManagementServer wms = new WorkflowManagementServer();
            wms.Connection = GetHostServerConnection(connectionString);

            // Finds the process set by full name, case-insensitively. The loop does not stop
            // early, so if several names match, the last one wins.
            foreach (ProcessSet ps in wms.GetProcSets())
            {
                if (ps.FullName.Equals(processName, StringComparison.OrdinalIgnoreCase))
                    processSetId = ps.ProcSetID;
            }
            if (processSetId == -1)
                throw new Exception(string.Format(Resources.CouldNotFindProcess, processName));

            bool found = false;
            bool changed = false;
            Permissions permissions = wms.GetProcessUserPermissions(processSetId);
            // Looks for the user's existing permission entry and grants Start only if it is
            // missing, setting changed only when something is actually modified.
            foreach (SourceCode.Workflow.Management.ProcSetPermissions ps in permissions)
            {
                if (ps.UserName.Equals(userFqn, StringComparison.OrdinalIgnoreCase))
                {
                    found = true;
                    if (ps.Start == true) break;
                    ps.Start = true;
                    changed = true;
                    break;
                }
            }
            // A user with no entry gets a new one with only Start granted. For example,
            // "Folder\Proc" is given the ProcessName "Proc", and a name without a backslash is
            // kept whole because IndexOf returns -1 and the substring starts at 0.
            if (found == false)
            {
                ProcSetPermissions ps = new ProcSetPermissions();
                ps.UserName = userFqn;
                ps.ProcSetID = processSetId;
                ps.ProcessName = processName.Substring(processName.IndexOf('\\') + 1);
                ps.ProcessFullName = processName;
                ps.Start = true;
                permissions.Add(ps);
                changed = true;
            }
            // The server is written to only when something changed, and a false result from the
            // update is turned into an exception.
            if (changed == true && wms.UpdateProcUserPermissions(processSetId, permissions) == false)
            {
                throw new Exception(string.Format(Resources.CouldNotUpdateProcessPermissions, processName));
            }
            // Tells the caller whether Start was granted by this call. Only then should
            // RevokeProcessStartRights be called with the returned processSetId, so that rights
            // the user already had are not taken away.
            rightsChanged = changed;
        }

        /// <summary>
        /// RevokeProcessStartRights
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="processName"></param>
        /// <param name="processSetId"></param>
        /// <param name="userFqn"></param>
        protected void RevokeProcessStartRights(string connectionString, string processName, int processSetId, string userFqn)
        {

            // Undoes EnsureProcessStartRights. It needs the processSetId returned there, because
            // it does not look the process up by name.
            WorkflowManagementServer wms = new WorkflowManagementServer();
            wms.Connection = GetHostServerConnection(connectionString);

            bool changed = false;
            Permissions permissions = wms.GetProcessUserPermissions(processSetId);
            // Only an existing entry for userFqn whose Start is granted is changed. A missing user
            // or an already-cleared Start leaves the permissions untouched and skips the update.
            foreach (SourceCode.Workflow.Management.ProcSetPermissions ps in permissions)
            {
                if (ps.UserName.Equals(userFqn, StringComparison.OrdinalIgnoreCase))
                {
                    if (ps.Start == false) break;
                    ps.Start = false;
                    changed = true;
                    break;
                }
            }
            // processName is used only in the error message when the server rejects the update.
            if (changed == true && wms.UpdateProcUserPermissions(processSetId, permissions) == false)
            {
                throw new Exception(string.Format(Resources.CouldNotUpdateProcessPermissions, processName));
            }
        }
    }
}
