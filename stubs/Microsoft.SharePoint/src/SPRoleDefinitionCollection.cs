// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The permission levels of a web, one of each kind.
    /// </summary>
    public class SPRoleDefinitionCollection : IEnumerable
    {
        private readonly Dictionary<SPRoleType, SPRoleDefinition> _definitions = new Dictionary<SPRoleType, SPRoleDefinition>();

        internal SPRoleDefinitionCollection()
        {
            _definitions.Add(SPRoleType.Guest, new SPRoleDefinition(1073741825, SPRoleType.Guest, SPBasePermissions.EmptyMask));
            _definitions.Add(SPRoleType.Reader, new SPRoleDefinition(1073741826, SPRoleType.Reader, SPBasePermissions.ViewPages));
        }

        public int Count
        {
            get { return _definitions.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _definitions.Values.GetEnumerator();
        }

        public SPRoleDefinition GetByType(SPRoleType roleType)
        {
            SPRoleDefinition definition;
            if (!_definitions.TryGetValue(roleType, out definition))
                throw new ArgumentException("The web has no permission level of type " + roleType + ".");
            return definition;
        }
    }
}
