using SourceCode.Install.Package.Components;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Authorization Post Deployment Group
    /// </summary>
    public class AuthorizationPostDeploymentGroup : ActionGroup
    {
        /// <summary>
        /// Instantiates a new instance of AuthorizationPostDeploymentGroup.
        /// </summary>
        public AuthorizationPostDeploymentGroup()
        {
            // The sort order comes from the type itself, so this group keeps a fixed place among
            // the action groups without any ordering being set in the package.
            SortOrder = Component.GetDefaultOrderingForType(typeof(AuthorizationPostDeploymentGroup));
        }
    }
}
