/*
 * Builds the host's user list from directory users. Each one is wrapped in a new AADUser that
 * shares this collection's directory connection, converted, and appended, so the index order
 * matches the input order.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Graph;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Azure.ActiveDirectory
{
    public class AADUserCollection : IUserCollection
    {
        private readonly GraphServiceClient _graphConnection;
        private readonly List<IUser> _users = new List<IUser>();

        public AADUserCollection(GraphServiceClient graphConnection)
        {
            _graphConnection = graphConnection;
        }

        public IUser this[int index]
        {
            get { return _users[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return _users.GetEnumerator();
        }

        /// <summary>
        /// Adds each directory user as an AADUser, with its manager read from the directory.
        /// </summary>
        public void Convert(IEnumerable<User> users)
        {
            foreach (User user in users)
            {
                // If a conversion throws, the loop stops, and users already appended stay in the
                // list.
                AADUser aadUser = new AADUser(_graphConnection);
                aadUser.Convert(user);
                _users.Add(aadUser);
            }
        }
    }
}
