/*
 * Renders the user browser as one div whose attributes carry its settings to the client script.
 * Inside it come an optional ribbon of buttons, a table of filter inputs, an empty results div for
 * the script to fill, and an optional OK button. Every element the script looks up gets an ID or
 * name built from ClientID plus a suffix, so several browsers can share a page. The properties
 * must be set before rendering, because Render reads each of them once. The private helpers only
 * write markup and follow the writer's rule that attributes are added before the tag they belong
 * to.
 */
using System;
using System.Web;
using System.Web.UI;

/// <summary>
/// The management pages' user and group browser: the search fields its page turns on, the host
/// server the page's script searches (the K2Server PageAJAX handler's SOUM searches), how the
/// found entries are picked (one, by radio buttons, or several) and the script the OK button
/// runs with them. The settings go to the client script as the panel's attributes.
/// </summary>
public class Management_Users : UserControl
{
    /// <summary>
    /// Only ShowButton starts true; every other flag starts false, so a bare control shows no
    /// filters, no ribbon bar and no include or exclude choice.
    /// </summary>
    public Management_Users()
    {
        ShowButton = true;
    }

    public string HostServerName { get; set; }

    public string HostServerPort { get; set; }

    public string Domain { get; set; }

    public bool ShowUserFilter { get; set; }

    public bool ShowGroupFilter { get; set; }

    public bool ShowRoleFilter { get; set; }

    public bool ShowEmailFilter { get; set; }

    public bool ShowIncludeExclude { get; set; }

    public bool DisableGroupSearch { get; set; }

    public bool DisableRoleSearch { get; set; }

    public bool ExcludeGroups { get; set; }

    public bool SearchOnRoles { get; set; }

    public bool IncludeFieldType { get; set; }

    public bool IncludeObjectSID { get; set; }

    public bool IsParentControl { get; set; }

    /// <summary>
    /// One entry is picked (radio buttons) rather than several (check boxes).
    /// </summary>
    public bool IsRadio { get; set; }

    /// <summary>
    /// The path from the page to the site's root, for the images and scripts.
    /// </summary>
    public string RelativePath { get; set; }

    public bool ShowRibbonBar { get; set; }

    public bool ShowButton { get; set; }

    public string OKFunction { get; set; }

    public string HelpID { get; set; }

    /// <summary>
    /// The height of the results list in pixels; 0 leaves it to the page.
    /// </summary>
    public int ClientHeight { get; set; }

    /// <summary>
    /// The script that runs the search.
    /// </summary>
    protected virtual string SearchScript
    {
        // Derived controls can override this to run a different search; with a ClientID of
        // "ctl00_users" it yields findUsers('ctl00_users').
        get { return "findUsers('" + ClientID + "')"; }
    }

    /// <summary>
    /// Derived controls return false here to hide the Select all and Clear buttons.
    /// </summary>
    protected virtual bool ShowSelectAndClear
    {
        get { return true; }
    }

