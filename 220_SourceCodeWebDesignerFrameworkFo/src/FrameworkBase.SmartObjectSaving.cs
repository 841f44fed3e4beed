/*
 * Saves a designer's description of SmartObjects and their methods to a SQL database through
 * stored procedures, and builds an event XML definition for each method that is not a list method.
 * When SaveAll is set, the method first asks the SmartObject server about every listed object that
 * has no Methods child, and fills in that object's methods, inputs and returns in the in-memory
 * XML. It then walks the XML, saving each method, resaving its properties and saving its event.
 * Success returns an empty string. A failure in the try block becomes an <Error> element that
 * carries a message.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using System.Net.Sockets;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Client;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.FrameworkForms
{
    public partial class FrameworkBase : IFramework
    {
        /// <summary>
        /// ConnectionString opens the SmartObject server connection and is used only when SaveAll
        /// is true. SqlConnectionString opens the database. SmOXml is a root element whose children
        /// each hold a Guid and may hold a Methods list. Scope is passed to every stored procedure
        /// that takes it. The result is empty on success or a serialized &lt;Error&gt; element.
        /// Exceptions raised in the try block are caught and returned this way, so callers must
        /// check the returned text.
        /// </summary>
        public virtual string SaveSmartObjectsMethodsAndProperties(string ConnectionString, string SqlConnectionString, string SmOXml, string Scope, bool SaveAll)
        {
            // Stays empty unless a catch block replaces it. The empty value is how a caller tells
            // success from failure.
            string returnXml = "";
            XElement SmOElement = null;
            // Declared outside the try so that the finally block can still reach the server
            // connection, whichever path ends the method.
            SourceCode.SmartObjects.Client.SmartObjectClientServer so = null;
            // Holds the GUIDs of the children that the server must describe. The finally block
            // clears it.
            List<Guid> soguids = null;

            try
            {
                // Parsing happens inside the try, so malformed SmOXml comes back as an <Error>
                // message from the generic catch and is not thrown to the caller.
                SmOElement = XElement.Parse(SmOXml);
                #region SaveSmartObjectMethodsAndProperties
                // This enrichment phase changes only SmOElement in memory, and nothing reaches SQL
                // until the table phase below. With SaveAll false the XML is saved exactly as
                // sent, so it must already contain every method that should be stored.
                if (SaveAll)
                {
                    so = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
                    so.CreateConnection();
                    // Opening the server connection can raise a SocketException. The outer catch
                    // gives a refused connection its own message.
                    so.Connection.Open(ConnectionString);
                    soguids = new List<Guid>();
                    // Only children without a Methods element are sent to the server, and children
                    // that already list methods stay as the caller wrote them. Each collected
                    // child needs a Guid element with parseable text. Otherwise Element("Guid") or
                    // the Guid constructor throws, and the whole save stops before any SQL runs.
                    foreach (XElement smSmartObject in SmOElement.Elements())
                    {
                        if (smSmartObject.Element("Methods") == null)
                        {
                            // The Guid constructor accepts several text forms, but the element
                            // lookup further down compares text with the lowercase hyphenated
                            // form.
                            soguids.Add(new Guid(smSmartObject.Element("Guid").Value));
                        }
                    }
                    // Dispose is called on the server connection when this block ends, which is
                    // before the SQL phase starts.
                    using (so.Connection)
                    {
                        // Skips the server round trip when every child already lists its methods.
                        if (soguids.Count > 0)
                        {
                            // A single request returns the objects for all collected GUIDs. The
                            // loop does not depend on the order of the returned array, because it
                            // matches each object back to its element by Guid.
                            SourceCode.SmartObjects.Client.SmartObject[] soCollection = so.GetSmartObjects(soguids.ToArray());
                            for (int soCount = 0; soCount < soCollection.Length; soCount++)
                            {
                                SourceCode.SmartObjects.Client.SmartObject smartObject = soCollection[soCount];
                                // Marks an element created in this pass, so that its methods are
                                // not filled in below.
                                bool isNewSmartObject = false;
                                // Objects with neither ordinary nor list methods add nothing, and
                                // their XML is left untouched.
                                if (smartObject.Methods.Count > 0 || smartObject.ListMethods.Count > 0)
                                {
                                    XElement smartObjectElement;
                                    // Compares the element text with Guid.ToString(), which is
                                    // lowercase and hyphenated. A Guid written another way, such
                                    // as in uppercase or with braces, finds nothing, and a fresh
                                    // element is appended instead. Only children named SmartObject
                                    // are searched, and SingleOrDefault throws if two of them
                                    // carry the same Guid.
                                    smartObjectElement = (from tmp in SmOElement.Elements("SmartObject") where tmp.Element("Guid").Value == smartObject.Guid.ToString() select tmp).SingleOrDefault();
                                    XElement methodsElement;

                                    // A new element gets only its Guid. The isNewSmartObject flag
                                    // then skips method filling for it, so in the SQL phase it
                                    // takes the branch for objects without Methods.
                                    if (smartObjectElement == null)
                                    {
                                        smartObjectElement = new XElement("SmartObject");
                                        XElement smartObjectGuidElement = new XElement("Guid");
                                        smartObjectGuidElement.Value = smartObject.Guid.ToString();
                                        smartObjectElement.Add(smartObjectGuidElement);
                                        SmOElement.Add(smartObjectElement);
                                        isNewSmartObject = true;
                                    }
                                    else
                                    {
                                        // IsList is recorded on existing elements because the
                                        // event XML built later reads it from each method's
                                        // grandparent element. The text comes from
                                        // bool.ToString(), so it is "True" or "False" with a
                                        // capital letter.
                                        XElement smartObjectIsListElement = new XElement("IsList");
                                        smartObjectIsListElement.Value = smartObject.IsListSmartObject.ToString();
                                        smartObjectElement.Add(smartObjectIsListElement);
                                    }

                                    // These elements were chosen because they had no Methods
                                    // child, so this is null at first. The loops below create the
                                    // container when they add the first new method.
                                    methodsElement = smartObjectElement.Element("Methods");

                                    // SaveAll is always true inside this branch, so the test only
                                    // skips elements created in this pass.
                                    if (isNewSmartObject == false && SaveAll == true)
                                    {
                                        // Ordinary methods and list methods go through two loops
                                        // with the same body, and both write into one Methods
                                        // container. Any change to the element layout must be made
                                        // in both loops.
                                        foreach (SourceCode.SmartObjects.Client.SmartMethod method in smartObject.Methods)
                                        {
                                            XElement smartMethodElement = null;
                                            /*This first check needs to happen because if there are no smartmethods in the element, it will return an error*/
                                            if (smartObjectElement.Element("Methods") != null && smartObjectElement.Element("Methods").Elements().Count() > 0)
                                            {
                                                // Finds an existing Method by its Name text. Every
                                                // Method child must have a Name element, and two
                                                // Methods with the same name make SingleOrDefault
                                                // throw.
                                                smartMethodElement = (from tmp in smartObjectElement.Element("Methods").Elements() where tmp.Element("Name").Value == method.Name select tmp).SingleOrDefault();
                                            }
                                            // Only a method with no matching element gets a new
                                            // header. A matched method keeps its existing header
                                            // fields, but it still receives the Inputs and Returns
                                            // appended below.
                                            if (smartMethodElement == null)
                                            {
                                                smartMethodElement = new XElement("Method");
                                                XElement methodName = new XElement("Name");
                                                methodName.Value = method.Name;
                                                smartMethodElement.Add(methodName);
                                                XElement methodDisplayName = new XElement("DisplayName");
                                                methodDisplayName.Value = method.Metadata.DisplayName;
                                                smartMethodElement.Add(methodDisplayName);
                                                XElement methodDescription = new XElement("Description");
                                                methodDescription.Value = method.Metadata.Description;
                                                smartMethodElement.Add(methodDescription);
                                                XElement methodType = new XElement("Type");
                                                methodType.Value = method.Type.ToString();
                                                smartMethodElement.Add(methodType);
                                                XElement methodCategory = new XElement("Category");
                                                // Category is the owning object's display name after
                                                // RemoveSpecialCharacters, so all methods of one
                                                // object share one category. The SQL phase later
                                                // sends it as both category parameters of
                                                // ProcessSaveSmartObjectMethod.
                                                methodCategory.Value = RemoveSpecialCharacters(smartObject.Metadata.DisplayName); ;
                                                smartMethodElement.Add(methodCategory);
                                                XElement methodCustomDisplayName = new XElement("CustomDisplayName");
                                                // For example, a method displayed as "Load" on an
                                                // object whose cleaned display name is "Customer"
                                                // gets "Load Customer". That text later becomes the
                                                // event's name and description.
                                                methodCustomDisplayName.Value = method.Metadata.DisplayName + " " + RemoveSpecialCharacters(smartObject.Metadata.DisplayName);
                                                smartMethodElement.Add(methodCustomDisplayName);
                                                // Looked up again instead of reusing methodsElement,
                                                // because an earlier iteration may have just created
                                                // the container.
                                                methodsElement = smartObjectElement.Element("Methods");
                                                if (methodsElement == null)
                                                {
                                                    methodsElement = new XElement("Methods");
                                                    smartObjectElement.Add(methodsElement);
                                                }
                                                // Appending here makes the method reachable from
                                                // SmOElement, which is the tree the SQL phase walks.
                                                methodsElement.Add(smartMethodElement);
                                            }

                                            /*Adding Inputs Section*/
                                            PropertyReferenceCollection requiredProperties = method.RequiredProperties;
                                            // Built fresh for each method and appended even when
                                            // the Method element already existed. The SQL phase
                                            // reads Input children from every Inputs container
                                            // under a method.
                                            XElement inputElementChildren = new XElement("Inputs");
                                            PropertyReferenceCollection inputCollection = method.InputProperties;
                                            // Each server input property becomes one Input
                                            // element, in collection order. An empty collection
                                            // leaves an empty Inputs element.
                                            for (int count = 0; count < inputCollection.Count; count++)
                                            {
                                                XElement smartMethodInputElement = new XElement("Input");
                                                XElement smartMethodInputPropertyName = new XElement("Name");
                                                smartMethodInputPropertyName.Value = inputCollection[count].Name;
                                                smartMethodInputElement.Add(smartMethodInputPropertyName);
                                                XElement smartMethodInputPropertyDisplayName = new XElement("DisplayName");
                                                smartMethodInputPropertyDisplayName.Value = inputCollection[count].Metadata.DisplayName;
                                                smartMethodInputElement.Add(smartMethodInputPropertyDisplayName);
                                                XElement smartMethodInputPropertyType = new XElement("Type");
                                                smartMethodInputPropertyType.Value = inputCollection[count].Type.ToString();
                                                smartMethodInputElement.Add(smartMethodInputPropertyType);
                                                XElement smartMethodInputPropertyRequired = new XElement("Required");
                                                // Required is true only when the property also
                                                // appears in the method's RequiredProperties.
                                                // ToLower gives the text "true" or "false", which
                                                // bool.Parse accepts in the SQL phase.
                                                smartMethodInputPropertyRequired.Value = (requiredProperties.Contains(inputCollection[count])).ToString().ToLower();
                                                smartMethodInputElement.Add(smartMethodInputPropertyRequired);
                                                XElement smartMethodInputPropertyExposed = new XElement("Exposed");
                                                // Every input fetched from the server is marked
                                                // exposed and gets an empty DefaultValue element, so
                                                // the SQL phase stores an empty default for it.
                                                smartMethodInputPropertyExposed.Value = "true";
                                                smartMethodInputElement.Add(smartMethodInputPropertyExposed);
                                                XElement smartMethodInputPropertyDefault = new XElement("DefaultValue");
                                                smartMethodInputElement.Add(smartMethodInputPropertyDefault);
                                                inputElementChildren.Add(smartMethodInputElement);
                                            }
                                            smartMethodElement.Add(inputElementChildren);

                                            /*Adding Returns section*/
                                            XElement returnElementChildren = new XElement("Returns");
                                            PropertyReferenceCollection returnCollection = method.ReturnProperties;
                                            // Return entries use the same child element names as
                                            // inputs, so the SQL phase reads both the same way.
                                            // Returns, however, are always marked as not required.
                                            for (int count = 0; count < returnCollection.Count; count++)
                                            {
                                                XElement smartMethodReturnElement = new XElement("Return");
                                                XElement smartMethodReturnPropertyName = new XElement("Name");
                                                smartMethodReturnPropertyName.Value = returnCollection[count].Name;
                                                smartMethodReturnElement.Add(smartMethodReturnPropertyName);
                                                XElement smartMethodReturnPropertyDisplayName = new XElement("DisplayName");
                                                smartMethodReturnPropertyDisplayName.Value = returnCollection[count].Metadata.DisplayName;
                                                smartMethodReturnElement.Add(smartMethodReturnPropertyDisplayName);
                                                XElement smartMethodReturnPropertyType = new XElement("Type");
                                                smartMethodReturnPropertyType.Value = returnCollection[count].Type.ToString();
                                                smartMethodReturnElement.Add(smartMethodReturnPropertyType);
                                                XElement smartMethodReturnPropertyRequired = new XElement("Required");
                                                smartMethodReturnPropertyRequired.Value = "false";
                                                smartMethodReturnElement.Add(smartMethodReturnPropertyRequired);
                                                XElement smartMethodReturnPropertyExposed = new XElement("Exposed");
                                                smartMethodReturnPropertyExposed.Value = "true";
                                                smartMethodReturnElement.Add(smartMethodReturnPropertyExposed);
                                                XElement smartMethodReturnPropertyDefault = new XElement("DefaultValue");
                                                smartMethodReturnElement.Add(smartMethodReturnPropertyDefault);
                                                returnElementChildren.Add(smartMethodReturnElement);
                                            }
                                            smartMethodElement.Add(returnElementChildren);
                                        }

                                        // List methods get the same treatment as ordinary methods.
                                        // If their Type text reads "list" in any letter case, the
                                        // SQL phase saves their properties but builds no event for
                                        // them.
                                        foreach (SourceCode.SmartObjects.Client.SmartListMethod method in smartObject.ListMethods)
                                        {
                                            XElement smartMethodElement = null;
                                            if (smartObjectElement.Element("Methods") != null && smartObjectElement.Element("Methods").Elements().Count() > 0)
                                            {
                                                // This lookup searches the same container as the
                                                // ordinary-method loop. A list method and an
                                                // ordinary method with the same name therefore share
                                                // one Method element, and both append Inputs and
                                                // Returns to it.
                                                smartMethodElement = (from tmp in smartObjectElement.Element("Methods").Elements() where tmp.Element("Name").Value == method.Name select tmp).SingleOrDefault();
                                            }
                                            if (smartMethodElement == null)
                                            {
                                                // Gets the same header children as an ordinary
                                                // method, so the SQL phase can read both kinds the
                                                // same way.
                                                smartMethodElement = new XElement("Method");
                                                XElement methodName = new XElement("Name");
                                                methodName.Value = method.Name;
                                                smartMethodElement.Add(methodName);
                                                XElement methodDisplayName = new XElement("DisplayName");
                                                methodDisplayName.Value = method.Metadata.DisplayName;
                                                smartMethodElement.Add(methodDisplayName);
                                                XElement methodDescription = new XElement("Description");
                                                methodDescription.Value = method.Metadata.Description;
                                                smartMethodElement.Add(methodDescription);
                                                XElement methodType = new XElement("Type");
                                                methodType.Value = method.Type.ToString();
                                                smartMethodElement.Add(methodType);
                                                XElement methodCategory = new XElement("Category");
                                                methodCategory.Value = RemoveSpecialCharacters(smartObject.Metadata.DisplayName); ;
                                                smartMethodElement.Add(methodCategory);
                                                XElement methodCustomDisplayName = new XElement("CustomDisplayName");
                                                methodCustomDisplayName.Value = method.Metadata.DisplayName + " " + RemoveSpecialCharacters(smartObject.Metadata.DisplayName);
                                                smartMethodElement.Add(methodCustomDisplayName);
                                                methodsElement = smartObjectElement.Element("Methods");
                                                if (methodsElement == null)
                                                {
                                                    methodsElement = new XElement("Methods");
                                                    smartObjectElement.Add(methodsElement);
                                                }
                                                methodsElement.Add(smartMethodElement);
                                            }

                                            /*Adding Inputs Section*/
                                            PropertyReferenceCollection requiredProperties = method.RequiredProperties;
                                            XElement inputElementChildren = new XElement("Inputs");
                                            PropertyReferenceCollection inputCollection = method.InputProperties;
                                            for (int count = 0; count < inputCollection.Count; count++)
                                            {
                                                XElement smartMethodInputElement = new XElement("Input");
                                                XElement smartMethodInputPropertyName = new XElement("Name");
                                                smartMethodInputPropertyName.Value = inputCollection[count].Name;
                                                smartMethodInputElement.Add(smartMethodInputPropertyName);
                                                XElement smartMethodInputPropertyDisplayName = new XElement("DisplayName");
                                                smartMethodInputPropertyDisplayName.Value = inputCollection[count].Metadata.DisplayName;
                                                smartMethodInputElement.Add(smartMethodInputPropertyDisplayName);
                                                XElement smartMethodInputPropertyType = new XElement("Type");
                                                smartMethodInputPropertyType.Value = inputCollection[count].Type.ToString();
                                                smartMethodInputElement.Add(smartMethodInputPropertyType);
                                                XElement smartMethodInputPropertyRequired = new XElement("Required");
                                                // Uses the same required test as ordinary methods,
                                                // checked against the list method's own
                                                // RequiredProperties.
                                                smartMethodInputPropertyRequired.Value = (requiredProperties.Contains(inputCollection[count])).ToString().ToLower();
                                                smartMethodInputElement.Add(smartMethodInputPropertyRequired);
                                                XElement smartMethodInputPropertyExposed = new XElement("Exposed");
                                                smartMethodInputPropertyExposed.Value = "true";
                                                smartMethodInputElement.Add(smartMethodInputPropertyExposed);
                                                XElement smartMethodInputPropertyDefault = new XElement("DefaultValue");
                                                smartMethodInputElement.Add(smartMethodInputPropertyDefault);
                                                inputElementChildren.Add(smartMethodInputElement);
                                            }
                                            smartMethodElement.Add(inputElementChildren);

                                            /*Adding Returns section*/
                                            XElement returnElementChildren = new XElement("Returns");
                                            PropertyReferenceCollection returnCollection = method.ReturnProperties;
                                            for (int count = 0; count < returnCollection.Count; count++)
                                            {
                                                XElement smartMethodReturnElement = new XElement("Return");
                                                XElement smartMethodReturnPropertyName = new XElement("Name");
                                                smartMethodReturnPropertyName.Value = returnCollection[count].Name;
                                                smartMethodReturnElement.Add(smartMethodReturnPropertyName);
                                                XElement smartMethodReturnPropertyDisplayName = new XElement("DisplayName");
                                                smartMethodReturnPropertyDisplayName.Value = returnCollection[count].Metadata.DisplayName;
                                                smartMethodReturnElement.Add(smartMethodReturnPropertyDisplayName);
                                                XElement smartMethodReturnPropertyType = new XElement("Type");
                                                smartMethodReturnPropertyType.Value = returnCollection[count].Type.ToString();
                                                smartMethodReturnElement.Add(smartMethodReturnPropertyType);
                                                XElement smartMethodReturnPropertyRequired = new XElement("Required");
                                                // Returns of list methods are never required either.
                                                smartMethodReturnPropertyRequired.Value = "false";
                                                smartMethodReturnElement.Add(smartMethodReturnPropertyRequired);
                                                XElement smartMethodReturnPropertyExposed = new XElement("Exposed");
                                                smartMethodReturnPropertyExposed.Value = "true";
                                                smartMethodReturnElement.Add(smartMethodReturnPropertyExposed);
                                                XElement smartMethodReturnPropertyDefault = new XElement("DefaultValue");
                                                smartMethodReturnElement.Add(smartMethodReturnPropertyDefault);
                                                returnElementChildren.Add(smartMethodReturnElement);
                                            }
                                            smartMethodElement.Add(returnElementChildren);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
                #region SaveSmartObjectTable
                // From here on, data goes to SQL Server through stored procedures that all share
                // one command object. Parameters are cleared before each call because that object
                // is reused for every procedure.
                using (SqlConnection connection = new SqlConnection(SqlConnectionString))
                {
                    using (SqlCommand command = new SqlCommand())
                    {
                        command.Connection = connection;
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        // The connection opens once and stays open for every call in the loop. No
                        // transaction wraps the calls, so rows written before an exception stay in
                        // the database.
                        connection.Open();
                        using (connection)
                        {
                            try
                            {
                                // Every top-level child is processed, whatever its element name,
                                // and each one needs a Guid element.
                                foreach (XElement xSmartObject in SmOElement.Elements())
                                {
                                    // An object without methods is still sent to the procedure,
                                    // with only Scope and SmartObjectId.
                                    if (xSmartObject.Element("Methods") == null)
                                    {
                                        command.CommandText = "ProcessSaveSmartObjectMethod";
                                        command.Parameters.Clear();
                                        command.Parameters.AddWithValue("@Scope", Scope);
                                        command.Parameters.AddWithValue("@SmartObjectId", xSmartObject.Element("Guid").Value);

                                        using (SqlDataReader reader = command.ExecuteReader())
                                        {
                                            // Only the first row of the result is read.
                                            if (reader.Read())
                                            {
                                                string test = (reader["SmartObjectMethodId"].ToString());
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Methods from every Methods container under this object
                                        // are processed in document order.
                                        foreach (XElement xMethod in xSmartObject.Elements("Methods").Elements("Method"))
                                        {
                                            #region Adding SmartObjectMethod Information
                                            // Stays empty when the procedure returns no row, and
                                            // that skips all later property and event work for
                                            // this method.
                                            string smartObjectMethodId = "";
                                            string name = xMethod.Element("Name").Value;
                                            command.CommandText = "ProcessSaveSmartObjectMethod";
                                            command.Parameters.Clear();
                                            command.Parameters.AddWithValue("@Scope", Scope);
                                            command.Parameters.AddWithValue("@SmartObjectId", xSmartObject.Element("Guid").Value);
                                            // Each optional header field becomes a parameter only
                                            // when its element exists. Missing fields are left off
                                            // the call entirely.
                                            if (xMethod.Element("Name") != null)
                                            {
                                                command.Parameters.AddWithValue("@MethodName", xMethod.Element("Name").Value);
                                            }
                                            if (xMethod.Element("CustomDisplayName") != null)
                                            {
                                                command.Parameters.AddWithValue("@MethodCustomDisplayName", xMethod.Element("CustomDisplayName").Value);
                                            }
                                            if (xMethod.Element("Type") != null)
                                            {
                                                command.Parameters.AddWithValue("@MethodType", xMethod.Element("Type").Value);
                                            }
                                            if (xMethod.Element("Category") != null)
                                            {
                                                // The parameter names @MethdoCategory and
                                                // @MethdoCategoryDescription are sent exactly as
                                                // spelled, so they must match the stored procedure's
                                                // parameter names character for character.
                                                command.Parameters.AddWithValue("@MethdoCategory", xMethod.Element("Category").Value);
                                            }
                                            if (xMethod.Element("Category") != null)
                                            {
                                                // The description is the category text, then a
                                                // space, then the WorkflowSteps resource text.
                                                command.Parameters.AddWithValue("@MethdoCategoryDescription", xMethod.Element("Category").Value + " " + Resources.WorkflowSteps);
                                            }

                                            using (SqlDataReader reader = command.ExecuteReader())
                                            {
                                                if (reader.Read())
                                                {
                                                    // The id is kept as text and converted with
                                                    // long.Parse at each later call. Text that is not a
                                                    // whole number throws FormatException there, and the
                                                    // outer catch reports it.
                                                    smartObjectMethodId = (reader["SmartObjectMethodId"].ToString());
                                                }
                                            }
                                            #endregion
                                            #region Creating Event XML
                                            if (!string.IsNullOrEmpty(smartObjectMethodId))
                                            {
                                                int pageCount = 1;
                                                // Each method starts from a fresh parse of the
                                                // SoEventXml template, so edits made for one method
                                                // never carry over to the next.
                                                XElement docObject = XElement.Parse(Resources.SoEventXml);
                                                // The type is compared in lowercase, so "List",
                                                // "LIST" and "list" all count as list methods. Such
                                                // methods still get their properties saved, but no
                                                // event XML and no ProcessSaveExtendedEvent call.
                                                // Every Method needs a Type element, because its
                                                // Value is read here unconditionally.
                                                bool methodIsNotAList = (xMethod.Element("Type").Value.ToLower() == "list" ? false : true);
                                                if (methodIsNotAList)
                                                {
                                                    // The template root needs name and description
                                                    // attributes and exactly one Local for each name
                                                    // filled below. SingleOrDefault returns null when
                                                    // none matches and throws on duplicates, and the
                                                    // .Element("Value") that follows then fails.
                                                    // xMethod.Parent.Parent is the SmartObject element,
                                                    // so it must have Name, DisplayName and IsList
                                                    // children.
                                                    docObject.Attribute("name").Value = xMethod.Element("CustomDisplayName").Value;
                                                    docObject.Attribute("description").Value = xMethod.Element("CustomDisplayName").Value;
                                                    ((from tmp in docObject.Elements("EventItemProperties").Elements("SmartObject").Elements("Locals").Elements("Local") where tmp.Element("Name").Value == "Guid" select tmp).SingleOrDefault()).Element("Value").Value = xMethod.Parent.Parent.Element("Guid").Value;
                                                    ((from tmp in docObject.Elements("EventItemProperties").Elements("SmartObject").Elements("Locals").Elements("Local") where tmp.Element("Name").Value == "Name" select tmp).SingleOrDefault()).Element("Value").Value = xMethod.Parent.Parent.Element("Name").Value;
                                                    ((from tmp in docObject.Elements("EventItemProperties").Elements("SmartObject").Elements("Locals").Elements("Local") where tmp.Element("Name").Value == "DisplayName" select tmp).SingleOrDefault()).Element("Value").Value = xMethod.Parent.Parent.Element("DisplayName").Value;
                                                    ((from tmp in docObject.Elements("EventItemProperties").Elements("SmartObject").Elements("Locals").Elements("Local") where tmp.Element("Name").Value == "IsList" select tmp).SingleOrDefault()).Element("Value").Value = xMethod.Parent.Parent.Element("IsList").Value;
                                                    ((from tmp in docObject.Elements("EventItemProperties").Elements("SmartObject").Elements("Locals").Elements("Local") where tmp.Element("Name").Value == "MethodName" select tmp).SingleOrDefault()).Element("Value").Value = xMethod.Element("Name").Value;
                                                    ((from tmp in docObject.Elements("EventItemProperties").Elements("SmartObject").Elements("Locals").Elements("Local") where tmp.Element("Name").Value == "MethodDisplayName" select tmp).SingleOrDefault()).Element("Value").Value = xMethod.Element("DisplayName").Value;
                                                    ((from tmp in docObject.Elements("EventItemProperties").Elements("SmartObject").Elements("Locals").Elements("Local") where tmp.Element("Name").Value == "MethodType" select tmp).SingleOrDefault()).Element("Value").Value = xMethod.Element("Type").Value;
                                                }

                                                // The template must contain EventPageDetails with
                                                // DropImage and WizardImage children. Both are
                                                // overwritten for every method.
                                                XElement dropImage = docObject.Element("EventPageDetails").Element("DropImage");
                                                XElement wizardImage = docObject.Element("EventPageDetails").Element("WizardImage");
                                                string smallImage = "";
                                                string largeImage = "";
                                                // Each known method type picks a matching pair of 32
                                                // and 64 image file names, and any other type falls
                                                // to the generic wizard pair. For example, the type
                                                // "Read" lowercases to "read" and selects
                                                // ReadSmartObject32.png and ReadSmartObject64.png.
                                                switch (xMethod.Element("Type").Value.ToLower())
                                                {
                                                    case "create":
                                                        dropImage.Value = "CreateSmartObject32.png";
                                                        wizardImage.Value = "CreateSmartObject64.png";
                                                        smallImage = "CreateSmartObject32.png";
                                                        largeImage = "CreateSmartObject64.png";
                                                        break;
                                                    case "delete":
                                                        dropImage.Value = "DeleteSmartObject32.png";
                                                        wizardImage.Value = "DeleteSmartObject64.png";
                                                        smallImage = "DeleteSmartObject32.png";
                                                        largeImage = "DeleteSmartObject64.png";
                                                        break;
                                                    case "update":
                                                        dropImage.Value = "UpdateSmartObject32.png";
                                                        wizardImage.Value = "UpdateSmartObject64.png";
                                                        smallImage = "UpdateSmartObject32.png";
                                                        largeImage = "UpdateSmartObject64.png";
                                                        break;
                                                    case "read":
                                                        dropImage.Value = "ReadSmartObject32.png";
                                                        wizardImage.Value = "ReadSmartObject64.png";
                                                        smallImage = "ReadSmartObject32.png";
                                                        largeImage = "ReadSmartObject64.png";
                                                        break;
                                                    default:
                                                        dropImage.Value = "SmartObjectWizard32.png";
                                                        wizardImage.Value = "SmartObjectWizard64.png";
                                                        smallImage = "SmartObjectWizard32.png";
                                                        largeImage = "SmartObjectWizard64.png";
                                                        break;
                                                }
                                                #region Deleting SmartObjectMethodProperty
                                                // Called with the method id before any property of
                                                // this method is saved again, so whatever it removes
                                                // is rebuilt from the current XML below.
                                                command.CommandText = "ProcessDeleteSmartObjectMethodProperties";
                                                command.Parameters.Clear();
                                                command.Parameters.AddWithValue("@SmartObjectMethodId", long.Parse(smartObjectMethodId));
                                                // CommandType is set again before each execution,
                                                // and it stays StoredProcedure throughout this
                                                // method.
                                                command.CommandType = System.Data.CommandType.StoredProcedure;
                                                command.ExecuteNonQuery();
                                                #endregion
                                                #region Adding SmartObjectMethodProperties
                                                #region Adding Inputs
                                                // Stays null when the method is a list method or has
                                                // no Inputs element. In both cases the Add calls
                                                // below are never reached: list methods skip them,
                                                // and a missing Inputs element yields no Input
                                                // children to loop over.
                                                XElement inputElement = null;
                                                XElement seSmartObject = null;
                                                if (methodIsNotAList)
                                                {
                                                    // The template's EventItemProperties must contain
                                                    // exactly one SmartObject element. The wizard's
                                                    // Inputs and Returns containers are appended to it.
                                                    seSmartObject = (from tmp in docObject.Elements("EventItemProperties").Elements("SmartObject") where tmp.Name == "SmartObject" select tmp).SingleOrDefault();
                                                    if (xMethod.Element("Inputs") != null)
                                                    {
                                                        inputElement = new XElement("Inputs");
                                                        seSmartObject.Add(inputElement);
                                                    }
                                                }
                                                // Each Input must have Name, DisplayName, Type,
                                                // Required, Exposed and DefaultValue elements.
                                                // Required and Exposed must parse as booleans, so
                                                // text such as "yes" throws FormatException.
                                                foreach (XElement xInput in xMethod.Elements("Inputs").Elements("Input"))
                                                {
                                                    command.CommandText = "ProcessSaveSmartObjectMethodProperty";
                                                    command.Parameters.Clear();
                                                    command.Parameters.AddWithValue("@SmartObjectMethodId", long.Parse(smartObjectMethodId));
                                                    command.Parameters.AddWithValue("@PropertyName", xInput.Element("Name").Value);
                                                    command.Parameters.AddWithValue("@DisplayName", xInput.Element("DisplayName").Value);
                                                    command.Parameters.AddWithValue("@Type", xInput.Element("Type").Value);
                                                    command.Parameters.AddWithValue("@Required", bool.Parse(xInput.Element("Required").Value));
                                                    command.Parameters.AddWithValue("@Exposed", bool.Parse(xInput.Element("Exposed").Value));
                                                    // XElement.Value has already turned entities into
                                                    // characters, so this replace only affects text that
                                                    // was escaped twice in the input. For example,
                                                    // DefaultValue text written as &amp;lt;b&amp;gt;
                                                    // reads as "&lt;b&gt;" and is stored as "<b>". The
                                                    // same conversion is repeated for the wizard input
                                                    // Value below.
                                                    command.Parameters.AddWithValue("@DefaultValue", xInput.Element("DefaultValue").Value.ToString().Replace("&lt;", "<").Replace("&gt;", ">"));
                                                    command.Parameters.AddWithValue("@PropertyType", 1);                  //Input is 1  Return is 2
                                                    command.Parameters.AddWithValue("@Scope", Scope);

                                                    command.CommandType = System.Data.CommandType.StoredProcedure;
                                                    // Each input row is written before its wizard
                                                    // entries are built, so a failure while building the
                                                    // wizard part still leaves the row saved.
                                                    command.ExecuteNonQuery();

                                                    if (methodIsNotAList)
                                                    {
                                                        #region Convertion SmartObject Types to SE Types
                                                        // A file-typed input, in any letter case, is split
                                                        // into two wizard inputs: one for the file name and
                                                        // one for the content. For example, an input named
                                                        // Photo becomes Photo.FileName and Photo.Content.
                                                        // Their display names are "Photo" followed by a
                                                        // space and the FileName or FileContent resource
                                                        // text.
                                                        if (xInput.Element("Type").Value.ToLower() == "file")
                                                        {
                                                            // Resources.Input is parsed again for each wizard
                                                            // entry. It must hold Name, SOType, Required,
                                                            // Exposed, Value and DisplayName elements.
                                                            XElement seInput = XElement.Parse(Resources.Input);
                                                            seInput.Element("Name").Value = xInput.Element("Name").Value + ".FileName";
                                                            seInput.Element("SOType").Value = xInput.Element("Type").Value;
                                                            seInput.Element("Required").Value = xInput.Element("Required").Value;
                                                            seInput.Element("Exposed").Value = xInput.Element("Exposed").Value;
                                                            seInput.Element("Value").Value = xInput.Element("DefaultValue").Value.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                                                            seInput.Element("DisplayName").Value = xInput.Element("DisplayName").Value + " " + Resources.FileName;
                                                            // Both halves go into the same Inputs container
                                                            // under the template's SmartObject element.
                                                            inputElement.Add(seInput);

                                                            seInput = XElement.Parse(Resources.Input);
                                                            seInput.Element("Name").Value = xInput.Element("Name").Value + ".Content";
                                                            seInput.Element("SOType").Value = xInput.Element("Type").Value;
                                                            seInput.Element("Required").Value = xInput.Element("Required").Value;
                                                            seInput.Element("Exposed").Value = xInput.Element("Exposed").Value;
                                                            seInput.Element("Value").Value = xInput.Element("DefaultValue").Value.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                                                            seInput.Element("DisplayName").Value = xInput.Element("DisplayName").Value + " " + Resources.FileContent;
                                                            inputElement.Add(seInput);
                                                        }
                                                        else
                                                        {
                                                            // Any other type is copied one to one. Only the name
                                                            // and display name differ from the file case.
                                                            XElement seInput = XElement.Parse(Resources.Input);
                                                            seInput.Element("Name").Value = xInput.Element("Name").Value;
                                                            seInput.Element("SOType").Value = xInput.Element("Type").Value;
                                                            seInput.Element("Required").Value = xInput.Element("Required").Value;
                                                            seInput.Element("Exposed").Value = xInput.Element("Exposed").Value;
                                                            seInput.Element("Value").Value = xInput.Element("DefaultValue").Value.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                                                            seInput.Element("DisplayName").Value = xInput.Element("DisplayName").Value;
                                                            inputElement.Add(seInput);
                                                        }
                                                        #endregion
                                                    }
                                                }
                                                #endregion
                                                #region Adding Returns
                                                // Like inputElement, this stays null only when no
                                                // Return elements will be processed for a method
                                                // that is not a list method.
                                                XElement returnElement = null;
                                                if (methodIsNotAList)
                                                {
                                                    if (xMethod.Element("Returns") != null)
                                                    {
                                                        returnElement = new XElement("Returns");
                                                        seSmartObject.Add(returnElement);
                                                        // A Returns element adds the second wizard page even
                                                        // when it holds no Return children. For example, a
                                                        // method with Inputs and an empty Returns ends with
                                                        // pageCount 2.
                                                        pageCount++;
                                                    }
                                                }
                                                // Returns are stored like inputs but with
                                                // PropertyType 2. Their DefaultValue is passed as
                                                // read, without the entity replacement applied to
                                                // inputs.
                                                foreach (XElement xReturn in xMethod.Elements("Returns").Elements("Return"))
                                                {
                                                    command.CommandText = "ProcessSaveSmartObjectMethodProperty";
                                                    command.Parameters.Clear();
                                                    command.Parameters.AddWithValue("@SmartObjectMethodId", long.Parse(smartObjectMethodId));
                                                    command.Parameters.AddWithValue("@PropertyName", xReturn.Element("Name").Value);
                                                    command.Parameters.AddWithValue("@DisplayName", xReturn.Element("DisplayName").Value);
                                                    command.Parameters.AddWithValue("@Type", xReturn.Element("Type").Value);
                                                    command.Parameters.AddWithValue("@Required", bool.Parse(xReturn.Element("Required").Value));
                                                    command.Parameters.AddWithValue("@Exposed", bool.Parse(xReturn.Element("Exposed").Value));
                                                    command.Parameters.AddWithValue("@DefaultValue", xReturn.Element("DefaultValue").Value);
                                                    command.Parameters.AddWithValue("@PropertyType", 2);                  //Input is 1  Return is 2
                                                    command.Parameters.AddWithValue("@Scope", Scope);

                                                    command.CommandType = System.Data.CommandType.StoredProcedure;
                                                    command.ExecuteNonQuery();

                                                    if (methodIsNotAList)
                                                    {
                                                        #region Convertion SmartObject Types to SE Types
                                                        // File returns are split into .FileName and .Content
                                                        // entries in the same way as file inputs, using the
                                                        // Return template.
                                                        if (xReturn.Element("Type").Value.ToLower() == "file")
                                                        {
                                                            // Resources.Return must hold the same child elements
                                                            // as Resources.Input.
                                                            XElement seReturn = XElement.Parse(Resources.Return);
                                                            seReturn.Element("Name").Value = xReturn.Element("Name").Value + ".FileName";
                                                            seReturn.Element("SOType").Value = xReturn.Element("Type").Value;
                                                            seReturn.Element("Required").Value = xReturn.Element("Required").Value;
                                                            seReturn.Element("Exposed").Value = xReturn.Element("Exposed").Value;
                                                            seReturn.Element("Value").Value = xReturn.Element("DefaultValue").Value;
                                                            seReturn.Element("DisplayName").Value = xReturn.Element("DisplayName").Value + " " + Resources.FileName;
                                                            returnElement.Add(seReturn);

                                                            seReturn = XElement.Parse(Resources.Return);
                                                            seReturn.Element("Name").Value = xReturn.Element("Name").Value + ".Content";
                                                            seReturn.Element("SOType").Value = xReturn.Element("Type").Value;
                                                            seReturn.Element("Required").Value = xReturn.Element("Required").Value;
                                                            seReturn.Element("Exposed").Value = xReturn.Element("Exposed").Value;
                                                            seReturn.Element("Value").Value = xReturn.Element("DefaultValue").Value;
                                                            seReturn.Element("DisplayName").Value = xReturn.Element("DisplayName").Value + " " + Resources.FileContent;
                                                            returnElement.Add(seReturn);
                                                        }
                                                        else
                                                        {
                                                            XElement seReturn = XElement.Parse(Resources.Return);
                                                            seReturn.Element("Name").Value = xReturn.Element("Name").Value;
                                                            seReturn.Element("SOType").Value = xReturn.Element("Type").Value;
                                                            seReturn.Element("Required").Value = xReturn.Element("Required").Value;
                                                            seReturn.Element("Exposed").Value = xReturn.Element("Exposed").Value;
                                                            seReturn.Element("Value").Value = xReturn.Element("DefaultValue").Value;
                                                            seReturn.Element("DisplayName").Value = xReturn.Element("DisplayName").Value;
                                                            returnElement.Add(seReturn);
                                                        }
                                                        #endregion
                                                    }
                                                }
                                                #endregion
                                                #region Adding SmartObjectEvent
                                                // Only methods that are not list methods produce an
                                                // event record. For list methods the work ends once
                                                // their properties are saved.
                                                if (methodIsNotAList)
                                                {
                                                    // pageCount starts at 1 and is raised at most once,
                                                    // so it is 1 without a Returns element and 2 with
                                                    // one. The Pages list gets the matching number of
                                                    // entries.
                                                    docObject.Element("EventPageDetails").Element("PageCount").Value = pageCount.ToString();
                                                    // The template must contain
                                                    // EventPageDetails/SilverlightWizard/Pages. New page
                                                    // entries are appended after whatever the template
                                                    // already holds.
                                                    XElement pages = docObject.Element("EventPageDetails").Element("SilverlightWizard").Element("Pages");
                                                    if (pageCount == 1)
                                                    {
                                                        XElement page = new XElement("Page");
                                                        page.Value = "SourceCode.WebDesigner.DesignerPlugin.General.SmartObjectsWizard.Page1";
                                                        pages.Add(page);
                                                    }
                                                    else
                                                    {
                                                        XElement page = new XElement("Page");
                                                        page.Value = "SourceCode.WebDesigner.DesignerPlugin.General.SmartObjectsWizard.Page1";
                                                        pages.Add(page);

                                                        page = new XElement("Page");
                                                        page.Value = "SourceCode.WebDesigner.DesignerPlugin.General.SmartObjectsWizard.Page2";
                                                        pages.Add(page);
                                                    }
                                                    // Serialized after all edits, so the stored XML
                                                    // includes the filled locals, images, wizard inputs,
                                                    // returns and pages.
                                                    string xml = docObject.ToString();

                                                    command.CommandText = "ProcessSaveExtendedEvent";
                                                    command.CommandType = System.Data.CommandType.StoredProcedure;
                                                    command.Parameters.Clear();
                                                    // Name and Description both take the name attribute,
                                                    // which was set to CustomDisplayName above. The 32
                                                    // image name fills Image, DropImage and
                                                    // TooltipImage, and the 64 one fills WizardImage.
                                                    command.Parameters.AddWithValue("@Name", docObject.Attribute("name").Value);
                                                    command.Parameters.AddWithValue("@Description", docObject.Attribute("name").Value);
                                                    command.Parameters.AddWithValue("@Xml", xml);
                                                    command.Parameters.AddWithValue("@Image", smallImage);
                                                    command.Parameters.AddWithValue("@DropImage", smallImage);
                                                    command.Parameters.AddWithValue("@WizardImage", largeImage);
                                                    command.Parameters.AddWithValue("@TooltipImage", smallImage);
                                                    command.Parameters.AddWithValue("@ExtendType", 1);
                                                    command.Parameters.AddWithValue("@Scope", Scope);
                                                    // The method id ties this event to the method row
                                                    // saved earlier in the same iteration.
                                                    command.Parameters.AddWithValue("@SmartObjectMethodId", long.Parse(smartObjectMethodId));
                                                    command.ExecuteNonQuery();
                                                }
                                                #endregion
                                                #endregion
                                            }
                                            #endregion
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // Rethrowing keeps the original exception and its stack, so the
                                // outer catches can turn it into an <Error> result.
                                throw;
                            }
                        }
                    }
                }
                #endregion
            }
            catch (System.Net.Sockets.SocketException soexc)
            {
                // 10061 is the Windows Sockets code for a refused connection, and it is reported
                // with the K2Server resource text. Any other socket error is reported with its own
                // message.
                if (soexc.ErrorCode == 10061)
                {
                    XmlDocument errorXmlDocument = new XmlDocument();
                    // Setting InnerText escapes characters such as < and &, so the serialized
                    // <Error> stays well-formed whatever the message contains.
                    errorXmlDocument.LoadXml("<Error></Error>");
                    errorXmlDocument.SelectSingleNode("/Error").InnerText = Resources.K2Server;
                    returnXml = errorXmlDocument.OuterXml;
                }
                else
                {
                    XmlDocument errorXmlDocument = new XmlDocument();
                    errorXmlDocument.LoadXml("<Error></Error>");
                    errorXmlDocument.SelectSingleNode("/Error").InnerText = soexc.Message;
                    returnXml = errorXmlDocument.OuterXml;
                }
            }
            catch (Exception exc)
            {
                // Any other failure, whether from XML parsing, the server API or SQL, is reported
                // by its message alone, and the stack trace is not kept.
                XmlDocument errorXmlDocument = new XmlDocument();
                errorXmlDocument.LoadXml("<Error></Error>");
                errorXmlDocument.SelectSingleNode("/Error").InnerText = exc.Message;
                returnXml = errorXmlDocument.OuterXml;
            }
            finally
            {
                // Runs after success and after either catch.
                SmOElement = null;
                soguids = null;
                if (so != null)
                {
                    // A close is attempted only while the connection still reports itself
                    // connected. One such case is an exception after Open but before the using
                    // block was entered, such as a malformed Guid.
                    if (so.Connection != null && so.Connection.IsConnected == true)
                    {
                        so.Connection.Close();
                    }
                    so = null;
                }
            }
            return returnXml;
        }
    }
}
