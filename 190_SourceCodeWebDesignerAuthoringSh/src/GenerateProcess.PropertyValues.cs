/*
 * Builds and fills a generated workflow process object from an XML description, and stores process
 * data through SQL Server stored procedures. SetPropertyValue and SetPropertySubValue read a
 * property descriptor node, turn its text into the target property's type and assign it by
 * reflection. Values come from the node's own Value, from the instance field xmlProcess at an
 * XPath (through GetXmlValue), or from an object built from an Assembly/Object pair whose nested
 * Property nodes are filled recursively. CreateWorkingHours and CreateActivityXMLFields copy the
 * Process/WorkingHours and Process/Activities sections of a process document into a DefaultProcess
 * passed by reference. SaveProcessStatus and SaveProcessXml each open their own connection, run
 * one stored procedure and close the connection in a finally block.
 */
namespace SourceCode.WebDesigner.Authoring.SharePoint
{
    #region using
    using SourceCode.WebDesigner.Utils;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using Xoml = SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Management;
    using System.Xml.Linq;
    using System.Globalization;

    #endregion
    public partial class GenerateProcess
    {
        #region Methods to set the values once a Defaul process object is generated

        /// <summary>
        /// Private method to set properties on the default object
        /// </summary>
        /// <param name="procDef"></param>
        /// <param name="PropertyNode"></param>
        private void SetPropertyValue(object procDef, XmlNode PropertyNode)
        {
            //Get the instance of the property to be set
            PropertyInfo propInfo = procDef.GetType().GetProperty(PropertyNode.SelectSingleNode("Name").InnerText);
            // If the target object has no public property with the text of the Name child,
            // GetProperty returns null and reading PropertyType throws NullReferenceException, so
            // every descriptor must name an existing property.
            Type propertyType = propInfo.PropertyType;
            object propertyValue = null;
            // PropValue holds the raw text before conversion, so the empty-text defaults below can
            // replace it before Convert.ChangeType sees it.
            string PropValue = "";

            // Without an Assembly child the value is a simple one, chosen by the property type's
            // full name. With an Assembly child, an enum value or a whole object is built by
            // reflection instead.
            if (PropertyNode.SelectSingleNode("Assembly") == null)
            {
                // The match is on the exact full type name, e.g. an int property reports
                // "System.Int32", a bool property "System.Boolean".
                switch (propertyType.FullName)
                {
                    case "SourceCode.Workflow.Authoring.K2Field":
                        // ProcessXML must read "true" in any letter case; the XPath is then run
                        // against xmlProcess rather than taking the node's own Value.
                        if ((PropertyNode.SelectSingleNode("ProcessXML") != null) && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            // GetXmlValue returns an empty string when the XPath matches nothing,
                            // so a missing source node yields a K2Field wrapping "" instead of an
                            // exception.
                            propertyValue = Convert.ChangeType(new K2Field(new ValueTypePart(GetXmlValue(this.xmlProcess, XPath))), propertyType);
                        }
                        else
                            propertyValue = Convert.ChangeType(new K2Field(new ValueTypePart(PropertyNode.SelectSingleNode("Value").InnerText)), propertyType);
                        break;
                    case "System.Boolean":
                        if ((PropertyNode.SelectSingleNode("ProcessXML") != null) && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            PropValue = GetXmlValue(this.xmlProcess, XPath);
                            // Empty text is replaced by "false" because Convert.ChangeType cannot
                            // turn "" into a Boolean and would throw FormatException. Non-empty
                            // text must be "true" or "false" in any case, e.g. "TRUE" gives true,
                            // while "1" throws.
                            if (PropValue == "")
                            {
                                PropValue = "false";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        else
                        {
                            // The Value child is required on this route; if it is absent
                            // SelectSingleNode returns null and reading InnerText throws.
                            PropValue = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (PropValue == "")
                            {
                                PropValue = "false";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        break;
                    case "System.int":
                        if ((PropertyNode.SelectSingleNode("ProcessXML") != null) && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            PropValue = GetXmlValue(this.xmlProcess, XPath);
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        else
                        {
                            PropValue = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        break;
                    // Empty text becomes "0". Other text is parsed with the current culture and
                    // must fit a 16-bit range, e.g. "40000" throws OverflowException.
                    case "System.Int16":
                        if ((PropertyNode.SelectSingleNode("ProcessXML") != null) && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            PropValue = GetXmlValue(this.xmlProcess, XPath);
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        else
                        {
                            PropValue = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        break;
                    // Same defaulting as the other integer cases: "" becomes 0 and "15" becomes
                    // 15; non-numeric text throws FormatException.
                    case "System.Int32":
                        if ((PropertyNode.SelectSingleNode("ProcessXML") != null) && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            PropValue = GetXmlValue(this.xmlProcess, XPath);
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        else
                        {
                            PropValue = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        break;
                    // 64-bit variant of the same pattern; empty text still defaults to 0.
                    case "System.Int64":
                        if ((PropertyNode.SelectSingleNode("ProcessXML") != null) && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            PropValue = GetXmlValue(this.xmlProcess, XPath);
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        else
                        {
                            PropValue = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        break;
                    // Guid does not implement IConvertible, so ChangeType cannot parse a string
                    // into it; the text is first parsed by the Guid constructor, which throws
                    // FormatException on malformed input. Empty text gives Guid.Empty.
                    case "System.Guid":
                        if ((PropertyNode.SelectSingleNode("ProcessXML") != null) && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            PropValue = GetXmlValue(this.xmlProcess, XPath);
                            if (PropValue == "")
                                propertyValue = Convert.ChangeType(Guid.Empty, propertyType);
                            else
                                propertyValue = Convert.ChangeType(new Guid(PropValue), propertyType);
                        }
                        else
                        {
                            PropValue = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (PropValue == "")
                                propertyValue = Convert.ChangeType(Guid.Empty, propertyType);
                            else
                                propertyValue = Convert.ChangeType(new Guid(PropValue), propertyType);
                        }
                        break;
                    // Any other type, e.g. System.String, takes the Value child directly;
                    // ProcessXML and XPath are not consulted on this route. The text must be
                    // convertible by ChangeType to the property type.
                    default:
                        PropValue = PropertyNode.SelectSingleNode("Value").InnerText;
                        propertyValue = Convert.ChangeType(PropValue, propertyType);
                        break;
                }
            }
            else
            {
                // propertyObject is created by ReflectionUtils from the Assembly and Object
                // children; on the enum route the value comes from Enum.Parse on the property's
                // own type instead.
                object propertyObject = null;
                // Set value of enum property
                if (PropertyNode.SelectSingleNode("Type").InnerText == "Enumerator")
                {
                    // Create instsance of property object (ex: AutoLoopOptions
                    propertyObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText, null);
                    // Set value
                    propertyValue = Enum.Parse(propInfo.PropertyType, PropertyNode.SelectSingleNode("Value").InnerText);
                }
                else
                {
                    // Create expression object
                    propertyObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText, null);
                    // Set the property values
                    XmlNodeList PropertyValues;
                    // Each Property child describes one property of the created object. It goes
                    // through SetPropertySubValue, which recurses again when that child has its
                    // own Assembly, so objects can be nested to any depth.
                    PropertyValues = PropertyNode.SelectNodes("Property");
                    for (int j = 0; j < PropertyValues.Count; j++)
                    {
                        Type SubPropertyType = propertyObject.GetType().GetProperty(PropertyValues[j].SelectSingleNode("Name").InnerText).PropertyType;
                        // Children are applied in document order, so if two children name the same
                        // property the later one wins.
                        SetPropertySubValue(propertyObject, PropertyValues[j]);
                    }
                    // Set value of property
                    propertyValue = Convert.ChangeType(propertyObject, propertyType);
                }
            }
            // The empty index array marks a non-indexed property. SetValue throws
            // ArgumentException if the converted value does not fit the property type.
            propInfo.SetValue(procDef, propertyValue, new object[] { });
        }

        /// <summary>
        /// Mirrors SetPropertyValue for properties of an object built from an Assembly/Object pair,
        /// with the same type switch and empty-text defaults. The one difference is that there is
        /// no Enumerator branch: every node with an Assembly child is built as an object and filled
        /// from its own Property children.
        /// </summary>
        private void SetPropertySubValue(object procDef, XmlNode PropertyNode)
        {
            //Get the instance of the property to be set
            PropertyInfo propInfo = procDef.GetType().GetProperty(PropertyNode.SelectSingleNode("Name").InnerText);
            Type propertyType = propInfo.PropertyType;
            object propertyValue = null;
            string PropValue = "";

            // Same split as in SetPropertyValue: no Assembly child means a simple value picked by
            // type name.
            if (PropertyNode.SelectSingleNode("Assembly") == null)
            {
                switch (propertyType.FullName)
                {
                    case "SourceCode.Workflow.Authoring.K2Field":
                        if ((PropertyNode.SelectSingleNode("ProcessXML") != null) && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            // XPath values still come from the instance's xmlProcess, not from the
                            // object being filled, so nested descriptors can pull data from the
                            // whole process document.
                            propertyValue = Convert.ChangeType(new K2Field(new ValueTypePart(GetXmlValue(this.xmlProcess, XPath))), propertyType);
                        }
                        else
                            propertyValue = Convert.ChangeType(new K2Field(new ValueTypePart(PropertyNode.SelectSingleNode("Value").InnerText)), propertyType);
                        break;
                    case "System.Boolean":
                        if ((PropertyNode.SelectSingleNode("ProcessXML") != null) && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            PropValue = GetXmlValue(this.xmlProcess, XPath);
                            // An XPath that matches nothing returns "", which then defaults to
                            // false here.
                            if (PropValue == "")
                            {
                                PropValue = "false";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        else
                        {
                            PropValue = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (PropValue == "")
                            {
                                PropValue = "false";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        break;
                    case "System.int":
                        if ((PropertyNode.SelectSingleNode("ProcessXML") != null) && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            PropValue = GetXmlValue(this.xmlProcess, XPath);
                            // As in the other integer cases, empty text defaults to "0" before
                            // conversion.
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        else
                        {
                            PropValue = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        break;
                    case "System.Int16":
                        if ((PropertyNode.SelectSingleNode("ProcessXML") != null) && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            PropValue = GetXmlValue(this.xmlProcess, XPath);
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        else
                        {
                            PropValue = PropertyNode.SelectSingleNode("Value").InnerText;
                            // Empty Int16 text defaults to 0; out-of-range text throws
                            // OverflowException.
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        break;
                    case "System.Int32":
                        if ((PropertyNode.SelectSingleNode("ProcessXML") != null) && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            PropValue = GetXmlValue(this.xmlProcess, XPath);
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        else
                        {
                            PropValue = PropertyNode.SelectSingleNode("Value").InnerText;
                            // Int32 conversion follows the same rule: "" gives 0, otherwise the
                            // text is parsed with the current culture.
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        break;
                    case "System.Int64":
                        if ((PropertyNode.SelectSingleNode("ProcessXML") != null) && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            PropValue = GetXmlValue(this.xmlProcess, XPath);
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        else
                        {
                            PropValue = PropertyNode.SelectSingleNode("Value").InnerText;
                            // Int64 uses the same empty-to-zero default.
                            if (PropValue == "")
                            {
                                PropValue = "0";
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                            }
                            else
                                propertyValue = Convert.ChangeType(PropValue, propertyType);
                        }
                        break;
                    case "System.Guid":
                        if ((PropertyNode.SelectSingleNode("ProcessXML") != null) && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string XPath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            PropValue = GetXmlValue(this.xmlProcess, XPath);
                            // An XPath with no match gives Guid.Empty rather than an exception.
                            if (PropValue == "")
                                propertyValue = Convert.ChangeType(Guid.Empty, propertyType);
                            else
                                propertyValue = Convert.ChangeType(new Guid(PropValue), propertyType);
                        }
                        else
                        {
                            PropValue = PropertyNode.SelectSingleNode("Value").InnerText;
                            if (PropValue == "")
                                propertyValue = Convert.ChangeType(Guid.Empty, propertyType);
                            else
                                propertyValue = Convert.ChangeType(new Guid(PropValue), propertyType);
                        }
                        break;
                    default:
                        // Strings and other types take the Value child as it stands.
                        PropValue = PropertyNode.SelectSingleNode("Value").InnerText;
                        propertyValue = Convert.ChangeType(PropValue, propertyType);
                        break;
                }
            }
            else
            {
                // The nested object is created fresh each time; it is only attached to procDef by
                // the SetValue call at the end.
                object propertyObject = null;
                // Create expression object
                propertyObject = ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText, null);
                // Set the property values
                XmlNodeList PropertyValues;
                // Recursion stops at nodes without an Assembly child, whose values are simple.
                PropertyValues = PropertyNode.SelectNodes("Property");
                for (int j = 0; j < PropertyValues.Count; j++)
                {
                    Type SubPropertyType = propertyObject.GetType().GetProperty(PropertyValues[j].SelectSingleNode("Name").InnerText).PropertyType;
                    // Each grandchild is assigned on propertyObject before propertyObject is
                    // assigned to its parent, so objects are filled from the innermost level
                    // outward.
                    SetPropertySubValue(propertyObject, PropertyValues[j]);
                }
                // Set value of property
                propertyValue = Convert.ChangeType(propertyObject, propertyType);
            }

            // Assigns the converted or built value to the named property of procDef.
            propInfo.SetValue(procDef, propertyValue, new object[] { });

        }


        /// <summary>
        /// Returns the InnerText of the first node the XPath selects in xDoc, or "" when nothing
        /// matches. For an element, InnerText joins all descendant text, e.g.
        /// &lt;Name&gt;Leave&lt;b&gt;Req&lt;/b&gt;&lt;/Name&gt; gives "LeaveReq".
        /// </summary>
        private string GetXmlValue(XmlDocument xDoc, string xPath)
        {
            string retVal = "";
            // The XPath is run twice, once for the null test and once for the text.
            if (xDoc.SelectSingleNode(xPath) != null)
            {
                retVal = xDoc.SelectSingleNode(xPath).InnerText;
            }
            else
            {
                retVal = "";
            }
            return retVal;
        }
        #endregion
        #region methods to save process in SQL tables.
        /// <summary>
        /// This method will save the status of the process with the given process ID.
        /// </summary>
        public static void SaveProcessStatus(int processID, string status, string ConnectionString)
        {
            // Static, so it can be called without an instance. It sends the process ID and status
            // to the ProcessSaveStatus procedure and returns nothing.
            SqlConnection sqlConn = null;
            SqlCommand sqlCmd = null;
            // There is no catch: any SQL or connection error propagates to the caller after the
            // finally block closes the connection.
            try
            {
                sqlConn = new SqlConnection(ConnectionString);
                sqlCmd = new SqlCommand(@"[Designer].[ProcessSaveStatus]", sqlConn);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                // The command is new, so the collection is already empty here; the two parameters
                // below are all it sends.
                sqlCmd.Parameters.Clear();
                sqlCmd.Parameters.AddWithValue("@ProcessID", processID);
                sqlCmd.Parameters.AddWithValue("@Status", status);
                // The connection is opened only after the command is fully built, so setup errors
                // never leave an open connection.
                sqlConn.Open();
                sqlCmd.ExecuteNonQuery();
            }
            finally
            {
                // Runs on success and on failure alike, closing the connection only if it actually
                // reached an open state.
                if (sqlConn != null)
                {
                    if (sqlConn.State != ConnectionState.Closed)
                        sqlConn.Close();
                    sqlConn = null;
                }
                if (sqlCmd != null)
                {
                    // The command is disposed after the connection has been closed.
                    sqlCmd.Dispose();
                    sqlCmd = null;
                }
            }
        }
        /// <summary>
        /// This method will save the process XML. 
        /// Accepts the data to save and retruns the process ID of the row for future use
        /// </summary>
        private string SaveProcessXml(string Username, int processID, string projectName, string processName,
            string pageId, string status, string saveData, string type, string ConnectionString)
        {
            // Sends the process XML with its user, ID, names, status, list type and optional page
            // ID to ProcessSaveXML, and returns the ID column of the rows the procedure returns.
            SqlConnection sqlConn = null;
            SqlCommand sqlCmd = null;
            SqlDataReader objDR = null;
            try
            {
                // Removal is an exact-text match: only these four declarations, with this spacing
                // and double quotes, are taken out of saveData; any other form of declaration
                // reaches the procedure unchanged.
                saveData = saveData.Replace("<?xml version=\"1.0\" encoding=\"UTF-16\" ?>", "");
                saveData = saveData.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>", "");
                saveData = saveData.Replace("<?xml version=\"1.0\" encoding=\"utf-16\" ?>", "");
                saveData = saveData.Replace("<?xml version=\"1.0\" encoding=\"utf-8\" ?>", "");
                sqlConn = new SqlConnection(ConnectionString);
                sqlCmd = new SqlCommand(@"[Designer].[ProcessSaveXML]", sqlConn);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.Clear();
                sqlCmd.Parameters.AddWithValue("@UserName", Username.ToString(CultureInfo.InvariantCulture));
                sqlCmd.Parameters.AddWithValue("@ProcessID", processID);
                // The stored name joins project and process with a backslash, e.g. "Sales" and
                // "Approval" give "Sales\Approval".
                sqlCmd.Parameters.AddWithValue("@ProcessName", projectName.ToString(CultureInfo.InvariantCulture) + "\\" + processName.ToString(CultureInfo.InvariantCulture));
                sqlCmd.Parameters.AddWithValue("@ProcessXML", saveData.ToString(CultureInfo.InvariantCulture));
                sqlCmd.Parameters.AddWithValue("@Status", status);
                sqlCmd.Parameters.AddWithValue("@ListType", type);

                // A non-empty pageId must parse as a Guid; otherwise the constructor throws before
                // the connection is opened.
                if (pageId == "")
                    sqlCmd.Parameters.AddWithValue("@pageId", null);
                else
                    sqlCmd.Parameters.AddWithValue("@pageId", new Guid(pageId));
                sqlConn.Open();
                // The procedure's result set is read rather than a single scalar, so the ID comes
                // from a column named ID.
                objDR = sqlCmd.ExecuteReader();
                String returnValue = "";

                // Every row's ID is appended without a separator: one row with 42 gives "42", rows
                // 12 and 13 give "1213", and no rows give "".
                while (objDR.Read())
                {
                    returnValue += objDR["ID"].ToString();
                }
                // The reader is closed here on the normal path; on an exception the finally block
                // closes the connection instead.
                if (objDR != null && (!objDR.IsClosed))
                    objDR.Close();
                return returnValue;
            }
            finally
            {
                // Same cleanup as SaveProcessStatus: close the connection if it is not closed,
                // then dispose the command.
                if (sqlConn != null)
                {
                    if (sqlConn.State != ConnectionState.Closed)
                        sqlConn.Close();
                    sqlConn = null;
                }
                if (sqlCmd != null)
                {
                    sqlCmd.Dispose();
                    sqlCmd = null;
                }
                objDR = null;
            }
        }
        #endregion
        #region Methods to create additional processObjects
        /// <summary>
        /// Private Method to create the working hours of the process object.
        /// </summary>
        /// <param name="xmlProcess"></param>
        /// <param name="newProcess"></param>
        private void CreateWorkingHours(XmlDocument xmlProcess, ref DefaultProcess newProcess)
        {
            // UseParentSettings is set to true on every call, whether or not the XML has a
            // WorkingHours section; the UseParentSettings child in the XML is never read.
            newProcess.WorkingHours.UseParentSettings = true;
            string WorkingHoursPath = "Process/WorkingHours";
            XmlNode oWorkingHours = xmlProcess.SelectSingleNode(WorkingHoursPath);
            // With no Process/WorkingHours node, nothing else on the working hours changes.
            if (oWorkingHours != null)
            {
                // Time zone 0 and no daylight saving are fixed values here; the TimeZone and
                // SupportDayLightSavings children are skipped below.
                newProcess.WorkingHours.TimeZone = 0;
                newProcess.WorkingHours.SupportDayLightSavings = false;
                foreach (XmlNode oDay in oWorkingHours.ChildNodes)
                {
                    // Setting children and ExceptionDays are skipped, so each remaining child is
                    // expected to be named after a day of the week.
                    if (oDay.Name != "UseParentSettings" && oDay.Name != "TimeZone" && oDay.Name != "SupportDayLightSavings" && oDay.Name != "ExceptionDays" && oDay.Name != "Guid" && oDay.Name != "Locked")
                    {
                        WeekDay tempDay = null;
                        // Maps the element name to the matching WeekDay object already on the
                        // process, so the values below change that object in place.
                        switch (oDay.Name)
                        {
                            case "Sunday":
                                tempDay = newProcess.WorkingHours.Sunday;
                                break;
                            case "Monday":
                                tempDay = newProcess.WorkingHours.Monday;
                                break;
                            case "Tuesday":
                                tempDay = newProcess.WorkingHours.Tuesday;
                                break;
                            case "Wednesday":
                                tempDay = newProcess.WorkingHours.Wednesday;
                                break;
                            case "Thursday":
                                tempDay = newProcess.WorkingHours.Thursday;
                                break;
                            case "Friday":
                                tempDay = newProcess.WorkingHours.Friday;
                                break;
                            case "Saturday":
                                tempDay = newProcess.WorkingHours.Saturday;
                                break;
                        }
                        // Each day must carry FromHour, FromMinute, ToHour and ToMinute; a missing
                        // child throws NullReferenceException and non-numeric text throws
                        // FormatException. For example "08" and "30" give 8 and 30.
                        tempDay.FromHour = short.Parse(oDay.SelectSingleNode("FromHour").InnerText);
                        tempDay.FromMinute = short.Parse(oDay.SelectSingleNode("FromMinute").InnerText);
                        tempDay.ToHour = short.Parse(oDay.SelectSingleNode("ToHour").InnerText);
                        tempDay.ToMinute = short.Parse(oDay.SelectSingleNode("ToMinute").InnerText);
                        // MetaData is cleared to an empty string for every day that is read.
                        tempDay.MetaData = "";
                        // IsWorkingDay must be "true" or "false" in any case; other text such as
                        // "1" throws FormatException.
                        tempDay.IsWorkingDay = bool.Parse(oDay.SelectSingleNode("IsWorkingDay").InnerText);
                    }
                }
            }
        }

        /// <summary>
        /// This method will be used to write the activity XMLFields from the process xml into the default process object
        /// </summary>
        /// <param name="xmlProcess"></param>
        /// <param name="newProcess"></param>
        internal void CreateActivityXMLFields(XmlDocument xmlProcess, ref DefaultProcess newProcess)
        {
            // One hidden XmlField named WorkflowMetadata receives a ReferenceFields document that
            // lists the activities reached by at least one line.
            XmlField oXMlField = new XmlField("WorkflowMetadata");
            String schemaText = "";
            // The schema defines a ReferenceFields root with one or more Activity elements. Each
            // Activity has a Notes element, then optional ResultRecorder and ResultCompare
            // elements, and requires a displayname attribute and a templatetype attribute limited
            // to ClientSide or ServerSide.
            schemaText += "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" elementFormDefault=\"qualified\">";
            schemaText += "<xs:element name=\"Activity\">";
            schemaText += "<xs:complexType>";
            schemaText += "<xs:sequence>";
            schemaText += "<xs:element ref=\"Notes\"/>";
            schemaText += "<xs:element ref=\"ResultRecorder\" minOccurs=\"0\"/>";
            schemaText += "<xs:element ref=\"ResultCompare\" minOccurs=\"0\"/>";
            schemaText += "</xs:sequence>";
            schemaText += "<xs:attribute name=\"displayname\" use=\"required\">";
            schemaText += "</xs:attribute>";
            schemaText += "<xs:attribute name=\"templatetype\" use=\"required\">";
            schemaText += "<xs:simpleType>";
            schemaText += "<xs:restriction base=\"xs:NMTOKEN\">";
            schemaText += "<xs:enumeration value=\"ClientSide\"/>";
            schemaText += "<xs:enumeration value=\"ServerSide\"/>";
            schemaText += "</xs:restriction>";
            schemaText += "</xs:simpleType>";
            schemaText += "</xs:attribute>";
            schemaText += "</xs:complexType>";
            schemaText += "</xs:element>";
            schemaText += "<xs:element name=\"Notes\">";
            schemaText += "<xs:complexType/>";
            schemaText += "</xs:element>";
            schemaText += "<xs:element name=\"ReferenceFields\">";
            schemaText += "<xs:complexType>";
            schemaText += "<xs:sequence>";
            schemaText += "<xs:element ref=\"Activity\" maxOccurs=\"unbounded\"/>";
            schemaText += "</xs:sequence>";
            schemaText += "</xs:complexType>";
            schemaText += "</xs:element>";
            schemaText += "<xs:element name=\"ResultCompare\" type=\"xs:string\"/>";
            schemaText += "<xs:element name=\"ResultRecorder\">";
            schemaText += "<xs:complexType/>";
            schemaText += "</xs:element>";
            schemaText += "</xs:schema>";
            // SchemaURI receives the schema text itself.
            oXMlField.SchemaURI = schemaText;
            oXMlField.Description = "";
            oXMlField.MetaData = "";
            oXMlField.Audit = false;
            oXMlField.Log = false;
            // The field is hidden and loaded on demand, with auditing and logging off; the View
            // data fields below use the same settings.
            oXMlField.Hidden = true;
            oXMlField.OnDemand = true;
            // The root starts empty; activities are appended below in document order.
            XElement oXElementField = new XElement("ReferenceFields");
            String strProcActivitiesPath = @"Process/Activities/Activity";
            // Activities are read directly under Process/Activities.
            XmlNodeList nlActivities = xmlProcess.SelectNodes(strProcActivitiesPath);
            for (int i = 0; i < nlActivities.Count; i++)
            {
                XmlNode oRefNode = null;
                // The name is written as an XPath literal, so a name that contains an apostrophe
                // still gives a valid expression. An activity is recorded
                // only if some line ends on it, matched first by name and then by guid.
                oRefNode = xmlProcess.SelectSingleNode("Process/Lines/Line[@endactivity=" + XPathLiteral(nlActivities[i].Attributes["name"].Value) + "]");

                // The guid fallback runs only when the activity has a guid attribute, so an
                // activity with neither a name match nor a guid is left out.
                if (oRefNode == null && nlActivities[i].Attributes["guid"] != null)
                {
                    oRefNode = xmlProcess.SelectSingleNode("Process/Lines/Line[@endactivity='" + nlActivities[i].Attributes["guid"].Value + "']");
                }
                // Activities that no line ends on get neither an entry nor a View data field.
                if (oRefNode != null)
                {
                    // The guid is normalised to "B" format, which adds braces, e.g.
                    // "{0f8fad5b-d9cb-469f-a165-70867728950e}". The guid, displayname and
                    // templatetype attributes must exist even when the match was by name, or this
                    // throws.
                    XElement oActivityRefNode = new XElement("Activity",
                        new XAttribute("guid", new Guid(nlActivities[i].Attributes["guid"].Value).ToString("B")),
                        new XAttribute("name", nlActivities[i].Attributes["name"].Value),
                        new XAttribute("displayname", nlActivities[i].Attributes["displayname"].Value),
                        new XAttribute("templatetype", nlActivities[i].Attributes["templatetype"].Value));
                    // Destinations are copied only for client-side activities, and only when the
                    // Destinations element has a frontend attribute reading "true" in any case.
                    if ((nlActivities[i].Attributes["templatetype"].Value == "ClientSide") && (nlActivities[i].SelectSingleNode("Destinations") != null))
                    {
                        // The Destinations element is copied into its own document, so the
                        // removals below never change xmlProcess.
                        XmlDocument sa = new XmlDocument();
                        sa.LoadXml(nlActivities[i].SelectSingleNode("Destinations").OuterXml);
                        if (sa.SelectSingleNode("/Destinations").Attributes["frontend"].Value.ToLower() == "true")
                        {
                            XmlNode tempNode = null;
                            // Each pass re-queries from the root and removes one matching
                            // destination until none are left, so only destinations of other types
                            // stay in the copy.
                            while ((tempNode = sa.SelectSingleNode("/Destinations/Destination[@type='SmartObject' or @type='data' or @type='Expression' or @type='InlineFunction' or @type='ORIGINATOR' or @type='ORIGINATORMANAGER']")) != null)
                                tempNode.ParentNode.RemoveChild(tempNode);
                            // The filtered Destinations markup is re-parsed as an XElement and
                            // appended after the Activity attributes.
                            oActivityRefNode.Add(XElement.Parse(sa.OuterXml));
                        }
                        sa = null;
                    }
                    XElement NoteNode;
                    // Every entry gets a Notes element, with the activity's Notes text or empty,
                    // in line with the schema's required Notes.
                    if (nlActivities[i].SelectSingleNode("Notes") != null)
                        NoteNode = new XElement("Notes", nlActivities[i].SelectSingleNode("Notes").InnerText);
                    else
                        NoteNode = new XElement("Notes");
                    oActivityRefNode.Add(NoteNode);
                    // A View element is stored as a separate hidden data field named from the
                    // display name, e.g. "Approve" gives "Approve_View"; its value is the full
                    // outer XML of the View element.
                    if (nlActivities[i].SelectSingleNode("View") != null)
                    {
                        DataField oField = null;
                        oField = new DataField();
                        oField.Name = nlActivities[i].Attributes["displayname"].Value + "_View";
                        oField.Value = nlActivities[i].SelectSingleNode("View").OuterXml;

                        oField.Description = "";
                        oField.MetaData = "";
                        oField.Audit = false;
                        oField.Log = false;
                        oField.Hidden = true;
                        oField.OnDemand = true;
                        newProcess.DataFields.Add(oField);
                    }
                    // The entry is added only after its Destinations and Notes children are in
                    // place.
                    oXElementField.Add(oActivityRefNode);
                }
            }
            // XElement.ToString gives indented markup without a declaration. If no activity
            // matched any line the value is just an empty ReferenceFields element.
            oXMlField.Value = oXElementField.ToString();
            // The metadata field is added once per call, after all activities have been processed.
            newProcess.XmlFields.Add(oXMlField);
            nlActivities = null;
        }

        #endregion
    }
}
