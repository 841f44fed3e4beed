/*
 * Fills and saves workflow process definitions from an XML description of the process.
 * Reflection-driven property setting reads each value from a property node or, by XPath, from the
 * shared xmlProcess document, and nests when a node names an assembly type. Working hours, a
 * hidden activity-metadata XML field and per-activity view data fields are copied onto a
 * DefaultProcess. Inline-function rule nodes become a K2Field wrapping one FunctionFieldPart whose
 * inputs resolve through the shared _dynamicEvents, _ContextType, _CurrentEnvironment and
 * SmartObjectServer members. Status and process XML are written to the database through stored
 * procedures, each call on its own connection.
 */
#region Using Directives

using System;
using System.Reflection;
using System.Web;
using System.Globalization;
using System.ServiceModel;
using System.Diagnostics;
using System.Security;
using System.Xml;
using System.Xml.Linq;
using System.Web.Script.Serialization;
using System.Xml.XPath;
using System.Resources;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.UI;
using SourceCode.WebDesigner.Framework.Forms;
using SourceCode.WebDesigner.Utils;
using SourceCode.WebDesigner.DynamicEvents;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Plugins.Forms;
using SourceCode.Framework.Design;
using SourceCode.HostClientAPI;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Framework.Serialization;
using WorkflowAPI = SourceCode.Workflow.Design.SourceFramework.WorkflowApplication;
using K2Authoring = SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SourceFramework.EventArgs;
using SourceCode.Workflow.Design.SourceFramework.Events;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Design.WebViews;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities.ResourceLoader;

using Microsoft.SharePoint.Client;
using System.Web.Services;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.EnvironmentSettings.Client.EndPoints;
using SourceCode.Functions;
using SourceCode.Functions.ResourceManager;
using System.Security.Cryptography;
using SourceCode.WebDesigner.UtilsForms;

using SourceCode.Workflow.Functions.Design;
using SourceCode.Workflow.Functions.Wizard;

