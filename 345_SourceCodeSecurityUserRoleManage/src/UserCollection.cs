/*
 * Turns a <users> XML document into an enumerable set of User objects. Each <user> element's
 * OuterXml is parsed by User, and the results are kept in document order in a Visual Basic
 * Collection keyed by UserID.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using Microsoft.VisualBasic;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Xml;
using System.Xml.XPath;

namespace SourceCode.Security.UserRoleManager.Client
{
    public class UserCollection : IUserCollection, System.Collections.IEnumerable
    {

        Collection _collection;

        internal UserCollection()
        {
            _collection = new Collection();
        }

        #region IUserCollection Members

        /// <summary>
        /// The underlying Collection is one-based: this[1] is the first user, and this[0] throws.
        /// </summary>
        public IUser this[int index]
        {
            get
            {

                return (IUser)_collection[index];
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        #endregion

        internal void Add(IUser user)
        {
            // UserID is the key, so a duplicate UserID makes Add throw, and that exception ends
            // Deserialize.
            _collection.Add(user, user.UserID, null, null);
        }

        internal static IUserCollection Deserialize(string usersData)
        {
            XPathNodeIterator users = usersData.CreateXPathDocument(false).CreateNavigator().Select("users/user");
            UserCollection collection = new UserCollection();
            foreach (XPathNavigator user in users)
            {
                User u = new User(user.OuterXml);
                collection.Add(u);
            }
            return collection;
        }

    }
}
