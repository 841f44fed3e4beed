// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The permission levels of a web in the older object model, one for each role definition.
    /// </summary>
    public class SPRoleCollection
    {
        private readonly SPWeb _web;
        private readonly Dictionary<string, SPRole> _roles = new Dictionary<string, SPRole>(StringComparer.OrdinalIgnoreCase);

        internal SPRoleCollection(SPWeb web)
        {
            _web = web;
        }

        /// <summary>
        /// Null when the web has no permission level of that name.
        /// </summary>
        public SPRole this[string name]
        {
            get
            {
                SPRole role;
                if (!_roles.TryGetValue(name, out role))
                {
                    foreach (SPRoleDefinition definition in _web.RoleDefinitions)
                    {
                        if (string.Equals(definition.Name, name, StringComparison.OrdinalIgnoreCase))
                        {
                            role = new SPRole(definition.Name);
                            _roles.Add(name, role);
                        }
                    }
                }
                return role;
            }
        }
    }
}
