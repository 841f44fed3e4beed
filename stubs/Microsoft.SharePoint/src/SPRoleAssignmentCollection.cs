// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The role assignments of a web, one a principal.
    /// </summary>
    public class SPRoleAssignmentCollection : IEnumerable
    {
        private readonly List<SPRoleAssignment> _assignments = new List<SPRoleAssignment>();

        internal IEnumerable<SPRoleAssignment> Assignments
        {
            get { return _assignments; }
        }

        /// <summary>
        /// Adds the assignment; the bindings of one the principal already has join its own.
        /// </summary>
        public void Add(SPRoleAssignment roleAssignment)
        {
            SPGroup group = roleAssignment.Member as SPGroup;
            if (group != null)
                group.Roles.AddRange(roleAssignment.RoleDefinitionBindings.Definitions);
            SPRoleAssignment existing = _assignments.Find(a => a.Member == roleAssignment.Member);
            if (existing == null)
            {
                _assignments.Add(roleAssignment);
                return;
            }
            foreach (SPRoleDefinition definition in roleAssignment.RoleDefinitionBindings.Definitions)
                existing.RoleDefinitionBindings.Add(definition);
        }

        public int Count
        {
            get { return _assignments.Count; }
        }

        public SPRoleAssignment this[int index]
        {
            get { return _assignments[index]; }
        }

        public void Remove(SPPrincipal principal)
        {
            _assignments.RemoveAll(a => a.Member == principal);
        }

        public void Remove(int index)
        {
            _assignments.RemoveAt(index);
        }

        internal void Clear()
        {
            _assignments.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPRoleAssignment>(_assignments).GetEnumerator();
        }

        public SPRoleAssignment GetAssignmentByPrincipal(SPPrincipal principal)
        {
            SPRoleAssignment assignment = _assignments.Find(a => a.Member == principal);
            if (assignment == null)
                throw new ArgumentException("The principal has no role assignment on this web.");
            return assignment;
        }
    }
}
