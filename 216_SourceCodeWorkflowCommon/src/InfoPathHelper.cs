using System;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;

namespace SourceCode.Workflow.Common
{
    /// <summary>
    /// This class provides methods and properties for 
    /// InfoPath related functionality.
    /// </summary>
    public class InfoPathHelper
    {
        #region constants

        /// <summary>
        /// These are writable static fields, not constants. Every method reads their current value
        /// at call time.
        /// </summary>
        public static string XsnLibraryTitle = "K2 InfoPath Form Templates";
        public static string K2NodeName = "_K2";
        public static string DefaultXmlFieldName = "K2InfoPathSchema";
        public static string DefaultTaskFormFinishedFieldName = "InfoPathTaskFormFinished";
        public static string DefaultTaskFormName = "InfoPathTaskFormName";
        public static string SleepActionName = "Sleep";
        public static string SleepActionDataFieldName = "Action Sleep";
        public static string RedirectActionName = "Redirect";
        public static string RedirectActionDataFieldName = "Action Redirect";
        public static string DefaultDataConnectionLibraryName = "K2 Data Connections";
        public static string InfoPathServiceSubFolderName = "InfoPath Web Service";
        public static string SubmitWorkflowDcFileName = "Submit Workflow";
        public static string GetActionsDcFileName = "Get Actions";
        public static string CanISubmitDcFileName = "Can I Submit";
        public static string ExecuteSoMethodDcFileName = "Execute Smart Object Method";
        public static string SubmitWorkflowOperationName = "SubmitInfoPathData";
        public static string GetActionsOperationName = "GetInfoPathTaskActions";
        public static string CanISubmitOperationName = "CanISubmit";
        public static string ExecuteSoMethodOperationName = "ExecuteSmartObjectMethod";
        public static string DeploymentPathToken = "$DeploymentPath$";
        public static string URNwithFileVersionToken = "$URNwithFileVersion$";
        public static string URN = "urn:schemas-microsoft-com:office:infopath:Template1:";
        public static string InfoPathServiceNamespace = "http://www.sourcecode.co.za/webservices/RuntimeServices";
        public static string UdcUrl = "http://schemas.microsoft.com/office/infopath/2006/udc";
        public static string UdcPrefix = "udc";
        #endregion

        #region Methods

        /// <summary>
        /// This method extracts the _K2 node from 
        /// the infopath form xml DOM object. If
        /// the _K2 node cannot be located it returns
        /// null.
        /// </summary>
        /// <param name="ipForm"></param>
        /// <returns></returns>
        public static XmlNode GetK2Node(XmlDocument ipForm)
        {
            if (ipForm == null)
            {
                return null; // Return null, we don't know where to start looking for the '_K2'.
            }

            // Retrieve the root node's namespaces and their values.
            Dictionary<string, string> namespaceList = XmlHelper.GetDocumentElementNamespaces(ipForm).GetNamespacesInScope(XmlNamespaceScope.All) as Dictionary<string, string>;

            // Search for the '_K2' node in any of the root node's namespaces.
            foreach (string nsValue in namespaceList.Values)
            {
                // If we where able to find the '_K2' node in the current/selected namespace, return it.
                if (ipForm.GetElementsByTagName(K2NodeName, nsValue).Count > 0)
                {
                    // Returns the first match in document order, from the first root namespace in
                    // which the element appears.
                    return ipForm.GetElementsByTagName(K2NodeName, nsValue).Item(0);
                }
            }

            return null; // Could not find the '_K2' node in the XML.
        }

        /// <summary>
        /// This method sets the value for a specific
        /// _K2 element.
        /// </summary>
        /// <param name="k2Node">The _K2 node from the infopath xml.</param>
        /// <param name="fieldName">Name of the field to set the value for.</param>
        /// <param name="value">The value to set.</param>
        /// <returns>Returns true if the value was set succesfully.</returns>
        public static bool SetK2FieldValue(XmlNode k2Node, string fieldName, string value)
        {
            // An empty field name is rejected. Missing child elements are handled below.
            if (k2Node == null || fieldName.Length == 0)
            {
                return false;
            }

            if (value == null)
            {
                value = String.Empty;
            }

            try
            {
                // Create the namespace manager from the _K2 node namespace,
                // we need this to successfully locate the _K2 node's child
                // elements.
                XmlNamespaceManager xNM = new XmlNamespaceManager(k2Node.OwnerDocument.NameTable);
                // The child element must be in the same namespace as the _K2 node and must be its
                // direct child.
                xNM.AddNamespace(k2Node.Prefix, k2Node.NamespaceURI);

                // Add the prefix to the field name, we need this to locate the
                // _K2 node's child element with the field name.
                string xPathFieldName = k2Node.Prefix + ":" + fieldName;

                // Updates only an existing element and never creates one.
                if (k2Node.SelectSingleNode(xPathFieldName, xNM) != null)
                {
                    k2Node.SelectSingleNode(xPathFieldName, xNM).InnerText = value;
                    return true; // Successfully set the value.
                }

                return false; // The _K2 child element did not exist.
            }
            catch
            {
                // An unknown exception occurred.
                return false; // Could not set the value.
            }
        }

