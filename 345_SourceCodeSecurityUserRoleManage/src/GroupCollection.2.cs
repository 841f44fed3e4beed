/*
 * Keeps groups in a Visual Basic Collection keyed by GroupID and builds one from a groups XML
 * document by handing each group element's outer XML to the Group parser.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.UserRoleManager.Client
{
	public class GroupCollection : IGroupCollection
	{
		private Microsoft.VisualBasic.Collection _collection;
		internal GroupCollection()
		{
			this._collection = new Microsoft.VisualBasic.Collection();
		}

		#region IGroupCollection Members

		/// <summary>
		/// The Visual Basic Collection counts from 1, so index 1 returns the first group.
		/// </summary>
		public IGroup this[int index]
		{
			get { return ((IGroup)(_collection[index])); }
		}

		#endregion

		#region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator() {
			return _collection.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// A second group with the same GroupID makes this keyed Add throw.
		/// </summary>
		internal void Add(IGroup group) {
			_collection.Add(group,group.GroupID,null,null);
		}

		internal static GroupCollection Deserialize(string xml) 
		{
			System.Xml.XPath.XPathNodeIterator nodeIterator = SourceCode.Xml.XmlExtensions.CreateXPathDocument(xml, false).CreateNavigator().Select("groups/group");

			GroupCollection groups = new GroupCollection();
			foreach (System.Xml.XPath.XPathNavigator node in nodeIterator)
			{
				Group oGroup = new Group(node.OuterXml);

				groups.Add(oGroup);
			}

			return groups;
		}
	}
}
