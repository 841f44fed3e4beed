using System;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    /// <summary>
    /// A site on a server, with its root web URL.
    /// </summary>
    public interface ISPSite
    {
        string Title { set; get; }
        Guid Id { set; get; }
        string URLType { set; get; }
        string URL { set; get; }
        string RelativePath { set; get; }
        ISPServer Server { set; get; }
        string RootWebURL { set; get; }

        /// <summary>
        /// Returns the *-relative path of the site (http://site) => (/)
        /// </summary>
        string RelativeURL { get; }
    }
}