        public static string GetK2FieldValue(XmlNode k2Node, string fieldName)
        {
            if (k2Node == null || String.IsNullOrEmpty(fieldName))
            {
                return string.Empty;
            }

            // Uses the same lookup as SetK2FieldValue, but exceptions propagate instead of being
            // caught. The result is trimmed.
            XmlNamespaceManager xNM = new XmlNamespaceManager(k2Node.OwnerDocument.NameTable);
            xNM.AddNamespace(k2Node.Prefix, k2Node.NamespaceURI);
            string xPathFieldName = k2Node.Prefix + ":" + fieldName;

            if (k2Node.SelectSingleNode(xPathFieldName, xNM) == null)
            {
                return string.Empty;
            }

            return k2Node.SelectSingleNode(xPathFieldName, xNM).InnerText.Trim();
        }

        /// <summary>
        /// This method splits the connectionString argument on 
        /// the ';' character into name value pairs, then places
        /// each name value pair in a dictionary object.
        /// </summary>
        /// <param name="connectionString">The K2Connect Service 
        /// SharePoint Publisher connection string.</param>
        /// <returns>Returns a dictionary object populated with the 
        /// settings from the connection string. Key = Setting Name, 
        /// Value = Setting Value.</returns>
        public static Dictionary<string, string> GetConnectionSettings(string connectionString)
        {
            Dictionary<string, string> connectionSettings = new Dictionary<string, string>();

            if (String.IsNullOrEmpty(connectionString))
            {
                return connectionSettings;
            }

            // Splits into "name=value" pairs. Keys are trimmed and lowercased, and only the first
            // occurrence of a key is kept. For example, "K2Server=a; k2server=b" gives
            // {"k2server": "a"}.
            string[] settings = connectionString.Split(';');
            if (settings == null || settings.Length == 0)
            {
                return connectionSettings;
            }

            foreach (string setting in settings)
            {
                // We are looking for the '=' character in the 
                // setting string to split the string and extract the
                // key and value.
                if (setting.Contains("="))
                {
                    string[] nameValuePair = setting.Split('=');
                    string key = nameValuePair.GetValue(0).ToString().Trim().ToLower();

                    // Check that the connection settings dictionary does
                    // not already contain this key, a dictionary key should include
                    // a value, but can't be empty.
                    if (!String.IsNullOrEmpty(key))
                    {
                        if (!connectionSettings.ContainsKey(key))
                        {
                            // Only the text between the first and second '=' is kept, so "x=b=c"
                            // stores "b".
                            string value = nameValuePair.GetValue(1).ToString().Trim();
                            connectionSettings.Add(key, value);
                        }
                    }
                }
            }

            return connectionSettings;
        }

        /// <summary>
        /// This method retrieves the k2server setting value from the
        /// Connection Settings dictionary object and returns its value.
        /// An empty string is returned if the k2server setting
        /// does not exist.
        /// </summary>
        /// <param name="connectionSettings">Dictionary of settings.</param>
        /// <returns>Returns a string value of the k2server setting,
        /// or an empty string if the setting cannot be found.</returns>
        public static string GetK2ServerName(Dictionary<string, string> connectionSettings)
        {
            if (connectionSettings == null || connectionSettings.Count == 0)
            {
                return string.Empty;
            }

            // The key must be lowercase because GetConnectionSettings lowercases every key.
            if (!connectionSettings.ContainsKey("k2server"))
            {
                return string.Empty;
            }

            return connectionSettings["k2server"];
        }

        /// <summary>
        /// This method retrieves the k2process setting value from the
        /// Connection Settings dictionary object and returns its value.
        /// An empty string is returned if the k2process setting
        /// does not exist.
        /// </summary>
        /// <param name="connectionSettings">Dictionary of settings.</param>
        /// <returns>Returns a string value of the k2process setting,
        /// or an empty string if the setting cannot be found.</returns>
        public static string GetK2ProcessName(Dictionary<string, string> connectionSettings)
        {
            if (connectionSettings == null || connectionSettings.Count == 0)
            {
                return string.Empty;
            }

            if (!connectionSettings.ContainsKey("k2process"))
            {
                return string.Empty;
            }

            return connectionSettings["k2process"];
        }

