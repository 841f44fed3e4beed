namespace SourceCode.SharePoint15.Client
{
    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.WebParts;

    // SourceCode.Web (the password helper) would hide the SharePoint web here.
    using Web = Microsoft.SharePoint.Client.Web;

    /// <summary>
    /// Puts the worklist web part on a web's home page.
    /// </summary>
    public partial class WebPartFunctions
    {
        /// <summary>
        /// Imports the web part into the shared web part manager of the web's welcome page and adds
        /// it to its zone. The web's RootFolder.ServerRelativeUrl and WelcomePage must be loaded.
        /// </summary>
        internal void AddWebPart(Web web, string name, string displayName, string contentLink)
        {
            var homePage = web.GetFileByServerRelativeUrl(UrlFunctions.CombineRelativeUrl(web.RootFolder.ServerRelativeUrl, web.RootFolder.WelcomePage));
            var webPartManager = homePage.GetLimitedWebPartManager(PersonalizationScope.Shared);
            var webPartDefinition = webPartManager.ImportWebPart(this.GetK2WebPartXmlAsString(name, displayName, contentLink));
            webPartManager.AddWebPart(webPartDefinition.WebPart, _webPartZoneId, _webPartZoneIndex);
            this._context.ClientContext.ExecuteQuery();
        }
    }
}
