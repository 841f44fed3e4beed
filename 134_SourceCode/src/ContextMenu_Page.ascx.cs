/*
 * A context menu user control that exposes a relative page path and a source object value for its
 * host page to set. Its load handler does nothing.
 */
#region Using Directives
using SourceCode.Workflow.Client;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
#endregion

/// <summary>
/// context menu user control
/// </summary>
public partial class PageDesigner_ContextMenusl : System.Web.UI.UserControl
{
    public string PagePath = "../";
    private string sourceObject;

    public String SourceObject
    {
        get { return sourceObject; }
        set { sourceObject = value; }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
    }
    
}
