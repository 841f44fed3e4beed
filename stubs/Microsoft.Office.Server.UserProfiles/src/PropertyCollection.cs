// Stand-in for SharePoint Server's user profile service (see the project file): only the members
// the SharePoint web services call.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Server.UserProfiles
{
    /// <summary>
    /// The profile properties, the account name, the preferred name, the work e-mail and the
    /// manager first.
    /// </summary>
    public class PropertyCollection : IEnumerable
    {
        private readonly List<Property> _properties = new List<Property>
        {
            new Property("AccountName", "Account name", false),
            new Property("PreferredName", "Name", false),
            new Property("WorkEmail", "Work e-mail", false),
            new Property("Manager", "Manager", false)
        };

        public IEnumerator GetEnumerator()
        {
            return _properties.GetEnumerator();
        }
    }
}
