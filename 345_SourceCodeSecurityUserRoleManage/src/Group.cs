/*
 * Holds one group's identifier, display name and string-keyed property bag, either set directly or
 * parsed from a <group> XML fragment. The parsing constructor creates the dictionary before
 * calling Deserialize, because Deserialize adds entries to Properties.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Xml;

namespace SourceCode.Security.UserRoleManager.Client
{
    internal class Group : IGroup
    {
        private string _fqn;
        private string _name;
        private IDictionary<string, object> _properties;

        internal Group()
        {
            _properties = new Dictionary<string, object>();
        }

        internal Group(string serializedGroup)
        {
            _properties = new Dictionary<string, object>();
            Deserialize(serializedGroup);
        }


        /// <summary>
        /// GroupName is not set here and stays null; the name argument becomes both GroupID and the
        /// "name" property.
        /// </summary>
        internal Group(string name, string description)
        {
            _fqn = name;
            _properties = new Dictionary<string, object>();
            _properties.Add("name", _fqn);
            _properties.Add("description", description);
        }

        public string GroupID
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

        public string GroupName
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

        /// <summary>
        /// Expects a root &lt;group&gt; element with &lt;groupid&gt; and &lt;name&gt; children; if
        /// either is missing, SelectSingleNode returns null and reading Value throws.
        /// </summary>
        private void Deserialize(string serializedGroup)
        {
            System.Xml.XPath.XPathNavigator xmlGroup = serializedGroup.CreateXPathDocument(false).CreateNavigator().SelectSingleNode("group");
            GroupID = xmlGroup.SelectSingleNode("groupid").Value;
            GroupName = xmlGroup.SelectSingleNode("name").Value;

            // Without a <properties> element, Properties stays empty.
            if (xmlGroup.SelectSingleNode("properties") != null)
            {
                System.Xml.XPath.XPathNodeIterator allchild = xmlGroup.SelectSingleNode("properties").SelectChildren(System.Xml.XPath.XPathNodeType.Element);

                if (allchild != null)
                {
                    foreach (System.Xml.XPath.XPathNavigator child in allchild)
                    {
                        // Adds one entry per child element, keyed by its local name with its text
                        // value, so <email>x</email> adds ("email", "x"); a repeated element name
                        // makes Dictionary.Add throw.
                        Properties.Add(child.LocalName, child.Value);
                    }
                }
            }
        }
    }
}
