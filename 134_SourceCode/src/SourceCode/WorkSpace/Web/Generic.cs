/*
 * Resolves the current web user to a key kept in session and uses it to read and save per-user
 * preference XML and to build the category and action drop-down lists, all through stored
 * procedures on the LocalSqlServer connection string. The constructor takes the user key from
 * Session["_globalUser"], calling loadUserAndSessionDetail first if the key is missing. That
 * static method tries the current membership user, then the Windows identity looked up by SID in
 * the configured provider, then every registered provider in turn. The instance methods catch
 * exceptions, write them to the log and return whatever they had built, so callers get empty or
 * partial results instead of exceptions.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Configuration;
using System.Security.Principal;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using System.Collections;
using System.Data.SqlTypes;
using System.Security;
using System.Web.Security;
using System.Threading;
using System.Security.Cryptography;
using System.Text;

namespace SourceCode.WorkSpace.Web
{
    public class Generic
    {
        #region Private Members

        /// <summary>
        /// If the LocalSqlServer entry is missing, the indexer returns null and ToString throws
        /// during construction, before the constructor's try block runs, so the exception reaches
        /// the caller.
        /// </summary>
        string localConnectionString = ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString();
        string UserID = "";
        #endregion

        #region Public Methods
        /// <summary>
        /// Captures the current user id from the session.
        /// </summary>
        public Generic()
        {
            // Capture initial data
            try
            {
                // Fast path: a key already held in session is reused without looking up the
                // identity again.
                if (HttpContext.Current.Session != null && HttpContext.Current.Session["_globalUser"] != null)
                {
                    UserID = HttpContext.Current.Session["_globalUser"].ToString();
                }
                else
                {
                    // Without a session the lookup below throws; the exception is caught and
                    // logged, and UserID stays empty.
                    loadUserAndSessionDetail();
                    // The session value may be a provider key object rather than a string, so
                    // ToString turns it into text, such as the text form of a Guid.
                    UserID = HttpContext.Current.Session["_globalUser"].ToString();
                }
            }
            catch (Exception ex)
            {
                // Construction never fails because of identity lookup problems; the message is
                // logged and the object is still usable, though with an empty UserID.
                SourceCode.WorkSpace.Web.Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Generic", "Generic", ex.Message, Logging.LogType.Error);
            }
        }

        /// <summary>
        /// Loads the user and session detail.
        /// </summary>
        public static void loadUserAndSessionDetail()
        {
            //ticket:C0861 - We need the provider name; besides the membership user,
            //only Windows identities are resolved.
            string providerName = System.Web.Security.Membership.Provider.Name;

            System.Security.Principal.IIdentity identity = null;

            // Setting an empty string first lets the length test below run without a null check,
            // and it records the provider name on first use.
            if (HttpContext.Current.Session["_globalUser"] == null)
            {
                HttpContext.Current.Session["_globalUser"] = "";
                HttpContext.Current.Session["_providerName"] = providerName;
            }

            // The lookup runs only while the key is empty, so once a user has been resolved, later
            // calls in the same session do nothing.
            if (HttpContext.Current.Session["_globalUser"].ToString().Length == 0)
            {
                //Capture the user identity.
                identity = System.Threading.Thread.CurrentPrincipal.Identity;
                //try the membership provider
                if (System.Web.Security.Membership.GetUser() != null)
                {
                    // The key is stored as the provider's object rather than as a string; the
                    // constructor converts it with ToString.
                    HttpContext.Current.Session["_globalUser"] = System.Web.Security.Membership.GetUser().ProviderUserKey;
                    HttpContext.Current.Session["_providerName"] = System.Web.Security.Membership.Provider;
                }
                else
                {
                    try
                    {
                        // A non-Windows identity with no membership user leaves the key empty.
                        if (identity is WindowsIdentity)
                        {
                            // Windows Authentication. 
                            // Resolve the user key from the Windows SID through the provider
                            WindowsIdentity identityWin = (WindowsIdentity)identity;

                            try
                            {
                                // The configured provider is tried first. If it finds no user,
                                // GetUser returns null and reading ProviderUserKey throws, which
                                // sends control to the catch below.
                                HttpContext.Current.Session["_globalUser"] = System.Web.Security.Membership.Providers[providerName].GetUser(identityWin.User, true).ProviderUserKey.ToString();
                                
                            }
                            catch
                            {
                                //ticket:C0861 - Instead of defaulting to the first provider, loop
                                //and look for the one that knows the user.
                                foreach (MembershipProvider mp in System.Web.Security.Membership.Providers)
                                {
                                    try
                                    {
                                        // Each provider is asked in turn, and an exception from
                                        // one provider is swallowed so the search continues with
                                        // the next.
                                        MembershipUser user = mp.GetUser(identityWin.User, true);

                                        if (user != null)
                                        {
                                            HttpContext.Current.Session["_globalUser"] = user.ProviderUserKey;
                                            HttpContext.Current.Session["_providerName"] = mp.Name;

                                            user = null;

                                            // The first provider in the collection that returns a
                                            // user wins, and both its key and its name are stored
                                            // in session.
                                            break;

                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }

                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Get User Preference
        /// </summary>
        /// <returns>the preference document</returns>
        public XmlDocument GetUserPreference()
        {
            // Returns an empty document when the procedure returns no rows or when any step fails.
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                using (SqlConnection conns = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("UserPreferenceSelect", conns))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The key resolved in the constructor selects the row.
                        cmd.Parameters.AddWithValue("@UserID", UserID);

                        conns.Open();
                        StringBuilder sb = new StringBuilder();
                        using (SqlDataReader dataReader = cmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                // Column 1 holds the XML. If several rows come back, each LoadXml
                                // replaces the previous content, so the last row wins.
                                xmlDoc.LoadXml(dataReader.GetValue(1).ToString());
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Generic", "GetUserPreference", ex.Message, Logging.LogType.Error);

            }
            return xmlDoc;
        }

        /// <summary>
        /// Save User Preference
        /// </summary>
        /// <param name="UserPref">query string value</param>
        /// <returns>none</returns>
        public void SaveUserPreference(string UserPref)
        {
            try
            {
                // The document built here is replaced by the one CreateUserPreferenceLayout
                // returns.
                XmlDocument xmlDoc = new XmlDocument();
                // If UserPref has fewer than eight values, the returned document is empty, and the
                // empty string is what gets saved.
                xmlDoc = CreateUserPreferenceLayout(UserPref);

                //Getting Connection String
                using (SqlConnection conns = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("UserPreferenceInsert", conns))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@UserID", UserID);
                        // The whole preference document is sent as one XML string together with
                        // the user key.
                        cmd.Parameters.AddWithValue("@Preference", xmlDoc.OuterXml.ToString());
                        conns.Open();
                        cmd.ExecuteNonQuery();
                        conns.Close();

                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Generic", "SaveUserPreference", ex.Message, Logging.LogType.Error);
            }
        }

        /// <summary>
        /// User Preference Layout
        /// </summary>
        /// <param name="UserPref">query string value</param>
        /// <returns>the preference document</returns>
        public XmlDocument CreateUserPreferenceLayout(string UserPref)
        {
            // Splits the comma-separated input into values and puts the first eight, in order,
            // into Preference elements named pin, menuWidth, Layout, partLayout, defaultApp,
            // defaultCategory, defaultAction and modeTypes. For example, "a,b,c,d,e,f,g,h"
            // produces pin=a through modeTypes=h, and any values after the eighth are ignored.
            XmlDocument xmlDoc = new XmlDocument();
            try
            {

                //<UserPreference>
                //	<Preference name="pin" value="false"/>
                //	<Preference name="menuWidth" value="true"/>
                //	<Preference name="Layout" value="false"/>
                //	<Preference name="partLayout" value="0,60,438,626,250,true,false"/>
                //	<Preference name="defaultApp" value=""/>
                //	<Preference name="defaultCategory" value=""/>
                //	<Preference name="defaultAction" value=""/>
                //	<Preference name="modeTypes" value=""/>
                //</UserPreference>

                System.Collections.SortedList SL = new System.Collections.SortedList();
                string[] I;
                string term = ",";

                char[] carToken = term.ToCharArray();
                // A null UserPref throws here; the exception is caught below and an empty document
                // is returned.
                I = UserPref.Split(carToken);

                System.Collections.IEnumerator iEnum = I.GetEnumerator();
                XmlNode mainXMLNode;
                XmlNode PinNode;
                XmlNode menuWidthNode;
                XmlNode LayoutNode;
                XmlNode partLayoutNode;
                XmlNode defaultAppNode;
                XmlNode defaultCategoryNode;
                XmlNode defaultActionNode;
                XmlNode modeTypesNode;
                XmlAttribute attrm;

                // The root element is created with no namespace, and so are the child elements
                // below.
                mainXMLNode = xmlDoc.CreateNode(XmlNodeType.Element, "UserPreference", "");

                PinNode = xmlDoc.CreateNode(XmlNodeType.Element, "Preference", "");
                attrm = xmlDoc.CreateAttribute("name");
                attrm.Value = "pin";
                PinNode.Attributes.Append(attrm);
                attrm = xmlDoc.CreateAttribute("value");
                // GetValue throws IndexOutOfRangeException when the input has fewer values than
                // this position needs.
                attrm.Value = I.GetValue(0).ToString();
                PinNode.Attributes.Append(attrm);
                mainXMLNode.AppendChild(PinNode);

                menuWidthNode = xmlDoc.CreateNode(XmlNodeType.Element, "Preference", "");
                attrm = xmlDoc.CreateAttribute("name");
                attrm.Value = "menuWidth";
                menuWidthNode.Attributes.Append(attrm);
                attrm = xmlDoc.CreateAttribute("value");
                attrm.Value = I.GetValue(1).ToString();
                menuWidthNode.Attributes.Append(attrm);
                mainXMLNode.AppendChild(menuWidthNode);

                LayoutNode = xmlDoc.CreateNode(XmlNodeType.Element, "Preference", "");
                attrm = xmlDoc.CreateAttribute("name");
                attrm.Value = "Layout";
                LayoutNode.Attributes.Append(attrm);
                attrm = xmlDoc.CreateAttribute("value");
                attrm.Value = I.GetValue(2).ToString();
                LayoutNode.Attributes.Append(attrm);
                mainXMLNode.AppendChild(LayoutNode);

                partLayoutNode = xmlDoc.CreateNode(XmlNodeType.Element, "Preference", "");
                attrm = xmlDoc.CreateAttribute("name");
                attrm.Value = "partLayout";
                partLayoutNode.Attributes.Append(attrm);
                attrm = xmlDoc.CreateAttribute("value");
                attrm.Value = I.GetValue(3).ToString();
                partLayoutNode.Attributes.Append(attrm);
                mainXMLNode.AppendChild(partLayoutNode);

                defaultAppNode = xmlDoc.CreateNode(XmlNodeType.Element, "Preference", "");
                attrm = xmlDoc.CreateAttribute("name");
                attrm.Value = "defaultApp";
                defaultAppNode.Attributes.Append(attrm);
                attrm = xmlDoc.CreateAttribute("value");
                attrm.Value = I.GetValue(4).ToString();
                defaultAppNode.Attributes.Append(attrm);
                mainXMLNode.AppendChild(defaultAppNode);

                defaultCategoryNode = xmlDoc.CreateNode(XmlNodeType.Element, "Preference", "");
                attrm = xmlDoc.CreateAttribute("name");
                attrm.Value = "defaultCategory";
                defaultCategoryNode.Attributes.Append(attrm);
                attrm = xmlDoc.CreateAttribute("value");
                attrm.Value = I.GetValue(5).ToString();
                defaultCategoryNode.Attributes.Append(attrm);
                mainXMLNode.AppendChild(defaultCategoryNode);

                defaultActionNode = xmlDoc.CreateNode(XmlNodeType.Element, "Preference", "");
                attrm = xmlDoc.CreateAttribute("name");
                attrm.Value = "defaultAction";
                defaultActionNode.Attributes.Append(attrm);
                attrm = xmlDoc.CreateAttribute("value");
                attrm.Value = I.GetValue(6).ToString();
                defaultActionNode.Attributes.Append(attrm);
                mainXMLNode.AppendChild(defaultActionNode);

                modeTypesNode = xmlDoc.CreateNode(XmlNodeType.Element, "Preference", "");
                attrm = xmlDoc.CreateAttribute("name");
                attrm.Value = "modeTypes";
                modeTypesNode.Attributes.Append(attrm);
                attrm = xmlDoc.CreateAttribute("value");
                attrm.Value = I.GetValue(7).ToString();
                modeTypesNode.Attributes.Append(attrm);
                mainXMLNode.AppendChild(modeTypesNode);

                // The root is attached only after all eight children have been built, so a short
                // input throws before this line and the document stays empty rather than partly
                // filled.
                xmlDoc.AppendChild(mainXMLNode);


            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageFramework", "CreateUserPreferenceLayout", ex.Message, Logging.LogType.Error);
            }
            return xmlDoc;
        }

        /// <summary>
        /// Load User Preference Category
        /// </summary>
        /// <param name="AppValue"> App Guid</param>
        /// <returns>the category select list</returns>
        public HtmlSelect LoadUserPreferenceCategory(string AppValue)
        {
            // Builds the category drop-down for an app; if AppValue is null or not a GUID, the
            // Guid constructor throws before any item is added, and a bare, empty select with no
            // id is returned.
            HtmlSelect AppSelect = new HtmlSelect();
            try
            {
                using (SqlConnection conns = new SqlConnection(localConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("ActionSiteMapSelect", conns))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@SiteMapID", new Guid(AppValue));


                        conns.Open();
                        using (SqlDataReader dataReader = cmd.ExecuteReader())
                        {
                            //for adding none to the select State
                            ListItem controlNone = new ListItem();
                            // A None option is always added first, so it is the default selection
                            // whether or not the query returns rows.
                            controlNone.Text = "None";
                            controlNone.Value = "00000000-0000-0000-0000-000000000000";
                            AppSelect.Items.Add(controlNone);
                            while (dataReader.Read())
                            {
                                controlNone = new ListItem();
                                // Column 1 gives the display text and column 0 gives the id.
                                controlNone.Text = dataReader.GetValue(1).ToString();
                                // Values are uppercased so every option shares one casing,
                                // whatever form the database returns.
                                controlNone.Value = (dataReader.GetValue(0).ToString()).ToUpper();
                                AppSelect.Items.Add(controlNone);
                            }
                            AppSelect.Attributes.Add("class", "dropdown175");
                            // Only this category list gets an onchange handler, and the page must
                            // define loadActionChange.
                            AppSelect.Attributes.Add("onchange", "loadActionChange()");
                            AppSelect.Style.Add("width", "150px");
                            // Fixed ids let page script find the lists; both methods set their own
                            // ids, SelectAppCategory and SelectAppAction.
                            AppSelect.ID = "SelectAppCategory";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Generic", "LoadUserPreferenceCategory", ex.Message, Logging.LogType.Error);
            }
            return AppSelect;
        }

        /// <summary>
        /// Load User Preference Action
        /// </summary>
        /// <param name="CatValue">Category Guid</param>
        /// <param name="SiteMapValue">App Guid</param>
        /// <returns>the action select list</returns>
        public HtmlSelect LoadUserPreferenceAction(string CatValue, string SiteMapValue)
        {
            // Builds the action drop-down for a category within an app. Both GUIDs are parsed
            // before the connection opens, so an invalid value again yields an empty select.
            HtmlSelect AppSelect = new HtmlSelect();
            try
            {
                using (SqlConnection conns = new SqlConnection(localConnectionString))
                {

                    using (SqlCommand cmd = new SqlCommand("ActionSiteMapCategorySelect", conns))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@CategoryID", new Guid(CatValue));
                        cmd.Parameters.AddWithValue("@SiteMapID", new Guid(SiteMapValue));

                        conns.Open();
                        using (SqlDataReader dataReader = cmd.ExecuteReader())
                        {
                            //for adding none to the select State
                            ListItem controlNone = new ListItem();
                            // None comes first, as in the category list.
                            controlNone.Text = "None";
                            controlNone.Value = "00000000-0000-0000-0000-000000000000";
                            AppSelect.Items.Add(controlNone);
                            while (dataReader.Read())
                            {
                                controlNone = new ListItem();
                                controlNone.Text = dataReader.GetValue(1).ToString();
                                controlNone.Value = (dataReader.GetValue(0).ToString()).ToUpper();
                                AppSelect.Items.Add(controlNone);
                            }
                            AppSelect.Attributes.Add("class", "dropdown175");
                            AppSelect.Style.Add("width", "150px");
                            // No onchange handler is added here, unlike the category list.
                            AppSelect.ID = "SelectAppAction";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.PageDesigner, "Generic", "LoadUserPreferenceAction", ex.Message, Logging.LogType.Error);
            }
            return AppSelect;
        }

        #endregion
    }

}
