/*
 * Most methods here run one stored procedure in the Designer schema against the given connection
 * string and turn the rows into an XML string or plain text. Each of those methods creates, opens
 * and closes its own SqlConnection and SqlCommand inside try/finally, so calls share no database
 * state. Exceptions are caught and returned as text: most methods return an <Error> element, while
 * the process-list and history methods return GeneralUtils output. The three list methods collect
 * distinct user names from the XML they built and pass them to ResolveUserDisplayNames, which
 * opens one SmartObject client and calls GetUserDisplayName once per name.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using SourceCode.WebDesigner.UtilsForms;

namespace SourceCode.WebDesigner.FrameworkForms
{
    public partial class FrameworkBase : IFramework
    {
        /// <summary>
        /// Returns the identity's Name directly, with no database call; a null userIdentity throws
        /// NullReferenceException here because nothing catches it.
        /// </summary>
        public virtual string GetLoggedInUserName(IIdentity userIdentity, string queryString)
        {
            return userIdentity.Name;
        }

        public virtual string GetContextData(string InputData, string ConnectionString, string Implementation)
        {
            // A new plugin instance is made on each call and its result is returned unchanged;
            // there is no try/catch, so exceptions from the plugin reach the caller instead of
            // being turned into an <Error> string.
            ContextPlugin.FrameWorkPlugin fwp = new ContextPlugin.FrameWorkPlugin();
            return fwp.GetContextListMethod(InputData, ConnectionString, Implementation);
        }

        /// <summary>
        /// Builds a &lt;views&gt; document with one &lt;view&gt; element per row of the templates
        /// procedure; with no rows the result is "&lt;views&gt;&lt;/views&gt;", and on any failure
        /// it is an &lt;Error&gt; element.
        /// </summary>
        public virtual string GetOutcomeTemplates(string ConnectionString)
        {
            string retVal = "";
            SqlConnection Connection = null;
            SqlCommand myCommand = null;
            SqlDataReader myDataReader = null;

            try
            {
                Connection = new SqlConnection(ConnectionString);
                // The procedure takes no parameters, so the same list is returned whatever user is
                // calling.
                myCommand = new SqlCommand("[Designer].[ProcessGetTemplates]", Connection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Clear();
                Connection.Open();
                myDataReader = myCommand.ExecuteReader();
                // The opening tag is set only after ExecuteReader succeeds, so a failed open or
                // query never leaves a half-built document; the catch replaces retVal completely.
                retVal = "<views>";

                while (myDataReader.Read())
                {
                    // SecurityElement.Escape turns &, <, >, " and ' in Name and Description into
                    // entities so they cannot break the attribute quoting; for example a Name of
                    // A&B becomes name="A&amp;B".
                    retVal += "<view id=\"" + myDataReader["Id"] + "\" name=\"" + System.Security.SecurityElement.Escape(myDataReader["Name"].ToString()) +
                        "\" description=\"" + System.Security.SecurityElement.Escape(myDataReader["Description"].ToString()) + "\" type=\"" + myDataReader["Type"] +
                        "\" image=\"" + myDataReader["Image"] + "\" droptype=\"" + myDataReader["DropType"] +"\" />";
                }

                retVal += "</views>";
            }
            catch (Exception ex)
            {
                // Setting InnerText through an XmlDocument escapes the exception message, so a
                // message such as a<b comes out as <Error>a&lt;b</Error> and the result is still
                // well-formed XML.
                XmlDocument ErrorXml = new XmlDocument();
                ErrorXml.LoadXml("<Error></Error>");
                ErrorXml.SelectSingleNode("/Error").InnerText = ex.Message;
                retVal = ErrorXml.OuterXml;
            }
            finally
            {
                // The null check covers a failure in the SqlConnection constructor, and the State
                // check covers a failure in Open, where the connection is still Closed; in both
                // cases the error string already set in catch is returned.
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection = null;
                }
                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }
                myDataReader = null;
            }
            return retVal;
        }

        /// <summary>
        /// Returns a &lt;templates&gt; document with one &lt;process&gt; element per row, filtered
        /// by the user name and type passed to the procedure; zero rows gives
        /// "&lt;templates&gt;&lt;/templates&gt;".
        /// </summary>
        public virtual string GetProcessTemplates(string UserName, string ConnectionString, string Type)
        {
            string retVal = "";
            SqlConnection Connection = null;
            SqlCommand myCommand = null;
            SqlDataReader myDataReader = null;

            try
            {
                Connection = new SqlConnection(ConnectionString);
                myCommand = new SqlCommand("[Designer].[ProcessGetProcessTemplate]", Connection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Clear();
                myCommand.Parameters.AddWithValue("@UserName", UserName);
                myCommand.Parameters.AddWithValue("@Type", Type); 
                Connection.Open();
                myDataReader = myCommand.ExecuteReader();
                retVal = "<templates>";

                while (myDataReader.Read())
                {
                    // Only the name and description are escaped; the id is written as the
                    // TemplateId column's text.
                    retVal += "<process id=\"" + myDataReader["TemplateId"] + "\"" +
                        "  name=\"" + System.Security.SecurityElement.Escape(myDataReader["ProcessName"].ToString()) + "\"" +
                        "  description=\"" + System.Security.SecurityElement.Escape(myDataReader["Description"].ToString()) + "\">" +
                        "</process>";
                }

                retVal += "</templates>";

            }
            catch (Exception ex)
            {
                XmlDocument ErrorXml = new XmlDocument();
                ErrorXml.LoadXml("<Error></Error>");
                ErrorXml.SelectSingleNode("/Error").InnerText = ex.Message.ToString();
                retVal = ErrorXml.OuterXml;
            }
            finally
            {
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection = null;
                }
                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }
                myDataReader = null;
            }

            return retVal;
        }

        /// <summary>
        /// Returns the raw ProcessTemplate text with no wrapper element; if several rows come back
        /// their values are joined end to end, so rows "&lt;a/&gt;" and "&lt;b/&gt;" give
        /// "&lt;a/&gt;&lt;b/&gt;", and no rows gives "".
        /// </summary>
        public virtual string GetProcessTemplate(int Id, string ConnectionString)
        {
            string retVal = "";
            SqlConnection Connection = null;
            SqlCommand myCommand = null;
            SqlDataReader myDataReader = null;

            try
            {
                Connection = new SqlConnection(ConnectionString);
                myCommand = new SqlCommand("[Designer].[ProcessGetProcessTemplates]", Connection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Clear();
                myCommand.Parameters.AddWithValue("@templateId", Id);
                Connection.Open();
                myDataReader = myCommand.ExecuteReader();

                while (myDataReader.Read())
                {
                    retVal += myDataReader["ProcessTemplate"].ToString();
                }
                // The reader is closed here on the success path; on the error path it is left to
                // the connection close in finally.
                if ((myDataReader != null) && (!myDataReader.IsClosed))
                {
                    myDataReader.Close();
                }                
            }
            catch (Exception ex)
            {
                XmlDocument ErrorXml = new XmlDocument();
                ErrorXml.LoadXml("<Error></Error>");
                ErrorXml.SelectSingleNode("/Error").InnerText = ex.Message.ToString();
                retVal = ErrorXml.OuterXml;
            }
            finally
            {
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection = null;
                }
                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }
                myDataReader = null;
            }

            return retVal;
        }

        /// <summary>
        /// Groups event rows into &lt;Category&gt; elements under one &lt;Events&gt; root, with an
        /// &lt;Event&gt; per row; grouping depends on the rows arriving with equal CategoryName
        /// values next to each other.
        /// </summary>
        public virtual string GetProcessEvents(string ConnectionString, string ContextType, string UserName)
        {
            string retVal = "";
            SqlConnection Connection = null;
            SqlCommand myCommand = null;
            SqlDataReader myDataReader = null;

            try
            {
                Connection = new SqlConnection(ConnectionString);
                myCommand = new SqlCommand("[Designer].[ProcessGetProcessEvents]", Connection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Clear();
                myCommand.Parameters.AddWithValue("@Type", ContextType);
                myCommand.Parameters.AddWithValue("@UserName", UserName);
                Connection.Open();
                myDataReader = myCommand.ExecuteReader();

                string currCat = "";
                XmlDocument retValXml = new XmlDocument();
                XmlElement eventsList = retValXml.CreateElement("Events");
                retValXml.AppendChild(eventsList);
                // Set by the first row, even when its CategoryName is empty.
                XmlElement category = null;

                // A new Category starts whenever CategoryName differs from the previous row's, so
                // rows with categories A, A, B, A produce three Category elements: A with two
                // events, B with one and a second A with one.
                while (myDataReader.Read())
                {
                    // The null test makes the first row always open a category; after that, rows
                    // with the same CategoryName, including an empty one, are added to the open
                    // category.
                    if (category == null || currCat != myDataReader["CategoryName"].ToString())
                    {
                        if (currCat != "")
                        {
                            eventsList.AppendChild(category);
                        }
                        // The new category is attached to the root at once, so the events appended
                        // to it below are already in the document.
                        category = retValXml.CreateElement("Category");
                        eventsList.AppendChild(category);

                        XmlAttribute categoryId = retValXml.CreateAttribute("categoryid");
                        categoryId.Value = myDataReader["CategoryId"].ToString();
                        category.Attributes.Append(categoryId);

                        XmlAttribute categoryName = retValXml.CreateAttribute("categoryname");
                        categoryName.Value = myDataReader["CategoryName"].ToString();
                        category.Attributes.Append(categoryName);

                        XmlAttribute categoryImage = retValXml.CreateAttribute("categoryimage");
                        categoryImage.Value = myDataReader["CategoryImage"].ToString();
                        category.Attributes.Append(categoryImage);

                        XmlElement categoryDscr = retValXml.CreateElement("CategoryDescr");
                        categoryDscr.InnerText = myDataReader["CategoryDescr"].ToString();
                        category.AppendChild(categoryDscr);
                    }
                    // Every row yields exactly one Event, placed in whichever category is open;
                    // category-level columns on later rows of the same group are not read again.
                    XmlElement evt = retValXml.CreateElement("Event");
                    category.AppendChild(evt);

                    XmlAttribute id = retValXml.CreateAttribute("id");
                    id.Value = myDataReader["Id"].ToString();
                    evt.Attributes.Append(id);

                    XmlAttribute name = retValXml.CreateAttribute("name");
                    name.Value = myDataReader["Name"].ToString();
                    evt.Attributes.Append(name);

                    XmlAttribute image = retValXml.CreateAttribute("image");
                    image.Value = myDataReader["Image"].ToString();
                    evt.Attributes.Append(image);

                    XmlAttribute dropImage = retValXml.CreateAttribute("dropimage");
                    dropImage.Value = myDataReader["DropImage"].ToString();
                    evt.Attributes.Append(dropImage);

                    XmlAttribute wizardImage = retValXml.CreateAttribute("wizardimage");
                    wizardImage.Value = myDataReader["WizardImage"].ToString();
                    evt.Attributes.Append(wizardImage);

                    XmlAttribute tooltipImage = retValXml.CreateAttribute("tooltipimage");
                    tooltipImage.Value = myDataReader["TooltipImage"].ToString();
                    evt.Attributes.Append(tooltipImage);

                    XmlElement customClient = retValXml.CreateElement("CustomClient");
                    // Only a ClientSide value whose text is "false" in any letter case gives
                    // "false"; a bit column false prints as "False" and maps to "false", while any
                    // other value, including a database null (empty text), maps to "true".
                    customClient.InnerText = myDataReader["ClientSide"].ToString().ToLower() == "false" ? "false" : "true";
                    evt.AppendChild(customClient);

                    XmlElement description = retValXml.CreateElement("EventDescr");
                    description.InnerText = myDataReader["Description"].ToString();
                    evt.AppendChild(description);

                    // Stored after the row is written so the next row's comparison at the top of
                    // the loop is against this row's category.
                    currCat = myDataReader["CategoryName"].ToString();
                }
                // With no rows the result is the bare root, "<Events />".
                retVal = retValXml.OuterXml;
            }
            catch (Exception ex)
            {
                XmlDocument ErrorXml = new XmlDocument();
                ErrorXml.LoadXml("<Error></Error>");
                ErrorXml.SelectSingleNode("/Error").InnerText = ex.Message.ToString();
                retVal = ErrorXml.OuterXml;
            }
            finally
            {
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection = null;
                }
                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }
                myDataReader = null;
            }
            return retVal;
        }

        /// <summary>
        /// Returns "display" when the procedure returns no rows for this user, and "" when it
        /// returns at least one; an error gives an &lt;Error&gt; element, so callers must check for
        /// all three.
        /// </summary>
        public virtual string GetWelcomeScreen(string UserName, string ConnectionString)
        {
            string retVal = "";
            SqlConnection Connection = null;
            SqlCommand myCommand = null;

            try
            {
                Connection = new SqlConnection(ConnectionString);
                myCommand = new SqlCommand("[Designer].[ProcessLoadWelcomePage]", Connection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Clear();
                myCommand.Parameters.AddWithValue("@UserName", UserName);
                Connection.Open();
                // The reader is held only in a local; it is closed together with the connection in
                // finally.
                SqlDataReader reader = myCommand.ExecuteReader();
                if (!reader.Read())
                {
                    retVal = "display";
                }              
            }
            catch (Exception ex)
            {
                XmlDocument ErrorXml = new XmlDocument();
                ErrorXml.LoadXml("<Error></Error>");
                ErrorXml.SelectSingleNode("/Error").InnerText = ex.Message.ToString();
                retVal = ErrorXml.OuterXml;
            }
            finally
            {
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection = null;
                }
                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }
            }
            return retVal;
        }

        /// <summary>
        /// If several rows come back, the last row's UserName is kept; no rows gives "".
        /// </summary>
        public virtual string GetProcessUserNameById(int ProcessId, string ConnectionString)
        {
            string retVal = "";
            SqlConnection Connection = null;
            SqlCommand myCommand = null;
            SqlDataReader myDataReader = null;

            try
            {
                Connection = new SqlConnection(ConnectionString);
                myCommand = new SqlCommand("[Designer].[ProcessGetProcessUserNameById]", Connection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Clear();
                myCommand.Parameters.AddWithValue("@ID", ProcessId);
                Connection.Open();
                myDataReader = myCommand.ExecuteReader();

                while (myDataReader.Read())
                {
                    retVal = myDataReader["UserName"].ToString();
                }
            }
            catch (Exception ex)
            {
                XmlDocument ErrorXml = new XmlDocument();
                ErrorXml.LoadXml("<Error></Error>");
                ErrorXml.SelectSingleNode("/Error").InnerText = ex.Message.ToString();
                retVal = ErrorXml.OuterXml;
            }
            finally
            {
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection = null;
                }
                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }
                myDataReader = null;
            }
            return retVal;
        }

        /// <summary>
        /// Success is signalled by an empty string; on failure the &lt;Error&gt; element is
        /// returned, so the caller tells the two apart by checking for empty.
        /// </summary>
        public virtual string SaveWelcomeScreen(string UserName, string ConnectionString, int Option)
        {
            string retVal = "";
            SqlConnection Connection = null;
            SqlCommand myCommand = null;

            try
            {
                Connection = new SqlConnection(ConnectionString);
                myCommand = new SqlCommand("[Designer].[ProcessSaveWelcomePage]", Connection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Clear();
                myCommand.Parameters.AddWithValue("@UserName", UserName);
                myCommand.Parameters.AddWithValue("@Option", Option);
                Connection.Open();
                myCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                XmlDocument ErrorXml = new XmlDocument();
                ErrorXml.LoadXml("<Error></Error>");
                ErrorXml.SelectSingleNode("/Error").InnerText = ex.Message.ToString();
                retVal = ErrorXml.OuterXml;
            }
            finally
            {
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection = null;
                }
                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Concatenates the Xml column of every row; string concatenation with a database null adds
        /// nothing, because DBNull converts to an empty string, so no rows or null values give "".
        /// </summary>
        public virtual string GetProcessEventItem(int EventId, string ConnectionString, string wizardType)
        {
            string retVal = "";
            SqlConnection Connection = null;
            SqlCommand myCommand = null;
            SqlDataReader myDataReader = null;

            try
            {
                Connection = new SqlConnection(ConnectionString);
                myCommand = new SqlCommand("[Designer].[ProcessLoadProcessEvent]", Connection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Clear();
                myCommand.Parameters.AddWithValue("@id", EventId);
                myCommand.Parameters.AddWithValue("@wizardType", wizardType);
                Connection.Open();
                myDataReader = myCommand.ExecuteReader();
                retVal = "";
                while (myDataReader.Read())
                {
                    retVal += myDataReader["Xml"];
                }
            }
            catch (Exception ex)
            {
                XmlDocument ErrorXml = new XmlDocument();
                ErrorXml.LoadXml("<Error></Error>");
                ErrorXml.SelectSingleNode("/Error").InnerText = ex.Message.ToString();
                retVal = ErrorXml.OuterXml;
            }
            finally
            {
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection = null;
                }

                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }

                myDataReader = null;
            }


            return retVal;
        }

        /// <summary>
        /// Like SaveWelcomeScreen, returns "" after ExecuteNonQuery succeeds and an &lt;Error&gt;
        /// element otherwise; the row count from ExecuteNonQuery is not returned.
        /// </summary>
        public virtual string DeleteProcessTemplates(int Id, string UserName, string ConnectionString)
        {
            string retVal = "";
            SqlConnection Connection = null;
            SqlCommand myCommand = null;

            try
            {
                Connection = new SqlConnection(ConnectionString);
                myCommand = new SqlCommand("[Designer].[ProcessDeleteProcessTemplates]", Connection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@TemplateId", Id);
                myCommand.Parameters.AddWithValue("@UserName", UserName);
                Connection.Open();
                myCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                XmlDocument ErrorXml = new XmlDocument();
                ErrorXml.LoadXml("<Error></Error>");
                ErrorXml.SelectSingleNode("/Error").InnerText = ex.Message.ToString();
                retVal = ErrorXml.OuterXml;
            }
            finally
            {
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection = null;
                }

                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }
            }

            return retVal;
        }

        private Dictionary<string, SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection> _connectionCache;

        /// <summary>
        /// Returns a &lt;Processes&gt; list of saved history entries for one process, with each
        /// UserName replaced by its display name; InputData must be XML whose Property elements
        /// carry SmartObjectServer and SecurityLabel values.
        /// </summary>
        public virtual string GetProcessXMLHistoryList(int Id, string ConnectionString, string InputData, string UserName)
        {
            string retVal = "";
            SqlConnection Connection = null;
            SqlCommand myCommand = null;
            SqlDataReader myDataReader = null;
            XmlDocument inputData = null;

            try
            {
                inputData = new XmlDocument();
                inputData.LoadXml(InputData);
                // SelectSingleNode returns null when the property is missing, so reading InnerText
                // throws and the whole call returns the error div from the catch block.
                string serverUrl = inputData.SelectSingleNode("InputData/Property[Name='SmartObjectServer']/Value").InnerText;
                string securityLabelName = inputData.SelectSingleNode("InputData/Property[Name='SecurityLabel']/Value").InnerText;

                Connection = new SqlConnection(ConnectionString);
                myCommand = new SqlCommand("[Designer].[ProcessGetProcessXMLHistoryList]", Connection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Clear();
                myCommand.Parameters.AddWithValue("@ProcessID", Id);
                myCommand.Parameters.AddWithValue("@UserName", UserName);
                Connection.Open();
                myDataReader = myCommand.ExecuteReader();
                // The list is built as a string; UserName and Owner are escaped so the string can
                // be parsed back as XML below.
                retVal = "<Processes>";

                while (myDataReader.Read())
                {
                    retVal += "<Process><Id>" + myDataReader["ID"].ToString() + "</Id><HistoryId>"
                        + myDataReader["historyid"].ToString()
                        + "</HistoryId><UserName>" + System.Security.SecurityElement.Escape(myDataReader["UserName"].ToString())
                        + "</UserName><SaveDate>" + myDataReader["SaveDate"].ToString()+"</SaveDate><Owner>"+ System.Security.SecurityElement.Escape(myDataReader["owner"].ToString())
                        + "</Owner></Process>";
                }
                retVal += "</Processes>";
                // The input document is no longer needed once serverUrl and securityLabelName have
                // been read, so its content is replaced by the list just built, making the rows
                // reachable by XPath.
                inputData.LoadXml(retVal);
                System.Collections.Specialized.NameValueCollection usersArray = new System.Collections.Specialized.NameValueCollection();
                // Collects each non-empty UserName once; the NameValueCollection indexer returns
                // null for an absent key, and the default NameValueCollection compares keys
                // without regard to case, so "Ann" and "ann" make one lookup.
                foreach (XmlNode lockedUser in inputData.SelectNodes("Processes/Process"))
                {
                    if (lockedUser.SelectSingleNode("UserName").InnerText != "")
                    {
                        if (usersArray[lockedUser.SelectSingleNode("UserName").InnerText] == null)
                        {
                            usersArray.Add(lockedUser.SelectSingleNode("UserName").InnerText, "");
                        }
                    }
                }
                // Replaces each placeholder "" with the display name. The display name can
                // itself be empty, and the replacement below still happens then, because the
                // key exists.
                ResolveUserDisplayNames(usersArray, serverUrl, securityLabelName);
                // Rows with an empty UserName are skipped here, as they were when the names were
                // collected, so they keep their empty text.
                foreach (XmlNode processUser in inputData.SelectNodes("Processes/Process"))
                {
                    if (processUser.SelectSingleNode("UserName").InnerText != "")
                    {
                        if (usersArray[processUser.SelectSingleNode("UserName").InnerText] != null)
                        {
                            processUser.SelectSingleNode("UserName").InnerText = usersArray[processUser.SelectSingleNode("UserName").InnerText];
                        }
                    }
                }
                usersArray = null;
                retVal = inputData.OuterXml;
                
            }
            catch (Exception ex)
            {
                // Errors in this method come back as GeneralUtils.BuildErrordiv output rather than
                // the <Error> element used by the template methods.
                retVal = SourceCode.WebDesigner.Utils.GeneralUtils.BuildErrordiv(ex.Message.ToString());
            }
            finally
            {
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection = null;
                }
                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }
                myDataReader = null;
                inputData = null;
            }
            return retVal;
        }

        /// <summary>
        /// Reads at most the first row and wraps its ProcessXML and ProcessOwner values in a new
        /// &lt;Process&gt; document; with no row both values stay "" and an empty document shell is
        /// still returned.
        /// </summary>
        public virtual string GetProcessXMLHistoryXml(int Id, int HistoryId, string ConnectionString, string UserName)
        {
            string retVal = "";
            SqlConnection Connection = null;
            SqlCommand myCommand = null;
            SqlDataReader myDataReader = null;

            try
            {
                Connection = new SqlConnection(ConnectionString);
                myCommand = new SqlCommand("[Designer].[ProcessGetProcessXMLHistory]", Connection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Clear();
                myCommand.Parameters.AddWithValue("@ID", Id);
                myCommand.Parameters.AddWithValue("@HistoryId", HistoryId);
                myCommand.Parameters.AddWithValue("@UserName", UserName);
                Connection.Open();
                myDataReader = myCommand.ExecuteReader();
                string processXml = "";
                string processOwner = "";

                if (myDataReader.Read())
                {
                    processXml = myDataReader["ProcessXML"].ToString();
                    processOwner = myDataReader["ProcessOwner"].ToString();
                }

                // Both values go into CDATA sections, so the stored process XML is carried as text
                // inside <Xml> and is not parsed; the owner value is placed in the ProjectName
                // element.
                System.Xml.Linq.XDocument doc = new System.Xml.Linq.XDocument(          
                new System.Xml.Linq.XElement("Process",
                    new System.Xml.Linq.XElement("Metadata",
                        new System.Xml.Linq.XElement("ProjectName", new System.Xml.Linq.XCData(processOwner))),
                    new System.Xml.Linq.XElement("Xml", new System.Xml.Linq.XCData(processXml))
                ));

                if ((myDataReader != null) && (!myDataReader.IsClosed))
                {
                    myDataReader.Close();
                }
                // XDocument.ToString gives indented XML without an XML declaration.
                retVal = doc.ToString();
            }
            catch (Exception ex)
            {
                // Errors here go through BuildErrorFromException, which receives the whole
                // exception instead of only its message.
                retVal = SourceCode.WebDesigner.Utils.GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection = null;
                }
                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }
                myDataReader = null;
            }
            return retVal;
        }

        /// <summary>
        /// Lists processes for a user and list type, with one &lt;Process&gt; element per row; each
        /// gets a LockedByFullName element holding the locker's display name, or "" when the
        /// process is not locked.
        /// </summary>
        public virtual string GetPersonalProcesses(string UserName, string InputData, string ConnectionString)
        {
            string retVal = "";
            SqlConnection Connection = null;
            SqlCommand myCommand = null;
            SqlDataReader myDataReader = null;
            XmlDocument inputData = null;

            try
            {
                inputData = new XmlDocument();
                inputData.LoadXml(InputData);

                // ContextType, SmartObjectServer and SecurityLabel must all be present in
                // InputData; a missing one leads to a NullReferenceException and the error div.
                XmlNode ContextType = inputData.SelectSingleNode("InputData/Property[Name='ContextType']/Value");
                string serverUrl = inputData.SelectSingleNode("InputData/Property[Name='SmartObjectServer']/Value").InnerText;
                string securityLabelName = inputData.SelectSingleNode("InputData/Property[Name='SecurityLabel']/Value").InnerText;

                Connection = new SqlConnection(ConnectionString);
                myCommand = new SqlCommand("[Designer].[ProcessListProcesses]", Connection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Clear();
                myCommand.Parameters.AddWithValue("@UserName", UserName);
                myCommand.Parameters.AddWithValue("@listtype", ContextType.InnerText);
                Connection.Open();
                myDataReader = myCommand.ExecuteReader();
                retVal = "<Processes>";

                while (myDataReader.Read())
                {
                    // HistoryCount is parsed as an integer; a count of 3 gives "true" and 0 gives
                    // "false", while a non-numeric or null value makes int.Parse throw and the
                    // whole list comes back as the error div.
                    string History = int.Parse(myDataReader["HistoryCount"].ToString()) > 0 ? "true" : "false";

                    retVal += "<Process><Id>" + myDataReader["ID"].ToString() + "</Id><Name>" + System.Security.SecurityElement.Escape(myDataReader["ProcessName"].ToString())
                        + "</Name><Status>" + myDataReader["Status"].ToString() + "</Status><Shared>" + myDataReader["IsShared"].ToString() +
                        "</Shared><Version>" + myDataReader["Version"].ToString()  + "</Version><Locked>" +
                        myDataReader ["Locked"].ToString()  + "</Locked><LockedBy>" + System.Security.SecurityElement.Escape(myDataReader ["LockedBy"].ToString())  + "</LockedBy><Share>" + 
                        myDataReader["ShareShareType"].ToString() + "</Share><Reuse>" + myDataReader["ReuseShareType"].ToString() + 
                        "</Reuse><History>" + History + "</History>"
                        + "<ShareContext>" + myDataReader["ShareContext"].ToString() + "</ShareContext></Process>";
                }
                retVal += "</Processes>";
                // The built string replaces the parsed input so the rows can be walked with XPath
                // for the display-name pass.
                inputData.LoadXml(retVal);
                System.Collections.Specialized.NameValueCollection usersArray = new System.Collections.Specialized.NameValueCollection();
                // Gathers each distinct non-empty LockedBy value once, so a user who locked ten
                // processes costs a single SmartObject lookup.
                foreach (XmlNode lockedUser in inputData.SelectNodes("Processes/Process"))
                {
                    if (lockedUser.SelectSingleNode("LockedBy").InnerText != "")
                    {
                        if (usersArray[lockedUser.SelectSingleNode("LockedBy").InnerText] == null)
                        {
                            usersArray.Add(lockedUser.SelectSingleNode("LockedBy").InnerText, "");
                        }
                    }
                }
                ResolveUserDisplayNames(usersArray, serverUrl, securityLabelName);
                // Every row ends up with a LockedByFullName child: for example a row locked by
                // "ann" whose display name is "Ann Lee" gets <LockedByFullName>Ann
                // Lee</LockedByFullName>, and an unlocked row gets an empty element.
                foreach (XmlNode processUser in inputData.SelectNodes("Processes/Process"))
                {
                    if (processUser.SelectSingleNode("LockedBy").InnerText != "")
                    {
                        if (usersArray[processUser.SelectSingleNode("LockedBy").InnerText] != null)
                        {                            
                            XmlNode lockedUser = inputData.CreateElement("LockedByFullName");
                            lockedUser.InnerText = usersArray[processUser.SelectSingleNode("LockedBy").InnerText];
                            processUser.AppendChild(lockedUser);
                        }
                    }
                    else
                    {
                        XmlNode lockedUser = inputData.CreateElement("LockedByFullName");
                        lockedUser.InnerText = "";
                        processUser.AppendChild(lockedUser);
                    }
                }
                usersArray = null;
                retVal = inputData.OuterXml;
            }
            catch (Exception ex)
            {
                retVal = SourceCode.WebDesigner.Utils.GeneralUtils.BuildErrordiv(ex.Message.ToString());
            }
            finally
            {
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection = null;
                }
                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }
                myDataReader = null;
            }
            return retVal;
        }

        /// <summary>
        /// Replaces the value of every key in users with the key's display name. One client is
        /// created per call and shared by every lookup through ref; its connection is closed
        /// afterwards, also when a lookup throws.
        /// </summary>
        private void ResolveUserDisplayNames(System.Collections.Specialized.NameValueCollection users, string server, string securityLabel)
        {
            SourceCode.SmartObjects.Client.SmartObjectClientServer client = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
            try
            {
                SourceCode.WebDesigner.Utils.GeneralUtils.CreateSmartObjectClient(ref client, server);
                // Set on a key that is already present changes only its value, so the count and
                // key order stay fixed and walking by index visits every name once.
                for (int i = 0; i < users.Count; i++)
                {
                    users.Set(users.GetKey(i), GetUserDisplayName(users.GetKey(i), ref client, securityLabel));
                }
            }
            finally
            {
                // The null check keeps the finally block from throwing NullReferenceException when
                // the client has no connection object, which would hide the exception that caused
                // the exit.
                if (client.Connection != null)
                {
                    if (client.Connection.IsConnected)
                        client.Connection.Close();
                    client.Connection.Dispose();
                }
            }
        }

		/// <summary>
		/// Looks up one user's display name through the UMUser SmartObject's Get_User_Details
		/// method; a name that already contains ':' is used as the full FQN, otherwise the security
		/// label is put in front, so "ann" with label "Lbl" becomes "Lbl:ann" while "Lbl:ann" is
		/// passed unchanged.
		/// </summary>
		public string GetUserDisplayName(string UserName, ref SourceCode.SmartObjects.Client.SmartObjectClientServer server, string SecurityLabel)
        {
            SourceCode.SmartObjects.Client.SmartObject so = server.GetSmartObject("UMUser");
            so.MethodToExecute = "Get_User_Details";

            if (UserName.Contains(":"))
            {
                so.GetMethod("Get_User_Details").InputProperties["FQN"].Value = UserName;
            }
            else
            {
                so.GetMethod("Get_User_Details").InputProperties["FQN"].Value = SecurityLabel + ":" + UserName;
            }
            // ExecuteScalar runs the method on the server passed in, and DisplayName is read from
            // its return properties; a null UserName would already have thrown at the Contains
            // call above.
            return server.ExecuteScalar(so).GetMethod("Get_User_Details").ReturnProperties["DisplayName"].Value;
        }

        /// <summary>
        /// Lists processes shared with the user, with the same LockedByFullName enrichment as
        /// GetPersonalProcesses and a ShareType element in place of the Share, Reuse and History
        /// elements.
        /// </summary>
        public virtual string GetSharedProcesses(string UserName, string InputData, string ConnectionString)
        {
            string retVal = "";
            SqlConnection Connection = null;
            SqlCommand myCommand = null;
            SqlDataReader myDataReader = null;
            XmlDocument inputData = null;

            try
            {
                inputData = new XmlDocument();
                inputData.LoadXml(InputData);

                XmlNode ContextType = inputData.SelectSingleNode("InputData/Property[Name='ContextType']/Value");
                string serverUrl = inputData.SelectSingleNode("InputData/Property[Name='SmartObjectServer']/Value").InnerText;
                string securityLabelName = inputData.SelectSingleNode("InputData/Property[Name='SecurityLabel']/Value").InnerText;
                
                Connection = new SqlConnection(ConnectionString);
                myCommand = new SqlCommand("[Designer].[ProcessListProcessesShared]", Connection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Clear();
                myCommand.Parameters.AddWithValue("@UserName", UserName);
                myCommand.Parameters.AddWithValue("@listtype", ContextType.InnerText);
                // When InputData has no ShareContext property the value is C# null, which
                // SqlClient treats as a request for the procedure's default for @shareContext
                // rather than SQL NULL; a ShareContext property without a Value child throws and
                // returns the error div.
                myCommand.Parameters.AddWithValue("@shareContext", inputData.SelectSingleNode("InputData/Property[Name='ShareContext']") == null ? null : inputData.SelectSingleNode("InputData/Property[Name='ShareContext']/Value").InnerText);                
                Connection.Open();

                myDataReader = myCommand.ExecuteReader();

                retVal = "<Processes>";

                while (myDataReader.Read())
                {
                    string shareType = "";

                    // The numeric share type is turned into text: "1" gives "copy", "2" gives
                    // "edit", and any other value, including a database null, gives an empty
                    // ShareType element.
                    switch (myDataReader["ShareType"].ToString())
                    {
                        case "1":
                            shareType = "copy";
                            break;
                        case "2":
                            shareType = "edit";
                            break;
                        default:
                            shareType = "";
                            break;
                    }

                    retVal += "<Process><Id>" + myDataReader["ID"].ToString() + "</Id><Name>" +
                            System.Security.SecurityElement.Escape(myDataReader["ProcessName"].ToString()) + "</Name><Status>" + myDataReader["Status"].ToString()
                            + "</Status><Shared>" + myDataReader["IsShared"].ToString() + "</Shared><Version>" +
                            myDataReader["Version"].ToString() + "</Version><Locked>" + myDataReader["Locked"].ToString() +
                            "</Locked><LockedBy>" + System.Security.SecurityElement.Escape(myDataReader["LockedBy"].ToString()) +
                            "</LockedBy><ShareType>" + shareType + "</ShareType></Process>";
                }
                retVal += "</Processes>";
                // Reparsing works because the ProcessName and LockedBy values were escaped when
                // the string was built.
                inputData.LoadXml(retVal);
                System.Collections.Specialized.NameValueCollection usersArray = new System.Collections.Specialized.NameValueCollection();
                foreach (XmlNode lockedUser in inputData.SelectNodes("Processes/Process"))
                {
                    if (lockedUser.SelectSingleNode("LockedBy").InnerText != "")
                    {
                        if (usersArray[lockedUser.SelectSingleNode("LockedBy").InnerText] == null)
                        {
                            usersArray.Add(lockedUser.SelectSingleNode("LockedBy").InnerText, "");
                        }
                    }
                }
                ResolveUserDisplayNames(usersArray, serverUrl, securityLabelName);
                // As in GetPersonalProcesses, each locked row gets its resolved display name and
                // each unlocked row gets an empty LockedByFullName, so every Process element has
                // that child.
                foreach (XmlNode processUser in inputData.SelectNodes("Processes/Process"))
                {
                    if (processUser.SelectSingleNode("LockedBy").InnerText != "")
                    {
                        if (usersArray[processUser.SelectSingleNode("LockedBy").InnerText] != null)
                        {
                            XmlNode lockedUser = inputData.CreateElement("LockedByFullName");
                            lockedUser.InnerText = usersArray[processUser.SelectSingleNode("LockedBy").InnerText];
                            processUser.AppendChild(lockedUser);
                        }
                    }
                    else
                    {
                        XmlNode lockedUser = inputData.CreateElement("LockedByFullName");
                        lockedUser.InnerText = "";
                        processUser.AppendChild(lockedUser);
                    }
                }
                usersArray = null;
                retVal = inputData.OuterXml;
            }
            catch (Exception ex)
            {
                // Errors are returned through BuildErrordiv, the same shape as the other
                // process-list methods.
                retVal = SourceCode.WebDesigner.Utils.GeneralUtils.BuildErrordiv(ex.Message.ToString());
            }
            finally
            {
                if (Connection != null)
                {
                    if (Connection.State != System.Data.ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                    Connection = null;
                }
                if (myCommand != null)
                {
                    myCommand.Dispose();
                    myCommand = null;
                }
                myDataReader = null;
            }
            return retVal;
        }
    }
}
