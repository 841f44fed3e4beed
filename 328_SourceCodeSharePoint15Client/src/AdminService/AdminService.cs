namespace SourceCode.SharePoint15.Client.AdminService
{
    using System.Web.Services.Protocols;

    /// <summary>
    /// Represents the method that handles CreateSiteCompleted event.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void CreateSiteCompletedEventHandler(object sender, CreateSiteCompletedEventArgs e);

    /// <summary>
    /// Represents the method that handles DeleteSiteCompleted event.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void DeleteSiteCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <summary>
    /// Represents the method that handles GetLanguagesCompleted event.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void GetLanguagesCompletedEventHandler(object sender, GetLanguagesCompletedEventArgs e);

    /// <summary>
    /// Represents the method that handles RefreshConfigCacheCompleted event.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void RefreshConfigCacheCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