#endregion
namespace SourceCode.WebDesigner.Authoring.Forms
{
    public partial class GenerateProcess
    {
        /// <summary>
        /// Sets one property on procDef from a property node. Without an Assembly child the value
        /// is a scalar picked by the property's type. It is taken from the Value child, or from the
        /// XPath child evaluated against the xmlProcess field when ProcessXML says "true". With an
        /// Assembly child, an object is built and its own properties are filled by recursing over
        /// the child Property nodes.
        /// </summary>
        private void SetPropertySubValue(object procDef, XmlNode PropertyNode)
        {
            // GetProperty returns null when Name matches no public property of procDef's runtime
            // type, and the next line then throws NullReferenceException.
            PropertyInfo procProperty = procDef.GetType().GetProperty(PropertyNode.SelectSingleNode("Name").InnerText);
            Type propertyType = procProperty.PropertyType;

            Object oValue = null;
            String sValue = "";
            // The presence of an Assembly child is what separates a composite value from a scalar
            // one.
            if (PropertyNode.SelectSingleNode("Assembly") == null)
            {
                // Cases match the full CLR name of the property's type, so an Int32 property lands
                // in "System.Int32" and an enum or Double property falls to the default case.
                switch (propertyType.FullName)
                {
                    case "SourceCode.Workflow.Authoring.K2Field":
                        // ProcessXML is lowercased before comparing, so "True" and "TRUE" both
                        // select the XPath path. A missing XPath or Value node throws
                        // NullReferenceException.
                        if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string xpath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            // The K2Field holds a single ValueTypePart with the text.
                            // Convert.ChangeType returns a non-IConvertible value unchanged when
                            // it already has the target type.
                            oValue = Convert.ChangeType(new K2Field(new ValueTypePart(GetXmlValue(xmlProcess, xpath))), propertyType);
                        }
                        else
                        {
                            oValue = Convert.ChangeType(new K2Field(new ValueTypePart(PropertyNode.SelectSingleNode("Value").InnerText)), propertyType);
                        }
                        break;
                    // An empty source becomes "false" before conversion. String-to-Boolean
                    // conversion follows Boolean.Parse, so "True" or "false" work but "1" throws
                    // FormatException.
                    case "System.Boolean":
                        if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string xpath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            sValue = GetXmlValue(xmlProcess, xpath);
                            if (sValue == "")
                            {
                                sValue = "false";
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                            else
                            {
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                        }
                        else
                        {
                            sValue = PropertyNode.SelectSingleNode("Value").InnerText;

                            if (sValue == "")
                            {
                                sValue = "false";
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                            else
                            {
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                        }
                        break;
                    case "System.int":
                        if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string xpath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            sValue = GetXmlValue(xmlProcess, xpath);
                            if (sValue == "")
                            {
                                sValue = "0";
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                            else
                            {
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                        }
                        else
                        {
                            sValue = PropertyNode.SelectSingleNode("Value").InnerText;

                            if (sValue == "")
                            {
                                sValue = "0";
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                            else
                            {
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                        }
                        break;
                    // Empty text becomes "0". ChangeType parses with the current culture and
                    // throws OverflowException when out of range, for example "40000" into Int16.
                    case "System.Int16":
                        if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string xpath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            sValue = GetXmlValue(xmlProcess, xpath);
                            if (sValue == "")
                            {
                                sValue = "0";
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                            else
                            {
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                        }
                        else
                        {
                            sValue = PropertyNode.SelectSingleNode("Value").InnerText;

                            if (sValue == "")
                            {
                                sValue = "0";
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                            else
                            {
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                        }
                        break;
                    // Same empty-to-zero rule as the other integer cases. " 42 " parses to 42
                    // because surrounding white space is allowed, while "4.2" throws
                    // FormatException.
                    case "System.Int32":
                        if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string xpath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            sValue = GetXmlValue(xmlProcess, xpath);
                            if (sValue == "")
                            {
                                sValue = "0";
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                            else
                            {
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                        }
                        else
                        {
                            sValue = PropertyNode.SelectSingleNode("Value").InnerText;

                            if (sValue == "")
                            {
                                sValue = "0";
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                            else
                            {
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                        }
                        break;
                    // Empty text again becomes "0", and non-numeric text throws FormatException.
                    case "System.Int64":
                        if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string xpath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            sValue = GetXmlValue(xmlProcess, xpath);
                            if (sValue == "")
                            {
                                sValue = "0";
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                            else
                            {
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                        }
                        else
                        {
                            sValue = PropertyNode.SelectSingleNode("Value").InnerText;

                            if (sValue == "")
                            {
                                sValue = "0";
                                oValue = Convert.ChangeType(sValue, propertyType);

                            }
                            else
                            {
                                oValue = Convert.ChangeType(sValue, propertyType);
                            }
                        }
                        break;
                    // Empty text maps to Guid.Empty. Otherwise the Guid constructor accepts the
                    // usual formats, with or without braces or hyphens, and throws FormatException
                    // on anything else.
                    case "System.Guid":
                        if (PropertyNode.SelectSingleNode("ProcessXML") != null && PropertyNode.SelectSingleNode("ProcessXML").InnerText.ToString().ToLower() == "true")
                        {
                            string xpath = PropertyNode.SelectSingleNode("XPath").InnerText;
                            sValue = GetXmlValue(xmlProcess, xpath);
                            if (sValue == "")
                            {
                                oValue = Convert.ChangeType(Guid.Empty, propertyType);
                            }
                            else
                            {
                                oValue = Convert.ChangeType(new Guid(sValue), propertyType);
                            }
                        }
                        else
                        {
                            sValue = PropertyNode.SelectSingleNode("Value").InnerText;

                            if (sValue == "")
                            {
                                oValue = Convert.ChangeType(Guid.Empty, propertyType);

                            }
                            else
                            {
                                oValue = Convert.ChangeType(new Guid(sValue), propertyType);
                            }
                        }
                        break;
                    // Only the Value child is read here, so ProcessXML and XPath are ignored for
                    // other types. A string property receives the text as is. Other IConvertible
                    // types are parsed with the current culture, and a type that is neither
                    // IConvertible nor string throws InvalidCastException.
                    default:
                        sValue = PropertyNode.SelectSingleNode("Value").InnerText;
                        oValue = Convert.ChangeType(sValue, propertyType);
                        break;
                }
                // Assigns without an index argument, so indexed properties are not handled by this
                // path.
                procProperty.SetValue(procDef, oValue, null);
            }
            else
            {

                // The Assembly and Object texts are handed to
                // ReflectionUtils.GetAssemblyTypeInstance, and the returned object is filled
                // before being assigned.
                Object ProptyObject = null;
                ProptyObject = SourceCode.WebDesigner.Utils.ReflectionUtils.GetAssemblyTypeInstance(PropertyNode.SelectSingleNode("Assembly").InnerText, PropertyNode.SelectSingleNode("Object").InnerText, null);
                System.Xml.XmlNodeList ChildPropertyNodes = PropertyNode.SelectNodes("Property");
                // Each child Property node goes through this same method, so a child carrying its
                // own Assembly node nests one level deeper.
                for (int n = 0; n < ChildPropertyNodes.Count; n++)
                {
                    PropertyInfo info = ProptyObject.GetType().GetProperty(ChildPropertyNodes[n].SelectSingleNode("Name").InnerText);
                    Type type = info.PropertyType;
                    SetPropertySubValue(ProptyObject, ChildPropertyNodes[n]);
                }
                //used to set the value.
                oValue = Convert.ChangeType(ProptyObject, propertyType);
                // Assigns the filled object. ChangeType returns it unchanged when its type equals
                // the property type, and otherwise needs it to be IConvertible.
                procProperty.SetValue(procDef, oValue, null);
            }

        }

        /// <summary>
        /// Returns the InnerText of the first node the XPath selects, which concatenates all
        /// descendant text. No match yields "", which the callers above turn into false, 0 or
        /// Guid.Empty. A malformed expression throws XPathException.
        /// </summary>
        private string GetXmlValue(XmlDocument xDoc, string xPath)
        {
            string returnstr = "";
            if (xDoc.SelectSingleNode(xPath) != null)
            {
                returnstr = xDoc.SelectSingleNode(xPath).InnerText;
            }
            else
            {
                returnstr = "";
            }
            return returnstr;
        }

        /// <summary>
        /// Runs the status stored procedure on a connection opened just for this call. The using
        /// blocks dispose the command and connection even when ExecuteNonQuery throws.
        /// </summary>
        public static void SaveProcessStatus(int processID, string status, string ConnectionString)
        {
            using (SqlConnection dbCon = new SqlConnection(ConnectionString))
            using (SqlCommand Cmd = new SqlCommand("[Designer].[ProcessSaveStatus]", dbCon))
            {
                Cmd.CommandType = CommandType.StoredProcedure;
                Cmd.Parameters.Clear();

                Cmd.Parameters.AddWithValue("@ProcessID", processID);
                Cmd.Parameters.AddWithValue("@Status", status);
                dbCon.Open();
                Cmd.ExecuteNonQuery();
            }
        }


        //Save Process XML in the Back end database
        private string SaveProcessXml(string Username, int processID, string projectName, string processName, string pageId, string status, string saveData,string type, string ConnectionString)
        {

            using (SqlConnection dbCon = new SqlConnection(ConnectionString))
            using (SqlCommand Cmd = new SqlCommand("[Designer].[ProcessSaveXML]", dbCon))
            {
                SqlDataReader myReader = null;
                try
                {
                    // Only these four exact declarations are stripped, including the space before
                    // "?>". A declaration written as encoding="utf-8"?> with no space stays in the
                    // stored text.
                    saveData = saveData.Replace("<?xml version=\"1.0\" encoding=\"UTF-16\" ?>", "");
                    saveData = saveData.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>", "");
                    saveData = saveData.Replace("<?xml version=\"1.0\" encoding=\"utf-16\" ?>", "");
                    saveData = saveData.Replace("<?xml version=\"1.0\" encoding=\"utf-8\" ?>", "");

                    Cmd.CommandType = CommandType.StoredProcedure;
                    Cmd.Parameters.Clear();

                    Cmd.Parameters.AddWithValue("@UserName", Username.ToString(CultureInfo.InvariantCulture));
                    Cmd.Parameters.AddWithValue("@ProcessID", processID);
                    // The stored name is project and process joined by a backslash, for example
                    // project "Sales" and process "Approval" give "Sales\Approval".
                    Cmd.Parameters.AddWithValue("@ProcessName", projectName.ToString(CultureInfo.InvariantCulture) + "\\" + processName.ToString(CultureInfo.InvariantCulture));
                    Cmd.Parameters.AddWithValue("@ProcessXML", saveData.ToString(CultureInfo.InvariantCulture));
                    Cmd.Parameters.AddWithValue("@Status", status);
                    Cmd.Parameters.AddWithValue("@ListType", type);

                    // An empty pageId is passed as null. Any other value must parse as a Guid, or
                    // FormatException is thrown before the connection opens.
                    if (pageId == "")
                        Cmd.Parameters.AddWithValue("@pageId", null);
                    else
                        Cmd.Parameters.AddWithValue("@pageId", new Guid(pageId));

                    dbCon.Open();
                    myReader = Cmd.ExecuteReader();
                    // Appends the ID column of every returned row with no separator. Rows 12 and 7
                    // yield "127", and no rows yield "".
                    String ID = "";
                    while (myReader.Read())
                    {
                        ID = ID + myReader["ID"].ToString();
                    }

                    // The reader is closed before returning. The command and connection are
                    // released by their using blocks on both success and exception.
                    if (myReader != null && !myReader.IsClosed)
                        myReader.Close();

                    return ID;
                }
                finally
                {
                    myReader = null;
                }
            }

        }

        /// <summary>
        /// Copies weekday hours from Process/WorkingHours onto the process while impersonation is
        /// reverted. UseParentSettings is set to true whether or not the node exists. TimeZone is
        /// reset to 0 and daylight saving to false only when the node is present.
        /// </summary>
        private void CreateWorkingHours(XmlDocument xmlProcess, ref DefaultProcess newProcess)
        {
            // Impersonate(IntPtr.Zero) switches to the process identity. Disposing the returned
            // context at the end of the block restores the caller's identity.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                string workingHoursPath = "Process/WorkingHours";
                newProcess.WorkingHours.UseParentSettings = true;

                XmlNode whNode = xmlProcess.SelectSingleNode(workingHoursPath);
                if (whNode != null)
                {
                    newProcess.WorkingHours.TimeZone = 0;
                    newProcess.WorkingHours.SupportDayLightSavings = false;
                    foreach (XmlNode childNode in whNode.ChildNodes)
                    {
                        // Settings children are skipped, and every remaining child must be a
                        // weekday name. Any other name leaves dayNode null, so the assignments
                        // below throw NullReferenceException.
                        if (childNode.Name != "UseParentSettings" && childNode.Name != "TimeZone" && childNode.Name != "SupportDayLightSavings" && childNode.Name != "ExceptionDays" && childNode.Name != "Guid" && childNode.Name != "Locked")
                        {
                            WeekDay dayNode = null;
                            switch (childNode.Name)
                            {
                                case "Sunday":
                                    dayNode = newProcess.WorkingHours.Sunday;
                                    break;
                                case "Monday":
                                    dayNode = newProcess.WorkingHours.Monday;
                                    break;
                                case "Tuesday":
                                    dayNode = newProcess.WorkingHours.Tuesday;
                                    break;
                                case "Wednesday":
                                    dayNode = newProcess.WorkingHours.Wednesday;
                                    break;
                                case "Thursday":
                                    dayNode = newProcess.WorkingHours.Thursday;
                                    break;
                                case "Friday":
                                    dayNode = newProcess.WorkingHours.Friday;
                                    break;
                                case "Saturday":
                                    dayNode = newProcess.WorkingHours.Saturday;
                                    break;
                            }

                            // Each time part must exist and parse as Int16, so "08" gives 8 and a
                            // missing or non-numeric child throws. IsWorkingDay must be "true" or
                            // "false", in any case.
                            dayNode.FromHour = Int16.Parse(childNode.SelectSingleNode("FromHour").InnerText);
                            dayNode.FromMinute = Int16.Parse(childNode.SelectSingleNode("FromMinute").InnerText);
                            dayNode.ToHour = Int16.Parse(childNode.SelectSingleNode("ToHour").InnerText);
                            dayNode.ToMinute = Int16.Parse(childNode.SelectSingleNode("ToMinute").InnerText);

                            dayNode.MetaData = "";
                            dayNode.IsWorkingDay = Boolean.Parse(childNode.SelectSingleNode("IsWorkingDay").InnerText);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a hidden, on-demand XML field named WorkflowMetadata. Its value holds one
        /// Activity element for each activity that some line ends at. For every such activity that
        /// has a View node, a hidden DataField is also added holding that view.
        /// </summary>
        private void CreateActivityXMLFields(XmlDocument xmlProcess, ref DefaultProcess newProcess)
        {
            using (WindowsImpersonationContext wic = WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                XmlField xmlField = new XmlField("WorkflowMetadata");
                // Inline XSD placed in SchemaURI. It describes ReferenceFields as one or more
                // Activity elements, each with a Notes element and optional ResultRecorder and
                // ResultCompare elements. Activity requires displayname and templatetype, where
                // templatetype is ClientSide or ServerSide, and allows an optional islocked.
                string xmlFieldSchema = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" elementFormDefault=\"qualified\">";
                xmlFieldSchema += "<xs:element name=\"Activity\">";
                xmlFieldSchema += "<xs:complexType>";
                xmlFieldSchema += "<xs:sequence>";
                xmlFieldSchema += "<xs:element ref=\"Notes\"/>";
                xmlFieldSchema += "<xs:element ref=\"ResultRecorder\" minOccurs=\"0\"/>";
                xmlFieldSchema += "<xs:element ref=\"ResultCompare\" minOccurs=\"0\"/>";
                xmlFieldSchema += "</xs:sequence>";
                xmlFieldSchema += "<xs:attribute name=\"displayname\" use=\"required\">";
                xmlFieldSchema += "</xs:attribute>";
                xmlFieldSchema += "<xs:attribute name=\"islocked\" use=\"optional\">";
                xmlFieldSchema += "</xs:attribute>";
                xmlFieldSchema += "<xs:attribute name=\"templatetype\" use=\"required\">";
                xmlFieldSchema += "<xs:simpleType>";
                xmlFieldSchema += "<xs:restriction base=\"xs:NMTOKEN\">";
                xmlFieldSchema += "<xs:enumeration value=\"ClientSide\"/>";
                xmlFieldSchema += "<xs:enumeration value=\"ServerSide\"/>";
                xmlFieldSchema += "</xs:restriction>";
                xmlFieldSchema += "</xs:simpleType>";
                xmlFieldSchema += "</xs:attribute>";
                xmlFieldSchema += "</xs:complexType>";
                xmlFieldSchema += "</xs:element>";
                xmlFieldSchema += "<xs:element name=\"Notes\">";
                xmlFieldSchema += "<xs:complexType/>";
                xmlFieldSchema += "</xs:element>";
                xmlFieldSchema += "<xs:element name=\"ReferenceFields\">";
                xmlFieldSchema += "<xs:complexType>";
                xmlFieldSchema += "<xs:sequence>";
                xmlFieldSchema += "<xs:element ref=\"Activity\" maxOccurs=\"unbounded\"/>";
                xmlFieldSchema += "</xs:sequence>";
                xmlFieldSchema += "</xs:complexType>";
                xmlFieldSchema += "</xs:element>";
                xmlFieldSchema += "<xs:element name=\"ResultCompare\" type=\"xs:string\"/>";
                xmlFieldSchema += "<xs:element name=\"ResultRecorder\">";
                xmlFieldSchema += "<xs:complexType/>";
                xmlFieldSchema += "</xs:element>";
                xmlFieldSchema += "</xs:schema>";

                xmlField.SchemaURI = xmlFieldSchema;


                xmlField.Description = "";
                xmlField.MetaData = "";
                xmlField.Audit = false;
                xmlField.Log = false;
                // The field is hidden and on demand, matching the per-activity view fields created
                // below.
                xmlField.Hidden = true;
                xmlField.OnDemand = true;

                XElement referenceFieldsEl = new XElement("ReferenceFields");
                String xPath = "Process/Activities/Activity";
                XmlNodeList actions = xmlProcess.SelectNodes(xPath);
                for (int n = 0; n < actions.Count; n++)
                {
                    XmlNode lineNode = null;
                    // Looks for a line ending at the activity by name, with the name passed
                    // through XPathLiteral. The fallback matches the raw guid text in single
                    // quotes. An activity with no incoming line, such as one with only outgoing
                    // lines, is left out of the metadata and gets no view field.
                    lineNode = xmlProcess.SelectSingleNode("Process/Lines/Line[@endactivity=" + XPathLiteral(actions[n].Attributes["name"].Value) + "]");
                    //if no lines for activities try again with the guid
                    if (lineNode == null && actions[n].Attributes["guid"] != null)
                        lineNode = xmlProcess.SelectSingleNode("Process/Lines/Line[@endactivity='" + actions[n].Attributes["guid"].Value + "']");
                    if (lineNode != null)
                    {
                        XElement activityEl = new XElement("Activity");
                        // The guid attribute, when present, is rewritten in braced "B" form, for example
                        // {0f8fad5b-d9cb-469f-a165-70867728950e}, whatever form the source uses.
                        if (actions[n].Attributes["guid"] != null)
                            activityEl.Add(new XAttribute("guid", new Guid(actions[n].Attributes["guid"].Value).ToString("B")));
                        // name, displayname and templatetype are read without null checks, so an
                        // activity missing one of them throws NullReferenceException. islocked is
                        // written as true for every entry.
                        activityEl.Add(new XAttribute("name", actions[n].Attributes["name"].Value));
                        activityEl.Add(new XAttribute("displayname", actions[n].Attributes["displayname"].Value));
                        activityEl.Add(new XAttribute("templatetype", actions[n].Attributes["templatetype"].Value));
                        activityEl.Add(new XAttribute("islocked", true));

                        XElement notesEl;
                        // An empty Notes element is added when the source has none, because the
                        // schema requires Notes inside each Activity.
                        if (actions[n].SelectSingleNode("Notes") != null)
                        {
                            notesEl = new XElement("Notes", actions[n].SelectSingleNode("Notes").InnerText);
                        }
                        else
                        {
                            notesEl = new XElement("Notes");
                        }
                        activityEl.Add(notesEl);

                        //create the activity views per activity.
                        if (actions[n].SelectSingleNode("View") != null)
                        {
                            // The field name is the display name plus "_View", so "Approve" gives
                            // "Approve_View". The value is the whole View element's outer XML,
                            // tags included.
                            DataField viewDataField = null;

                            viewDataField = new DataField();
                            viewDataField.Name = actions[n].Attributes["displayname"].Value + "_View";
                            viewDataField.Value = actions[n].SelectSingleNode("View").OuterXml;
                            viewDataField.Description = "";
                            viewDataField.MetaData = "";
                            viewDataField.Audit = false;
                            viewDataField.Log = false;
                            viewDataField.Hidden = true;
                            viewDataField.OnDemand = true;
                            newProcess.DataFields.Add(viewDataField);
                        }

                        referenceFieldsEl.Add(activityEl);
                    }
                }
                // The field is added even when no activity qualifies, in which case its value is
                // just an empty ReferenceFields element.
                xmlField.Value = referenceFieldsEl.ToString();
                newProcess.XmlFields.Add(xmlField);
                actions = null;
            }
        }

        /// <summary>
        /// Builds a K2Field containing one FunctionFieldPart for the function described by
        /// rulenode. LeftRight chooses the child nodes to read: "Left" and "Right" map to the
        /// LeftField and RightField node pairs. Any other text is used directly as both node names,
        /// and "" reads the plugin data from rulenode itself.
        /// </summary>
        private K2Field SetInlineFunctionFieldPartValue(XmlNode rulenode, K2Authoring.Process newProcess, K2Authoring.Activity newActivity, string LeftRight)
        {

            string strXMLNodePlugin = "";
            string strXMLNodeField = "";
            if (LeftRight == "Left")
            {
                strXMLNodePlugin = "LeftFieldPluginData";
                strXMLNodeField = "LeftField";
            }
            else if (LeftRight == "Right")
            {
                strXMLNodePlugin = "RightFieldPluginData";
                strXMLNodeField = "RightField";
            }
            else
            {
                // With "" both node names are empty, which the plugin branch below treats as
                // reading from rulenode directly.
                strXMLNodePlugin = LeftRight;
                strXMLNodeField = LeftRight;
            }

            string typeName = "";
            string optionsXML = "";
            string methodType = "";
            string methodDesc = "";
            string methodAssemblyPath = "";
            string methodDisplayname = "";

            SourceCode.Workflow.Functions.Design.FunctionFieldPart methodFieldPart = new SourceCode.Workflow.Functions.Design.FunctionFieldPart();


            SourceCode.Configuration.WizardElement wizardElement = null;
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                wizardElement = SourceCode.Configuration.ConfigurationManager.Wizards["Function FieldPart Wizard"];
            }
            // The wizard definition is built from the "Function FieldPart Wizard" configuration
            // element read while impersonation is reverted.
            methodFieldPart.WizardDefinition = new SourceCode.Workflow.Functions.Wizard.FunctionFieldPartDefinition(wizardElement);

            // Plugin data, or the empty name, leads to the branch that also reads parameters from
            // the inline function. Otherwise only the field's own text describes the method, and
            // the part gets no inputs.
            if (strXMLNodePlugin == "" || rulenode.SelectSingleNode(strXMLNodePlugin) != null)
            {
                //get the type info from the default header
                if (strXMLNodePlugin == "")
                    optionsXML = rulenode.SelectSingleNode("ContextTemplatePlugin/InitData").InnerText;
                else
                    optionsXML = rulenode.SelectSingleNode(strXMLNodePlugin + "/ContextTemplatePlugin/InitData").InnerText;
                // InitData is pipe-separated: index 0 is the method, 2 the value type, 3 the
                // description and 4 the assembly path, while index 1 is not read.
                // "A|x|System.String|d|p" gives Name "A" and ValueType System.String. Fewer than
                // five segments throw IndexOutOfRangeException.
                string[] options = optionsXML.Split('|');
                typeName = options[2];
                methodType = options[0];
                methodDesc = options[3];
                methodAssemblyPath = options[4];
                methodDisplayname = methodType;
                // A Name child becomes the CustomName, but only when it differs from the method
                // name.
                if (rulenode.SelectSingleNode("Name") != null) {
                    methodDisplayname = rulenode.SelectSingleNode("Name").InnerText;
                }
                methodFieldPart.Name = methodType;
                if(methodDisplayname != methodType)
                    methodFieldPart.CustomName = methodDisplayname;
                methodFieldPart.MethodDescription = methodDesc;
                // Type.GetType returns null for names it cannot resolve, and the IsArray check
                // then throws NullReferenceException. An array name such as "System.String[]"
                // marks the part as a list.
                methodFieldPart.ValueType = Type.GetType(typeName);
                methodFieldPart.ReturnType = Type.GetType(typeName);
                if (Type.GetType(typeName).IsArray)
                    methodFieldPart.IsList = true;

                //extract the inputs and add it to the method field part.
                XmlNode inlineNode = null;
                if (strXMLNodePlugin == "")
                    inlineNode = rulenode.SelectSingleNode("ContextTemplatePlugin/UserData/InlineFunction");
                else
                    inlineNode = rulenode.SelectSingleNode(strXMLNodePlugin + "/ContextTemplatePlugin/UserData/InlineFunction");

                // inlineNode must exist, and each Parameter under it becomes one FunctionInput in
                // document order.
                foreach (XmlNode inputNode in inlineNode.SelectNodes("Parameters/Parameter"))
                {
                    FunctionInput functionInput = new FunctionInput();
                    // A type name without "system." anywhere, in any case, other than the
                    // RuntimeData name, is prefixed with "System.", so "String" becomes
                    // System.String.
                    if (inputNode.SelectSingleNode("Type").InnerText.ToLower().IndexOf("system.") == -1 && inputNode.SelectSingleNode("Type").InnerText != "SourceCode.Framework.Data.RuntimeData")
                        functionInput.Type = Type.GetType("System." + inputNode.SelectSingleNode("Type").InnerText);
                    else if (inputNode.SelectSingleNode("Type").InnerText.Replace("`1[System.Object]", "") == "SourceCode.Framework.Data.RuntimeData")
                        functionInput.Type = typeof(SourceCode.Framework.Data.RuntimeData<Object>);
                    else
                        functionInput.Type = Type.GetType(inputNode.SelectSingleNode("Type").InnerText);

                    // Name, Description and Optional are required children, and Optional must
                    // parse as a Boolean.
                    functionInput.Name = inputNode.SelectSingleNode("Name").InnerText;
                    functionInput.Description = inputNode.SelectSingleNode("Description").InnerText;
                    functionInput.Optional = Boolean.Parse(inputNode.SelectSingleNode("Optional").InnerText);

                    K2Field inlineFunctionField = new K2Field();

                    // Only the expression marked Simple='True' is read. A missing one makes the
                    // loop below throw NullReferenceException.
                    XmlNode simpleExpressionNode = inputNode.SelectSingleNode("Value/Expression[@Simple='True']");

                    //loop over the child nodes to extract the various types.
                    foreach (XmlNode childNode in simpleExpressionNode.ChildNodes)
                    {
                        // Text children append literal parts in document order. ExpressionField
                        // children are passed as XML, together with the same inlineFunctionField,
                        // to _dynamicEvents.GetResolverValueForExpression. Children with other
                        // names are ignored.
                        if (childNode.Name == "Text")
                            inlineFunctionField.Parts.Add(new ValueTypePart(childNode.InnerText));
                        if (childNode.Name == "ExpressionField")
                            _dynamicEvents.GetResolverValueForExpression(childNode.OuterXml,
                                newProcess,
                                newActivity,
                                SmartObjectServer.Clone<K2Field>(),
                                _ContextType,
                                inlineFunctionField,
                                true,
                                _CurrentEnvironment,
                                false);
                    }
                    functionInput.Value = inlineFunctionField;
                    methodFieldPart.Inputs.Add(functionInput);
                }
            }
            else //get the information from the actual field as there is no additional inlinefunction from a plugin
            {
                // Without plugin data, the field node's own text uses the same pipe layout, except
                // that the method name is the third '~' segment of the first option. "a~b~Sum|..."
                // gives "Sum", and fewer than three segments throw IndexOutOfRangeException.
                optionsXML = rulenode.SelectSingleNode(strXMLNodeField).InnerText;
                string[] options = optionsXML.Split('|');
                typeName = options[2];
                methodType = options[0].Split('~')[2];
                methodDesc = options[3];
                methodAssemblyPath = options[4];
                methodDisplayname = methodType;
                if (rulenode.SelectSingleNode("Name") != null)
                {
                    methodDisplayname = rulenode.SelectSingleNode("Name").InnerText;
                }
                methodFieldPart.Name = methodType;
                if (methodDisplayname != methodType)
                    methodFieldPart.CustomName = methodDisplayname;
                methodFieldPart.MethodDescription = methodDesc;
                methodFieldPart.ValueType = Type.GetType(typeName);
                methodFieldPart.ReturnType = Type.GetType(typeName);
                if (Type.GetType(typeName).IsArray)
                    methodFieldPart.IsList = true;

            }
            // MethodPath joins assembly path and method with a pipe, so path "p" and method "A"
            // give "p|A". The returned field copies IsList and ValueType from the part and holds
            // it as its single part.
            methodFieldPart.MethodPath = methodAssemblyPath + "|" + methodType;
            K2Field methodField = new K2Field();
            methodField.IsList = methodFieldPart.IsList;
            methodField.ValueType = Type.GetType(typeName);
            methodField.Parts.Add(methodFieldPart);
            return methodField;
        }
    }
}
