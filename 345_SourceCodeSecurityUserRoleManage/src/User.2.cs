/*
 * Holds one user as an ID, a name and a string-keyed property bag, built either from explicit
 * fields or by parsing a user XML element. In the XML path the userid and name children fill
 * UserID and UserName, and each child of an optional properties element becomes a string property
 * keyed by its element name.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using System.Xml.XPath;
using SourceCode.Xml;

namespace SourceCode.Security.UserRoleManager.Client
{
	internal class User : IUser
	{
		private IDictionary<string, object> _properties;
		private string _fqn = string.Empty;
		private string _name = string.Empty;
		/// <summary>
		/// Properties must exist before Deserialize runs, since Deserialize only adds to it.
		/// </summary>
		internal User(string serializedUser) 
		{
			_properties = new Dictionary<string, object>();
			Deserialize(serializedUser);
		}

		/// <summary>
		/// All four property keys are added here, even when a value is null.
		/// </summary>
		internal User(
			string FQN, 
			string name, 
			string description,
			string email, 
			string manager)
		{
			this._fqn = FQN;
			this._name = name;
			this.Properties = new Dictionary<string, object>();
			this.Properties.Add("name", this._name);
			this.Properties.Add("description", description);
			this.Properties.Add("email", email);
			this.Properties.Add("manager", manager);
		}

		#region IUser Members

		public string UserName
		{
			get { return this._name; }
			set { this._name = value; }
		}

		public IDictionary<string, object> Properties
		{
			get { return this._properties; }
			set { this._properties = value; }
		}

		public string UserID
		{
			get { return this._fqn; }
			set { this._fqn = value; }
		}

		#endregion

		private void Deserialize(string serializedUser) 
		{
			XPathNavigator navigator = XmlExtensions.CreateXPathDocument(serializedUser, false).CreateNavigator().SelectSingleNode("user");

			// Both elements are required, because a missing one gives a null navigator and reading
			// .Value throws.
			this.UserID = navigator.SelectSingleNode("userid").Value;
			this.UserName = navigator.SelectSingleNode("name").Value;
			XPathNavigator propertiesNav = navigator.SelectSingleNode("properties");
			if (propertiesNav != null)
			{
				XPathNodeIterator nodeIterator = propertiesNav.SelectChildren(XPathNodeType.Element);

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
