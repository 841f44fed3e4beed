/*
 * Represents a user member of a role as a user element with a name attribute and an optional
 * extradata child. GetData writes this fragment, LoadData reads it back, and Role uses both for
 * its include/users section.
 */
using System;
using System.Text;
using System.Xml.XPath;
using System.Xml;
using System.IO;

namespace SourceCode.Security.UserRoleManager.Management
{
	[Serializable()]
	public class UserItem : RoleItem
	{
		#region Constructors

		public UserItem()
		{ }

		/// <summary>
		/// This constructor uses the parameterless base constructor, so DisplayName stays null
		/// instead of defaulting to the name, as it does for GroupItem.
		/// </summary>
		public UserItem(string name)
		{
			Name = name;
		}

		#endregion Constructors

		#region Properties
		protected internal override string Item {
			get { return "user"; }
		}
		#endregion Properties

		#region Methods

		public override string GetData()
		{
			StringBuilder writerOutput = new StringBuilder();
			XmlWriterSettings writerSettings = new XmlWriterSettings();
			writerSettings.OmitXmlDeclaration = true;
			XmlWriter writer = XmlWriter.Create(writerOutput, writerSettings);

			writer.WriteStartElement("user");
			writer.WriteAttributeString("name", Name);
			if (ExtraData != null)
			{
				writer.WriteStartElement("extradata");
				writer.WriteString(ExtraData);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.Flush();
			writer.Close();
			return writerOutput.ToString();
		}

		public override void LoadData(string data)
		{
			StringReader sr = null ;
			try
			{
				sr = new StringReader(data);

				XPathDocument xmlDoc = new XPathDocument(sr);

				XPathNavigator user = xmlDoc.CreateNavigator().SelectSingleNode("user");
				Name = user.GetAttribute("name", string.Empty);

				XPathNavigator extraData = user.SelectSingleNode("extradata");
				if (extraData != null)
				{
					// An empty extradata element gives an empty string here, not null, so it
					// round-trips separately from an absent element.
					ExtraData = extraData.Value;
				}
				else
				{
					ExtraData = null;
				}
			}
			finally
			{
				if (sr != null)
				{
					sr.Close();
				}
			}
		}
		#endregion Methods
	}
}