        /// <summary>
        /// This method retrieves the xmlfieldname setting value from the
        /// Connection Settings dictionary object and returns its value.
        /// The default XML field name is returned if the xmlfieldname
        /// setting does not exist.
        /// </summary>
        /// <param name="connectionSettings">Dictionary of settings.</param>
        /// <returns>Returns a string value of the xmlfieldname setting,
        /// or the default XML field name if the setting cannot be found.</returns>
        public static string GetXmlFieldName(Dictionary<string, string> connectionSettings)
        {
            // An empty dictionary returns an empty string. A dictionary without the key returns
            // DefaultXmlFieldName.
            if (connectionSettings == null || connectionSettings.Count == 0)
            {
                return string.Empty;
            }

            if (!connectionSettings.ContainsKey("xmlfieldname"))
            {
                return DefaultXmlFieldName;
            }

            return connectionSettings["xmlfieldname"];
        }
        
        /// <summary>
        /// Extracts the Smart Object method XML element from the InfoPath XML document.
        /// </summary>
        /// <param name="infoPathXml">The InfoPath XML document as an object instance.</param>
        /// <returns>Returns the Smart Object method XML element, as an XmlDocument instance.</returns>
        public static XmlDocument GetSmartObjectMethodXMLFromMainDataSource(XmlDocument infoPathXml, string methodName)
        {
            //Method name must have underscores instead of spaces
            XmlNode smartObjectMethodNode = null;
            Dictionary<string, string> namespaceList = XmlHelper.GetDocumentElementNamespaces(infoPathXml).GetNamespacesInScope(XmlNamespaceScope.All) as Dictionary<string, string>;
            // Element names use underscores, so "Get List" becomes "Get_List".
            methodName = methodName.Replace(" ", "_");

            // Precondition: the element must exist in one of the root namespaces. With no break,
            // the last matching namespace determines the prefix.
            foreach (string nsValue in namespaceList.Values)
            {
                // If we where able to find the method Smartobject node in the current/selected namespace, return the list.
                if (infoPathXml.GetElementsByTagName(methodName, nsValue).Count > 0)
                {
                    smartObjectMethodNode = infoPathXml.GetElementsByTagName(methodName, nsValue).Item(0);
                }
            }
            XmlNamespaceManager nSManager = new XmlNamespaceManager(smartObjectMethodNode.OwnerDocument.NameTable);
            nSManager.AddNamespace(smartObjectMethodNode.Prefix, smartObjectMethodNode.NamespaceURI);

            // Searches descendants anywhere in the document and takes the first match.
            string xPathSO = "//" + smartObjectMethodNode.Prefix + ":" + methodName;
            XmlDocument smartObjectMethodDoc = new XmlDocument();

            // Every occurrence of "prefix:" is removed from the copied XML, including occurrences
            // in text content.
            smartObjectMethodDoc.InnerXml = infoPathXml.SelectSingleNode(xPathSO, nSManager).OuterXml.Replace(smartObjectMethodNode.Prefix+":", "");
            return smartObjectMethodDoc;
        }

        /// <summary>
        /// This method select all the Smart Object method elements from the DOM
        /// object supplied, and returns a list of method elements within a List class
        /// </summary>
        /// <param name="node">The DOM object to use in the selection</param>
        /// <returns>Returns a List class instance containing all the method elements in the DOM object</returns>
        public static List<String> GetSmartObjectMethodNames(XmlNode node)
        {
            List<string> soMethods = new List<string>();

            // "//Method" is evaluated from the document root, whatever node is passed, and matches
            // only unprefixed Method elements.
            foreach (XmlNode method in node.SelectNodes("//Method"))
            {
                soMethods.Add(method.InnerText);
            }

            return soMethods;

        }

        public static string GetDefaultXmlFieldValue(string xmlFieldMetaData, string deploymentPath, string deploymentFileVersion)
        {
            // An empty string also raises ArgumentNullException.
            if (String.IsNullOrEmpty(xmlFieldMetaData)) { throw new ArgumentNullException("xmlFieldMetaData"); }

            // Strip white space at head and tail of string
            xmlFieldMetaData = xmlFieldMetaData.Trim();

            // No tokens, we just return the metadata presented, assuming the caller knows what is being passed back.
            // else we use it to produce something more meaningful, although fragile in nature.
            if (xmlFieldMetaData.Contains(DeploymentPathToken))
            {
                // The item's deployment path token is going to be used, so we remove any trailing slashes
                if (deploymentPath.LastIndexOf('/') == (deploymentPath.Length - 1))
                {
                    // Removes one trailing slash, so "/sites/a/" becomes "/sites/a" before
                    // substitution.
                    deploymentPath = deploymentPath.Remove(deploymentPath.Length - 1);
                }
                xmlFieldMetaData = xmlFieldMetaData.Replace(DeploymentPathToken, deploymentPath);
            }

            if (xmlFieldMetaData.Contains(URNwithFileVersionToken))
            {
                // Replaces every occurrence of the token.
                xmlFieldMetaData = xmlFieldMetaData.Replace(URNwithFileVersionToken, deploymentFileVersion);
            }

            return xmlFieldMetaData;
        }