    protected override void Render(HtmlTextWriter writer)
    {
        // Attributes are queued on the writer and land on the next RenderBeginTag, so each group
        // must be added right before its own tag, with no other tag between.
        writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
        writer.AddAttribute("class", "userBrowser");
        // Null strings become empty attributes, so the script always finds each attribute.
        writer.AddAttribute("hostServerName", HostServerName ?? string.Empty);
        writer.AddAttribute("hostServerPort", HostServerPort ?? string.Empty);
        writer.AddAttribute("domain", Domain ?? string.Empty);
        // bool.ToString gives "True" or "False"; lower-casing turns these into "true" or "false",
        // the spelling of script literals.
        writer.AddAttribute("isRadio", IsRadio.ToString().ToLowerInvariant());
        writer.AddAttribute("excludeGroups", ExcludeGroups.ToString().ToLowerInvariant());
        writer.AddAttribute("searchOnRoles", SearchOnRoles.ToString().ToLowerInvariant());
        writer.AddAttribute("includeFieldType", IncludeFieldType.ToString().ToLowerInvariant());
        writer.AddAttribute("includeObjectSID", IncludeObjectSID.ToString().ToLowerInvariant());
        writer.AddAttribute("isParentControl", IsParentControl.ToString().ToLowerInvariant());
        writer.RenderBeginTag(HtmlTextWriterTag.Div);

        if (ShowRibbonBar)
        {
            // The class is queued after the outer div has opened, so it lands only on the inner
            // ribbon div.
            writer.AddAttribute("class", "ribbonBar");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            RenderButton(writer, "Find", SearchScript);
            if (ShowSelectAndClear)
            {
                RenderButton(writer, "Select all", "selectAllUsers('" + ClientID + "')");
                RenderButton(writer, "Clear", "clearUsers('" + ClientID + "')");
            }
            if (!string.IsNullOrEmpty(HelpID))
            {
                // JavaScriptStringEncode escapes quotes and backslashes in the ID, so the ID stays
                // inside the single-quoted script argument.
                RenderButton(writer, "Help", "ShowK2Help('" + HttpUtility.JavaScriptStringEncode(HelpID) + "')");
            }
            writer.RenderEndTag();
        }

        writer.RenderBeginTag(HtmlTextWriterTag.Table);
        if (ShowUserFilter)
        {
            RenderFilter(writer, "User", "txtUser", false);
        }
        if (ShowGroupFilter)
        {
            RenderFilter(writer, "Group", "txtGroup", DisableGroupSearch);
        }
        if (ShowRoleFilter)
        {
            RenderFilter(writer, "Role", "txtRole", DisableRoleSearch);
        }
        if (ShowEmailFilter)
        {
            RenderFilter(writer, "E-mail", "txtEmail", false);
        }
        if (ShowIncludeExclude)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            // The empty first cell lines the options up under the input column of the filter rows.
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.RenderEndTag();
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            RenderOption(writer, "Include", true);
            RenderOption(writer, "Exclude", false);
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
        // The table is closed even when no filter is shown, which leaves an empty table.
        writer.RenderEndTag();

        // The results div gets ClientID plus "_results" as its ID and is written empty here.
        writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_results");
        writer.AddAttribute("class", "userResults");
        // A ClientHeight of 300 adds the style height:300px; a value of 0 or less adds no height.
        if (ClientHeight > 0)
        {
            writer.AddStyleAttribute(HtmlTextWriterStyle.Height, ClientHeight + "px");
        }
        writer.RenderBeginTag(HtmlTextWriterTag.Div);
        writer.RenderEndTag();

        // The OK button needs both ShowButton and a non-empty OKFunction, whose text becomes the
        // onclick script exactly as given.
        if (ShowButton && !string.IsNullOrEmpty(OKFunction))
        {
            RenderButton(writer, "OK", OKFunction);
        }
        writer.RenderEndTag();
    }

    /// <summary>
    /// Writes one row: the encoded label in the first cell and a text input in the second, with the
    /// ID ClientID + "_" + id, for example "ctl00_users_txtGroup". A disabled input still shows but
    /// can't be typed in.
    /// </summary>
    private void RenderFilter(HtmlTextWriter writer, string label, string id, bool disabled)
    {
        writer.RenderBeginTag(HtmlTextWriterTag.Tr);
        writer.RenderBeginTag(HtmlTextWriterTag.Td);
        writer.WriteEncodedText(label);
        writer.RenderEndTag();
        writer.RenderBeginTag(HtmlTextWriterTag.Td);
        writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
        writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_" + id);
        if (disabled)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
        }
        writer.RenderBeginTag(HtmlTextWriterTag.Input);
        writer.RenderEndTag();
        writer.RenderEndTag();
        writer.RenderEndTag();
    }

    /// <summary>
    /// Both options share the name ClientID + "_includeExclude", so the browser lets only one be
    /// checked. Their values are the lower-cased labels, "include" and "exclude", and Include
    /// starts checked.
    /// </summary>
    private void RenderOption(HtmlTextWriter writer, string label, bool selected)
    {
        writer.AddAttribute(HtmlTextWriterAttribute.Type, "radio");
        writer.AddAttribute(HtmlTextWriterAttribute.Name, ClientID + "_includeExclude");
        writer.AddAttribute(HtmlTextWriterAttribute.Value, label.ToLowerInvariant());
        if (selected)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
        }
        writer.RenderBeginTag(HtmlTextWriterTag.Input);
        writer.RenderEndTag();
        writer.WriteEncodedText(label);
    }

    /// <summary>
    /// The button has type button, so clicking it runs the script without submitting the page's
    /// form.
    /// </summary>
    private static void RenderButton(HtmlTextWriter writer, string label, string script)
    {
        writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
        writer.AddAttribute(HtmlTextWriterAttribute.Onclick, script);
        writer.RenderBeginTag(HtmlTextWriterTag.Button);
        writer.WriteEncodedText(label);
        writer.RenderEndTag();
    }
}
