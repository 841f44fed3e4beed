/*
 * A retryable install action that sets one IIS attribute, either on a site's application defaults
 * or on one named web application. The constructor hands SetAttribute to the base class as its
 * retry method. SetAttribute then reads four target parameters and chooses the call by whether
 * WebApp has a value.
 */
using SourceCode.Install.Logging;
using static SourceCode.Install.Logging.CommonAttribute;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Web;

namespace SourceCode.Install.Package.Actions.IIS
{
    public class SetWebSiteAttribute : RetryableAction
    {
        public SetWebSiteAttribute() : base()
        {
            // All of this action's work goes through this delegate; without it the base class has
            // no SetAttribute to call for a target.
            this.RetryMethod = this.SetAttribute;
        }

        #region Properties

        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("SiteName", true)
            {
                Required = true

            },
            new TargetParameter("WebApp", true)
            {
                Required = false

            },
            new TargetParameter("AttributeName", true)
            {
                Required = true

            },
            new TargetParameter("AttributeValue", true)
            {
                Required = true

            }
        };

        #endregion

        #region Methods

        private bool SetAttribute(Target t)
        {
            Log.Write(string.Format("Start action: {0}", this.GetType().Name));

            Target target = t;

            string siteName = target.GetValue(TargetParameters["SiteName"], true);
            string webApp = target.GetValue(TargetParameters["WebApp"], true);
            string attName = target.GetValue(TargetParameters["AttributeName"], true);
            string attValue = target.GetValue(TargetParameters["AttributeValue"], true);
            // WebApp is the only optional parameter. A null or empty value sets the attribute on
            // the site's application defaults; otherwise it goes to the named application under
            // SiteName. The bool from either call is returned unchanged.
            if (string.IsNullOrEmpty(webApp))
            {
                return Website.SetAppDefaultAttribute(siteName, attName, attValue);
            }
            else
            {
                return Web.Application.SetAttribute(siteName, webApp, attName, attValue);
            }
        }

        #endregion
    }
}