        public static bool IsWellFormedXmlString(string Xml)
        {
            using (XmlTextReader xmlTextReader = new XmlTextReader(new System.IO.StringReader(Xml)))
            {
                // A null resolver means external DTDs and entities are not fetched while parsing.
                xmlTextReader.XmlResolver = null;
                try
                {
                    // Reads to the end, so the whole document must be well-formed. Only
                    // XmlException yields false.
                    while (xmlTextReader.Read()) { }
                    return true;
                }
                catch (XmlException)
                {
                    return false;
                }
                finally
                {
                    xmlTextReader.Close();
                }
            }
        }

        public static string GetSiteWidePermissionsXmlForFormsLibItem(string spSiteUrl, string formsLibTitle, string fileName, params string[] users)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<Group>");
            sb.AppendLine("<SharePointPeopleAndGroupsItem Type=\"MANAGEPERMISSIONS\">");
            sb.AppendLine("<Url>");
            // Values are concatenated verbatim. Callers must pass text that is already
            // XML-escaped.
            sb.AppendLine("<SharePointSite>" + spSiteUrl + "</SharePointSite>");
            sb.AppendLine("<SharePointList>" + formsLibTitle + "</SharePointList>");
            sb.AppendLine("<SharePointFolder></SharePointFolder>");
            sb.AppendLine("<SharePointListItem>" + fileName + "</SharePointListItem>");
            sb.AppendLine("<SharePointGroup></SharePointGroup>");
            sb.AppendLine("</Url>");
            sb.AppendLine("<SharePointItemType>SHAREPOINTLISTITEM</SharePointItemType>");
            sb.AppendLine("<UserOrGroupCollection>");
            // With no users, the collection element is written empty.
            foreach (string user in users)
            {
                sb.AppendLine("<UserOrGroup>");
                sb.AppendLine("<LoginName>" + user + "</LoginName> ");
                sb.AppendLine("<Type>UserOrGroup</Type>");
                sb.AppendLine("</UserOrGroup>");
            }
            sb.AppendLine("</UserOrGroupCollection>");
            // The fixed permission set breaks inheritance, assigns Design and Approve, and revokes
            // every other listed level.
            sb.Append(@"<K2SharePointItemCollection /> 
  <K2UserOrGroupCollection /> 
  <BreakRoleInheritance>True</BreakRoleInheritance> 
  <CopyRoleAssignments>False</CopyRoleAssignments> 
  <RevokeDefinitions>False</RevokeDefinitions> 
  <AssignSiteMemberPermission>False</AssignSiteMemberPermission> 
 <SharePointPermissionCollection>
 <SharePointPermission>
  <Name>Full Control</Name> 
  <Type>REVOKE</Type> 
  </SharePointPermission>
 <SharePointPermission>
  <Name>Design</Name> 
  <Type>ASSIGN</Type> 
  </SharePointPermission>
 <SharePointPermission>
  <Name>Manage Hierarchy</Name> 
  <Type>REVOKE</Type> 
  </SharePointPermission>
 <SharePointPermission>
  <Name>Approve</Name> 
  <Type>ASSIGN</Type> 
  </SharePointPermission>
 <SharePointPermission>
  <Name>Contribute</Name> 
  <Type>REVOKE</Type> 
  </SharePointPermission>
 <SharePointPermission>
  <Name>Read</Name> 
  <Type>REVOKE</Type> 
  </SharePointPermission>
 <SharePointPermission>
  <Name>Restricted Read</Name> 
  <Type>REVOKE</Type> 
  </SharePointPermission>
 <SharePointPermission>
  <Name>View Only</Name> 
  <Type>REVOKE</Type> 
  </SharePointPermission>
  </SharePointPermissionCollection>
  </SharePointPeopleAndGroupsItem>
</Group>");
            return sb.ToString();
        }



        #endregion

        /// <summary>
        /// This method provides the result set for the information path client. Given the XmlDocument
        /// it will construct the Smart Object service class and execute one of more of the method of this service
        /// based on the information provided to it in the document.
        /// </summary>
        /// <param name="soInputs"></param>
        /// <returns></returns>
        public XmlDocument GetInfoPathMethodResultSet(XmlDocument soInputs)
        {
            // The whole request is handled by InfoPathSOMethodExecuter, based on the input
            // document.
            InfoPathSOMethodExecuter infoPathSoMethodExecuter = new InfoPathSOMethodExecuter(soInputs);
            return infoPathSoMethodExecuter.ExecuteMethod();
        }
    }
}
