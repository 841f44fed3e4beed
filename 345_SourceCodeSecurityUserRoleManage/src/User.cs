/*
 * Holds one user's identifier, name and string-keyed property bag, either built from explicit
 * values or parsed from a <user> XML fragment. Deserialize runs inside the constructor right after
 * the dictionary is created, because it adds entries to Properties.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Xml;

namespace SourceCode.Security.UserRoleManager.Client
{
    internal class User : IUser
    {
        private IDictionary<string, object> _properties;
        /// <summary>
        /// UserID and UserName default to empty strings rather than null until a constructor or
        /// setter assigns them.
        /// </summary>
        private string _fqn = string.Empty;
        private string _name = string.Empty;

        #region Constructors
        internal User(string serializedUser)
        {
            _properties = new Dictionary<string, object>();
            Deserialize(serializedUser);
        }

        /// <summary>
        /// Fills four fixed property keys; name is stored both as UserName and under "name", while
        /// FQN becomes UserID only.
        /// </summary>
        internal User(string FQN, string name, string description, string email, string manager)
        {
            _fqn = FQN;
            _name = name;
            _properties = new Dictionary<string, object>();
            _properties.Add("name", _name);
            _properties.Add("description", description);
            _properties.Add("email", email);
            _properties.Add("manager", manager);
        }
        #endregion
        #region IUser Members

        public string UserName
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public IDictionary<string, object> Properties
        {
            get
            {
                return _properties;
            }
            set
            {
                _properties = value;
            }
        }

        public string UserID
        {
            get
            {
                return _fqn;
            }
            set
            {
                _fqn = value;
            }
        }

        #endregion

        /// <summary>
        /// Requires a root &lt;user&gt; element with &lt;userid&gt; and &lt;name&gt; children; if
        /// one is missing, SelectSingleNode returns null and the Value read throws.
        /// </summary>
        private void Deserialize(string serializedUser)
        {
            System.Xml.XPath.XPathNavigator xmlUser = serializedUser.CreateXPathDocument(false).CreateNavigator().SelectSingleNode("user");
            UserID = xmlUser.SelectSingleNode("userid").Value;
            UserName = xmlUser.SelectSingleNode("name").Value;

            // The <properties> element is optional; without it the dictionary stays empty.
            System.Xml.XPath.XPathNavigator xmlProperties = xmlUser.SelectSingleNode("properties");

            if (xmlProperties != null)
            {
                System.Xml.XPath.XPathNodeIterator allchild = xmlProperties.SelectChildren(System.Xml.XPath.XPathNodeType.Element);

                if (allchild != null)
                {
                    foreach (System.Xml.XPath.XPathNavigator child in allchild)
                    {
                        // Adds one entry per child element, keyed by local name with its text, so
                        // <manager>x</manager> gives ("manager", "x"); a repeated element name
                        // makes Dictionary.Add throw.
                        Properties.Add(child.LocalName, child.Value);
                    }
                }
            }

        }
    }
}
