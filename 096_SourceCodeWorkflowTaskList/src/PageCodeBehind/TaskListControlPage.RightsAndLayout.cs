/*
 * Part of the task list control that builds the filter table, checks out-of-office state, loads
 * and saves per-item action rights, looks up security labels, drives the column layout editor and
 * turns row postbacks into events. Filter markup comes from serializing the filter, transforming
 * it with an embedded stylesheet and wrapping results in an Info envelope for client callbacks.
 * Workflow and user-manager clients are opened for each call and disposed in finally blocks or
 * using statements. GetAllValues sets the column set first, then builds the editor with
 * SetupColumnsList before PopulateColumnsList fills it, because checkbox states and the group-by
 * list depend on ddlColumnSet's selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Xsl;

using SourceCode.Workflow.Client;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.K2Factory;
using SourceCode.Workflow.TaskList.K2Factory.Serializable;
using SourceCode.Workflow.TaskList.Tables.Columns;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public partial class TaskListControlPage : CompositeControl, ICallbackEventHandler, IPostBackEventHandler, IDisposable
    {

        #region Filter

        /// <summary>
        /// The state textbox id, this control's UniqueID and the image path go to the stylesheet as
        /// parameters with an empty namespace, so the produced rows can carry them.
        /// </summary>
        private string BuildFilerRows()
        {
            XsltArgumentList Arguments = new XsltArgumentList();
            Arguments.AddParam("FilterTextboxID", "", _stateObjectID);
            Arguments.AddParam("ClientID", "", this.UniqueID);
            Arguments.AddParam("ImagePath", "", GetImagePath());

            XmlDocument FilterDocument = new XmlDocument();
            // With no resolver, loading cannot fetch external DTDs or entities.
            FilterDocument.XmlResolver = null;
            // Trim matters because LoadXml rejects any whitespace before an XML declaration.
            FilterDocument.LoadXml(filter.Serialize().Trim());
            return WriteXslToString(FilterDocument, Arguments);
        }

        /// <summary>
        /// Returns the embedded filter scheme resource as text; nothing is parsed here.
        /// </summary>
        public string GetFilterXmlScheme()
        {
            return Properties.TaskList.Filters.ToString();
        }

        /// <summary>
        /// Always applies the embedded FilterTable stylesheet, whatever document is given. The
        /// document is saved to a memory stream and read back through an XmlTextReader with no
        /// resolver, and the output stream is decoded by a StreamReader, which reads UTF-8 unless a
        /// byte order mark says otherwise.
        /// </summary>
        public string WriteXslToString(XmlDocument xdoc, XsltArgumentList arguments)
        {
            XslCompiledTransform Xslt = new XslCompiledTransform(false);
            string Result = string.Empty;

            using (MemoryStream OutputStream = new MemoryStream())
            {
                using (MemoryStream InputStream = new MemoryStream())
                {
                    using (TextReader XslText = new StringReader(Properties.TaskList.FilterTable.ToString()))
                    {
                        using (XmlReader XslReader = new XmlTextReader(XslText))
                        {
                            // The stylesheet is loaded and compiled on every call rather than
                            // cached.
                            Xslt.Load(XslReader);
                            xdoc.Save(InputStream);
                            // Rewinding is required; without it the reader would start at the end
                            // of the saved document and see no content.
                            InputStream.Position = 0;

                            using (XmlTextReader InputReader = new XmlTextReader(InputStream))
                            {
                                InputReader.XmlResolver = null;
                                Xslt.Transform(InputReader, arguments, OutputStream);
                                // Rewound for the same reason before the result is read back as a
                                // string.
                                OutputStream.Position = 0;

                                using (StreamReader OutputReader = new StreamReader(OutputStream))
                                {
                                    Result = OutputReader.ReadToEnd();
                                }
                            }
                        }
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Wraps a payload in the Info envelope that callbacks return: Load names the XML path of
        /// the payload (Info/Data), the return type, this control's UniqueID and the current row
        /// range from _startRow and _lastRow. For example, Definition "Filter" with rows 1 to 20
        /// gives a Load block containing StartRow 1 and LastRow 20, followed by Data holding the
        /// payload inside CDATA.
        /// </summary>
        private string ConstructReturnResult(string Definition, string Data)
        {
            System.Text.StringBuilder Result = new System.Text.StringBuilder();
            Result.Append(string.Format("<Info><Load><XMLKey>Info/Data</XMLKey><ReturnType>{0}</ReturnType><ClientID>{1}</ClientID><StartRow>{2}</StartRow><LastRow>{3}</LastRow></Load><Data><![CDATA[",
                                        Definition, this.UniqueID, _startRow, _lastRow));
            // The payload is appended unescaped, since CDATA keeps markup as literal text.
            Result.Append(Data);
            Result.Append("]]></Data></Info>");
            return Result.ToString();
        }

        #endregion

        #region Security Overrides Undertaken

        /// <summary>
        /// Asks the workflow server for the status of the configured managed user when one is set,
        /// otherwise for the connected user. Any exception, including a failed connection, is
        /// swallowed and yields UserStatuses.None.
        /// </summary>
        private UserStatuses GetOutOfOfficeStatus()
        {
            WorkflowClient GP = null;
            UserStatuses Status;

            try
            {
                // An empty connection string means connecting by server name alone; otherwise the
                // connection string is passed too. A null ConnectionString throws here and, inside
                // this try, also ends as None.
                if (CurrentConfiguration.ConnectionString.Equals(string.Empty))
                {
                    GP = new WorkflowClient(CurrentConfiguration.K2Server);
                }
                else
                {
                    GP = new WorkflowClient(CurrentConfiguration.K2Server, CurrentConfiguration.ConnectionString);
                }

                // An empty managed user name is treated like null and falls through to the
                // connected user's own status.
                if (CurrentConfiguration.Criteria.ManagedUser != null && CurrentConfiguration.Criteria.ManagedUser != "")
                {
                    Status = GP.GetUserStatus(CurrentConfiguration.Criteria.ManagedUser);
                }
                else
                {
                    Status = GP.GetUserStatus();
                }
                return Status;
            }
            catch
            {
                return UserStatuses.None;
            }
            finally
            {
                // The finally block runs after the return value is fixed, so the client is
                // disposed on both the success path and the None path.
                if (GP != null)
                {
                    GP.Dispose();
                }
            }

        }

        /// <summary>
        /// Reduces the candidate names at Users/User/UserName in the given document to those the
        /// server reports as OOF, and returns them in a new document of the same shape in input
        /// order; the input document is not changed. Unlike GetOutOfOfficeStatus, errors are
        /// rethrown rather than mapped to a default.
        /// </summary>
        private XmlDocument GetOutOfOfficeUsers(XmlDocument OOOUsersxmlDoc)
        {
            WorkflowClient GP = null;
            //Get the set of users who may possibly be OOO.
            XmlNodeList Users = OOOUsersxmlDoc.SelectNodes("Users/User/UserName");
            try
            {
                // HttpContext.Current is null outside a request, so this read throws there, and
                // the exception is rethrown below.
                System.Security.Principal.IIdentity CurrentUserImperIdentity = System.Web.HttpContext.Current.User.Identity;

                if (CurrentConfiguration.ConnectionString.Equals(string.Empty))
                {
                    GP = new WorkflowClient(CurrentConfiguration.K2Server);
                }
                else
                {
                    GP = new WorkflowClient(CurrentConfiguration.K2Server, CurrentConfiguration.ConnectionString);
                }

                XmlDocument retUsers = new XmlDocument();
                XmlNode UsersNode = retUsers.CreateNode(XmlNodeType.Element, "Users", "");
                retUsers.AppendChild(UsersNode);

                //For each one, check the status.
                foreach (XmlNode User in Users)
                {

                    //Don't return the current user since it's unlikely they can be home delegated.
                    if (CurrentConfiguration.Criteria.ManagedUser != null
                        && CurrentConfiguration.Criteria.ManagedUser.ToUpper() == User.InnerText.ToUpper())
                    {
                        // When a managed user is set, that name is skipped in a case-insensitive
                        // comparison.
                        continue;
                    }
                    else if ( (CurrentConfiguration.Criteria.ManagedUser == null
                              || CurrentConfiguration.Criteria.ManagedUser == "")
                              && (CurrentConfiguration.SecurityLabel + ":" +
                                  CurrentUserImperIdentity.Name).ToUpper() == User.InnerText.ToUpper())
                    {
                        continue;
                    }

                    //Now check if the user is out of office.
                    if (GP.GetUserStatus(User.InnerText) == UserStatuses.OOF)
                    {
                        // Each OOF user becomes a User element holding a UserName element whose
                        // text node is the original name.
                        XmlNode UserNode = retUsers.CreateNode(XmlNodeType.Element, "User", "");
                        UsersNode.AppendChild(UserNode);
                        XmlNode UserNameNode = retUsers.CreateNode(XmlNodeType.Element, "UserName", "");
                        XmlNode UserNameText = retUsers.CreateNode(XmlNodeType.Text, "", "");
                        UserNameText.Value = User.InnerText;
                        UserNameNode.AppendChild(UserNameText);
                        UserNode.AppendChild(UserNameNode);
                    }
                }

                return retUsers;
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, and the finally block still
                // disposes the client.
                throw;
            }
            finally
            {
                if (GP != null)
                {
                    GP.Dispose();
                }
            }
        }

        #endregion

        #region Action Work

        /// <summary>
        /// Parses two encoded record lists into Destination objects and sends them in one
        /// DelegateItems call. Records are separated by '☻' and split by separatorValue into five
        /// fields: serial number, destination name, action, allowed flag and destination type.
        /// Consecutive records with the same name share one Destination, while a name repeated
        /// later, after a different name, starts a second Destination. For example, two adjacent
        /// records for "K2:a" with Approve true and Reject false give one destination whose
        /// AllowedActions holds only Approve.
        /// </summary>
        private void SaveUserActionInstanceRights(string SaveValues, string DeletedValues, string K2Server, TaskListConfigurationProperties CurrentConfiguration, string OriginalDestinations)
        {
            string PreviousEmployeeId = "";
            string SN = "";
            string EmployeeId, AllowedAction;
            string DestinationTypeName = "";
            string[] Values = null;
            // The record separator is fixed here; the field separator comes from the
            // separatorValue field.
            char ValueSeparator = '☻';
            Destinations DestinationsList = new Destinations();

            try
            {
                Destination CurrentDestination = null;
                if (SaveValues != string.Empty)
                {
                    Values = SaveValues.Split(ValueSeparator);
                    for (int i = 0; i < Values.Length; i++)
                    {
                        // Empty entries are skipped, which covers a trailing separator such as
                        // "rec1☻rec2☻".
                        if (Values[i].Length > 0)
                        {
                            string[] AValue = Values[i].Split(separatorValue);
                            SN = AValue[0];
                            EmployeeId = AValue[1];
                            AllowedAction = AValue[2];
                            // A record with fewer than five fields or a flag other than true or
                            // false throws, and the catch below rewraps the exception.
                            bool IsAllowed = bool.Parse(AValue[3]);
                            DestinationTypeName = AValue[4];

                            if (PreviousEmployeeId != EmployeeId)
                            {
                                if (CurrentDestination != null)
                                {
                                    // The finished Destination is added only when the name
                                    // changes, so the last one needs the add after the loop.
                                    DestinationsList.Add(CurrentDestination);
                                }
                                CurrentDestination = new Destination();
                                // Type names match User or Role ignoring case, and any other text,
                                // including empty, becomes Group.
                                if (DestinationTypeName.ToLower() == DestinationType.User.ToString().ToLower())
                                {
                                    CurrentDestination.DestinationType = DestinationType.User;
                                }
                                else if (DestinationTypeName.ToLower() == DestinationType.Role.ToString().ToLower())
                                {
                                    CurrentDestination.DestinationType = DestinationType.Role;
                                }
                                else
                                {
                                    CurrentDestination.DestinationType = DestinationType.Group;
                                }
                                CurrentDestination.Name = EmployeeId;
                                PreviousEmployeeId = EmployeeId;
                            }

                            if (IsAllowed)
                            {
                                CurrentDestination.AllowedActions.Add(AllowedAction);
                            }
                        }
                    }
                    if (CurrentDestination != null)
                    {
                        DestinationsList.Add(CurrentDestination);
                    }
                }

                // PreviousEmployeeId is not reset between the loops, so a deleted record whose
                // name equals the last saved name starts no new Destination.
                CurrentDestination = null;
                if (DeletedValues != string.Empty)
                {
                    Values = DeletedValues.Split(ValueSeparator);
                    for (int i = 0; i < Values.Length; i++)
                    {
                        if (Values[i].Length > 0)
                        {
                            string[] AValue = Values[i].Split(separatorValue);
                            SN = AValue[0];
                            EmployeeId = AValue[1];
                            AllowedAction = AValue[2];
                            // The flag is parsed only to check its format; deleted records always
                            // produce Destinations with no allowed actions.
                            bool.Parse(AValue[3]);
                            DestinationTypeName = AValue[4];

                            if (PreviousEmployeeId != EmployeeId)
                            {
                                if (CurrentDestination != null)
                                {
                                    DestinationsList.Add(CurrentDestination);
                                }
                                CurrentDestination = new Destination();
                                if (DestinationTypeName.ToLower() == DestinationType.User.ToString().ToLower())
                                {
                                    CurrentDestination.DestinationType = DestinationType.User;
                                }
                                else if (DestinationTypeName.ToLower() == DestinationType.Role.ToString().ToLower())
                                {
                                    CurrentDestination.DestinationType = DestinationType.Role;
                                }
                                else
                                {
                                    CurrentDestination.DestinationType = DestinationType.Group;
                                }
                                CurrentDestination.Name = EmployeeId;
                                PreviousEmployeeId = EmployeeId;
                            }
                        }
                    }
                    if (CurrentDestination != null)
                    {
                        DestinationsList.Add(CurrentDestination);
                    }
                }

                // With no records in either list nothing is sent. SN holds the serial number of
                // the last record parsed, and that one value goes to the server for all
                // destinations.
                if (DestinationsList.Count > 0)
                {
                    K2ROMWrapper.DelegateItems(SN, DestinationsList, CurrentConfiguration, OriginalDestinations);
                }
            }
            catch (Exception e)
            {
                // Only the message is kept; the original exception is not attached as the inner
                // exception.
                throw new Exception("ActionInstanceRights could not be saved: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the item's destinations as one encoded string and puts the item's action names
        /// in actions, each trimmed and followed by "~" (for example "Approve~Reject~"). Each
        /// destination that has at least one allowed action and is not the current user adds "|",
        /// an icon, the HTML-encoded name in a label, "~~", the type, "~~", then "Name=true~" or
        /// "Name=false~" for every action. For example, a User "K2:a" allowed only Approve gives
        /// "|&lt;span&gt;&lt;/span&gt;&lt;label&gt;K2:a&lt;/label&gt;~~User~~Approve=true~Reject=false~"
        /// when no email is found.
        /// </summary>
        private string LoadUserActionInstanceRights(string SN, string K2Server, TaskListConfigurationProperties CurrentConfiguration, string OriginalDestinations, out string actions)
        {
            string Destinations = "";
            actions = "";
            try
            {
                string email = string.Empty;
                // The using block disposes the work item after the destinations are built.
                using (SerializableWorkListItem AWorkItem = K2ROMWrapper.GetWorkListItems(SN, K2Server, CurrentConfiguration))
                {
                    if (AWorkItem.Actions != null)
                    {
                        foreach (SerializableWorkListItem.SerializableAction Action in AWorkItem.Actions)
                        {
                            actions = actions + Action.Name.Trim() + "~";
                        }
                    }

                    SourceCode.Workflow.Client.Destinations DestinationUserCollection = K2ROMWrapper.GetDelegateUsers(SN, CurrentConfiguration, OriginalDestinations);

                    using (UserRoleManagerClient UserManager = new UserRoleManagerClient(CurrentConfiguration.K2HostServerName, CurrentConfiguration.K2HostServerPort))
                    {
                        foreach (Destination DestinationUser in DestinationUserCollection)
                        {
                            // The current user comparison ignores case, so the current user never
                            // appears even if the server returns the name in different casing.
                            if (DestinationUser.AllowedActions.Count > 0
                                && !DestinationUser.Name.Equals(Utils.GetCurrentUser(CurrentConfiguration), StringComparison.OrdinalIgnoreCase))
                            {
                                string icon = "<span></span>";
                                if (DestinationUser.DestinationType == DestinationType.User)
                                {
                                    // The email is reset for each user, so one user's address
                                    // cannot carry over into the next user's icon.
                                    email = string.Empty;
                                    // The label passed is the part of the name before the first
                                    // ':'. A name without ':' makes IndexOf return -1, so
                                    // Substring throws and the exception is rewrapped below.
                                    SourceCode.Hosting.Server.Interfaces.IUser User = UserManager.GetUser(DestinationUser.Name,
                                                                                                         DestinationUser.Name.Substring(0, DestinationUser.Name.IndexOf(":")),
                                                                                                         "");
                                    if (User != null && ((IDictionary<string, object>)User.Properties)["Email"] != null)
                                    {
                                        email = ((IDictionary<string, object>)User.Properties)["Email"].ToString();
                                    }

                                    if (email != string.Empty)
                                    {
                                        // A presence icon is generated only when an email was
                                        // found; otherwise the empty span is kept.
                                        icon = IMContactTaskList.GeneratePresenceIcon(email, GetImagePath() + "imimages");
                                    }
                                }

                                // The name is HTML-encoded but the icon markup is inserted as is.
                                Destinations += "|" + icon + "<label>" + HttpUtility.HtmlEncode(DestinationUser.Name) + "</label>~~" +
                                                DestinationUser.DestinationType.ToString() + "~~";

                                if (AWorkItem.Actions != null)
                                {
                                    foreach (SerializableWorkListItem.SerializableAction Action in AWorkItem.Actions)
                                    {
                                        // Action names are used untrimmed here and in the Contains
                                        // check, unlike the trimmed names in actions.
                                        Destinations += Action.Name + "="
                                                        + DestinationUser.AllowedActions.Contains(Action.Name).ToString().ToLower() + "~";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("LoadUserActionInstanceRights could not be loaded: " + e.Message);
            }

            return Destinations;
        }

        #endregion

        #region PreCan Selection

        /// <summary>
        /// Get the labels from the server, together with the default security label.
        /// </summary>
        /// <param name="pConfiguration"></param>
        /// <param name="currentDefaultLabel"></param>
        /// <returns></returns>
        public string[] GetLabels(TaskListConfigurationProperties pConfiguration,
                                  out string currentDefaultLabel)
        {
            // Connects by host and port when no connection string is set, otherwise by the
            // connection string alone. This differs from the WorkflowClient setup, which passes
            // the server as well.
            UserRoleManagerClient pcm = null;
            currentDefaultLabel = String.Empty;

            try
            {
                if (pConfiguration.ConnectionString.Equals(string.Empty))
                    pcm = new UserRoleManagerClient(pConfiguration.K2HostServerName, pConfiguration.K2HostServerPort);
                else
                    pcm = new UserRoleManagerClient(pConfiguration.ConnectionString);

                //Retrieve the default security label.
                defaultLabel = pcm.GetDefaultLabelName();
                // The default label is stored both in the defaultLabel field and in the out
                // parameter.
                currentDefaultLabel = defaultLabel;
                return pcm.GetLabels();
            }
            catch
            {
                //Fallback.
                defaultLabel = pConfiguration.SecurityLabel; //Primary is the only one we know for sure.
                currentDefaultLabel = defaultLabel;
                // On any failure the configured SecurityLabel becomes both the default and the
                // only label returned.
                return new string[] { pConfiguration.SecurityLabel };
            }
            finally
            {
                // Disposal happens in finally after the label list has been fetched, on both the
                // success and the fallback path.
                if (pcm != null)
                    pcm.Dispose();
            }
        }

        /// <summary>
        /// Maps an original issuer to a security label through the workflow server. There is no
        /// catch, so errors reach the caller, but the client is still disposed.
        /// </summary>
        public string GetSecurityLabelFromOriginalIssuer(string issuer)
        {
            WorkflowClient GP = null;
            try
            {
                if (CurrentConfiguration.ConnectionString.Equals(string.Empty))
                {
                    GP = new WorkflowClient(CurrentConfiguration.K2Server);
                }
                else
                {
                    GP = new WorkflowClient(CurrentConfiguration.K2Server, CurrentConfiguration.ConnectionString);
                }

                return GP.GetSecurityLabelFromOriginalIssuer(issuer);
            }
            finally
            {
                if (GP != null)
                    GP.Dispose();
            }
        }
        #endregion

        #region Layout Settings

        /// <summary>
        /// Reads the file version attribute of the executing assembly on first use and keeps it in
        /// productVersion. When the attribute is missing, the value stays empty, so the lookup runs
        /// again on the next read.
        /// </summary>
        public string ProductVersion
        {
            get
            {
                if (productVersion == string.Empty)
                {
                    Assembly ExecutingAssembly = Assembly.GetExecutingAssembly();
                    if (ExecutingAssembly != null)
                    {
                        object[] VersionAttributes = ExecutingAssembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                        if (VersionAttributes != null && VersionAttributes.Length != 0)
                        {
                            productVersion = ((AssemblyFileVersionAttribute)VersionAttributes[0]).Version;
                        }
                        if (string.IsNullOrEmpty(productVersion))
                        {
                            // A null or empty attribute version is normalized to string.Empty.
                            productVersion = string.Empty;
                        }
                    }
                }
                return productVersion;
            }
        }

        /// <summary>
        /// Shows the helper row only when the Custom column set is selected. Setting display to ""
        /// removes the hiding, and "none" hides the row. Rows are found through their FriendlyName
        /// attribute.
        /// </summary>
        private void SetHelperVisibility()
        {
            foreach (TableRow Row in tblTaskListControl.Rows)
            {
                if (Row.Attributes["FriendlyName"] == "CustomColumnHelperLabel")
                {
                    string ColumnSet = ddlColumnSet.SelectedItem.Value;
                    if (ColumnSet == "Custom")
                    {
                        Row.Style.Add("display", "");
                    }
                    else
                    {
                        Row.Style.Add("display", "none");
                    }
                }
            }
        }

        /// <summary>
        /// Loads a saved configuration into the layout editor. The column set is selected first,
        /// because SetupColumnsList and FindActiveGroupBy read ddlColumnSet to decide what to
        /// enable and which list to show.
        /// </summary>
        private void GetAllValues(TaskListConfigurationProperties CurrentConfig)
        {
            try
            {
                ddlColumnSet.SelectedValue = CurrentConfig.ColumnLayout.ToString();
                SetHelperVisibility();
                SetupColumnsList();

                if (CurrentConfig.ColumnLayout.Equals(TaskListConfigurationProperties.ColumnSetup.Custom))
                {
                    if (CurrentConfig.Columns == null || CurrentConfig.Columns.Count == 0)
                    {
                        // A Custom layout with no saved columns starts from the Normal set's
                        // columns.
                        PopulateColumnsList(TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Normal));
                    }
                    else
                    {
                        PopulateColumnsList(CurrentConfig.Columns);
                    }
                }
                else
                {
                    PopulateColumnsList(CurrentConfig.Columns);
                }

                // All four group-by lists are hidden before only the one for the current column
                // set is shown.
                ddlSmallGroupBy.Attributes["style"] = "display:none";
                ddlNormalGroupBy.Attributes["style"] = "display:none";
                ddlDetailGroupBy.Attributes["style"] = "display:none";
                ddlCustomGroupBy.Attributes["style"] = "display:none";

                DropDownList ActiveGroupBy = FindActiveGroupBy();
                ActiveGroupBy.Attributes["style"] = "display:block";

                if (CurrentConfig.GroupBy == null)
                {
                    ActiveGroupBy.SelectedValue = "";
                }
                else
                {
                    ActiveGroupBy.SelectedValue = CurrentConfig.GroupBy;
                    // If the saved group-by value matches no item, the selection falls back to the
                    // empty value, which is the "None" entry added by SetupGroupBy.
                    if (ActiveGroupBy.SelectedItem == null)
                    {
                        ActiveGroupBy.SelectedValue = string.Empty;
                    }
                }
            }
            catch (Exception)
            {
                // A bare rethrow keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Maps the selected column set to its group-by list. Any value other than the four known
        /// names returns null, and GetAllValues uses the result without a null check.
        /// </summary>
        private DropDownList FindActiveGroupBy()
        {
            switch (ddlColumnSet.SelectedItem.Value)
            {
                case "Small":
                    return ddlSmallGroupBy;
                case "Normal":
                    return ddlNormalGroupBy;
                case "Detail":
                    return ddlDetailGroupBy;
                case "Custom":
                    return ddlCustomGroupBy;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Refills a group-by list with "None" (empty value) first, then one item per column. The
        /// text is the name, or "Friendly (Name)" when a friendly name exists, and the value is
        /// always the name. For example, FriendlyName "Due" and Name "DueDate" give the text "Due
        /// (DueDate)" with the value "DueDate".
        /// </summary>
        private void SetupGroupBy(List<ColumnInformation> pColumnSet, ref DropDownList pGroupBy)
        {
            pGroupBy.Items.Clear();
            pGroupBy.Items.Add(new ListItem("None", string.Empty));

            foreach (ColumnInformation Column in pColumnSet)
            {
                if (Column.FriendlyName.Equals(string.Empty))
                {
                    pGroupBy.Items.Add(new ListItem(Column.Name, Column.Name));
                }
                else
                {
                    pGroupBy.Items.Add(new ListItem(Column.FriendlyName + " (" + Column.Name + ")", Column.Name));
                }
            }
        }

        /// <summary>
        /// Builds the custom column editor from the full Custom column set, four columns per table
        /// row. Each column gets a hidden checkbox ID CustomColumns_n, a clickable label, a fixed
        /// label, a hidden friendly-name textbox and a hidden save-state textbox. The client
        /// scripts find these controls through their friendlyname attributes.
        /// </summary>
        private void SetupColumnsList()
        {
            int ColumnIndex = 0;
            TableRow Row = null;

            foreach (ColumnInformation Column in TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Custom))
            {
                ColumnIndex++;
                // ColumnIndex starts at 1, so columns 1, 5, 9 and so on start rows: for column 5,
                // (5-1) % 4 is 0.
                bool IsRowStart = (ColumnIndex - 1) % 4 == 0;

                if (IsRowStart || Row == null)
                {
                    Row = new TableRow();
                }

                TableCell Cell = new TableCell();
                Cell.Attributes["style"] = "padding: 0;border: 1;";
                Literal SelectionLiteral = new Literal();
                // Only the very first cell gets the localized selection caption; the leading cells
                // of later rows stay blank.
                SelectionLiteral.Text = ColumnIndex == 1 ? Resources.GetAvailableResources().GetString("lblSelection") + ":" : "";
                Cell.Width = Unit.Pixel(20);
                Cell.Controls.Add(SelectionLiteral);
                // A leading cell is built for every column, but it is added only at the start of a
                // row, so each row holds one leading cell plus up to four column cells.
                if (IsRowStart)
                {
                    Row.Cells.Add(Cell);
                }
                // Alignment is set after the cell was added, which still applies because the row
                // holds the same cell object.
                Cell.VerticalAlign = VerticalAlign.Top;

                Cell = new TableCell();

                HtmlInputCheckBox ColumnCheckBox = new HtmlInputCheckBox();
                ColumnCheckBox.ID = "CustomColumns_" + ColumnIndex;
                ColumnCheckBox.Value = Column.Name;
                ColumnCheckBox.Attributes.Add("friendlyname", "CustomColumnsSelection");
                ColumnCheckBox.Attributes.Add("onclick", "javascript:CustomColumnCheckBoxOnClick('" + ColumnIndex + "');");
                ColumnCheckBox.Attributes.Add("onchange", "javascript:CustomColumnCheckBoxOnClick('" + ColumnIndex + "');");
                Cell.Controls.Add(ColumnCheckBox);

                Label ColumnLabel = new Label();
                ColumnLabel.Font.Underline = true;
                ColumnLabel.Text = Column.FriendlyName != "" ? Column.FriendlyName : Column.Name;
                ColumnLabel.Attributes.Add("friendlyname", "CustomColumnsLabel_" + ColumnIndex);
                ColumnLabel.Attributes.Add("onclick", "javascript:enableColumnNameInput('" + ColumnIndex + "');");
                Cell.Controls.Add(ColumnLabel);

                Label ColumnLabelFixed = new Label();
                ColumnLabelFixed.Font.Underline = true;
                ColumnLabelFixed.Text = Column.FriendlyName != "" ? Column.FriendlyName : Column.Name;
                ColumnLabelFixed.Attributes.Add("friendlyname", "CustomColumnsLabelFixed_" + ColumnIndex);
                Cell.Controls.Add(ColumnLabelFixed);

                string ColumnSet = ddlColumnSet.SelectedItem.Value;
                // In the Custom set the checkbox is enabled and the clickable label shows. In the
                // other sets the checkbox is disabled and only the fixed label shows.
                if (ColumnSet == "Custom")
                {
                    ColumnCheckBox.Disabled = false;
                    ColumnLabelFixed.Style.Add("display", "none");
                }
                else
                {
                    ColumnCheckBox.Disabled = true;
                    ColumnLabel.Style.Add("display", "none");
                }

                TextBox FriendlyNameTextBox = new TextBox();
                FriendlyNameTextBox.Text = Column.FriendlyName;
                FriendlyNameTextBox.CssClass = "ms-input";
                FriendlyNameTextBox.Attributes.Add("friendlyname", "CustomColumnsFriendlyName_" + ColumnIndex);
                FriendlyNameTextBox.Attributes.Add("onkeyup", "javascript:CopyColumnTable();");
                FriendlyNameTextBox.Attributes.Add("onblur", "javascript:disableColumnNameInput('" + ColumnIndex + "');");
                FriendlyNameTextBox.Style.Add("display", "none");
                Cell.Controls.Add(FriendlyNameTextBox);

                TextBox SaveStateTextBox = new TextBox();
                SaveStateTextBox.Text = "";
                SaveStateTextBox.CssClass = "ms-input";
                SaveStateTextBox.Attributes.Add("friendlyname", "CustomColumnsFriendlyNameSaveState_" + ColumnIndex);
                SaveStateTextBox.Style.Add("display", "none");
                Cell.Controls.Add(SaveStateTextBox);

                Row.Cells.Add(Cell);

                if (IsRowStart)
                {
                    // The row is added to the table once, at its start. Cells added later to the
                    // same row object still appear, because the table holds that object.
                    tblColumns.Rows.Add(Row);
                }
            }
        }

        /// <summary>
        /// Fills the editor built by SetupColumnsList from a column list. In each cell, the text of
        /// an underlined Label is matched against each column's friendly name or name, and the last
        /// match wins. The match then sets the checkbox from Visible, the friendly-name textbox
        /// text and, when a friendly name exists, the clickable label text.
        /// </summary>
        private void PopulateColumnsList(List<ColumnInformation> pColumns)
        {
            foreach (TableRow Row in tblColumns.Rows)
            {
                // LabelFound is reset per row, not per cell, so after the first labelled cell
                // every later cell in the row is matched against the last label text seen.
                bool LabelFound = false;
                string ColumnText = string.Empty;

                for (int i = 0; i < Row.Cells.Count; i++)
                {
                    foreach (Control CellControl in Row.Cells[i].Controls)
                    {
                        // The type checks here and below use exact types, so subclasses of Label,
                        // TextBox or HtmlInputCheckBox are not matched.
                        if (CellControl.GetType() == typeof(Label) && ((Label)CellControl).Font.Underline)
                        {
                            ColumnText = ((Label)CellControl).Text;
                            LabelFound = true;
                        }
                    }

                    if (LabelFound)
                    {
                        ColumnInformation MatchedColumn = null;
                        foreach (ColumnInformation Column in pColumns)
                        {
                            if (Column.FriendlyName.Equals(ColumnText) || Column.Name.Equals(ColumnText))
                            {
                                MatchedColumn = Column;
                            }
                        }

                        if (MatchedColumn != null)
                        {
                            foreach (Control CellControl in Row.Cells[i].Controls)
                            {
                                if (CellControl.GetType() == typeof(HtmlInputCheckBox))
                                {
                                    ((HtmlInputCheckBox)CellControl).Checked = MatchedColumn.Visible;
                                }
                                else if (CellControl.GetType() == typeof(TextBox))
                                {
                                    TextBox ColumnTextBox = (TextBox)CellControl;
                                    // Attribute lookup ignores case, so "FriendlyName" finds the
                                    // "friendlyname" attributes set in SetupColumnsList. The
                                    // save-state textbox is left untouched.
                                    if (!ColumnTextBox.Attributes["FriendlyName"].StartsWith("CustomColumnsFriendlyNameSaveState"))
                                    {
                                        ColumnTextBox.Text = MatchedColumn.FriendlyName;
                                    }
                                }
                                else if (CellControl.GetType() == typeof(Label))
                                {
                                    Label ColumnLabel = (Label)CellControl;
                                    if (ColumnLabel.Attributes["FriendlyName"].StartsWith("CustomColumnsLabel_") && MatchedColumn.FriendlyName != "")
                                    {
                                        ColumnLabel.Text = MatchedColumn.FriendlyName;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Postback

        /// <summary>
        /// Turns a postback argument of the form row text, "☺", row index, "☺", page index into a
        /// RowDataBound event, with the row text split on commas. For example, "a,b,c☺2☺0" gives
        /// RowData a, b, c with RowIndex 2 and PageIndex 0. Nothing fires without a subscriber or
        /// without "☺" in the argument, a non-numeric index throws FormatException, and the event
        /// is raised with a null sender.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            if (!string.IsNullOrEmpty(eventArgument) && RowDataBound != null && eventArgument.Contains("☺"))
            {
                string[] Parts = eventArgument.Split(new string[] { "☺" }, StringSplitOptions.RemoveEmptyEntries);
                string RowText = Parts[0];
                int RowIndex = int.Parse(Parts[1]);
                int PageIndex = int.Parse(Parts[2]);
                string[] RowData = RowText.Split(',');
                RowDataBound.Invoke(null, new RowSelectionArgs(RowData, RowIndex, PageIndex));
            }
        }

        #endregion

        /// <summary>
        /// Event signatures for row selection, layout saving, settings saving and session checks,
        /// each pairing a sender with its matching EventArgs type.
        /// </summary>
        public delegate void RowSelectedEventHandler(object sender, RowSelectionArgs e);
        public delegate void SaveLayoutEventHandler(object sender, LayoutEventArgs e);
        public delegate void SaveSettingsEventHandler(object sender, SettingsEventArgs e);
        public delegate void SessionAliveEventHandler(object sender, SessionAliveEventArgs e);

    }

     /// <summary>
     /// Template that adds one empty Literal to whatever container it is instantiated in, whatever
     /// the item type passed to the constructor.
     /// </summary>
     public class DataGridTemplate : ITemplate
    {
        ListItemType templateType;

        public DataGridTemplate(ListItemType type)
        {
            templateType = type;
        }
        

        public void InstantiateIn(System.Web.UI.Control container)
        {
            Literal ltlField = new Literal();
            container.Controls.Add(ltlField);
            
        }
    }
}
