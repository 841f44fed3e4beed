/*
 * Wraps a user identity as an IUser, splitting its fqn into a label before the first colon and a
 * name after it, and writes the user as an XML fragment. UserCollection builds users from cached
 * identities and keeps only the User-type entries. It skips any user whose fqn already matches one
 * in the list without regard to case. Lookups by fqn scan the list in order and return the first
 * match.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using SourceCode.Hosting.Server.Interfaces;
using System.Xml;


namespace SourceCode.Security.UserRoleManager.Runtime
{
    internal class User : IUser
    {
        #region Constructors

        /// <summary>
        /// Goes through the UserID setter, so the label and name are derived at construction. The
        /// dictionary reference is kept as passed.
        /// </summary>
        internal User(string fqn, IDictionary<string, object> properties)
        {
            UserID = fqn;
            _properties = properties;
        }

        #endregion

        #region Properties

        private string _fqn;
        /// <summary>
        /// This property is read-only. The fqn changes only through UserID, which also re-derives
        /// the label and name.
        /// </summary>
        public string FQN
        {
            get { return _fqn; }
        }

        private string _name;
        public string UserName
        {
            set { _name = value; }
            get { return _name; }
        }

        private string _label;
        /// <summary>
        /// Assigned only when a UserID containing a colon is set. A fresh user given an fqn without
        /// a colon has a null label.
        /// </summary>
        public string LabelName
        {
            get { return _label; }
        }

        private IDictionary<string, object> _properties;
        public IDictionary<string, object> Properties
        {
            set { _properties = value; }
            get { return _properties; }
        }

        // Maps to FQN since it uses a fully qualified name
        public string UserID
        {
            // Splits at the first colon, so "Label:user1" gives label "Label" and name "user1",
            // and "a:b:c" gives label "a" and name "b:c". Without a colon, only the name is set,
            // to the whole value.
            set
            {
                _fqn = value;

                if (_fqn.Contains(":"))
                {
                    _label = value.Substring(0, _fqn.IndexOf(':'));
                    _name = value.Substring(_fqn.IndexOf(':') + 1);
                }
                else
                {
                    _name = value;
                }

            }
            get { return _fqn; }
        }

        #endregion

        #region UserPublic methods

        /// <summary>
        /// Uses the same layout as the group fragment, but under a user root with a userid child. A
        /// null Properties yields an empty properties element.
        /// </summary>
        internal string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings writersettings = new XmlWriterSettings();
            writersettings.OmitXmlDeclaration = true;
            writersettings.Encoding = System.Text.Encoding.UTF8;

            using (XmlWriter writer = XmlWriter.Create(sb, writersettings))
            {
                /*
                <user>
                    <userid/>
                    <name/>
                    <properties>
                        <xmlelement/>
                    </properties>
                </user>
                 */

                writer.WriteStartElement("user");

                writer.WriteStartElement("userid");
                writer.WriteString(_fqn);
                writer.WriteEndElement();

                writer.WriteStartElement("name");
                writer.WriteString(_name);
                writer.WriteEndElement();

                writer.WriteStartElement("properties");

                if (this.Properties != null)
                {
                    foreach (string key in this.Properties.Keys)
                    {
                        // Keys become element names, so each must be a valid XML name. A null
                        // value gives an empty element.
                        writer.WriteStartElement(key);
                        if (this.Properties[key] != null)
                        {
                            writer.WriteString(this.Properties[key].ToString());
                        }
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                // Flush moves buffered output into the builder before it is read, because the
                // return runs before the using block disposes the writer.
                writer.Flush();
                return sb.ToString();
            }            
        }
        #endregion
    }

    internal class UserCollection : CollectionBase, IUserCollection
    {
        #region Constructors

        /// <summary>
        /// This is a collection of SourceCode.Hosting.Server.Interfaces.IUser objects
        /// </summary>
        public UserCollection(IEnumerable<ICachedIdentity> iusers):base()
        {
            if (iusers != null)
            {
                foreach (ICachedIdentity user in iusers)
                {
                    // Only User-type identities are kept. A null sequence leaves the collection
                    // empty.
                    if (user.Type == IdentityType.User)
                    {
                        Add(new User(user.FullyQualifiedName.FQN, user.Properties));
                    }
                }
            }
        }

        public UserCollection()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the new index, or -1 without adding when a user with the same FQN exists,
        /// compared case-insensitively under the current culture.
        /// </summary>
        public int Add(User user)
        {
            // Do not add if we already got
            if (!Contains(user.FQN))
            {
                return this.InnerList.Add(user);
            }
            return -1;
        }

        public IUser this[int index]
        {
            get
            {
                return (IUser)this.InnerList[index];
            }
        }


        public new IEnumerator GetEnumerator()
        {
            return this.InnerList.GetEnumerator();
        }

        internal bool Contains(string fqn)
        {
            for (int count = 0; count < this.InnerList.Count; count++)
            {
                User user = (User)this.InnerList[count];
                if (string.Compare(user.FQN, fqn, 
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
        /// Returns the index of the first user whose FQN matches un ignoring case, or -1. Matching
        /// uses the full fqn, not the name.
        /// </summary>
        internal int GetItemIndexByName(string un)
        {
            for (int count = 0; count < this.InnerList.Count; count++)
            {
                User user = (User)this.InnerList[count];
                if (string.Compare(user.FQN, un, 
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
