/*
 * Builds XML descriptions of SmartObjects and their methods for the designer and records which
 * SmartObjects a scope links to. The read paths open a SmartObjectClientServer connection, fetch
 * SmartObjects by Guid and turn each method's input and return properties into XElement trees.
 * GetSmartObjectMethodProperties then merges per-property settings from a stored procedure into
 * that tree. LinkSmartObject and UnLinkSmartObject instead pass their XML to
 * SaveSmartObjectsMethodsAndProperties. IsSmartObjectLinked and GetExtendedEvents query SQL stored
 * procedures directly. Every public method returns a string: either the XML or the result of
 * GeneralUtils.BuildErrorFromException, so callers must inspect the text rather than catch
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Management;
using System.Data.SqlClient;
using SourceCode.Workflow.Client;
using System.Net.Security;
using System.Xml;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.Hosting.Client.BaseAPI;
using System.Xml.Linq;
using SourceCode.WebDesigner.Utils;

namespace SourceCode.WebDesigner.FrameworkForms
{
    public partial class FrameworkBase : IFramework
    {
        #region (Virtual) public methods

        /// <summary>
        /// Builds the SmartObjects/SmartObject/Methods/Method tree from live server metadata. It
        /// keeps only the methods that SmartObjectXml already names, then adds DefaultValue and
        /// Exposed to matching properties from the rows that
        /// [Designer].[ProcessGetSmartObjectMethodProperties] returns for Scope. The order matters:
        /// the server tree must exist before the SQL rows can be matched against it. Malformed XML,
        /// a bad Guid or a failing query all end in the catch blocks and come back as an error
        /// string.
        /// </summary>
        public virtual string GetSmartObjectMethodProperties(string ConnectionString, string SqlConnectionString, string SmartObjectXml, string Scope)
        {
            // Stays empty unless the XML is fully built or one of the catch blocks sets an error
            // string.
            string returnstring = "";
            // Declared outside the try so the finally block can close the connection if an
            // exception is thrown before the using block disposes it.
            SmartObjectClientServer client = null;
            XmlDocument SmartObjectDoc;

            try
            {
                #region Load Root XML Document (from incoming SmartObjects)

                SmartObjectDoc = new XmlDocument();
                // LoadXml throws on malformed input, which is caught below and returned as an
                // error string rather than rethrown.
                SmartObjectDoc.LoadXml(SmartObjectXml);

                #endregion

                #region Connect to K2 Server
                client = new SmartObjectClientServer();
                client.CreateConnection();
                client.Connection.Open(ConnectionString);

                #endregion

                #region Fill Orginal SmartObject Structure from Run-Time Service Server

                XElement SmartObjectsRoot = new XElement("SmartObjects");

                // Only Guid elements at exactly this path are read, so a Guid placed anywhere else
                // in the incoming XML is ignored.
                XmlNodeList guids = SmartObjectDoc.SelectNodes("SmartObjects/SmartObject/Guid");

                Guid[] guidArrey = new Guid[guids.Count];

                for (int i = 0; i < guids.Count; i++)
                {
                    // new Guid throws FormatException on text it cannot parse. One bad entry
                    // aborts the whole call and produces an error string.
                    guidArrey[i] = new Guid(guids[i].InnerText);
                }

                guids = null;

                // The using block disposes the server connection as soon as enumeration finishes,
                // before the SQL part below begins.
                using (client.Connection)
                {
                    foreach (SmartObject so in client.GetSmartObjects(guidArrey))
                    {
                        // Null entries yielded by GetSmartObjects are skipped, so a Guid that
                        // yields no object simply produces no SmartObject element.
                        if (so != null)
                        {
                            XElement SmartObjectRoot = new XElement("SmartObject");

                            XElement nameNode = new XElement("Name");
                            nameNode.Value = so.Name;
                            SmartObjectRoot.Add(nameNode);

                            XElement displayNameNode = new XElement("DisplayName");
                            displayNameNode.Value = so.Metadata.DisplayName;
                            SmartObjectRoot.Add(displayNameNode);

                            XElement descriptionNode = new XElement("Description");
                            descriptionNode.Value = so.Metadata.Description;
                            SmartObjectRoot.Add(descriptionNode);

                            XElement guidNode = new XElement("Guid");
                            guidNode.Value = so.Guid.ToString();
                            SmartObjectRoot.Add(guidNode);

                            XElement isListNode = new XElement("IsList");
                            // bool.ToString gives "True" or "False" with a capital letter, unlike
                            // the lowercase "true"/"false" written for Required below.
                            isListNode.Value = so.IsListSmartObject.ToString();
                            SmartObjectRoot.Add(isListNode);

                            XElement methodsRoot = new XElement("Methods");

                            List<SmartMethodBase> methodscol = so.AllMethods;

                            for (int j = 0; j < methodscol.Count; j++)
                            {
                                #region node configurable for each method 

                                // This XPath matches a method name under any SmartObject in the
                                // incoming XML, not only the one with this Guid. If two
                                // SmartObjects share a method name and only one lists it, both
                                // keep the method.
                                XmlNode tmpMethod = SmartObjectDoc.SelectSingleNode("SmartObjects/SmartObject/Methods/Method[Name='" + methodscol[j].Name + "']");
                                // A method missing from the incoming XML gets no Method element,
                                // so the SQL pass below can never attach settings to it.
                                if (tmpMethod != null)
                                {
                                    XElement methodRoot = new XElement("Method");

                                    XElement methodName = new XElement("Name");
                                    methodName.Value = methodscol[j].Name;
                                    methodRoot.Add(methodName);

                                    XElement methodDisplyName = new XElement("DisplayName");
                                    methodDisplyName.Value = methodscol[j].Metadata.DisplayName;
                                    methodRoot.Add(methodDisplyName);

                                    XElement methodDescription = new XElement("Description");
                                    methodDescription.Value = methodscol[j].Metadata.Description;
                                    methodRoot.Add(methodDescription);

                                    XElement methodType = new XElement("Type");
                                    methodType.Value = methodscol[j].Type.ToString();
                                    methodRoot.Add(methodType);

                                    //Method Inputs
                                    XElement InputsRoot = new XElement("Inputs");

                                    // RequiredProperties is only used as a membership test. Every
                                    // input property is emitted whether it is required or not.
                                    PropertyReferenceCollection requiredProperties = methodscol[j].RequiredProperties;
                                    PropertyReferenceCollection properties = methodscol[j].InputProperties;

                                    for (int i = 0; i < properties.Count; i++)
                                    {
                                        XElement InputRoot = new XElement("Input");

                                        XElement InputName = new XElement("Name");
                                        InputName.Value = properties[i].Name;
                                        InputRoot.Add(InputName);

                                        XElement InputType = new XElement("Type");
                                        InputType.Value = properties[i].Type.ToString();
                                        InputRoot.Add(InputType);

                                        XElement DisplayName = new XElement("DisplayName");
                                        DisplayName.Value = properties[i].Metadata.DisplayName;
                                        InputRoot.Add(DisplayName);

                                        XElement Description = new XElement("Description");
                                        Description.Value = properties[i].Metadata.Description;
                                        InputRoot.Add(Description);

                                        XElement Required = new XElement("Required");
                                        // Contains is called with the property name. For example,
                                        // if InputProperties holds Id and Name and only Id is
                                        // required, the two Input elements get Required "true" and
                                        // "false".
                                        if (requiredProperties.Contains(properties[i].Name))
                                        {
                                            Required.Value = "true";
                                        }
                                        else
                                        {
                                            Required.Value = "false";
                                        }
                                        InputRoot.Add(Required);

                                        InputsRoot.Add(InputRoot);
                                    }
                                    methodRoot.Add(InputsRoot);

                                    //Method Return
                                    XElement returnsRoot = new XElement("Returns");

                                    PropertyReferenceCollection returnProperties = methodscol[j].ReturnProperties;

                                    // Return properties carry no Required flag in this tree. Only
                                    // Name, Type, DisplayName and Description are written, and
                                    // Exposed may be added later from SQL.
                                    for (int i = 0; i < returnProperties.Count; i++)
                                    {
                                        XElement returnRoot = new XElement("Return");

                                        XElement returnName = new XElement("Name");
                                        returnName.Value = returnProperties[i].Name;
                                        returnRoot.Add(returnName);

                                        XElement returnType = new XElement("Type");
                                        returnType.Value = returnProperties[i].Type.ToString();
                                        returnRoot.Add(returnType);

                                        XElement displayName = new XElement("DisplayName");
                                        displayName.Value = returnProperties[i].Metadata.DisplayName;
                                        returnRoot.Add(displayName);

                                        XElement description = new XElement("Description");
                                        description.Value = returnProperties[i].Metadata.Description;
                                        returnRoot.Add(description);

                                        returnsRoot.Add(returnRoot);
                                    }
                                    methodRoot.Add(returnsRoot);

                                    methodsRoot.Add(methodRoot);
                                }
                                #endregion //Node Configureable for each method
                            }

                            // The Methods element is added even when no method matched, so each
                            // fetched SmartObject appears with a possibly empty Methods list.
                            SmartObjectRoot.Add(methodsRoot);
                            SmartObjectsRoot.Add(SmartObjectRoot);
                        }
                    }
                }

                #endregion //Orginal SmartObjectMetadata

                #region Get Why attribute are used in each method in the Process

                //Open the DB connection in this context.
                using (SqlConnection conn = new SqlConnection(SqlConnectionString))
                {
                    // Rows are expected to carry SmartObjectId, MethodName, PropertyType,
                    // PropertyName, DefaultValue and Exposed; the lookups below read each of these
                    // by name.
                    using (SqlCommand cmd = new SqlCommand("[Designer].[ProcessGetSmartObjectMethodProperties]", conn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        cmd.Parameters.AddWithValue("@Scope", Scope);

                        conn.Open();

                        using (SqlDataReader DTReader = cmd.ExecuteReader())
                        {
                            while (DTReader.Read())
                            {
                                // Matches by exact string comparison against the Guid text written
                                // earlier. SingleOrDefault throws if two SmartObject elements
                                // share a Guid, which happens when the same Guid is listed twice
                                // in the input.
                                XElement so = SmartObjectsRoot.Elements("SmartObject").SingleOrDefault(tmp => tmp.Element("Guid").Value == DTReader["SmartObjectId"].ToString());

                                // Rows for SmartObjects not in the tree are ignored, as are rows
                                // whose method or property is not found below.
                                if (so != null)
                                {
                                    // Looks among the Method children by Name. As with the Guid
                                    // lookup, a duplicate name in the tree makes SingleOrDefault
                                    // throw and turns the whole result into an error string.
                                    XElement method = so.Element("Methods").Elements().SingleOrDefault(tmp => tmp.Element("Name").Value == DTReader["MethodName"].ToString());

                                    if (method != null)
                                    {
                                        // PropertyType 1 selects Inputs and any other integer
                                        // selects Returns. For example, 2 looks under Returns. A
                                        // null or non-numeric value makes int.Parse throw, which
                                        // the general catch turns into an error string.
                                        XElement Property = method.Element((int.Parse(DTReader["PropertyType"].ToString()) == 1 ? "Inputs" : "Returns")).Elements().SingleOrDefault(tmp => tmp.Element("Name").Value == DTReader["PropertyName"].ToString());
                                        if (Property != null)
                                        {
                                            // PropertyType is parsed a second time here. Only
                                            // inputs get a DefaultValue element; returns get only
                                            // Exposed.
                                            if (int.Parse(DTReader["PropertyType"].ToString()) == 1)
                                            {
                                                XElement defaultValue = new XElement("DefaultValue");
                                                defaultValue.Value = DTReader["DefaultValue"].ToString();
                                                // Add appends rather than replaces, so two rows for
                                                // the same property produce two DefaultValue and two
                                                // Exposed elements on it.
                                                Property.Add(defaultValue);

                                                XElement exposed = new XElement("Exposed");
                                                // Lowercasing turns the text of a boolean column,
                                                // such as "True", into "true", matching the Required
                                                // values written above.
                                                exposed.Value = DTReader["Exposed"].ToString().ToLower();
                                                Property.Add(exposed);
                                            }
                                            else
                                            {
                                                XElement exposed = new XElement("Exposed");
                                                exposed.Value = DTReader["Exposed"].ToString().ToLower();
                                                Property.Add(exposed);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region Convert XML into XML string

                // The serialized XML string is the method's only result on success.
                returnstring = SmartObjectsRoot.ToString();
                SmartObjectsRoot = null;

                #endregion

                #region Error Handling

            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // Error code 10061 alone is reported with the Resources.K2Server message wrapped
                // in an Error element. Every other socket error goes through the general error
                // builder.
                if (ex.ErrorCode == 10061)
                {
                    XmlDocument ErrorDoc;
                    ErrorDoc = new XmlDocument();
                    ErrorDoc.LoadXml("<Error></Error>");
                    ErrorDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
                    returnstring = ErrorDoc.OuterXml;
                }
                else returnstring = GeneralUtils.BuildErrorFromException(ex);
            }
            catch (Exception ex)
            {
                returnstring = GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                if (null != client)
                {
                    // The connection is only closed if it still reports itself connected. This
                    // covers exceptions thrown before the using block above disposed it.
                    if (null != client.Connection && client.Connection.IsConnected)
                    {
                        client.Connection.Close();
                    }
                    client = null;
                }

                SmartObjectDoc = null;
            }
            #endregion

            return returnstring;
        }

        /// <summary>
        /// Reads each SmartObject named in the ';'-separated SmartObjectGuid from the server and
        /// builds a tree of all its methods. No filtering against incoming XML is done. The tree's
        /// display text is passed through RemoveSpecialCharacters, and every input is marked
        /// Exposed with an empty DefaultValue. The tree is then handed to
        /// SaveSmartObjectsMethodsAndProperties, and that method's return value becomes this
        /// method's result.
        /// </summary>
        public string LinkSmartObject(string ConnectionString, string SqlConnectionString, string SmartObjectGuid, string Scope)
        {
            string returnstring = "";
            SmartObjectClientServer client = null;

            try
            {
                #region Connect Client

                client = new SmartObjectClientServer();
                client.CreateConnection();
                client.Connection.Open(ConnectionString);

                #endregion

                #region Build SO Structure

                XElement SmartObjectsRoot = new XElement("SmartObjects");

                // For example, "guidA;guidB" yields two entries. A trailing ';' yields an empty
                // string, which new Guid rejects with FormatException, so the call returns an
                // error string.
                string[] guidStringArray = SmartObjectGuid.Split(';');

                Guid[] guidArray = Array.ConvertAll<string, Guid>(guidStringArray, delegate(string stringID) { return new Guid(stringID); });

                using (client.Connection)
                {
                    foreach (SmartObject so in client.GetSmartObjects(guidArray))
                    {
                        if (so != null)
                        {
                            XElement SmartObjectRoot = new XElement("SmartObject");

                            SmartObjectRoot.Add(new XElement("Guid", so.Guid.ToString()));
                            SmartObjectRoot.Add(new XElement("Name", so.Name));
                            SmartObjectRoot.Add(new XElement("DisplayName", RemoveSpecialCharacters(so.Metadata.DisplayName)));
                            // Category takes the same cleaned SmartObject display name as
                            // DisplayName.
                            SmartObjectRoot.Add(new XElement("Category", RemoveSpecialCharacters(so.Metadata.DisplayName)));
                            SmartObjectRoot.Add(new XElement("IsList", so.IsListSmartObject.ToString()));

                            XElement methodsRoot = new XElement("Methods");

                            List<SmartMethodBase> methodscol = so.AllMethods;

                            for (int j = 0; j < methodscol.Count; j++)
                            {
                                #region node configurable for each method 

                                XElement methodRoot = new XElement("Method");

                                methodRoot.Add(new XElement("Name", methodscol[j].Name));
                                methodRoot.Add(new XElement("DisplayName", RemoveSpecialCharacters(methodscol[j].Metadata.DisplayName)));
                                methodRoot.Add(new XElement("Category", RemoveSpecialCharacters(so.Metadata.DisplayName)));
                                // The method type text is compared in lowercase. A "list" method
                                // is named SmartObject first: with cleaned names Customer and
                                // Search it becomes "Customer Search". Any other type puts the
                                // method first: Load and Customer give "Load Customer".
                                if (methodscol[j].Type.ToString().ToLower() == "list")
                                {
                                    methodRoot.Add(new XElement("CustomDisplayName", RemoveSpecialCharacters(so.Metadata.DisplayName) + " " + RemoveSpecialCharacters(methodscol[j].Metadata.DisplayName)));
                                }
                                else
                                {
                                    methodRoot.Add(new XElement("CustomDisplayName", RemoveSpecialCharacters(methodscol[j].Metadata.DisplayName) + " " + RemoveSpecialCharacters(so.Metadata.DisplayName)));
                                }
                                methodRoot.Add(new XElement("Type", methodscol[j].Type.ToString()));

                                // methodRoot is attached before its Inputs and Returns are built.
                                // Because XElement children are held by reference, the later Add
                                // calls still appear in the final tree.
                                methodsRoot.Add(methodRoot);

                                //Method Inputs
                                XElement InputsRoot = new XElement("Inputs");

                                PropertyReferenceCollection requiredProperties = methodscol[j].RequiredProperties;
                                PropertyReferenceCollection properties = methodscol[j].InputProperties;

                                for (int i = 0; i < properties.Count; i++)
                                {
                                    XElement InputRoot = new XElement("Input");

                                    InputRoot.Add(new XElement("Name", properties[i].Name));
                                    InputRoot.Add(new XElement("DisplayName", RemoveSpecialCharacters(properties[i].Metadata.DisplayName)));
                                    InputRoot.Add(new XElement("Type", properties[i].Type.ToString()));
                                    // Required comes from the method's RequiredProperties, as in
                                    // GetSmartObjectMethodProperties, but is written in the same
                                    // element as the fixed Exposed and DefaultValue values.
                                    InputRoot.Add(new XElement("Required", (requiredProperties.Contains(properties[i].Name) ? "true" : "false")));
                                    InputRoot.Add(new XElement("Exposed", "true"));
                                    InputRoot.Add(new XElement("DefaultValue", ""));

                                    InputsRoot.Add(InputRoot);
                                }
                                methodRoot.Add(InputsRoot);

                                //Method Return
                                XElement returnsRoot = new XElement("Returns");

                                PropertyReferenceCollection returnProperties = methodscol[j].ReturnProperties;

                                for (int i = 0; i < returnProperties.Count; i++)
                                {
                                    XElement returnRoot = new XElement("Return");

                                    returnRoot.Add(new XElement("Name", returnProperties[i].Name));
                                    returnRoot.Add(new XElement("DisplayName", RemoveSpecialCharacters(returnProperties[i].Metadata.DisplayName)));
                                    returnRoot.Add(new XElement("Type", returnProperties[i].Type.ToString()));
                                    // Returns get fixed Required "false", Exposed "true" and an
                                    // empty DefaultValue, so every return property has the same
                                    // child elements as an input.
                                    returnRoot.Add(new XElement("Required", "false"));
                                    returnRoot.Add(new XElement("Exposed", "true"));
                                    returnRoot.Add(new XElement("DefaultValue", ""));

                                    returnsRoot.Add(returnRoot);
                                }
                                methodRoot.Add(returnsRoot);

                                #endregion //Node Configureable for each method
                            }

                            SmartObjectRoot.Add(methodsRoot);
                            SmartObjectsRoot.Add(SmartObjectRoot);
                        }
                    }
                }

                #endregion //Build XElement

                // The server connection has already been disposed by the using block, so only the
                // SQL side is in use from here on. Exceptions from the save are caught below like
                // the rest.
                returnstring = SaveSmartObjectsMethodsAndProperties(ConnectionString, SqlConnectionString, SmartObjectsRoot.ToString(), Scope, false);
                SmartObjectsRoot = null;

                #region Error Handling

            }
            catch (System.Net.Sockets.SocketException ex)
            {
                if (ex.ErrorCode == 10061)
                {
                    XmlDocument ErrorDoc;
                    ErrorDoc = new XmlDocument();
                    ErrorDoc.LoadXml("<Error></Error>");
                    ErrorDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
                    returnstring = ErrorDoc.OuterXml;
                }
                else returnstring = GeneralUtils.BuildErrorFromException(ex);
            }
            catch (Exception ex)
            {
                returnstring = GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                if (null != client)
                {
                    if (null != client.Connection && client.Connection.IsConnected)
                    {
                        client.Connection.Close();
                    }
                    client = null;
                }
            }
            #endregion

            return returnstring;
        }

        /// <summary>
        /// Builds a SmartObjects element holding one SmartObject with only a Guid and no Methods,
        /// and passes it to SaveSmartObjectsMethodsAndProperties with the same arguments
        /// LinkSmartObject uses. No server connection is opened here, and SmartObjectGuid is
        /// inserted as text without being parsed.
        /// </summary>
        public string UnLinkSmartObject(string ConnectionString, string SqlConnectionString, string SmartObjectGuid, string Scope)
        {
            string returnstring = "";

            XElement SmartObjectsRoot = null;

            try
            {
                #region Build SO Structure

                // For example, SmartObjectGuid "g1" gives the single line of XML SmartObjects >
                // SmartObject > Guid "g1", with no Name, Methods or properties.
                SmartObjectsRoot = new XElement("SmartObjects", new XElement("SmartObject", new XElement("Guid", SmartObjectGuid)));

                returnstring = SaveSmartObjectsMethodsAndProperties(ConnectionString, SqlConnectionString, SmartObjectsRoot.ToString(), Scope, false);

                #endregion //Build XElement

                #region Error Handling

            }
            catch (System.Net.Sockets.SocketException ex)
            {
                if (ex.ErrorCode == 10061)
                {
                    XmlDocument ErrorDoc;
                    ErrorDoc = new XmlDocument();
                    ErrorDoc.LoadXml("<Error></Error>");
                    ErrorDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
                    returnstring = ErrorDoc.OuterXml;
                }
                else returnstring = GeneralUtils.BuildErrorFromException(ex);
            }
            catch (Exception ex)
            {
                returnstring = GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                SmartObjectsRoot = null;
            }
            #endregion

            return returnstring;
        }

        /// <summary>
        /// Runs [Designer].[ProcessIsSmartObjectLinked] for one SmartObject and scope and returns
        /// the IsLinked column of the first row as text. It returns "0" when the procedure yields
        /// no rows, and an error string when SmartObjectGuid is not a valid Guid or the query
        /// fails.
        /// </summary>
        public string IsSmartObjectLinked(string SqlConnectionString, string SmartObjectGuid, string Scope)
        {
            string returnstring = "0";

            try
            {
                using (SqlConnection conn = new SqlConnection(SqlConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        conn.Open();

                        using (conn)
                        {
                            cmd.CommandText = "[Designer].[ProcessIsSmartObjectLinked]";
                            cmd.Parameters.Clear();
                            // The Guid is parsed before the query runs, so malformed text fails
                            // here with FormatException and never reaches SQL.
                            cmd.Parameters.AddWithValue("@SmartObjectId", new Guid(SmartObjectGuid));
                            cmd.Parameters.AddWithValue("@Scope", Scope);

                            using (SqlDataReader DTReader = cmd.ExecuteReader())
                            {
                                // Only the first row is read. Any further rows are ignored.
                                if (DTReader.Read())
                                    returnstring = DTReader["IsLinked"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                returnstring = GeneralUtils.BuildErrorFromException(ex);
            }
            return returnstring;
        }

        /// <summary>
        /// Groups the rows from [Designer].[ProcessGetProcessExtendedEvents] into Events &gt;
        /// Category &gt; Event XML. ConnectionString here is a SQL connection string, not a server
        /// one. A new Category starts whenever CategoryName differs from the previous row's.
        /// </summary>
        public virtual string GetExtendedEvents(string ConnectionString, string UserName, string Scope)
        {
            string returnstring = "";
            SqlDataReader DTReader = null;

            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("[Designer].[ProcessGetProcessExtendedEvents]", conn))
                    {
                        string categoryname = "";

                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        cmd.Parameters.AddWithValue("@Scope", Scope);
                        cmd.Parameters.AddWithValue("@UserName", UserName);

                        conn.Open();
                        DTReader = cmd.ExecuteReader();

                        XElement Events = new XElement("Events");

                        // Set by the first row, even when its CategoryName is empty.
                        XElement Category = null;

                        while (DTReader.Read())
                        {
                            // Grouping only compares each row with the previous one, so rows must
                            // arrive ordered by category. For example, categories A, A, B, A give
                            // three Category elements, with A appearing twice.
                            if (Category == null || categoryname != DTReader["CategoryName"].ToString())
                            {
                                Category = new XElement("Category");

                                // Category attributes and CategoryDescr come from the first row of
                                // each run; the same columns on later rows of that run are not
                                // read.
                                XAttribute CategoryId = new XAttribute("categoryid", DTReader["CategoryId"].ToString());
                                Category.Add(CategoryId);

                                XAttribute CategoryName = new XAttribute("categoryname", DTReader["CategoryName"].ToString());
                                Category.Add(CategoryName);

                                XAttribute CategoryImage = new XAttribute("categoryimage", DTReader["CategoryImage"].ToString());
                                Category.Add(CategoryImage);

                                XElement CategoryDescr = new XElement("CategoryDescr");
                                CategoryDescr.Value = DTReader["CategoryDescr"].ToString();
                                Category.Add(CategoryDescr);

                                Events.Add(Category);
                            }

                            XElement Event = new XElement("Event");

                            XAttribute Id = new XAttribute("id", DTReader["Id"].ToString());
                            Event.Add(Id);

                            XAttribute Name = new XAttribute("name", DTReader["Name"].ToString());
                            Event.Add(Name);

                            XAttribute Image = new XAttribute("image", DTReader["Image"].ToString());
                            Event.Add(Image);

                            XAttribute DropImage = new XAttribute("dropimage", DTReader["DropImage"].ToString());
                            Event.Add(DropImage);

                            XAttribute WizardImage = new XAttribute("wizardimage", DTReader["WizardImage"].ToString());
                            Event.Add(WizardImage);

                            XAttribute TooltipImage = new XAttribute("tooltipimage", DTReader["TooltipImage"].ToString());
                            Event.Add(TooltipImage);

                            string DescriptionValue = DTReader["Description"].ToString();
                            string ScopeValue = DTReader["Scope"].ToString();

                            // Only a Scope starting with "http" changes the description. The text
                            // gets ":" and a new line appended, followed by the Scope up to its
                            // first '|' if one exists, or the whole Scope otherwise.
                            if (ScopeValue.Length > 0 && ScopeValue.StartsWith("http"))
                            {
                                // Contains here is the LINQ extension over the string's
                                // characters, made available by the System.Linq import.
                                if (ScopeValue.Contains('|'))
                                {
                                    DescriptionValue = DescriptionValue + ":" + Environment.NewLine + ScopeValue.Split('|')[0];
                                }
                                else
                                {
                                    DescriptionValue = DescriptionValue + ":" + Environment.NewLine + ScopeValue;
                                }
                            }

                            XElement Description = new XElement("EventDescr");
                            Description.Value = DescriptionValue;
                            Event.Add(Description);

                            // Each Event goes into the current Category. A Category exists here
                            // because the first row always creates one.
                            Category.Add(Event);

                            // Recorded after the event is added, so the next row is compared
                            // against this row's category name.
                            categoryname = DTReader["CategoryName"].ToString();
                        }
                        // The XML is serialized before the reader is closed. An empty result set
                        // yields an Events element with no children.
                        returnstring = Events.ToString();

                        // On the success path the reader is closed here. The using blocks then
                        // dispose the command and connection.
                        if (DTReader != null && !DTReader.IsClosed)
                        {
                            DTReader.Close();
                        }
                    }
                }
                #region Error Handling
            }
            catch (Exception ex)
            {
                returnstring = GeneralUtils.BuildErrorFromException(ex);
                #endregion
            }
            finally
            {
                // Only clears the local reference; closing the reader is left to the code above
                // and the connection's disposal.
                DTReader = null;
            }
            return returnstring;
        }
        #endregion
    }
}
