/*
 * Sets one default attribute for the applications of an IIS site. For Type
 * "SetWebsiteAppDefaultAttribute", Execute takes the target's first key and value, logs them and
 * passes them with SiteName to Website.SetAppDefaultAttribute.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Web;

namespace SourceCode.Install.Package.Actions.IIS
{
    public class WebsiteAction : ActionBase
    {
        [ActionProperty(true)]
        public string SiteName { get; set; }

        [ActionProperty(false)]
        public string WebAppName { get; set; }

        [ActionProperty(false)]
        public string WebAppVirtualPath { get; set; }

        [ActionProperty(true)]
        public string Type { get; set; }

        public override bool Execute(ITarget target)
        {
            switch (Type)
            {
                case "SetWebsiteAppDefaultAttribute":
                    var t = target as Target;
                    var key = t?.FirstKey;
                    var value = t?.FirstValue;
                    Log.Write("Set: {0}: {1}", key, value);

                    // A null target, or one not of class Target, falls through to false after the
                    // log has written an empty key and value.
                    if (t != null)
                        return Website.SetAppDefaultAttribute(SiteName, key, value);
                    break;
            }

            return false;
        }

        public override void UpdateVariables(VariableCollection variables)
        {
            // SiteName is expanded here before the base update runs, so Execute sees the expanded
            // name.
            SiteName = variables.ReplaceVariables(SiteName);
            base.UpdateVariables(variables);
        }
    }
}
