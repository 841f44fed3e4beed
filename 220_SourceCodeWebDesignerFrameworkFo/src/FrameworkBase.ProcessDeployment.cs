/*
 * Serves the web designer's process pages: it lists reusable processes, describes the input and
 * return properties of a SmartObject method, reads and adds categories, runs build, deploy and
 * export methods by reflection, and reads or deletes stored process XML. Each public method
 * returns a string, XML on success. Failures are caught and turned into an error document rather
 * than thrown, so callers must inspect the returned text to tell success from failure. The
 * SQL-backed methods open a fresh connection per call, run one stored procedure in the Designer
 * schema and close it in finally. The SmartObject methods take the server connection string from
 * the InputData property SmartObjectServer, and the object's Guid, method name and property name
 * from pipe-separated ExtraData positions 0, 3 and 4.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Categories.Client;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Utils;
using System.Text;

namespace SourceCode.WebDesigner.FrameworkForms
{
    public partial class FrameworkBase : IFramework
    {
        /// <summary>
        /// Builds a Processes document from the rows of Designer.ProcessListProcessesReuse for the
        /// user, then adds a LockedByFullName element to each row using resolved display names.
        /// ContextType, SmartObjectServer and SecurityLabel must exist in InputData; if one is
        /// missing, SelectSingleNode returns null, InnerText throws NullReferenceException, and the
        /// caller receives the error document.
        /// </summary>
        public virtual string GetReusableProcesses(string UserName, string InputData, string ConnectionString)
        {
            string sOP = "";
            SqlConnection SqlCon = null;
            SqlCommand SqlCmd = null;
            SqlDataReader SqlReader = null;

            try
            {
                XmlDocument xd = new XmlDocument();
                // Setting XmlResolver to null keeps LoadXml from resolving external DTDs or
                // entities named in the caller's InputData.
                xd.XmlResolver = null;
                xd.LoadXml(InputData);

                // Only the node is kept here, so a missing ContextType throws when its InnerText
                // is read for @listtype, before the connection is opened.
                XmlNode listType = xd.SelectSingleNode("InputData/Property[Name='ContextType']/Value");
                string serverName = xd.SelectSingleNode("InputData/Property[Name='SmartObjectServer']/Value").InnerText;
                string securityLabelName = xd.SelectSingleNode("InputData/Property[Name='SecurityLabel']/Value").InnerText;

                SqlCon = new SqlConnection(ConnectionString);
                SqlCmd = new SqlCommand("[Designer].[ProcessListProcessesReuse]", SqlCon);
                SqlCmd.CommandType = CommandType.StoredProcedure;
                SqlCmd.Parameters.Clear();
                SqlCmd.Parameters.AddWithValue("@UserName", UserName);
                SqlCmd.Parameters.AddWithValue("@listtype", listType.InnerText);
                // ShareContext is optional. When the Property element is absent, the parameter
                // gets C# null rather than DBNull.Value. If the Property exists but has no Value
                // child, reading InnerText throws.
                SqlCmd.Parameters.AddWithValue("@shareContext",
                    xd.SelectSingleNode("InputData/Property[Name='ShareContext']") == null
                        ? null
                        : xd.SelectSingleNode("InputData/Property[Name='ShareContext']/Value").InnerText);

                SqlCon.Open();
                SqlReader = SqlCmd.ExecuteReader();

                sOP = "<Processes>";
                while (SqlReader.Read())
                {
                    string processType = "";
                    // The ShareType column is read as text: "1" becomes copy and "2" becomes edit.
                    // Any other value, including DBNull (whose ToString is empty), leaves
                    // ShareType empty.
                    switch (SqlReader["ShareType"].ToString())
                    {
                        case "1":
                            processType = "copy";
                            break;
                        case "2":
                            processType = "edit";
                            break;
                        default:
                            processType = "";
                            break;
                    }

                    // Each row becomes one Process element. Columns that are not escaped go in
                    // through object concatenation, so a DBNull column writes empty text.
                    sOP +=
                        "<Process>" +
                        "<Id>" + SqlReader["ID"] + "</Id>" +
                        "<Name>" + System.Security.SecurityElement.Escape(SqlReader["ProcessName"].ToString()) + "</Name>" +
                        "<Status>" + SqlReader["Status"] + "</Status>" +
                        "<Shared>" + SqlReader["IsShared"] + "</Shared>" +
                        "<Version>" + SqlReader["Version"] + "</Version>" +
                        "<Locked>" + SqlReader["Locked"] + "</Locked>" +
                        "<LockedBy>" + System.Security.SecurityElement.Escape(SqlReader["LockedBy"].ToString()) + "</LockedBy>" +
                        "<ShareType>" + processType + "</ShareType>" +
                        "</Process>";
                }
                sOP += "</Processes>";

                // The concatenated text is reparsed here; the process name and lock user are
                // escaped, and the other reader values are written as they are.
                xd.LoadXml(sOP);

                // Collects each distinct non-empty lock user once, with an empty placeholder
                // value. The default NameValueCollection compares keys case-insensitively, so
                // logins differing only in case share one entry.
                NameValueCollection LockUsers = new NameValueCollection();
                foreach (XmlNode process in xd.SelectNodes("Processes/Process"))
                {
                    // The indexer returns null only for a key that is not present. Because stored
                    // values are empty strings, not null, this test blocks duplicates.
                    if (process.SelectSingleNode("LockedBy").InnerText != "" && LockUsers[process.SelectSingleNode("LockedBy").InnerText] == null)
                    {
                        LockUsers.Add(process.SelectSingleNode("LockedBy").InnerText, "");
                    }
                }

                //Resolve the users
                // Each distinct lock user is looked up once on the SmartObject server and the
                // key's value is replaced with the display name; a failed lookup throws and
                // the whole call returns an error document.
                ResolveUserDisplayNames(LockUsers, serverName, securityLabelName);

                // Second pass over the same nodes. A locked row gets LockedByFullName set to
                // whatever value LockUsers now holds for its login, and an unlocked row gets an
                // empty LockedByFullName. A locked row whose login is no longer a key gets no such
                // element.
                foreach (XmlNode process in xd.SelectNodes("Processes/Process"))
                {
                    if (process.SelectSingleNode("LockedBy").InnerText != "")
                    {
                        if (LockUsers[process.SelectSingleNode("LockedBy").InnerText] != null)
                        {
                            XmlNode lockText = xd.CreateElement("LockedByFullName");
                            lockText.InnerText = LockUsers[process.SelectSingleNode("LockedBy").InnerText];
                            process.AppendChild(lockText);
                        }
                    }
                    else
                    {
                        XmlNode lockText = xd.CreateElement("LockedByFullName");
                        lockText.InnerText = "";
                        process.AppendChild(lockText);
                    }
                }

                LockUsers = null;
                // The result is the reparsed and extended document, so the text returned is the
                // DOM's serialization rather than the string built in the loop.
                sOP = xd.OuterXml;
            }
            catch (Exception ex)
            {
                // Any failure, whether in XML parsing, SQL or name resolution, discards the
                // partial list and returns only the error document.
                sOP = GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                // The command is disposed and the connection closed whether or not the reader loop
                // finished. The reader itself is only dereferenced.
                if (SqlCon != null)
                {
                    if (SqlCon.State != ConnectionState.Closed)
                        SqlCon.Close();
                    SqlCon = null;
                }
                if (SqlCmd != null)
                {
                    SqlCmd.Dispose();
                    SqlCmd = null;
                }
                SqlReader = null;
            }
            return sOP;
        }

        /// <summary>
        /// Returns a Fields document with one Field per input property of the named SmartObject
        /// method. Each Field holds Name, Title (display name), Type (mapped by GetDotNetType),
        /// SOType (the raw SmartObject type name) and Required. ExtraData needs at least five
        /// pipe-separated parts with a Guid first; otherwise new Guid or the index throws and the
        /// error document is returned.
        /// </summary>
        public virtual string GetSmartObjectInputs(string InputData, string ExtraData)
        {
            string sOP = "";

            SmartObjectClientServer smoConnection = null;
            SmartObject so = null;
            XElement sbFields = null;

            try
            {
                string isOk = "";
                string[] smoInfo = ExtraData.Split('|');

                //Load up the mappings
                XmlDocument xdMappings = new XmlDocument();
                xdMappings.XmlResolver = null;
                xdMappings.LoadXml(InputData);

                // isOk holds the SmartObject server connection string, taken from the
                // SmartObjectServer property.
                isOk = xdMappings.SelectSingleNode("InputData/Property[Name='SmartObjectServer']/Value").InnerText;

                sbFields = new XElement("Fields");

                smoConnection = new SmartObjectClientServer();
                using (smoConnection.Connection)
                {
                    smoConnection.CreateConnection();
                    // The connection is opened with the string read from InputData. A refused or
                    // failed socket connection surfaces as the SocketException handled below.
                    smoConnection.Connection.Open(isOk);

                    //Get the SmartObject
                    so = smoConnection.GetSmartObject(new Guid(smoInfo[0]));
                    using (so)
                    {
                        string soDescription = so.Metadata.DisplayName;
                        string soMethodName = "";
                        string soPropertyName = "";

                        soMethodName = smoInfo[3];
                        soPropertyName = smoInfo[4];

                        //Get all the required properties
                        PropertyReferenceCollection required = so.GetMethod(soMethodName).RequiredProperties;

                        foreach (SmartProperty smoProperty in so.GetMethod(soMethodName).InputProperties)
                        {
                            XElement sbField = new XElement("Field");

                            //Name
                            XElement elName = new XElement("Name");
                            elName.Value = smoProperty.Name;
                            sbField.Add(elName);

                            //Title
                            XElement elTitle = new XElement("Title");
                            elTitle.Value = smoProperty.Metadata.DisplayName;
                            sbField.Add(elTitle);

                            //Type
                            XElement elType = new XElement("Type");
                            // Type carries the mapped .NET type name for the designer, while
                            // SOType below keeps the SmartObject type's own name, so both forms
                            // reach the client.
                            elType.Value = GetDotNetType(smoProperty.Type.ToString());
                            sbField.Add(elType);

                            //SOType
                            XElement elSOType = new XElement("SOType");
                            elSOType.Value = smoProperty.Type.ToString();
                            sbField.Add(elSOType);

                            //Required
                            XElement elRequired = new XElement("Required");
                            // Boolean.ToString gives "True" or "False", so Required always holds
                            // one of those two words.
                            elRequired.Value = required.Contains(smoProperty).ToString();
                            sbField.Add(elRequired);

                            sbFields.Add(sbField);
                        }
                    }
                }
                // XElement serializes with indentation and escapes the property names and display
                // names itself.
                sOP = sbFields.ToString();
            }
            catch (System.Net.Sockets.SocketException sex)
            {
                // Socket error 10061 gets the fixed resource message. Any other socket error code
                // gets its own exception message. In both cases InnerText escapes the text into a
                // single Error element.
                if (sex.ErrorCode == 10061)
                {
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml("<Error></Error>");
                    xd.SelectSingleNode("/Error").InnerText = Resources.K2Server;
                    sOP = xd.OuterXml;
                }
                else
                {
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml("<Error></Error>");
                    xd.SelectSingleNode("/Error").InnerText = sex.Message;
                    sOP = xd.OuterXml;
                }
            }
            catch (Exception ex)
            {
                sOP = GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                // The connection is closed only if it still reports being connected. References
                // are cleared so nothing from this call is kept.
                sbFields = null;
                if (smoConnection != null)
                {
                    if (smoConnection.Connection != null && smoConnection.Connection.IsConnected)
                    {
                        smoConnection.Connection.Close();
                    }
                    smoConnection = null;
                }
                so = null;
            }

            return sOP;
        }

        /// <summary>
        /// Returns a Fields document with one draggable Field per return property of the named
        /// SmartObject method. Each Field carries a fixed Plugin block and an ExtraData value of
        /// Guid|Name|DisplayName|Method|Property. That layout puts the Guid, method and property at
        /// positions 0, 3 and 4, the same positions this method and GetSmartObjectInputs read from
        /// their own ExtraData.
        /// </summary>
        public virtual string GetSmartObjectFields(string InputData, string ExtraData)
        {
            // Unlike GetSmartObjectInputs, this document is assembled as text line by line, and
            // the markup is written out literally.
            StringBuilder sb = new StringBuilder();
            
            SmartObjectClientServer smoConnection = null;
            SmartObject so = null;

            try
            {
                string isOk = "";
                string[] smoInfo = ExtraData.Split('|');

                //Load up the mappings
                XmlDocument xdMappings = new XmlDocument();
                xdMappings.XmlResolver = null;
                xdMappings.LoadXml(InputData);

                isOk = xdMappings.SelectSingleNode("InputData/Property[Name='SmartObjectServer']/Value").InnerText;


                /// Build the XML
                sb.AppendLine("<Fields>");

                smoConnection = new SmartObjectClientServer();

                using(smoConnection.Connection)
                {
                    smoConnection.CreateConnection();
                    smoConnection.Connection.Open(isOk);

                    //Get the SmartObject
                    so = smoConnection.GetSmartObject(new Guid(smoInfo[0]));
                    using (so)
                    {
                        string soDescription = so.Metadata.DisplayName;
                        string soMethodName = "";
                        string soPropertyName = "";
                        soMethodName = smoInfo[3];
                        soPropertyName = smoInfo[4];

                        //Get all the output
                        foreach (SmartProperty smoProperty in so.GetMethod(soMethodName).ReturnProperties)
                        {
                            // This document is built as plain text, so Title and SpecialTitle
                            // are wrapped in CDATA and Name and ExtraData are escaped.
                            sb.AppendLine("<Field drag=\"true\">");
                            sb.AppendLine("<Name>" + System.Security.SecurityElement.Escape(smoProperty.Name) + "</Name>");
                            sb.AppendLine("<Title><![CDATA[" + smoProperty.Metadata.DisplayName + "]]></Title>");
                            sb.AppendLine("<Type>" + GetDotNetType(smoProperty.Type.ToString()) + "</Type>");
                            sb.AppendLine("<SOType>" + smoProperty.Type + "</SOType>");
                            // Example: a Guid g, object name Customer, display name Customers,
                            // method Load and property Id give g|Customer|Customers|Load|Id,
                            // escaped as one value.
                            sb.AppendLine("<ExtraData>" + System.Security.SecurityElement.Escape(so.Guid.ToString() + "|" + so.Name + "|" + soDescription + "|" + soMethodName + "|" + soPropertyName) + "</ExtraData>");
                            sb.AppendLine("<ContextType>SmartObject</ContextType>");
                            sb.AppendLine("<SpecialTitle><![CDATA[" + smoProperty.Metadata.DisplayName + "]]></SpecialTitle>");
                            sb.AppendLine("<Plugin>");
                            sb.AppendLine("<Target></Target>");
                            sb.AppendLine("<Type></Type>");
                            sb.AppendLine("<File>SourceCode.WebDesigner.DesignerPlugin.General.bin</File>");
                            sb.AppendLine("<PopupPlugin>SourceCode.WebDesigner.DesignerPlugin.General.SmartObject.SmartObjectFilterPlugin</PopupPlugin>");
                            sb.AppendLine("<Validator></Validator>");
                            sb.AppendLine("<HelpId>10132</HelpId>");
                            sb.AppendLine("<InitData></InitData>");
                            sb.AppendLine("</Plugin>");
                            sb.AppendLine("</Field>");
                        }
                        
                    }
                }

                //Close the field 
                sb.AppendLine("</Fields>");
            }
            catch (System.Net.Sockets.SocketException sex)
            {
                // The partly written Fields text is discarded so that the output is only the Error
                // element.
                sb = new StringBuilder();

                if (sex.ErrorCode == 10061)
                {
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml("<Error></Error>");
                    xd.SelectSingleNode("/Error").InnerText = Resources.K2Server;
                    sb.AppendLine(xd.OuterXml);
                    xd = null;
                }
                else
                {
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml("<Error></Error>");
                    xd.SelectSingleNode("/Error").InnerText = sex.Message;
                    sb.AppendLine(xd.OuterXml);
                    xd = null;
                }
            }
            catch (Exception ex)
            {
                sb = new StringBuilder();
                sb.AppendLine(GeneralUtils.BuildErrorFromException(ex));
            }
            finally
            {
                if (smoConnection != null)
                {
                    if (smoConnection.Connection != null && smoConnection.Connection.IsConnected)
                    {
                        smoConnection.Connection.Close();
                    }
                    smoConnection = null;
                }
                so = null;
            }
             
            // Every line, including the error text, is appended with AppendLine, so the returned
            // string ends with a newline.
            return sb.ToString();
        }

        /// <summary>
        /// Opens a category server connection and returns a Categories document holding the root
        /// category's descendants, nested to any depth. Each Category element has an id attribute
        /// and Name and Description children. The root category itself is not written. On failure
        /// the error document is returned instead.
        /// </summary>
        public virtual string GetCategories(string ConnectionString)
        {
            var categoryServer = new CategoryServer();
            try
            {
                categoryServer.CreateConnection();
                categoryServer.Connection.Open(ConnectionString);

                var cm = categoryServer.GetCategoryManager(1, true);
                int rootId = cm.RootCategory.Id;
                // The root is looked up again by its own Id to obtain its child categories, which
                // form the top level of the output.
                Category[] categories = cm.Categories.GetCategoryById(rootId).GetChildCategories();
                var sbOP = new XElement("Categories");

                foreach (var currentCategory in categories)
                {
                    var elCategory = new XElement("Category");
                    sbOP.Add(elCategory);
                    elCategory.Add(new XElement("Name", currentCategory.Metadata.DisplayName));
                    elCategory.Add(new XElement("Description", currentCategory.Metadata.Description));
                    // The id is added after the child elements, but LINQ to XML always writes
                    // attributes on the start tag, so the order here does not change the output.
                    elCategory.Add(new XAttribute("id", currentCategory.Id));

                    // Children are asked for twice: once to test for any and once inside the
                    // recursion, which walks them.
                    if (currentCategory.GetChildCategories().Count() > 0)
                    {
                        GetChildCategories(elCategory, currentCategory);
                    }
                }
                return sbOP.ToString();
            }
            catch (Exception ex)
            {
                return SourceCode.WebDesigner.Utils.GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                // The connection is closed, disposed and cleared only when it is still connected.
                // This runs after either return above.
                if (categoryServer.Connection.IsConnected)
                {
                    categoryServer.Connection.Close();
                    categoryServer.Connection.Dispose();
                    categoryServer.Connection = null;
                }
            }
        }
        /// <summary>
        /// Appends each child of rootCategory as a nested Category element under elCategory,
        /// recursing depth-first. For a tree root → A → A1, the output is Category A containing its
        /// Name and Description, then Category A1 inside it.
        /// </summary>
        private void GetChildCategories(XElement elCategory, Category rootCategory)
        {
            foreach (Category currentCategory in rootCategory.GetChildCategories())
            {
                var elsubCategory = new XElement("Category");
                elCategory.Add(elsubCategory);
                elsubCategory.Add(new XElement("Name", currentCategory.Metadata.DisplayName));
                elsubCategory.Add(new XElement("Description", currentCategory.Metadata.Description));
                elsubCategory.Add(new XAttribute("id", currentCategory.Id));
                if (currentCategory.GetChildCategories().Count() > 0)
                {
                    GetChildCategories(elsubCategory, currentCategory);
                }
            }
        }

        /// <summary>
        /// Creates a category under the category with id CategoryId, or sets no parent when
        /// CategoryId is -1. The name is used as both Name and DisplayName. Returns the new
        /// category's Id as text, read after AddCategory, or the error document on failure.
        /// </summary>
        public virtual string AddCategory(string ConnectionString, int CategoryId, string CategoryName, string CategoryDescription)
        {
            CategoryServer categoryServer = new CategoryServer();
            try
            {
                categoryServer.CreateConnection();
                categoryServer.Connection.Open(ConnectionString);

                CategoryManager cm = categoryServer.GetCategoryManager(1, true);
                Category NewCat = cm.NewCategory();
                if (CategoryId != -1)
                {
                    // A CategoryId that is not -1 is looked up in the manager's categories, and
                    // the result becomes the new category's parent.
                    NewCat.SetParentCategory(cm.Categories.GetCategoryById(CategoryId));
                }
                NewCat.Name = CategoryName;
                NewCat.Metadata.DisplayName = CategoryName;
                NewCat.Metadata.Description = CategoryDescription;
                categoryServer.AddCategory(NewCat);

                return NewCat.Id.ToString();
            }
            catch (Exception ex)
            {
                return SourceCode.WebDesigner.Utils.GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                if (categoryServer.Connection.IsConnected)
                {
                    categoryServer.Connection.Close();
                    categoryServer.Connection.Dispose();
                    categoryServer.Connection = null;
                }
            }
        }
                            
        /// <summary>
        /// Creates an instance of AuthoringClass from AuthoringAssembly through ReflectionUtils and
        /// calls its method named AuthoringGenerateMethod. The arguments are passed in a fixed
        /// order: user name, process id, input data, process XML, SQL connection string and host
        /// server connection string. The invoked method's ToString result is returned.
        /// </summary>
        public virtual string Buildprocess(string UserName, int ProcessID, string InputData, string ProcessXML, string SqlConnectionString, string HostServerConnectionString, string AuthoringAssembly, string AuthoringClass, string AuthoringGenerateMethod)
        {
            string sOP = "";

            object CL = null;
            object[] Parameters = null;
            // sOP was just set to an empty string, so this test always passes and the block always
            // runs.
            if (String.IsNullOrEmpty(sOP))
            {
                try
                {
                    //Call the BuildProcess. 
                    CL = ReflectionUtils.GetAssemblyTypeInstance(AuthoringAssembly, AuthoringClass);
                    MethodInfo Method = ReflectionUtils.GetMethodByType(CL.GetType(), AuthoringGenerateMethod);
                    Parameters = new object[6];
                    // Converting each value to its own runtime type hands it over unchanged, with
                    // ProcessID boxed as an int. A null UserName, InputData or ProcessXML throws
                    // at GetType, while the two connection strings use typeof(string), so null
                    // passes through as null.
                    Parameters[0] = Convert.ChangeType(UserName, UserName.GetType());
                    Parameters[1] = Convert.ChangeType(ProcessID, ProcessID.GetType());
                    Parameters[2] = Convert.ChangeType(InputData, InputData.GetType());
                    Parameters[3] = Convert.ChangeType(ProcessXML, ProcessXML.GetType());
                    Parameters[4] = Convert.ChangeType(SqlConnectionString, typeof(string));
                    Parameters[5] = Convert.ChangeType(HostServerConnectionString, typeof(string));

                    // Exceptions thrown inside the invoked method arrive wrapped in
                    // TargetInvocationException, and the error document is built from that
                    // wrapper. A null return value makes ToString throw, which is also caught.
                    sOP = Method.Invoke(CL, Parameters).ToString();
                }
                catch (Exception ex)
                {
                    sOP = GeneralUtils.BuildErrorFromException(ex);
                }
                finally
                {
                    CL = null;
                    Parameters = null;
                }
            }
            return sOP;
        }

        /// <summary>
        /// Works the same way as Buildprocess, but calls AuthoringExportMethod with a seventh
        /// argument, Status, so the target method must accept seven parameters in this order.
        /// </summary>
        public virtual string DeployprocessWithStatus(string UserName, int ProcessID, string InputData, string ProcessXML, string SqlConnectionString, string HostServerConnectionString, string AuthoringAssembly, string AuthoringClass, string AuthoringExportMethod, string Status)
        {
            string sOP = "";

            object CL = null;
            object[] Parameters = null;
            if (String.IsNullOrEmpty(sOP))
            {
                try
                {
                    //Call the BuildProcess. 
                    CL = ReflectionUtils.GetAssemblyTypeInstance(AuthoringAssembly, AuthoringClass);
                    MethodInfo Method = ReflectionUtils.GetMethodByType(CL.GetType(), AuthoringExportMethod);
                    Parameters = new object[7];
                    Parameters[0] = Convert.ChangeType(UserName, UserName.GetType());
                    Parameters[1] = Convert.ChangeType(ProcessID, ProcessID.GetType());
                    Parameters[2] = Convert.ChangeType(InputData, InputData.GetType());
                    Parameters[3] = Convert.ChangeType(ProcessXML, ProcessXML.GetType());
                    Parameters[4] = Convert.ChangeType(SqlConnectionString, typeof(string));
                    Parameters[5] = Convert.ChangeType(HostServerConnectionString, typeof(string));
                    // Status goes through GetType like UserName, so a null Status throws here and
                    // produces the error document.
                    Parameters[6] = Convert.ChangeType(Status, Status.GetType());

                    sOP = Method.Invoke(CL, Parameters).ToString();
                }
                catch (Exception ex)
                {
                    sOP = GeneralUtils.BuildErrorFromException(ex);
                }
                finally
                {
                    CL = null;
                    Parameters = null;
                }
            }
            return sOP;
        }

        /// <summary>
        /// Calls AuthoringExportMethod with the same six arguments that Buildprocess passes. It
        /// differs from Buildprocess only in which method name it resolves.
        /// </summary>
        public virtual string Exportprocess(string UserName, int ProcessID, string InputData, string ProcessXML, string SqlConnectionString, string HostServerConnectionString, string AuthoringAssembly, string AuthoringClass, string AuthoringExportMethod)
        {
            string sOP = "";

            object CL = null;
            object[] Parameters = null;
            if (String.IsNullOrEmpty(sOP))
            {
                try
                {
                    //Call the BuildProcess. 
                    CL = ReflectionUtils.GetAssemblyTypeInstance(AuthoringAssembly, AuthoringClass);
                    MethodInfo Method = ReflectionUtils.GetMethodByType(CL.GetType(), AuthoringExportMethod);
                    Parameters = new object[6];
                    Parameters[0] = Convert.ChangeType(UserName, UserName.GetType());
                    Parameters[1] = Convert.ChangeType(ProcessID, ProcessID.GetType());
                    Parameters[2] = Convert.ChangeType(InputData, InputData.GetType());
                    Parameters[3] = Convert.ChangeType(ProcessXML, ProcessXML.GetType());
                    Parameters[4] = Convert.ChangeType(SqlConnectionString, typeof(string));
                    Parameters[5] = Convert.ChangeType(HostServerConnectionString, typeof(string));

                    sOP = Method.Invoke(CL, Parameters).ToString();
                }
                catch (Exception ex)
                {
                    sOP = GeneralUtils.BuildErrorFromException(ex);
                }
                finally
                {
                    CL = null;
                    Parameters = null;
                }
            }
            return sOP;
        }

        /// <summary>
        /// Runs Designer.ProcessGetXML for the id, user and share type and wraps the first row's
        /// ProcessXML and ProcessOwner in a Process document. The owner goes under
        /// Metadata/ProjectName and the XML under Xml, each as CDATA. When there is no row, both
        /// values are empty, but the document is still returned.
        /// </summary>
        public virtual string GetProcessXML(int Id, string ConnectionString, int SaveVersion, string UserName, string ShareType)
        {
            //To be backwards compabile, we need to know the save version from the Native GetProcessXml call.
            string sOP = "";

            SqlConnection SqlCon = null;
            SqlCommand SqlCmd = null;
            SqlDataReader SqlReader = null;

            try
            {
                SqlCon = new SqlConnection(ConnectionString);
                SqlCmd = new SqlCommand("[Designer].[ProcessGetXML]", SqlCon);
                SqlCmd.CommandType = CommandType.StoredProcedure;
                SqlCmd.Parameters.Clear();
                SqlCmd.Parameters.AddWithValue("@ID", Id);
                SqlCmd.Parameters.AddWithValue("@UserName", UserName);
                SqlCmd.Parameters.AddWithValue("@ShareType", ShareType);

                SqlCon.Open();
                SqlReader = SqlCmd.ExecuteReader();
                string Xml = "";
                string processOwner = "";
                if (SqlReader.Read())
                {
                    Xml = SqlReader["ProcessXML"].ToString();
                    processOwner = SqlReader["ProcessOwner"].ToString();
                    if (processOwner.IndexOf(@"\") != -1)
                    {
                        processOwner = processOwner.Split('\\')[1]; //we only wanna user
                    }
                }

                // CDATA carries the stored process XML as text, so the caller receives it unparsed
                // inside the Xml element.
                XDocument xDoc = new XDocument(
                    new XElement("Process",
                        new XElement("Metadata", new XElement("ProjectName", new XCData(processOwner))),
                        new XElement("Xml", new XCData(Xml))
                ));

                //Don't leave anything coming out of this statement in an open state (so that SqlCommand.State would return as "Executing")
                if (SqlReader != null && !SqlReader.IsClosed)
                    SqlReader.Close();

                // The reader is closed first, so the connection closed in finally has no open
                // reader on it.
                sOP = xDoc.ToString();
            }
            catch (SqlException ex)
            {
                //We handle RAISERROR from SP had them raise this number if they require something specific to be explained
                if (ex.Number == 50000)
                {
                    //return the message back as if it was generated by older situation, which is simply an XmlDocument
                    XmlDocument xExDoc = new XmlDocument();
                    // The RAISERROR text is placed through InnerText, so it is escaped into a lone
                    // Error element. Every other SqlException goes through
                    // BuildErrorFromException.
                    xExDoc.LoadXml("<Error></Error>");
                    xExDoc.SelectSingleNode("/Error").InnerText = ex.Message;
                    sOP = xExDoc.OuterXml;
                }
                else
                {
                    sOP = SourceCode.WebDesigner.Utils.GeneralUtils.BuildErrorFromException(ex);
                }
            }
            catch (Exception ex)
            {
                sOP = SourceCode.WebDesigner.Utils.GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                if (SqlCon != null)
                {
                    if (SqlCon.State != ConnectionState.Closed)
                        SqlCon.Close();
                    SqlCon = null;
                }
                if (SqlCmd != null)
                {
                    SqlCmd.Dispose();
                    SqlCmd = null;
                }
                SqlReader = null;
            }
            return sOP;
        }

        /// <summary>
        /// Works like GetProcessXML but looks the process up by id alone through
        /// Designer.ProcessGetXMLPerID. The owner is returned untrimmed, and SqlException has no
        /// special handling.
        /// </summary>
        public virtual string GetProcessXMLById(int Id, string ConnectionString, int SaveVersion)
        {
            //To be backwards compabile, we need to know the save version from the Native GetProcessXml call.
            string sOP = "";

            SqlConnection SqlCon = null;
            SqlCommand SqlCmd = null;
            SqlDataReader SqlReader = null;

            try
            {
                SqlCon = new SqlConnection(ConnectionString);
                SqlCmd = new SqlCommand("[Designer].[ProcessGetXMLPerID]", SqlCon);
                SqlCmd.CommandType = CommandType.StoredProcedure;
                SqlCmd.Parameters.Clear();
                SqlCmd.Parameters.AddWithValue("@ID", Id);

                SqlCon.Open();
                SqlReader = SqlCmd.ExecuteReader();
                string Xml = "";
                string processOwner = "";
                if (SqlReader.Read())
                {
                    Xml = SqlReader["ProcessXML"].ToString();
                    processOwner = SqlReader["ProcessOwner"].ToString();
                }

                XDocument xDoc = new XDocument(
                    new XElement("Process",
                        new XElement("Metadata", new XElement("ProjectName", new XCData(processOwner))),
                        new XElement("Xml", new XCData(Xml))
                ));

                //Don't leave anything coming out of this statement in an open state (so that SqlCommand.State would return as "Executing")
                if (SqlReader != null && !SqlReader.IsClosed)
                    SqlReader.Close();

                sOP = xDoc.ToString();

                
            }
            catch (Exception ex)
            {
                sOP = SourceCode.WebDesigner.Utils.GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                if (SqlCon != null)
                {
                    if (SqlCon.State != ConnectionState.Closed)
                        SqlCon.Close();
                    SqlCon = null;
                }
                if (SqlCmd != null)
                {
                    SqlCmd.Dispose();
                    SqlCmd = null;
                }
                SqlReader = null;
            }
            return sOP;
        }

        /// <summary>
        /// Runs Designer.ProcessDeleteProcess for the id and user, passing the long id as a bigint
        /// parameter. Returns an empty string on success, or an Error element on failure.
        /// </summary>
        public virtual string DeleteProcess(long Id, string UserName, string ConnectionString)
        {
            string sOP = "";

            SqlConnection SqlCon = null;
            SqlCommand SqlCmd = null;

            try
            {
                SqlCon = new SqlConnection(ConnectionString);
                SqlCmd = new SqlCommand("[Designer].[ProcessDeleteProcess]", SqlCon);
                SqlCmd.CommandType = CommandType.StoredProcedure;
                SqlCmd.Parameters.Clear();
                SqlCmd.Parameters.AddWithValue("@Id", Id);
                SqlCmd.Parameters.AddWithValue("@UserName", UserName);

                SqlCon.Open();
                SqlCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The exception message is concatenated between the tags as it is, unlike the
                // XmlDocument-built Error elements elsewhere in this class.
                sOP = "<Error>" + ex.Message + "</Error>";
            }
            finally
            {
                if (SqlCon != null)
                {
                    if (SqlCon.State != ConnectionState.Closed)
                        SqlCon.Close();
                    SqlCon = null;
                }
                if (SqlCmd != null)
                {
                    SqlCmd.Dispose();
                    SqlCmd = null;
                }
            }
            return sOP;
        }
    }
}
