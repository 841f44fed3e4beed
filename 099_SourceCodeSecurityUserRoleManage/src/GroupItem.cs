/*
 * Represents a group member of a role as an XML fragment. GetData writes a group element with a
 * name attribute and, when ExtraData is set, an extradata child. LoadData reads that same shape
 * back. Role calls both methods to fill and rebuild its include/groups section.
 */
using System;
using System.Xml.XPath;
using System.Xml;
using System.IO;
using System.Text;

namespace SourceCode.Security.UserRoleManager.Management
{
	[Serializable()]
	public class GroupItem : RoleItem
	{
		#region Fields
		
		private string _extraData;
		#endregion Fields

		#region Constructors

		public GroupItem()
		{}
		
		public GroupItem(string name) : base(name)
		{
			Name = name;
		}
		
		#endregion Constructors

		#region Properties
		public string ExtraData
		{
			get {return base.ExtraData;}
			// ExtraData forwards to the RoleItem storage, so GetData, LoadData and the base class
			// all read and write one value.
			set {base.ExtraData = value;}
		}
		protected internal override string Item {
			get { return "group"; }
		}
		#endregion Properties

		#region Methods
		
		public override string GetData()
		{
            StringBuilder writerOutput = new StringBuilder();
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.OmitXmlDeclaration = true;
            XmlWriter writer = XmlWriter.Create(writerOutput, writerSettings);
                
				writer.WriteStartElement("group");
				writer.WriteAttributeString("name", Name);
				// Null is stored as the absence of an extradata element, while an empty string
				// writes an empty element.
				if(ExtraData != null)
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
			StringReader sr = null;
			try
			{
				sr = new StringReader(data);
				
				XPathDocument xmlDoc = new XPathDocument(sr);

				XPathNavigator group = xmlDoc.CreateNavigator().SelectSingleNode("group");
				Name = group.GetAttribute("name",string.Empty);

				XPathNavigator extraData = group.SelectSingleNode("extradata");
				if(extraData != null)
				{
					// Value returns the unescaped text, so characters that GetData escaped
					// come back as the original characters.
					ExtraData = extraData.Value;
				}
				else
				{
					// Resets to null so that loading a fragment without extradata into a reused
					// instance drops any earlier value.
					ExtraData = null;
				}
			}
			finally
			{
				if(sr != null)
				{
					sr.Close();
				}
			}
		}
		#endregion Methods
	}
}
