/*
 * A page whose button handler parses a fixed comma-separated date string and writes it back in
 * round-trip form. Its other handlers either do nothing or only call the base implementation.
 */
#region Using Directives
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.WorkSpace.Web.ApplicationFramework;
using System.Xml.Xsl;
using SourceCode.Hosting.Exceptions;
using SourceCode.Categories.Client;
using SourceCode.SmartObjects.Management;

using SourceCode.Hosting;
using SourceCode.Hosting.Client.WebService;
using SourceCode.WorkSpace.Web.Xslt;
using System.Security.Principal;
using System.Security.AccessControl;
using SourceCode.SecurityQuery.Services;
using System.DirectoryServices;
using SourceCode.Hosting.Client.WebForms;
using SourceCode.Workflow.Client;
using System.Linq.Expressions;
using System.Security.Cryptography;
using SourceCode.Workflow.Management.Criteria;
using System.Globalization;
using System.Threading;
using Membershipsc = System.Web.Security.Membership;
#endregion

public partial class deleteSub : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
    }
    protected void Button1_Click(object sender, EventArgs e)
    {
        string strDateTime = "2006,12,25";
        DateTime dtorigdate;

        dtorigdate = new DateTime();
        // Convert.ToDateTime parses with the current thread culture, so the same string can be
        // read differently or rejected under another culture. The "o" format writes the value in
        // ISO 8601 round-trip form with no offset, because the parsed value's kind is unspecified.
        dtorigdate = Convert.ToDateTime(strDateTime);
        Response.Write(dtorigdate.ToString("o"));
    }
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
    }
    protected void Button2_ServerClick(object sender, EventArgs e)
    {

    }
}
