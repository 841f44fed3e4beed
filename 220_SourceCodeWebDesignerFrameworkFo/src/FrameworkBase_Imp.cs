/*
 * Answers designer requests for people lookups, ribbon guide content, saved per-category XML
 * items, run-as tokens and plugin context data, and always returns an XML string to the caller.
 * Errors are never thrown out: each method catches them and returns an Error document instead. The
 * two search methods query user, group or role SmartObjects through a filter tree built from the
 * search text and hand any rows to GeneralUtils.BuildDestinationXML. The save, list, fetch and
 * delete methods share one SettingClient store under the "BeltaTia_InlineFunction" or
 * "BeltaTia_Expression" category chosen by Type, so an item saved with one Type is only visible to
 * calls with the same Type.
 */
using System;
using SourceCode.Hosting.Exceptions;
using SourceCode.WebDesigner.Utils;
using SourceCode.Workflow.Client;
using System.Security.Principal;
using SourceCode.SmartObjects.Client;
using System.Xml;
using System.Net;
using SourceCode.EnvironmentServices;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Client;
using System.Xml.Linq;
using System.Net.Sockets;

namespace SourceCode.WebDesigner.FrameworkForms
{
    /// <summary>
    /// FrameworkBase Class
    /// </summary>
    public partial class FrameworkBase : IFramework
    {
        #region DestinationSearch
        /// <summary>
        /// Searches one principal kind and returns a Destinations XML string or an Error XML
        /// string. Type picks the SmartObject, list method, match property and label input.
        /// Unrecognised Type values leave all four names empty and still go on to the lookup.
        /// ExtraData and queryString are not read here.
        /// </summary>
        public virtual string DestinationSearch(string SearchValue, string Type, string Label, string ExtraData, string ConnectionString, string queryString)
        {
            string strReturn = "";
            string sSmartObjectName = "";
            string sSmartObjectMethodName = "";
            string sSmartObjectMethodLabelName = "";
            string sSmartObjectMethodMatch = "";

            // The label input property name differs in casing per SmartObject ("Label_Name",
            // "LabelName", "labelName"), so these strings must match the server definitions
            // exactly. Role sets no label property, and the second switch below never assigns one
            // for it.
            switch (Type)
            {
                #region Select the SmartObject details
                case "User":
                    sSmartObjectName = "UMUser";
                    sSmartObjectMethodName = "Get_Users";
                    sSmartObjectMethodLabelName = "Label_Name";
                    sSmartObjectMethodMatch = "Name";
                    break;
                case "UsersForGroup":
                    sSmartObjectName = "UMUser";
                    sSmartObjectMethodName = "Get_Group_Users";
                    sSmartObjectMethodLabelName = "LabelName";
                    sSmartObjectMethodMatch = "Group_name";
                    break;
                case "Group":
                    sSmartObjectName = "UMGroup";
                    sSmartObjectMethodName = "GetGroups";
                    sSmartObjectMethodMatch = "GroupName";
                    sSmartObjectMethodLabelName = "labelName";
                    break;
                case "Role":
                    sSmartObjectName = "UMRole";
                    sSmartObjectMethodName = "GetRoles";
                    sSmartObjectMethodMatch = "RoleName";
                    break;
                    #endregion
            }

            // The connection is created before the try so the finally block can always reach it
            // and close it.
            SmartObjectClientServer oConnection = new SmartObjectClientServer();
            try
            {
                // create the smartobject connection

                GeneralUtils.CreateSmartObjectClient(ref oConnection, ConnectionString);

                // Get the Smartobject
                SmartObject oSMO = null;
                oSMO = oConnection.GetSmartObject(sSmartObjectName);
                oSMO.MethodToExecute = sSmartObjectMethodName;
                // The filter tree is an Or of two conditions. Left matches the Type-specific
                // property and Right matches a second property, but the second switch decides
                // which part is actually attached.
                SourceCode.SmartObjects.Client.Filters.Or oFilter = new SourceCode.SmartObjects.Client.Filters.Or();

                // Left
                SourceCode.SmartObjects.Client.Filters.Contains oFilterContains = new SourceCode.SmartObjects.Client.Filters.Contains();
                SourceCode.SmartObjects.Client.Filters.PropertyExpression oFilterPropExp = null;
                oFilterPropExp = new SourceCode.SmartObjects.Client.Filters.PropertyExpression(sSmartObjectMethodMatch, SourceCode.SmartObjects.Client.PropertyType.Text);
                string sSearchValue = SearchValue;
                // A domain-qualified value keeps only the text after the first backslash. For
                // example "DOM\abc" becomes "abc", and "A\B\C" becomes "B". UsersForGroup below
                // still passes the unstripped SearchValue.
                if (SearchValue.IndexOf(@"\") != -1)
                {
                    sSearchValue = SearchValue.Split('\\')[1];
                }
                SourceCode.SmartObjects.Client.Filters.ValueExpression oFilterValExp = new SourceCode.SmartObjects.Client.Filters.ValueExpression(sSearchValue, SourceCode.SmartObjects.Client.PropertyType.Text);
                oFilterContains.Left = oFilterPropExp;
                oFilterContains.Right = oFilterValExp;

                // Right
                SourceCode.SmartObjects.Client.Filters.Contains oFilterContains2 = null;

                // For Users and Groups we also want to check against the display name
                if (Type == "User")
                {
                    oFilterContains2 = new SourceCode.SmartObjects.Client.Filters.Contains();
                    SourceCode.SmartObjects.Client.Filters.PropertyExpression oFilterPropExp2 = new SourceCode.SmartObjects.Client.Filters.PropertyExpression("DisplayName", SourceCode.SmartObjects.Client.PropertyType.Text);
                    SourceCode.SmartObjects.Client.Filters.ValueExpression oFilterValExp2 = new SourceCode.SmartObjects.Client.Filters.ValueExpression(sSearchValue, SourceCode.SmartObjects.Client.PropertyType.Text);
                    oFilterContains2.Left = oFilterPropExp2;
                    oFilterContains2.Right = oFilterValExp2;
                }
                if (Type == "Group")
                {
                    oFilterContains2 = new SourceCode.SmartObjects.Client.Filters.Contains();
                    SourceCode.SmartObjects.Client.Filters.PropertyExpression oFilterPropExp2 = new SourceCode.SmartObjects.Client.Filters.PropertyExpression("Name", SourceCode.SmartObjects.Client.PropertyType.Text);
                    SourceCode.SmartObjects.Client.Filters.ValueExpression oFilterValExp2 = new SourceCode.SmartObjects.Client.Filters.ValueExpression(sSearchValue, SourceCode.SmartObjects.Client.PropertyType.Text);
                    oFilterContains2.Left = oFilterPropExp2;
                    oFilterContains2.Right = oFilterValExp2;
                }

                oFilter.Left = oFilterContains;
                oFilter.Right = oFilterContains2;

                // User uses the full Or (Name or DisplayName contains the text). Group uses only
                // the Name condition, not GroupName. Role uses only RoleName. UsersForGroup sets
                // no filter and passes the whole search value as the Group_name input instead.
                switch (Type)
                {
                    #region Create the SmartObject Filter
                    case "User":
                        oSMO.ListMethods[sSmartObjectMethodName].Filter = oFilter;
                        oSMO.ListMethods[sSmartObjectMethodName].InputProperties[sSmartObjectMethodLabelName].Value = Label;
                        break;
                    case "UsersForGroup":
                        oSMO.ListMethods[sSmartObjectMethodName].InputProperties[sSmartObjectMethodMatch].Value = SearchValue;
                        oSMO.ListMethods[sSmartObjectMethodName].InputProperties[sSmartObjectMethodLabelName].Value = Label;
                        // Rewriting Type makes BuildDestinationXML format group members exactly as
                        // a plain User search would.
                        Type = "User";
                        break;
                    case "Group":
                        oSMO.ListMethods[sSmartObjectMethodName].InputProperties[sSmartObjectMethodLabelName].Value = Label;
                        oSMO.ListMethods[sSmartObjectMethodName].Filter = oFilterContains2;
                        break;
                    case "Role":
                        oSMO.ListMethods[sSmartObjectMethodName].Filter = oFilterContains;
                        break;
                    #endregion
                }
                // Execute the smartobject and store the XML that is returned

                SourceCode.SmartObjects.Client.SmartObjectList oSMOList = oConnection.ExecuteList(oSMO);

                // With no rows the caller still gets a Destinations element carrying the original
                // search text. SearchValue is concatenated into the attribute as is.
                string destinationXml = "<Destinations searchvalue=\"" + SearchValue + "\"></Destinations>";

                if (oSMOList.SmartObjectsList.Count > 0)
                {
                    destinationXml = GeneralUtils.BuildDestinationXML(oSMOList.GetListXml().ToString(), Type, Label, SearchValue);
                }

                strReturn = destinationXml;
            }
            #region catch exceptions
            catch (AuthenticationException e)
            {
                XmlDocument xmlError = new XmlDocument();
                xmlError.LoadXml("<Error><brokerpackage></brokerpackage></Error>");
                xmlError.SelectSingleNode("/Error/brokerpackage").InnerText = GeneralUtils.BuildMessage(e);
                strReturn = xmlError.OuterXml;
            }
            catch (SmartObjectException e)
            {
                XmlDocument xmlError = new XmlDocument();
                xmlError.LoadXml("<Error><brokerpackage></brokerpackage></Error>");
                xmlError.SelectSingleNode("/Error/brokerpackage").InnerText = GeneralUtils.BuildMessageSOException(e);
                strReturn = xmlError.OuterXml;
            }
            catch (Exception e)
            {
                XmlDocument xmlError = new XmlDocument();
                xmlError.LoadXml("<Error></Error>");
                xmlError.SelectSingleNode("/Error").InnerText = e.Message.ToString();
                strReturn = xmlError.OuterXml;
            }
            #endregion
            finally
            {
                // Runs on success and on every caught error, closing the connection only if it is
                // still open.
                if (oConnection != null)
                {
                    if (oConnection.Connection.IsConnected)
                    {
                        oConnection.Connection.Close();
                    }

                    oConnection = null;
                }
            }
            return strReturn;
        }
        #endregion

        #region DestinationSearchPerDomain
        /// <summary>
        /// Same flow as DestinationSearch, but matches by prefix and can prefix a domain. There is
        /// no UsersForGroup case here.
        /// </summary>
        public virtual string DestinationSearchPerDomain(string SearchValue, string SearchDomain, string Type, string Label, string ExtraData, string ConnectionString, string queryString)
        {
            string strReturn = "";
            string sSmartObjectName = "";
            string sSmartObjectMethodName = "";
            string sSmartObjectMethodLabelName = "";
            string sSmartObjectMethodMatch = "";

            switch (Type)
            {
                #region Select the SmartObject details
                case "User":
                    sSmartObjectName = "UMUser";
                    sSmartObjectMethodName = "Get_Users";
                    sSmartObjectMethodLabelName = "Label_Name";
                    sSmartObjectMethodMatch = "Name";
                    break;
                case "Group":
                    sSmartObjectName = "UMGroup";
                    sSmartObjectMethodName = "GetGroups";
                    sSmartObjectMethodMatch = "GroupName";
                    sSmartObjectMethodLabelName = "labelName";
                    break;
                case "Role":
                    sSmartObjectName = "UMRole";
                    sSmartObjectMethodName = "GetRoles";
                    sSmartObjectMethodMatch = "RoleName";
                    break;
                    #endregion
            }
            SmartObjectClientServer oConnection = new SmartObjectClientServer();
            try
            {
                // create the smartobject connection

                GeneralUtils.CreateSmartObjectClient(ref oConnection, ConnectionString);

                // Get the Smartobject
                SmartObject oSMO = oConnection.GetSmartObject(sSmartObjectName);
                oSMO.MethodToExecute = sSmartObjectMethodName;

                SourceCode.SmartObjects.Client.Filters.Or oFilter = new SourceCode.SmartObjects.Client.Filters.Or();

                // This is a StartsWith condition despite the variable name, so only values
                // beginning with the search text match.
                SourceCode.SmartObjects.Client.Filters.StartsWith oFilterContains = new SourceCode.SmartObjects.Client.Filters.StartsWith();
                SourceCode.SmartObjects.Client.Filters.PropertyExpression oFilterPropExp = null;
                oFilterPropExp = new SourceCode.SmartObjects.Client.Filters.PropertyExpression(sSmartObjectMethodMatch, SourceCode.SmartObjects.Client.PropertyType.Text);

                // A non-empty domain is joined with a backslash: SearchDomain "DOM" and
                // SearchValue "ab" give "DOM\ab". The combined value is then used everywhere
                // below, including the searchvalue attribute and BuildDestinationXML. A null
                // SearchDomain throws here and ends in the generic Error branch.
                if (SearchDomain.Length > 0)
                {
                    SearchValue = SearchDomain + @"\" + SearchValue;
                }

                SourceCode.SmartObjects.Client.Filters.ValueExpression oFilterValExp = new SourceCode.SmartObjects.Client.Filters.ValueExpression(SearchValue, SourceCode.SmartObjects.Client.PropertyType.Text);
                oFilterContains.Left = oFilterPropExp;
                oFilterContains.Right = oFilterValExp;

                // Only User gets the second condition, a Contains on DisplayName using the same
                // (possibly domain-prefixed) value.
                SourceCode.SmartObjects.Client.Filters.Contains oFilterSecond = null;

                if (Type == "User")
                {
                    oFilterSecond = new SourceCode.SmartObjects.Client.Filters.Contains();
                    SourceCode.SmartObjects.Client.Filters.PropertyExpression oFilterPropExp2 = new SourceCode.SmartObjects.Client.Filters.PropertyExpression("DisplayName", SourceCode.SmartObjects.Client.PropertyType.Text);
                    SourceCode.SmartObjects.Client.Filters.ValueExpression oFilterValExp2 = new SourceCode.SmartObjects.Client.Filters.ValueExpression(SearchValue, SourceCode.SmartObjects.Client.PropertyType.Text);
                    oFilterSecond.Left = oFilterPropExp2;
                    oFilterSecond.Right = oFilterValExp2;
                }

                oFilter.Left = oFilterContains;
                oFilter.Right = oFilterSecond;

                // Group and Role use only the prefix match on their match property. Group matches
                // GroupName here, whereas DestinationSearch matches Name.
                switch (Type)
                {
                    #region Create the SmartObject Filter
                    case "User":
                        oSMO.ListMethods[sSmartObjectMethodName].Filter = oFilter;
                        oSMO.ListMethods[sSmartObjectMethodName].InputProperties[sSmartObjectMethodLabelName].Value = Label;
                        break;
                    case "Group":
                        oSMO.ListMethods[sSmartObjectMethodName].InputProperties[sSmartObjectMethodLabelName].Value = Label;
                        oSMO.ListMethods[sSmartObjectMethodName].Filter = oFilterContains;
                        break;
                    case "Role":
                        oSMO.ListMethods[sSmartObjectMethodName].Filter = oFilterContains;
                        break;
                        #endregion
                }
                // Execute the smartobject and store the XML that is returned

                SourceCode.SmartObjects.Client.SmartObjectList oSMOList = oConnection.ExecuteList(oSMO);
                string destinationXml = "<Destinations searchvalue=\"" + SearchValue + "\"></Destinations>";
                if (oSMOList.SmartObjectsList.Count > 0)
                {
                    destinationXml = GeneralUtils.BuildDestinationXML(oSMOList.GetListXml().ToString(), Type, Label, SearchValue);
                }

                strReturn = destinationXml;
            }
            #region catch exceptions
            catch (AuthenticationException e)
            {
                XmlDocument xmlError = new XmlDocument();

                xmlError.LoadXml("<Error><brokerpackage></brokerpackage></Error>");

                xmlError.SelectSingleNode("/Error/brokerpackage").InnerText = GeneralUtils.BuildMessage(e);

                strReturn = xmlError.OuterXml;
            }

            catch (SmartObjectException e)
            {
                XmlDocument xmlError = new XmlDocument();

                xmlError.LoadXml("<Error><brokerpackage></brokerpackage></Error>");

                xmlError.SelectSingleNode("/Error/brokerpackage").InnerText = GeneralUtils.BuildMessageSOException(e);

                strReturn = xmlError.OuterXml;
            }
            catch (Exception e)
            {
                XmlDocument xmlError = new XmlDocument();

                xmlError.LoadXml("<Error></Error>");

                xmlError.SelectSingleNode("/Error").InnerText = e.Message.ToString();

                strReturn = xmlError.OuterXml;
            }
            #endregion
            finally
            {
                if (oConnection != null)
                {
                    if (oConnection.Connection.IsConnected)
                    {
                        oConnection.Connection.Close();
                    }

                    oConnection = null;
                }
            }
            return strReturn;
        }
        #endregion

        #region GetGuides
        /// <summary>
        /// Returns a Guides element holding up to two guide documents: a shared one under
        /// Guides/Concepts and one under Guides/{Type}, in that order. A missing or unreadable file
        /// is silently left out, so "&lt;Guides&gt;&lt;/Guides&gt;" is a valid empty result.
        /// </summary>
        public virtual string GetGuides(string Type, string Url)
        {

            /// Get the guides from the build directory
            /// also get the guides for the the Type
            string strReturn = "";
            string sNewPath = "";
            XmlDocument xeGuides = null;
            XmlTextReader xtrXML = null;
            XmlUrlResolver xurlCred = null;

            try
            {
                strReturn = "<Guides>";

                if (Url.LastIndexOf("/") != Url.Length - 1)
                {
                    Url = Url + "/";
                }

                #region Global Guide Files
                sNewPath = Url + "Guides/Concepts/ribbonGuide.xml";

                try
                {
                    xtrXML = new XmlTextReader(sNewPath);
                }
                catch
                {
                    xtrXML = null;
                }

                // Requests use the process's default credentials, and DTDs are refused while the
                // file is read.
                if (xtrXML != null)
                {
                    xurlCred = new XmlUrlResolver();
                    xeGuides = new XmlDocument();
                    xurlCred.Credentials = CredentialCache.DefaultCredentials;
                    xtrXML.XmlResolver = xurlCred;
                    xtrXML.DtdProcessing = DtdProcessing.Prohibit;

                    try
                    {
                        // Load is where the file is actually fetched and parsed. Any failure drops
                        // this guide, and because the append comes after Load, nothing partial is
                        // added.
                        xeGuides.Load(xtrXML);
                        // When the document has more than one top-level node, such as an XML
                        // declaration followed by the root, only the second node is taken so the
                        // declaration never lands inside Guides.
                        if (xeGuides.ChildNodes.Count > 1)
                        {
                            strReturn += xeGuides.ChildNodes[1].OuterXml;
                        }
                        else
                        {
                            strReturn += xeGuides.InnerXml;
                        }
                    }
                    catch
                    {
                        xtrXML = null;
                    }
                }
                #endregion

                #region Individual Guide Files
                // The reader is reset so the type-specific file cannot reuse the first reader.
                xtrXML = null;
                // Type is inserted into the path as given, for example
                // "Guides/Form/ribbonGuide.xml" for Type "Form".
                sNewPath = Url + @"Guides/" + Type + "/ribbonGuide.xml";

                try
                {
                    xtrXML = new XmlTextReader(sNewPath);
                }
                catch
                {
                    xtrXML = null;
                }

                if (xtrXML != null)
                {
                    xurlCred = new XmlUrlResolver();
                    xeGuides = new XmlDocument();
                    xurlCred.Credentials = CredentialCache.DefaultCredentials;
                    xtrXML.XmlResolver = xurlCred;
                    xtrXML.DtdProcessing = DtdProcessing.Prohibit;

                    try
                    {
                        xeGuides.Load(xtrXML);
                        if (xeGuides.ChildNodes.Count > 1)
                        {
                            strReturn += xeGuides.ChildNodes[1].OuterXml;
                        }
                        else
                        {
                            strReturn += xeGuides.InnerXml;
                        }

                    }
                    catch
                    {
                        xtrXML = null;
                    }
                }
                #endregion

                // Closing is only reached if nothing above threw. Otherwise the whole result is
                // replaced by an Error document.
                strReturn += "</Guides>";
            }
            catch (Exception ex)
            {
                XmlDocument xmlError = new XmlDocument();

                xmlError.LoadXml("<Error></Error>");

                xmlError.SelectSingleNode("/Error").InnerText = ex.Message.ToString();

                strReturn = xmlError.OuterXml;
            }
            finally
            {
                xeGuides = null;
                xtrXML = null;
                xurlCred = null;
            }


            return strReturn;
        }
        #endregion

        #region SaveObjectsForLaterUse
        /// <summary>
        /// Stores ThinClientData as a setting named Name in the category chosen by Type, with
        /// metadata holding Name, Icon and ReturnType. Returns &lt;return&gt;Name&lt;/return&gt; on
        /// success.
        /// </summary>
        public virtual string SaveObjectsForLaterUse(string UserName, string Name, string Description, string ThinClientData, string ThickClientData, string ConnectionString, int Type, string Client, string Icon, string ReturnType, string SecurityLabel)
        {

            string strReturn = "";
            XmlDocument xmlDoc = null;

            try
            {
                xmlDoc = new XmlDocument();
                // Parsing first means invalid XML fails before any server connection is opened.
                xmlDoc.LoadXml(ThinClientData);

                using (SettingClient setClient = new SettingClient())
                {
                    // With OwnsConnection set, disposing the client at the end of the using block
                    // also takes the connection down with it.
                    setClient.OwnsConnection = true;
                    setClient.CreateConnection();
                    setClient.Connection.Open(ConnectionString);

                    Guid itemId = Guid.NewGuid();

                    // GetObjectsForLaterUse reads these three elements back from the "BeltaTia"
                    // metadata, so their names must stay in step with that method.
                    XDocument metadata = new XDocument(
                        new XElement("Object",
                            new XElement("Name", Name),
                            new XElement("Icon", Icon),
                            new XElement("ReturnType", ReturnType)
                            )
                        );

                    // Type 1 selects the inline-function category. Every other value, including 0
                    // and negatives, selects the expression category.
                    if (Type == 1)
                    {
                        setClient.AddSetting("BeltaTia_InlineFunction", Name, "BeltaTia", xmlDoc, metadata);
                    }
                    else
                    {
                        setClient.AddSetting("BeltaTia_Expression", Name, "BeltaTia", xmlDoc, metadata);
                    }
                }

                strReturn = "<return></return>";

                XmlDocument xmlError = new XmlDocument();
                xmlError.LoadXml(strReturn);

                // Setting InnerText escapes the name, so a name such as "a<b" still yields
                // well-formed XML.
                xmlError.SelectSingleNode("return").InnerText = Name;

                strReturn = xmlError.OuterXml;
            }
            catch (SocketException ex)
            {
                // Socket error 10061 is reported with a fixed resource message. Any other socket
                // error passes its own message through.
                if (ex.ErrorCode == 10061)
                {
                    XmlDocument xmlError = new XmlDocument();

                    xmlError.LoadXml("<Error></Error>");

                    xmlError.SelectSingleNode("/Error").InnerText = Resources.K2Server;

                    strReturn = xmlError.OuterXml;
                }
                else
                {
                    XmlDocument xmlError = new XmlDocument();

                    xmlError.LoadXml("<Error></Error>");

                    xmlError.SelectSingleNode("/Error").InnerText = ex.Message;

                    strReturn = xmlError.OuterXml;
                }
            }
            catch (Exception e)
            {
                XmlDocument xmlError = new XmlDocument();

                xmlError.LoadXml("<Error></Error>");

                xmlError.SelectSingleNode("/Error").InnerText = e.Message;

                strReturn = xmlError.OuterXml;
            }
            finally
            {
                xmlDoc = null;
            }

            return strReturn;
        }
        #endregion

        #region GetObjectsForLaterUse
        /// <summary>
        /// Lists every setting in the Type's category as Objects/Object entries. Each entry has Id,
        /// Name, Icon and ReturnType, taken from the setting's identifier and its "BeltaTia"
        /// metadata.
        /// </summary>
        public virtual string GetObjectsForLaterUse(string UserName, string ConnectionString, int Type, string Client, string SecurityLabel)
        {

            string strReturn = "";
            XmlDocument xmlDoc = null;

            try
            {
                using (SettingClient setClient = new SettingClient())
                {
                    setClient.OwnsConnection = true;
                    setClient.CreateConnection();
                    setClient.Connection.Open(ConnectionString);

                    ListSetting<XDocument> sett = null;

                    if (Type == 1)
                    {
                        // The false argument skips loading each item's stored XML, since only the
                        // metadata is needed for the list.
                        sett = setClient.GetSetting<XDocument>("BeltaTia_InlineFunction", false); // Don't need the data to be loaded.
                    }
                    else
                    {
                        sett = setClient.GetSetting<XDocument>("BeltaTia_Expression", false); // Don't need the data to be loaded.
                    }

                    strReturn = "<Objects></Objects>";

                    xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(strReturn);

                    // Each entry relies on the metadata root having Name, Icon and ReturnType
                    // children. If one is missing, .Value throws and the whole call returns an
                    // Error document instead of a partial list.
                    foreach (Setting<XDocument> setting in sett)
                    {
                        XDocument meta = setting.GetMetadata("BeltaTia");

                        XmlNode xnd = xmlDoc.CreateElement("Object");

                        XmlNode xndId = xmlDoc.CreateElement("Id");
                        xndId.InnerText = setting.UniqueIdentifier;
                        xnd.AppendChild(xndId);

                        XmlNode xndName = xmlDoc.CreateElement("Name");
                        xndName.InnerText = meta.Root.Element("Name").Value;
                        xnd.AppendChild(xndName);

                        XmlNode xndIcon = xmlDoc.CreateElement("Icon");
                        xndIcon.InnerText = meta.Root.Element("Icon").Value;
                        xnd.AppendChild(xndIcon);

                        XmlNode xndReturn = xmlDoc.CreateElement("ReturnType");
                        xndReturn.InnerText = meta.Root.Element("ReturnType").Value;
                        xnd.AppendChild(xndReturn);

                        xmlDoc.SelectSingleNode("Objects").AppendChild(xnd);
                    }
                }

                // An empty category gives just the Objects element with no children.
                strReturn = xmlDoc.OuterXml;

            }
            catch (SocketException ex)
            {
                if (ex.ErrorCode == 10061)
                {
                    XmlDocument xmlError = new XmlDocument();

                    xmlError.LoadXml("<Error></Error>");

                    xmlError.SelectSingleNode("/Error").InnerText = Resources.K2Server;

                    strReturn = xmlError.OuterXml;
                }
                else
                {
                    XmlDocument xmlError = new XmlDocument();

                    xmlError.LoadXml("<Error></Error>");

                    xmlError.SelectSingleNode("/Error").InnerText = ex.Message;

                    strReturn = xmlError.OuterXml;
                }
            }
            catch (Exception e)
            {
                XmlDocument xmlError = new XmlDocument();

                xmlError.LoadXml("<Error></Error>");

                xmlError.SelectSingleNode("/Error").InnerText = e.Message.ToString();

                strReturn = xmlError.OuterXml;
            }
            finally
            {
                xmlDoc = null;
            }

            return strReturn;
        }
        #endregion

        #region GetObjectForLaterUse
        /// <summary>
        /// Fetches one stored item by Name from the Type's category and returns its XML root as
        /// text.
        /// </summary>
        public virtual string GetObjectForLaterUse(string UserName, string ConnectionString, string Name, int Type, string SecurityLabel)
        {
            string strReturn = "";

            try
            {
                using (SettingClient setClient = new SettingClient())
                {
                    setClient.OwnsConnection = true;
                    setClient.CreateConnection();
                    setClient.Connection.Open(ConnectionString);

                    Setting<XDocument> sett = null;

                    if (Type == 1)
                    {
                        sett = setClient.GetSetting<XDocument>("BeltaTia_InlineFunction", Name);
                    }
                    else
                    {
                        sett = setClient.GetSetting<XDocument>("BeltaTia_Expression", Name);
                    }

                    // A null lookup leaves strReturn empty, so callers get "" rather than an Error
                    // document when the setting itself is absent.
                    if (sett != null)
                    {
                        XDocument doc = new XDocument();

                        // The out parameter replaces the placeholder document created above. When
                        // no "BeltaTia" value exists, the thrown message becomes the Error text
                        // through the generic catch.
                        if (sett.TryGetValue("BeltaTia", out doc))
                        {
                            strReturn = doc.Root.ToString();
                        }
                        else
                        {
                            throw new Exception("Item not found");
                        }
                    }
                }
            }
            catch (SocketException ex)
            {
                if (ex.ErrorCode == 10061)
                {
                    XmlDocument xmlError = new XmlDocument();

                    xmlError.LoadXml("<Error></Error>");

                    xmlError.SelectSingleNode("/Error").InnerText = Resources.K2Server;

                    strReturn = xmlError.OuterXml;
                }
                else
                {
                    XmlDocument xmlError = new XmlDocument();

                    xmlError.LoadXml("<Error></Error>");

                    xmlError.SelectSingleNode("/Error").InnerText = ex.Message;

                    strReturn = xmlError.OuterXml;
                }
            }
            catch (Exception e)
            {
                XmlDocument xmlError = new XmlDocument();

                xmlError.LoadXml("<Error></Error>");

                xmlError.SelectSingleNode("/Error").InnerText = e.Message.ToString();

                strReturn = xmlError.OuterXml;
            }

            return strReturn;
        }
        #endregion

        #region DeleteObjectForLaterUse
        /// <summary>
        /// Deletes the named item from the Type's category. Success returns an empty string, and
        /// only failures return an Error document, so callers must treat "" as success.
        /// </summary>
        public virtual string DeleteObjectForLaterUse(string UserName, string ConnectionString, string Name, int Type, string SecurityLabel)
        {

            string strReturn = "";

            try
            {
                using (SettingClient setClient2 = new SettingClient())
                {
                    setClient2.OwnsConnection = true;
                    setClient2.CreateConnection();
                    setClient2.Connection.Open(ConnectionString);

                    if (Type == 1)
                    {
                        setClient2.DeleteSetting("BeltaTia_InlineFunction", Name);
                    }
                    else
                    {
                        setClient2.DeleteSetting("BeltaTia_Expression", Name);
                    }
                }
            }
            catch (SocketException ex)
            {
                if (ex.ErrorCode == 10061)
                {
                    XmlDocument xmlError = new XmlDocument();

                    xmlError.LoadXml("<Error></Error>");

                    xmlError.SelectSingleNode("/Error").InnerText = Resources.K2Server;

                    strReturn = xmlError.OuterXml;
                }
                else
                {
                    XmlDocument xmlError = new XmlDocument();

                    xmlError.LoadXml("<Error></Error>");

                    xmlError.SelectSingleNode("/Error").InnerText = ex.Message;

                    strReturn = xmlError.OuterXml;
                }
            }
            catch (Exception e)
            {
                XmlDocument xmlError = new XmlDocument();

                xmlError.LoadXml("<Error></Error>");

                xmlError.SelectSingleNode("/Error").InnerText = e.Message.ToString();

                strReturn = xmlError.OuterXml;

            }

            return strReturn;
        }

        #endregion

        /// <summary>
        /// Returns the string form of the workflow run-as identifier for a user and password, or an
        /// Error document. HostserverConnectionString only supplies Host and Port. The login itself
        /// is built fresh as a non-integrated primary login with the given credentials and security
        /// label.
        /// </summary>
        public virtual string GetSecurityToken(string HostserverConnectionString, string UserName, string Password, string SecurityLabel)
        {
            string strReturn = "";
            try
            {

                SCConnectionStringBuilder connBuilder = new SCConnectionStringBuilder();
                connBuilder.ConnectionString = HostserverConnectionString;
                connBuilder.SecurityLabelName = SecurityLabel;
                connBuilder.IsPrimaryLogin = true;

                SCConnectionStringBuilder bldr;
                bldr = new SCConnectionStringBuilder();
                bldr.SecurityLabelName = SecurityLabel;
                bldr.UserID = UserName;
                bldr.Password = Password;
                // AuthData is cleared and Integrated is turned off so the explicit UserID and
                // Password are what the new connection string carries.
                bldr.AuthData = "";
                bldr.Host = connBuilder.Host;
                bldr.Port = connBuilder.Port;
                bldr.Integrated = false;
                bldr.IsPrimaryLogin = true;

                SecurityManagementAPI oConnection = new SecurityManagementAPI();
                SourceCode.Workflow.Management.WorkflowManagementServer oWFConnection = null;
                try
                {
                    oConnection.CreateConnection();
                    // Opening this connection with the credential-bearing string happens before
                    // the workflow call, so a failure here throws before any identifier is
                    // requested.
                    oConnection.Connection.Open(bldr.ConnectionString);

                    oWFConnection = new SourceCode.Workflow.Management.WorkflowManagementServer(connBuilder.Host, connBuilder.Port);
                    oWFConnection.Open();
                    // The identifier request reuses the user, password and label values stored on
                    // bldr.
                    strReturn = oWFConnection.GetWorkflowRunAsIdentifier(bldr.UserID, bldr.Password, bldr.SecurityLabelName).ToString();
                }
                finally
                {
                    if (oWFConnection != null && oWFConnection.Connection.IsConnected)
                    {
                        oWFConnection.Connection.Close();
                    }
                    if (oConnection.Connection != null && oConnection.Connection.IsConnected)
                    {
                        oConnection.Connection.Close();
                    }
                }
            }
            catch (SocketException ex)
            {
                if (ex.ErrorCode == 10061)
                {
                    XmlDocument xmlError = new XmlDocument();

                    xmlError.LoadXml("<Error></Error>");

                    xmlError.SelectSingleNode("/Error").InnerText = Resources.K2Server;

                    strReturn = xmlError.OuterXml;
                }
                else
                {
                    XmlDocument xmlError = new XmlDocument();

                    xmlError.LoadXml("<Error></Error>");

                    xmlError.SelectSingleNode("/Error").InnerText = ex.Message;

                    strReturn = xmlError.OuterXml;
                }
            }
            catch (Exception ex1)
            {
                XmlDocument xmlError1 = new XmlDocument();
                xmlError1.LoadXml("<Error></Error>");

                // The inner exception's message is preferred when one exists, so a wrapped server
                // error is shown in place of the outer wrapper's text.
                if (ex1.InnerException != null)
                {
                    xmlError1.SelectSingleNode("/Error").InnerText = ex1.InnerException.Message.ToString();
                }
                else
                {
                    xmlError1.SelectSingleNode("/Error").InnerText = ex1.Message.ToString();
                }

                strReturn = xmlError1.OuterXml;
                xmlError1 = null;

            }

            return strReturn;
        }

        #region Versioned Methods
        /// <summary>
        /// Loads ContextClass from ContextAssembly through reflection and invokes ContextMethod
        /// with four string arguments. It returns the method's result as text, or
        /// GeneralUtils.BuildErrorFromException output on any failure. QueryString is not read
        /// here.
        /// </summary>
        public virtual string GetOnDemandContextData(string QueryString, string Data, string ConnectionString, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type)
        {
            object o = null;
            string strReturn = "";

            try
            {

                o = ReflectionUtils.GetAssemblyTypeInstance(ContextAssembly, ContextClass);
                ContextPlugin.FrameWorkPlugin c = new ContextPlugin.FrameWorkPlugin();

                // The target method must accept exactly four parameters matching the order built
                // below, or the invoke fails and the error path is taken.
                System.Reflection.MethodInfo mi = ReflectionUtils.GetMethodByType(o.GetType(), ContextMethod);

                object[] objParams = null;

                // The argument order is fixed as Name, Type, Data, ConnectionString.
                objParams = new object[4];
                objParams[0] = Convert.ChangeType(Name, typeof(string));
                objParams[1] = Convert.ChangeType(Type, typeof(string));
                objParams[2] = Convert.ChangeType(Data, typeof(string));
                objParams[3] = Convert.ChangeType(ConnectionString, typeof(string));


                // Exceptions raised inside the invoked method arrive wrapped in a
                // TargetInvocationException. A null return value makes ToString throw, which also
                // ends in the error path.
                strReturn = mi.Invoke(o, objParams).ToString().ToString();
            }
            catch (Exception ex)
            {
                // strReturn is still empty whenever this runs, because it is only assigned after a
                // successful invoke, so the result is just the built error text.
                strReturn = strReturn + GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                o = null;
            }

            return strReturn;
        }
        #endregion
    }
}
