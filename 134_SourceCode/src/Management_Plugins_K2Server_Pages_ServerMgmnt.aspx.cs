/*
 * Sets the page description from the global Management resource file and adds two buttons to the
 * top button bar: Add, which calls the client script showAddServerPopup, and Delete, which calls
 * tryDeleteServer.
 */
using System;
using System.Web;
using System.Net.Sockets;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Web.UI.HtmlControls;
using K2 = SourceCode.Management.Plugins.K2Server;


public partial class Management_Plugins_K2Server_Pages_ServerMgmnt : System.Web.UI.Page
{
	protected void Page_Load(object sender, System.EventArgs e)
	{   
		lblPageDesc.Text = GetGlobalResourceObject("Management", "lblManageWFServer").ToString();

		TopButtonBar1._ID.Add("btnAdd");
		TopButtonBar1.Label.Add(Resources.Management.btnAdd);
		TopButtonBar1.Image.Add("../../../../Images/add.gif");
		TopButtonBar1.OnClick.Add("javascript:showAddServerPopup();");
		TopButtonBar1.IsSearch.Add(false);
		TopButtonBar1.Disabled.Add("");        

		TopButtonBar1._ID.Add("btnDelete");
		TopButtonBar1.Label.Add(Resources.Management.btnDelete);
		TopButtonBar1.Image.Add("../../../../Images/delete.gif");
		TopButtonBar1.OnClick.Add("javascript:tryDeleteServer();");
		TopButtonBar1.IsSearch.Add(false);
		// Delete starts disabled, while Add gets an empty Disabled value and can be used at once.
		TopButtonBar1.Disabled.Add("disabled");
	}

	protected void Button1_Click(object sender, EventArgs e)
	{
	}
}
