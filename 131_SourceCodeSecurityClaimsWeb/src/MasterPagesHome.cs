using System;
using System.Web.UI.HtmlControls;

public abstract class MasterPagesHome : BaseMasterPage
{
    /// <summary>
    /// HeaderLogo control.
    /// </summary>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl HeaderLogo;

    protected global::System.Web.UI.HtmlControls.HtmlAnchor A1;

    protected global::System.Web.UI.WebControls.ContentPlaceHolder MainHeaderContentPlaceholder;

    protected global::System.Web.UI.WebControls.ContentPlaceHolder SystemInfoContentPlaceHolder;

    protected global::System.Web.UI.WebControls.ContentPlaceHolder HomeContentPlaceHolder;

    protected global::System.Web.UI.WebControls.ContentPlaceHolder LocalVariables;

    protected MasterPagesHome()
    {
    }

    /// <summary>
    /// Update the Page Load
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    protected void Page_Load(Object sender, EventArgs e)
    {
    }
}
