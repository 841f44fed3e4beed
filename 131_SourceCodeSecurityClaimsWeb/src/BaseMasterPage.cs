using System;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SourceCode.Security.Claims.Web.AppFramework;

/// <summary>
/// Summary description for BaseMasterPage.
/// </summary>
public class BaseMasterPage : MasterPage, IStyled
{
    /// <summary>
    /// Style id from web.config
    /// </summary>
    private string _style = ConfigurationManager.AppSettings["Style"];

    #region "Properties"
    /// <summary>
    /// Gets or sets the style of the inherited master page
    /// </summary>
    public string Style
    {
        get
        {
            return _style;
        }

        set
        {
            _style = value;
        }
    }

    public static bool UseBundledFiles
    {
        get
        {
            return BasePage.UseBundledFiles;
        }
    }
    #endregion

    #region "Events"
    /// <summary>
    /// OnInit event overridden to define the css and master page toolbar
    /// </summary>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    protected override void OnInit(EventArgs e)
    {
        // The stylesheet folder is built from the configured style id, so a null Style gives
        // "~/Styles//Css/".
        string cssPath = "~/Styles/" + Style + "/Css/";
        // The css file name is the second-to-last underscore part of the runtime type name; a name
        // with no underscore leaves one part and index -1 throws.
        string[] tmpTypename = GetType().Name.Split('_');
        string cssFile = tmpTypename[tmpTypename.Length - 2];

        BasePage.ApplyCSS(Page, cssPath, cssFile);

        base.OnInit(e);
    }
    #endregion

    #region Find Controls

    /// <summary>
    /// Finds named control in Master page. Primary use is by child pages looking for controls named in the master.
    /// </summary>
    /// <param name="id">ID of control to locate</param>
    /// <returns>Control located</returns>
    public Control BaseFindControl(string id)
    {
        return base.FindControl(id);
    }

    /// <summary>
    /// Finds the control by searching recursively.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns></returns>
    public override Control FindControl(string id)
    {
        // Searches this master first, then each enclosing master in turn, so child pages find
        // controls placed in any outer master.
        return FindMyControl(id, this);
    }

    /// <summary>
    /// Internal recursive search function.
    /// </summary>
    /// <param name="id">Control ID to search for.</param>
    /// <param name="master">Master page in search.</param>
    /// <returns></returns>
    private Control FindMyControl(string id, BaseMasterPage master)
    {
        if (master == null)
        {
            return null;
        }

        Control found = (Control)master.BaseFindControl(id);
        if (found == null)
        {
            // The cast throws if an enclosing master does not derive from BaseMasterPage; a null
            // Master ends the search with null.
            return FindMyControl(id, (BaseMasterPage)master.Master);
        }

        return found;
    }
    #endregion

    #region Registration methods
    protected void RegisterJavaScript(string path)
    {
        BasePage.RegisterJavaScript(Page, path, true);
    }

    protected void ApplyCSS(string cssPath, string cssName)
    {
        BasePage.ApplyCSS(Page, cssPath, cssName);
    }

    /// <summary>
    /// Searches the folders for the file and just applied it if not located
    /// </summary>
    /// <param name="cssPath">Path to search in</param>
    /// <param name="cssFileName">file name to apply</param>
    public void SearchAndApplyCSS(string cssPath, string cssFileName)
    {
        BasePage.SearchAndApplyCSS(Page, cssPath, cssFileName);
    }
    #endregion
}
