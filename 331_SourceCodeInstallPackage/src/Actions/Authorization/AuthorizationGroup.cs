using SourceCode.Install.Package.Components;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Authorization Group
    /// </summary>
    public class AuthorizationGroup : ActionGroup
    {
        /// <summary>
        /// Instantiates a new instance of AuthorizationGroup.
        /// </summary>
        public AuthorizationGroup()
        {
            // As with the post-deployment group, the ordering is looked up by type, so renaming or
            // moving this class may change where it runs.
            SortOrder = Component.GetDefaultOrderingForType(typeof(AuthorizationGroup));
        }
    }
}
