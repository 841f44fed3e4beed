/*
 * Lets a user enter a user name and password for the security provider named on the page. The
 * credentials are stored through the InsertCredentials stored procedure on the
 * HostServerDBSqlServer connection. The entity GUID and provider class name come from the two
 * properties, which must be assigned before Page_Load shows the provider label and before the OK
 * click runs. The click counts as successful only when the procedure returns a row.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using System.Configuration;

public partial class Profile_CredentialPrompt : System.Web.UI.Page
{
    /// <summary>
    /// Stays Guid.Empty until the SecurityEntityGuid setter is called.
    /// </summary>
    private Guid _securityEntityGuid;
    public Guid SecurityEntityGuid
    {
        get { return _securityEntityGuid; }
        set { _securityEntityGuid = value; }
    }

    private string _securityProviderClassName;
    public string SecurityProviderClassName
    {
        get { return _securityProviderClassName; }
        set { _securityProviderClassName = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        lblProvider.Text = _securityProviderClassName;
    }

    protected void btnOk_Click(object sender, EventArgs e)
    {
        using (SqlConnection sc = new SqlConnection(ConfigurationManager.ConnectionStrings["HostServerDBSqlServer"].ToString()))
        {
            using (SqlCommand sqlCmd = new SqlCommand("InsertCredentials", sc))
            {
                sqlCmd.CommandType = CommandType.StoredProcedure;

                sqlCmd.Parameters.AddWithValue("@securityEntity", _securityEntityGuid);
                sqlCmd.Parameters.AddWithValue("@securityProviderClassName", _securityProviderClassName);
                // Both entries are trimmed, so spaces typed at either end of the password are not
                // part of the stored value.
                sqlCmd.Parameters.AddWithValue("@userName", txtUsername.Text.Trim());
                sqlCmd.Parameters.AddWithValue("@passWord", txtPassword.Text.Trim());
                sqlCmd.Parameters.AddWithValue("@extraData", "");

                sc.Open();

                using (SqlDataReader reader = sqlCmd.ExecuteReader())
                {
                    // No row, or a null first column, is reported by throwing, and the exception
                    // leaves the page unhandled.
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

    protected void btnCancel_Click(object sender, EventArgs e)
    {
    }
}
