/*
 * Wraps a group identity as an IGroup holding the full fqn, a display name taken from the text
 * after the first colon, and a property dictionary, and can write itself as an XML fragment.
 * GroupCollection builds these groups from cached identities and keeps only the Group-type
 * entries. It refuses a second entry whose fqn matches an existing one without regard to case.
 * Lookups by fqn walk the inner list from the start and stop at the first match.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.UserRoleManager.Runtime
{
    internal class Group : IGroup
    {
        #region Constructors

        /// <summary>
        /// Takes everything after the first colon as the name, so "Label:Sales" gives "Sales" and
        /// "A:B:C" gives "B:C". An fqn with no colon is used whole. The dictionary reference is
        /// stored as passed.
        /// </summary>
        internal Group(string fqn, IDictionary<string, object> properties)
        {
            _fqn = fqn;

            if (fqn.Contains(":"))
            {
                _name = fqn.Substring(fqn.IndexOf(':') + 1);
            }
            else
            {
                _name = _fqn;
            }

            _properties = properties;
        }

        internal Group(string fqn, IDictionary<string, object> properties, string providerName)
        {
            // The name is derived as in the other constructor: the text after the first colon, or
            // the whole fqn. providerName only decides whether the Name property is rewritten
            // below.
            _fqn = fqn;
            // if the fqn includes the label and the provider name we can strip out the provider name
            if (fqn.Contains(":") && fqn.Contains(providerName))
            {
                _name = fqn.Substring(fqn.IndexOf(":") + 1);
            }
                // strip off everything before ':'
            else if (fqn.Contains(":") && !fqn.Contains(providerName))
            {
                _name = fqn.Substring(fqn.IndexOf(":") + 1);
            }
                // if the fqn does not include a label, set the name to the fqn
            else
            {
                _name = _fqn;
            }

            _properties = properties;

            // strip out the provider name if it is there
            if (fqn.Contains(providerName) && _properties.ContainsKey("Name"))
            {
                _properties["Name"] = _name;
            }
        }

        #endregion

        #region Properties

        private string _fqn;
        public string GroupID
        {
            set { _fqn = value; }
            get { return _fqn; }
        }

        private string _name;
        public string GroupName
        {
            set { _name = value; }
            get { return _name; }
        }

        private IDictionary<string, object> _properties;
        public IDictionary<string, object> Properties
        {
            set { _properties = value; }
            get { return _properties; }
        }

        #endregion

        #region UserPublic methods

        /// <summary>
        /// Returns a group element with groupid, name and properties children and no XML
        /// declaration. For example, "Label:Sales" with Email=x gives
        /// &lt;group&gt;&lt;groupid&gt;Label:Sales&lt;/groupid&gt;&lt;name&gt;Sales&lt;/name&gt;&lt;properties&gt;&lt;Email&gt;x&lt;/Email&gt;&lt;/properties&gt;&lt;/group&gt;.
        /// </summary>
        internal string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings writersettings = new XmlWriterSettings();
            writersettings.OmitXmlDeclaration = true;
            writersettings.Encoding = System.Text.Encoding.UTF8;

            XmlWriter writer = XmlWriter.Create(sb, writersettings);
            try
            {

                /*
                    <group>
                        <groupid/>
                        <name/>
                        <properties>
                            <xmlelement/>
                        </properties>
                    </group>
                 */

                writer.WriteStartElement("group");

                writer.WriteStartElement("groupid");
                writer.WriteString(_fqn);
                writer.WriteEndElement();

                writer.WriteStartElement("name");
                writer.WriteString(_name);
                writer.WriteEndElement();

                writer.WriteStartElement("properties");

                // Each key becomes an element name, so keys must be valid XML names or the writer
                // throws. A null value gives an empty element. Properties is enumerated without a
                // null check, so it must be set.
                foreach (string key in this.Properties.Keys)
                {
                    writer.WriteStartElement(key);
                    if (this.Properties[key] != null)
                    {
                        writer.WriteString(this.Properties[key].ToString());
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                writer.WriteEndElement();
            }
            finally
            {

                // Close flushes buffered output into the StringBuilder and releases the writer
                // even when a write throws.
                writer.Close();
            }
            writer.Flush();

            return sb.ToString();
        }

        #endregion
    }

    internal class GroupCollection : CollectionBase, IGroupCollection
    {
        #region Constructors

        /// <summary>
        /// This is a collection of SourceCode.Hosting.Server.Interfaces.IGroup objects
        /// </summary>
        public GroupCollection(IEnumerable<ICachedIdentity> igroups)
            : base()
        {
            if (igroups != null)
            {
                foreach (ICachedIdentity group in igroups)
                {
                    // Only Group-type identities are kept. A null sequence leaves the collection
                    // empty.
                    if (group.Type == IdentityType.Group)
                    {
                        Add(new Group(group.FullyQualifiedName.FQN, group.Properties));
                    }
                }
            }
        }

        public GroupCollection()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the new item's index, or -1 without adding when an item with the same GroupID
        /// exists, compared case-insensitively under the current culture.
        /// </summary>
        public int Add(Group group)
        {
            if (!Contains(group.GroupID))
            {
                return this.InnerList.Add(group);
            }
            return -1;
        }

        public IGroup this[int index]
        {
            get
            {
                return (IGroup)this.InnerList[index];
            }
        }


        public new IEnumerator GetEnumerator()
        {
            return this.InnerList.GetEnumerator();
        }

        /// <summary>
        /// Every item is cast to Group, so the list must hold only Group objects. Matching uses
        /// GroupID, the full fqn, not the name.
        /// </summary>
        internal bool Contains(string fqn)
        {
            for (int count = 0; count < this.InnerList.Count; count++)
            {
                Group group = (Group)this.InnerList[count];
                if (string.Compare(group.GroupID, fqn,
                    StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }



        internal new void RemoveAt(int index)
        {
            this.InnerList.RemoveAt(index);
        }

        /// <summary>
        /// Returns the index of the first item whose GroupID equals un ignoring case, or -1. The
        /// index can be passed to RemoveAt.
        /// </summary>
        internal int GetItemIndexByName(string un)
        {
            for (int count = 0; count < this.InnerList.Count; count++)
            {
                Group group = (Group)this.InnerList[count];
                if (string.Compare(group.GroupID, un,
                    StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return count;
                }
            }
            return -1;
        }

        #endregion

    }
}
