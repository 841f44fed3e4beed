/*
 * Resolves groups by name through the user role manager server and keeps each answer in a
 * per-instance dictionary, so repeated GetGroup calls for one name reach the server once.
 */
using System.Collections.Generic;
using SourceCode.Client.Identities;

namespace SourceCode.Client.Groups
{
    public class UrmGroupRepository : IGroupsRepository
    {
        private IUserRoleManagerServer _urmServer;
        private Dictionary<string, IGroup> _groupColl = new Dictionary<string, IGroup>();

        #region Private data

        private IGroup GetGroupFromCache(string groupName)
        {
            IGroup retVal = null;

            // Null results are stored too, so an unresolved name stays null for this instance;
            // keys compare case-sensitively.
            if (!_groupColl.ContainsKey(groupName))
            {
                retVal = _urmServer.GetGroup(groupName, null);
                _groupColl.Add(groupName, retVal);
            }
            else
            {
                retVal = _groupColl[groupName];
            }

            return retVal;
        }
        #endregion


        public UrmGroupRepository(IUserRoleManagerServer userRoleManagerServer)
        {
            _urmServer = userRoleManagerServer;
        }

        public IGroup GetGroup(string fqn)
        {
            return GetGroupFromCache(fqn);
        }
    }//end class
}
