/*
 * Turns destination names with identity-type codes into one comma-separated recipient string. Each
 * identity is expanded into its enabled members through the identity service, and the name itself
 * is kept when it has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.PushNotification.Service
{
    public class DestinationResolver
    {
        private IIdentityService _idSvc;

        public DestinationResolver(IIdentityService idSvc)
        {
            if (idSvc == null)
                throw new ArgumentNullException("idSvc");
            _idSvc = idSvc;
        }

        /// <summary>
        /// Each key is a name and its value is cast to IdentityType. For example, a group with
        /// enabled members u1 and u2 plus a user with no members gives "u1,u2,user". A member of
        /// two groups is added twice.
        /// </summary>
        public string ResolveDestinations(Dictionary<string, int> dictionary)
        {
            var destinations = new List<string>();
            ICollection<ICachedIdentity> identitiesInRole = new List<ICachedIdentity>();
            foreach (KeyValuePair<string, int> keyValuePair in dictionary)
            {
                ICachedIdentity identity = _idSvc.GetIdentityFromName(new FQName(keyValuePair.Key),
                    (IdentityType) keyValuePair.Value, "");
                identitiesInRole = _idSvc.GetIdentityMembers(identity, IdentitySearchOptions.EnabledOnly);
                if (identitiesInRole == null || identitiesInRole.Count == 0)
                {
                    destinations.Add(keyValuePair.Key);
                    continue;
                }
                foreach (ICachedIdentity cachedIdentity in identitiesInRole)
                {
                    destinations.Add(cachedIdentity.FullyQualifiedName.FQN);
                }
            }

            return string.Join(",", destinations.ToArray());
        }
    }
}
