/*
 * Keeps users in a Visual Basic Collection keyed by UserID and builds one from a users XML
 * document by re-parsing each user element's outer XML through the User constructor.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.UserRoleManager.Client
{
	public class UserCollection : IUserCollection
	{
		private Microsoft.VisualBasic.Collection _collection;
		internal UserCollection()
		{
			this._collection = new Microsoft.VisualBasic.Collection();
		}
		#region IUserCollection Members

		/// <summary>
		/// Indexing counts from 1, as in the Visual Basic Collection.
		/// </summary>
		public IUser this[int index]
		{
			get { return ((IUser)(this._collection[index])); }
		}

		#endregion
		#region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator()
		{
			return this._collection.GetEnumerator();
		}

		#endregion

		internal void Add(IUser user) {
			_collection.Add(user,user.UserID,null,null);
		}

		/// <summary>
		/// With no users/user elements, the result is an empty collection rather than null.
		/// </summary>
		internal static IUserCollection Deserialize(string usersData) 
		{
			System.Xml.XPath.XPathNodeIterator nodeIterator = SourceCode.Xml.XmlExtensions.CreateXPathDocument(usersData, false).CreateNavigator().Select("users/user");

			UserCollection users = new UserCollection();
			foreach (System.Xml.XPath.XPathNavigator node in nodeIterator)
			{
				User oUser = new User(node.OuterXml);

				users.Add(oUser);
			}

			return users;
		}
	}
}
