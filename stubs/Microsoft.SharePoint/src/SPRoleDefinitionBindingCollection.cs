// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The permission levels a role assignment binds to its principal.
    /// </summary>
    public class SPRoleDefinitionBindingCollection
    {
        private readonly List<SPRoleDefinition> _definitions = new List<SPRoleDefinition>();

        internal IEnumerable<SPRoleDefinition> Definitions
        {
            get { return _definitions; }
        }

        public void Add(SPRoleDefinition roleDefinition)
        {
            if (!_definitions.Contains(roleDefinition))
                _definitions.Add(roleDefinition);
        }

        public void Remove(SPRoleDefinition roleDefinition)
        {
            _definitions.Remove(roleDefinition);
        }

        public bool Contains(SPRoleDefinition roleDefinition)
        {
            return _definitions.Contains(roleDefinition);
        }
    }
}
