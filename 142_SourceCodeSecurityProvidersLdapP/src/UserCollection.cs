/*
 * Holds users in a Microsoft.VisualBasic.Collection keyed by UserID. Users with an empty ID, or an
 * ID already present, are skipped, so FindUsers results carry each ID once.
 */
using SourceCode.Hosting.Server.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.Security.Providers.LdapProvider.Trusted
{
       [Serializable]
    public class UserCollection : SourceCode.Hosting.Server.Interfaces.IUserCollection
    {

        private Microsoft.VisualBasic.Collection _userCollection;

        public UserCollection()
        {
            _userCollection = new Microsoft.VisualBasic.Collection();
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _userCollection.GetEnumerator();
        }

        public IUser this[int index]
        {
            // The VisualBasic Collection is indexed from 1, so the first user is at index 1.
            get { return (IUser)_userCollection[index]; }
        }

        public void Add(IUser user)
        {
            if ((!String.IsNullOrEmpty(user.UserID) && !(_userCollection.Contains(user.UserID))))
            {
                _userCollection.Add(user, user.UserID, null, null);
            }
        }
    }
}
