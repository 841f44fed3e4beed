/// <summary>
/// The user browser as a filter of the page's own list: the page's script (FindMethod) runs the
/// search, and the select and clear buttons can be left off.
/// </summary>
public class Management_UserFilter : Management_Users
{
    public string FindMethod { get; set; }

    public bool HideSelectAndClear { get; set; }

    /// <summary>
    /// The role field is shown when roles are searched as well.
    /// </summary>
    public bool ShowRoleSearch
    {
        get { return ShowRoleFilter; }
        set { ShowRoleFilter = value; }
    }

    /// <summary>
    /// The browser fills its page's content area.
    /// </summary>
    public bool EnableContentPageLayout { get; set; }

    protected override string SearchScript
    {
        get { return string.IsNullOrEmpty(FindMethod) ? base.SearchScript : FindMethod; }
    }

    protected override bool ShowSelectAndClear
    {
        get { return !HideSelectAndClear; }
    }

    protected override void Render(System.Web.UI.HtmlTextWriter writer)
    {
        if (EnableContentPageLayout)
        {
            writer.AddAttribute("class", "contentPage");
            writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Div);
            base.Render(writer);
            writer.RenderEndTag();
        }
        else
        {
            base.Render(writer);
        }
    }
}
