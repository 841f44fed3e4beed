// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.UserProfiles
{
    /// <summary>
    /// The user profile service's people manager (SP.UserProfiles.PeopleManager).
    /// </summary>
    public class PeopleManager : ClientObject
    {
        public PeopleManager(ClientRuntimeContext context)
            : base(context, new ObjectPathConstructor(context, "SP.UserProfiles.PeopleManager", null))
        {
        }

        internal PeopleManager(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath)
        {
        }

        /// <summary>
        /// The values of the profile properties the request names, in its order; they are there
        /// once the query has run.
        /// </summary>
        public IEnumerable<string> GetUserProfilePropertiesFor(UserProfilePropertiesForUser propertiesForUser)
        {
            return Values(InvokeResult<string[]>("GetUserProfilePropertiesFor", propertiesForUser));
        }

        private static IEnumerable<string> Values(ClientResult<string[]> result)
        {
            if (result.Value == null)
                throw new PropertyOrFieldNotInitializedException();
            foreach (var value in result.Value)
                yield return value;
        }
    }
}
