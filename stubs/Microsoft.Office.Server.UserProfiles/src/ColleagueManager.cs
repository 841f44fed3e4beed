// Stand-in for SharePoint Server's user profile service (see the project file): only the members
// the SharePoint web services call.
using System.Collections.Generic;

namespace Microsoft.Office.Server.UserProfiles
{
    /// <summary>
    /// The colleagues a user has named.
    /// </summary>
    public class ColleagueManager
    {
        private readonly List<Colleague> _colleagues = new List<Colleague>();

        internal ColleagueManager()
        {
        }

        public Colleague[] GetItems()
        {
            return _colleagues.ToArray();
        }

        public Colleague Create(UserProfile profile)
        {
            Colleague colleague = new Colleague(profile);
            _colleagues.Add(colleague);
            return colleague;
        }
    }
}
