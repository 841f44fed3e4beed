using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Xml;

namespace SourceCode.WorkSpace.Web.PageFramework
{
    /// <summary>
    /// The page designer's data access: the current user's named preferences, each a
    /// &lt;Preference name="..." value="..."/&gt; element of the user's preference document (see
    /// Generic.CreateUserPreferenceLayout), kept in the workspace database by the
    /// UserPreferenceSelect and UserPreferenceInsert procedures; the designed pages, their views,
    /// bindings and styles, each kept by the workspace database's procedure of the method's name.
    /// </summary>
    public class PageFramework
    {
        string localConnectionString = ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString();

        /// <summary>
        /// The preference element of that name as XML, or an empty string when the user has none.
        /// </summary>
        public string UserPreferenceSelectSpecific(string name)
        {
            XmlNode preference = FindPreference(new Generic().GetUserPreference(), name);
            return preference == null ? string.Empty : preference.OuterXml;
        }

        /// <summary>
        /// Sets the value of the preference of that name, adding it when the user has none, and
        /// saves the user's preference document.
        /// </summary>
        public void UserPreferenceUpdateSpecific(string name, string value)
        {
            XmlDocument preferences = new Generic().GetUserPreference();
            if (preferences.DocumentElement == null)
            {
                preferences.AppendChild(preferences.CreateElement("UserPreference"));
            }
            XmlElement preference = (XmlElement)FindPreference(preferences, name);
            if (preference == null)
            {
                preference = preferences.CreateElement("Preference");
                preference.SetAttribute("name", name);
                preferences.DocumentElement.AppendChild(preference);
            }
            preference.SetAttribute("value", value);

            using (SqlConnection conn = new SqlConnection(localConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand("UserPreferenceInsert", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserID", HttpContext.Current.Session["_globalUser"].ToString());
                    cmd.Parameters.AddWithValue("@Preference", preferences.OuterXml);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The category the user's category tree was left open at (the persistedTree preference),
        /// or an empty string.
        /// </summary>
        public string UserPreferenceGetTree()
        {
            XmlNode preference = FindPreference(new Generic().GetUserPreference(), "persistedTree");
            return preference == null || preference.Attributes["value"] == null ? string.Empty : preference.Attributes["value"].Value;
        }

        /// <summary>
        /// The theme linked to the application, as "name:logo" (see
        /// ApplicationFramework.ThemeLinkSelect), or an empty string.
        /// </summary>
        public string ThemeCurrent(string applicationID)
        {
            return new ApplicationFramework.ApplicationFramework().ThemeLinkSelect(applicationID, string.Empty);
        }

        #region Pages

        /// <summary>
        /// Saves the page's control list and returns what the procedure answers (the page's id).
        /// </summary>
        public string PageSave(string controlList, string pageID)
        {
            return Scalar("PageSave", "@PageID", new Guid(pageID), "@ControlList", controlList, "@ModifiedBy", CurrentUser());
        }

        /// <summary>
        /// Renames the page.
        /// </summary>
        public string PageRename(string pageName, string pageID)
        {
            return Scalar("PageRename", "@PageID", new Guid(pageID), "@PageName", pageName, "@ModifiedBy", CurrentUser());
        }

        /// <summary>
        /// Publishes the page to all users, or takes it back.
        /// </summary>
        public string PagePublish(string pageID, bool published)
        {
            return Scalar("PagePublish", "@PageID", new Guid(pageID), "@Published", published, "@ModifiedBy", CurrentUser());
        }

        /// <summary>
        /// Checks the page in for the current user; answers whether it was.
        /// </summary>
        public string PageCheckIn(string pageID)
        {
            return Scalar("PageCheckIn", "@PageID", new Guid(pageID), "@UserID", CurrentUser());
        }

        /// <summary>
        /// Checks the page out to the current user; answers whether it was.
        /// </summary>
        public string PageCheckOut(string pageID)
        {
            return Scalar("PageCheckOut", "@PageID", new Guid(pageID), "@UserID", CurrentUser());
        }

        /// <summary>
        /// Drops the current user's check-out of the page and its unsaved changes.
        /// </summary>
        public string PageUndoCheckOut(string pageID)
        {
            return Scalar("PageUndoCheckOut", "@PageID", new Guid(pageID), "@UserID", CurrentUser());
        }

        /// <summary>
        /// Whether the current user may check the page out.
        /// </summary>
        public string PageCheckoutAvailability(string pageID)
        {
            return Scalar("PageCheckoutAvailability", "@PageID", new Guid(pageID), "@UserID", CurrentUser());
        }

        #endregion

        #region Views and bindings

        /// <summary>
        /// Removes the view from the page, which keeps the control list given.
        /// </summary>
        public void ViewDelete(string pageID, string controlList, string viewID)
        {
            Scalar("ViewDelete", "@PageID", new Guid(pageID), "@ControlList", controlList, "@ViewID", new Guid(viewID));
        }

        /// <summary>
        /// The view's columns by name (its xml and RunTimeScript among them); empty when there is
        /// no such view.
        /// </summary>
        public Hashtable ViewGetDetail(string controlID)
        {
            Hashtable fields = new Hashtable();
            using (SqlConnection conn = new SqlConnection(localConnectionString))
            {
                using (SqlCommand cmd = Command("ViewGetDetail", conn, "@ViewID", new Guid(controlID)))
                {
                    conn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                fields[reader.GetName(i)] = reader.GetValue(i);
                            }
                        }
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// Saves the page's data bindings.
        /// </summary>
        public void BindingSave(string pageID, string bindXml)
        {
            Scalar("BindingSave", "@PageID", new Guid(pageID), "@BindXml", bindXml);
        }

        #endregion

        #region Styles

        /// <summary>
        /// The user's style of the view on the page (of its sibling parts too, when given).
        /// </summary>
        public string customStyle(string securityEntity, string pageID, string viewID, string userID, string siblings = null)
        {
            return Scalar("StyleSelect", "@SecurityEntity", new Guid(securityEntity), "@PageID", pageID, "@ViewID", viewID, "@UserID", userID, "@Siblings", siblings);
        }

        /// <summary>
        /// Saves the user's style of the view on the page.
        /// </summary>
        public void saveStyle(string securityEntity, string pageID, string viewID, string userID, string style)
        {
            saveStyle(securityEntity, pageID, viewID, userID, null, style);
        }

        /// <summary>
        /// Saves the user's style of the view and its sibling parts on the page.
        /// </summary>
        public void saveStyle(string securityEntity, string pageID, string viewID, string userID, string siblings, string style)
        {
            Scalar("StyleSave", "@SecurityEntity", new Guid(securityEntity), "@PageID", pageID, "@ViewID", viewID, "@UserID", userID, "@Siblings", siblings, "@Style", style);
        }

        /// <summary>
        /// Saves the layout of the container part: the parts it holds, in order.
        /// </summary>
        public void saveContainerStyle(string securityEntity, string pageID, string containerID, string userID, string siblings)
        {
            Scalar("ContainerStyleSave", "@SecurityEntity", new Guid(securityEntity), "@PageID", pageID, "@ContainerID", containerID, "@UserID", userID, "@Siblings", siblings);
        }

        #endregion

        #region User preferences

        /// <summary>
        /// Saves the user's preferences from the designer's values (see Generic.SaveUserPreference).
        /// </summary>
        public void UserPreferenceSave(string userPref)
        {
            new Generic().SaveUserPreference(userPref);
        }

        /// <summary>
        /// The category list of the application (see Generic.LoadUserPreferenceCategory).
        /// </summary>
        public HtmlSelect LoadUserPreferenceCategory(string appValue)
        {
            return new Generic().LoadUserPreferenceCategory(appValue);
        }

        /// <summary>
        /// The action list of the category (see Generic.LoadUserPreferenceAction).
        /// </summary>
        public HtmlSelect LoadUserPreferenceAction(string catValue, string siteMapValue)
        {
            return new Generic().LoadUserPreferenceAction(catValue, siteMapValue);
        }

        #endregion

        private static string CurrentUser()
        {
            object user = HttpContext.Current.Session["_globalUser"];
            return user == null ? string.Empty : user.ToString();
        }

        private static SqlCommand Command(string procedure, SqlConnection conn, params object[] parameters)
        {
            SqlCommand cmd = new SqlCommand(procedure, conn);
            cmd.CommandType = CommandType.StoredProcedure;
            for (int i = 0; i < parameters.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// Runs the procedure and answers its first value as text (empty when it returns none).
        /// </summary>
        private string Scalar(string procedure, params object[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(localConnectionString))
            {
                using (SqlCommand cmd = Command(procedure, conn, parameters))
                {
                    conn.Open();
                    object value = cmd.ExecuteScalar();
                    return value == null || value == DBNull.Value ? string.Empty : value.ToString();
                }
            }
        }

        private static XmlNode FindPreference(XmlDocument preferences, string name)
        {
            if (preferences.DocumentElement != null)
            {
                foreach (XmlNode preference in preferences.DocumentElement.ChildNodes)
                {
                    if (preference.Attributes != null && preference.Attributes["name"] != null && preference.Attributes["name"].Value == name)
                    {
                        return preference;
                    }
                }
            }
            return null;
        }
    }
}
