// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// An object that takes role assignments: until its inheritance is broken it shares those of
    /// its parent; a web without parent always holds its own.
    /// </summary>
    public abstract class SPSecurableObject
    {
        private readonly SPRoleAssignmentCollection _roleAssignments = new SPRoleAssignmentCollection();
        private bool _hasUniqueRoleAssignments;

        internal abstract SPSecurableObject ParentSecurable { get; }

        public bool HasUniqueRoleAssignments
        {
            get { return _hasUniqueRoleAssignments || ParentSecurable == null; }
        }

        public SPRoleAssignmentCollection RoleAssignments
        {
            get { return HasUniqueRoleAssignments ? _roleAssignments : ParentSecurable.RoleAssignments; }
        }

        /// <summary>
        /// Gives the object its own assignments, copied from the parent's when asked, else none.
        /// </summary>
        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            if (HasUniqueRoleAssignments)
                return;
            if (copyRoleAssignments)
            {
                foreach (SPRoleAssignment assignment in ParentSecurable.RoleAssignments)
                    _roleAssignments.Add(assignment);
            }
            _hasUniqueRoleAssignments = true;
        }

        public void ResetRoleInheritance()
        {
            _roleAssignments.Clear();
            _hasUniqueRoleAssignments = false;
        }
    }
}
