/*
 * Fills hidden inputs for the user search page: the Silverlight service URL, built from the host
 * part of the request URL, and the SiteUrl query value.
 */
using System;
using System.Web.Security;
using SourceCode.Framework.BuildingBlocks.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using SourceCode.Framework;

public  class UserSearch : System.Web.UI.Page
{
   protected System.Web.UI.HtmlControls.HtmlHead Head1;
   protected System.Web.UI.HtmlControls.HtmlForm frmUserSearch;
   protected System.Web.UI.HtmlControls.HtmlInputHidden IsUserSearch;
   protected System.Web.UI.HtmlControls.HtmlInputHidden ServiceUrl;
   protected System.Web.UI.HtmlControls.HtmlInputHidden SiteUrl;

    protected void Page_Load(object sender, System.EventArgs e)
    {
		string urlPath="";
		urlPath=this.Page.Request.Url.ToString();
		urlPath=urlPath.Replace("?" + Server.UrlDecode(this.Page.Request.QueryString.ToString()),"");
		ServiceUrl.Value=urlPath.Replace(this.Page.Request.CurrentExecutionFilePath,"") + System.Configuration.ConfigurationManager.AppSettings["SilverlightService"].ToString();
		SiteUrl.Value=this.Page.Request.QueryString["SiteUrl"];
	}
}
