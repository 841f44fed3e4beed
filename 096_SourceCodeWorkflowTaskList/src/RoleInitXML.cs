using System;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Workflow.TaskList{
	/// <summary>
	/// Class to work with the role init xml
	/// </summary>
	public class RoleInitXML
	{
		private XmlDocument roleInitXmlDoc;
		private XmlDocument dataSourcesXmlDoc;
		/// <summary>
		/// Collection of the domains from the role init xml
		/// </summary>
		public List<DomainAttribute> DataSources = new List<DomainAttribute>();


		/// <summary>
		/// Constructer that takes Role Init xml
		/// </summary>
		/// <param name="xml"></param>
		public RoleInitXML(string xml)
		{
			SetupRoleInit(xml);
		}

		/// <summary>
		/// Load the role init xml into an xml doc and loop through the pieces needed
		/// </summary>
		/// <param name="xml"></param>
		private void SetupRoleInit(string xml)
		{
			// The document is loaded only once per instance, so DataSources is never filled twice.
			if (roleInitXmlDoc == null)
			{
				roleInitXmlDoc = new XmlDocument();
				roleInitXmlDoc.LoadXml(xml);
				// The init text is a ';'-separated list of key=value pairs. A missing "init" node
				// makes SelectSingleNode return null and this line throws.
				foreach (String values in roleInitXmlDoc.SelectSingleNode("//init").InnerText.Split(';'))
				{
					// Entries without '=' come back as an empty key and are skipped by the key
					// check.
					KeyValuePair<string, string> keyValue = SplitKeyValue(values);
					if (keyValue.Key == "DataSources")
					{
						//decomp data source node
						dataSourcesXmlDoc = new XmlDocument();
						// The value after the first '=' must itself be well-formed XML; the split
						// keeps any later '=' inside it.
						dataSourcesXmlDoc.LoadXml(keyValue.Value);
						foreach (XmlNode dataSource in dataSourcesXmlDoc.SelectNodes("//DataSource"))
						{
							
							DomainAttribute domain = new DomainAttribute();
							// Every DataSource element must carry both NetBiosName and Path
							// attributes, or indexing returns null and the read throws.
							domain.NetBiosName = dataSource.Attributes["NetBiosName"].InnerText;
							domain.Ldap = dataSource.Attributes["Path"].InnerText;
							DataSources.Add(domain);
						}
					}
				}
			}
		}

		/// <summary>
		/// Split the key value pair and return as key/value pair
		/// </summary>
		/// <param name="keyValue"></param>
		/// <returns></returns>
		private KeyValuePair<string, string> SplitKeyValue(string keyValue)
		{
			KeyValuePair<string, string> returnKeyValue = new KeyValuePair<string, string>(string.Empty, string.Empty);
			if (keyValue.IndexOf('=') != -1)
			{
				// Splits only at the first '=', e.g. "a=b=c" gives key "a" and value "b=c".
				returnKeyValue = new KeyValuePair<string, string>(keyValue.Substring(0, keyValue.IndexOf('=')), keyValue.Substring(keyValue.IndexOf('=') + 1));
			}
			return returnKeyValue;
		}
	}

	/// <summary>
	/// Object to store netbios name and ldap for the domain
	/// </summary>
	public class DomainAttribute
	{
		private string netBiosName;
		private string ldap;
		/// <summary>
		/// Netbios name for the domain
		/// </summary>
		public string NetBiosName
		{
			get { return netBiosName; }
			set { netBiosName = value; }
		}
		/// <summary>
		/// ldap for the domain
		/// </summary>
		public string Ldap
		{
			get { return ldap; }
			set { ldap = value; }
		}
	}
}
