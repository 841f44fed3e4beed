/*
 * Code-behind for a user details page whose load handler does nothing; it exposes UserName and
 * FieldType as plain field-backed properties.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using System.Web.UI.HtmlControls;
using K2 = SourceCode.Management.Plugins.K2Server;

public partial class Management_Plugins_K2Server_Pages_UsersDetails : System.Web.UI.Page
{
    #region Properties
    /// <summary>
    /// These fields are not kept in ViewState, so their values last only for the current request.
    /// </summary>
    private string _userName;
    private string _fieldType;

    public string FieldType
    {
        get { return _fieldType; }
        set { _fieldType = value; }
    }
    public string UserName
    {
        get { return _userName; }
        set { _userName = value; }
    }
    #endregion
    protected void Page_Load(object sender, System.EventArgs e)
    {
       
    }
}
