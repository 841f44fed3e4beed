/*
 * Holds one group as an ID, a name and a string-keyed property bag, built empty, from a name and
 * description, or by parsing a group XML element. The XML path reads the groupid and name
 * children, then copies each child element of an optional properties element into Properties.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using System.Xml.XPath;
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
			this._properties = new Dictionary<string, object>();
		}
		/// <summary>
		/// The dictionary is created before Deserialize runs because Deserialize only adds to
		/// Properties, and the first Add would throw on a null dictionary.
		/// </summary>
		internal Group(string serializedGroup)
		{
			_properties = new Dictionary<string, object>();
			Deserialize(serializedGroup);
		}
		/// <summary>
		/// The name becomes both GroupID and the "name" property, while GroupName stays unset.
		/// </summary>
		internal Group(string name, string description)
		{
			this._fqn = name;
			this.Properties = new Dictionary<string, object>();
			this.Properties.Add("name", this._fqn);
			this.Properties.Add("description", description);
		}

		#region IGroup Members

		public string GroupID
		{
			get { return this._fqn; }
			set { this._fqn = value; }
		}

		public string GroupName
		{
			get { return this._name; }
			set { this._name = value; }
		}

		public IDictionary<string, object> Properties
		{
			get { return this._properties; }
			set { this._properties = value; }
		}

		#endregion
		/// <summary>
		/// Duplicate property element names make Dictionary.Add throw.
		/// </summary>
		private void Deserialize(string serializedGroup) 
		{
			XPathNavigator navigator = XmlExtensions.CreateXPathDocument(serializedGroup, false).CreateNavigator().SelectSingleNode("group");

            this.GroupID = navigator.SelectSingleNode("groupid").Value;
            this.GroupName = navigator.SelectSingleNode("name").Value;

            if (navigator.SelectSingleNode("properties") != null)
            {
                XPathNodeIterator nodeIterator = navigator.SelectSingleNode("properties").SelectChildren(XPathNodeType.Element);

                if (nodeIterator != null)
                {
                    foreach (XPathNavigator property in nodeIterator)
                    {
                        this.Properties.Add(property.LocalName, property.Value);
                    }
                }
            }
		}
	}
}
