/*
 * Holds a display name and description and converts them to and from an XML fragment shaped
 * metadata/display/(displayname, description), which GetMetaData reads back.
 */
namespace SourceCode.Categories.Client
{
	using System;
	using System.Collections;
	using System.Xml;

	public class MetaData
	{
		private string _displayName;
		private string _description;

		
		public MetaData()
		{
		}

		public string DisplayName
		{
			get
			{
				return _displayName;
			}
			set
			{
				_displayName = value;
			}
		}

		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
			}
		}

		protected IEnumerable ContainedList
		{
			get{return null;}
		}

		public override string ToString()
		{
			return this.DisplayName;
		}

		/// <summary>
		/// Paths are relative to the given node, so pass the metadata element itself; a null node
		/// leaves the current values unchanged.
		/// </summary>
		public void GetMetaData(XmlNode metaData)
		{
			if (metaData != null)
			{
				this.DisplayName = metaData.SelectSingleNode("./display/displayname").InnerText;
				this.Description = metaData.SelectSingleNode("./display/description").InnerText;
			}
		}

		/// <summary>
		/// The element is created by soDefDoc but not attached to it; the caller must insert it.
		/// </summary>
		public XmlElement ToXml(XmlDocument soDefDoc)
		{
			// Create MetaData node
			XmlElement soMetaData = soDefDoc.CreateElement("metadata");

			// Create Display node
			XmlElement soDisplayNode = soDefDoc.CreateElement("display");

			// Create DisplayName node
			XmlElement soDisplayName = soDefDoc.CreateElement("displayname");
			soDisplayName.InnerText = this.DisplayName;
			soDisplayNode.AppendChild(soDisplayName);

			// Create Description node
			XmlElement soDescription = soDefDoc.CreateElement("description");
			// The description element is appended even when empty, keeping the structure
			// GetMetaData expects.
			if (this.Description != String.Empty)
				soDescription.InnerText = this.Description;
			soDisplayNode.AppendChild(soDescription);

			soMetaData.AppendChild(soDisplayNode);
			
			return soMetaData;
		}

	}
}
