using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Web;

namespace SourceCode.Install.Package.Actions.IIS
{
    /// <summary>
    /// Sets an attribute on a web site or sub web application.
    /// </summary>
    public class SetWebsiteSetting : RetryableAction
    {
        /// <summary>
        /// Gets/Sets the Target Parameters for the Target in this script.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("SiteName", true),
            new TargetParameter("WebApp", true) { Required = false },
            new TargetParameter("AttributeName", true),
            new TargetParameter("AttributeValue", true)
        };

        /// <summary>
        /// Creates a new instance of SetWebsiteSetting.
        /// </summary>
        public SetWebsiteSetting()
        {
            this.RetryMethod = this.SetAttribute;
        }

        private bool SetAttribute(Target target)
        {
            // An empty WebApp sets the site's application default; otherwise the setting applies
            // to that application.
            Log.Write($"Start action: {this.GetType().Name}");
            
            var siteName = target.GetValue(this.TargetParameters["SiteName"]);
            var webApp = target.GetValue(this.TargetParameters["WebApp"]);
            var attributeName = target.GetValue(this.TargetParameters["AttributeName"]);
            var attributeValue = target.GetValue(this.TargetParameters["AttributeValue"]);

            // Any failure is returned directly. There is no LogWarningsErrors step, so retries
            // depend only on this result.
            return !string.IsNullOrEmpty(webApp)
                ? SourceCode.Install.Web.Application.SetAttribute(siteName, webApp, attributeName, attributeValue)
                : Website.SetAppDefaultAttribute(siteName, attributeName, attributeValue);
        }
    }
}
