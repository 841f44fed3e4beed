/*
 * Turns a <groups> XML document into an enumerable set of Group objects. Each <group> element's
 * OuterXml is parsed by Group, and the results are kept in document order in a Visual Basic
 * Collection keyed by GroupID.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using Microsoft.VisualBasic;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Xml;
using System.Xml.XPath;
using System.Collections;
namespace SourceCode.Security.UserRoleManager.Client
{
    public class GroupCollection : IGroupCollection, IEnumerable
    {
        Collection _collection;

        internal GroupCollection()
        {
            _collection = new Collection();
        }

        #region IGroupCollection Members

        /// <summary>
        /// Microsoft.VisualBasic.Collection is one-based, so this[1] returns the first group and
        /// this[0] throws.
        /// </summary>
        public IGroup this[int index]
        {
            get
            {
                return (IGroup)_collection[index];
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        #endregion

        internal void Add(IGroup group)
        {
            // GroupID is the key, so a second group with the same GroupID makes Add throw, and
            // that exception ends Deserialize.
            _collection.Add(group, group.GroupID, null, null);
        }
        internal static GroupCollection Deserialize(string xml)
        {
            XPathNodeIterator groups = xml.CreateXPathDocument(false).CreateNavigator().Select("groups/group");
            GroupCollection collection = new GroupCollection();
            foreach (XPathNavigator group in groups)
            {
                Group g = new Group(group.OuterXml);
                collection.Add(g);
            }
            return collection;
        }
    }
}
