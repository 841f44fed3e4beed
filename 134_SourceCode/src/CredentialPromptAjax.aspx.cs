/*
 * Takes a posted form field named xml and reads from it an authException document with provider,
 * user and pass elements. When a provider is named, it stores those credentials through the same
 * InsertCredentials procedure used by the credential prompt page. They are stored against the
 * entity GUID held in the SecurityEntity app setting. The text handed to LoadXml is whatever
 * XmlComingIn returns for the posted field. A text/xml reply of <result>ok</result> is written
 * only when every step completes. Any exception is caught inside Page_Load, and only its message
 * is kept.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;
using System.Xml;


public partial class Profile_CredentialPromptAjax : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string returnMSG = string.Empty;
        try
        {
            if (Request.Form.Count > 0)
            {
                if (Request.Form["xml"].Length > 0)
                {
                    returnMSG = XmlComingIn(Request.Form["xml"].ToString());

                    string provider = "";
                    string user = "";
                    string pass = "";
                    XmlDocument tempXmlDoc = new XmlDocument();
                    // With no resolver, LoadXml does not fetch external DTDs or entities
                    // referenced by the incoming document.
                    tempXmlDoc.XmlResolver = null;
                    tempXmlDoc.LoadXml(returnMSG);

                    // These are absolute paths, so each element must be a direct child of an
                    // authException root. A missing user or pass stays as empty text.
                    XmlNode tempNode = tempXmlDoc.SelectSingleNode("/authException/provider");
                    if (tempNode != null) provider = tempNode.InnerText;

                    // Without a provider nothing is stored, yet the ok reply below is still
                    // written.
                    if (!string.IsNullOrEmpty(provider))
                    {
                        tempNode = tempXmlDoc.SelectSingleNode("/authException/user");
                        if (tempNode != null) user = tempNode.InnerText;

                        tempNode = tempXmlDoc.SelectSingleNode("/authException/pass");
                        if (tempNode != null) pass = tempNode.InnerText;

                        // The SecurityEntity setting must hold GUID text, or new Guid throws a
                        // FormatException, which the catch below absorbs.
                        CacheCredentials(new Guid(ConfigurationManager.AppSettings["SecurityEntity"].ToString()), provider, user, pass, "");
                    }
                }
            }
            Response.Buffer = true;
            Response.ContentType = "text/xml";
            Response.Write("<result>ok</result>");
        }
        catch (Exception ex)
        {
            returnMSG = ex.Message.ToString();
        }
    }

    private string XmlComingIn(string xml)
    {
        string returnString = string.Empty;
        return returnString;
    }

    /// <summary>
    /// Unlike the prompt page, the values are passed on untrimmed. Success requires the procedure
    /// to return a row with a non-null first column, and any other result throws.
    /// </summary>
    private void CacheCredentials(Guid securityEntityGuid, string securityProviderClassName, string userName, string password, string extraData)
    {
        using (SqlConnection sc = new SqlConnection(ConfigurationManager.ConnectionStrings["HostServerDBSqlServer"].ToString()))
        {
            using (SqlCommand sqlCmd = new SqlCommand("InsertCredentials", sc))
            {
                sqlCmd.CommandType = CommandType.StoredProcedure;

                sqlCmd.Parameters.AddWithValue("@securityEntity", securityEntityGuid);
                sqlCmd.Parameters.AddWithValue("@securityProviderClassName", securityProviderClassName);
                sqlCmd.Parameters.AddWithValue("@userName", userName);
                sqlCmd.Parameters.AddWithValue("@passWord", password);
                sqlCmd.Parameters.AddWithValue("@extraData", extraData);

                sc.Open();

                using (SqlDataReader reader = sqlCmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        if (reader[0] != null)
                        {
                            // Success!
                        }
                        else
                        {
                            throw (new System.Exception("Could not cache credentials."));
                        }
                    }
                    else
                    {
                        throw (new System.Exception("Could not cache credentials."));
                    }
                }
            }
        }
    }
}
