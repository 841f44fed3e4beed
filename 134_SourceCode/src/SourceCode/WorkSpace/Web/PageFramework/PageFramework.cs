using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Xml;

namespace SourceCode.WorkSpace.Web.PageFramework
{
    /// <summary>
    /// The current user's named preferences, each a &lt;Preference name="..." value="..."/&gt; element
    /// of the user's preference document (see Generic.CreateUserPreferenceLayout), kept in the
    /// workspace database by the UserPreferenceSelect and UserPreferenceInsert procedures.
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
