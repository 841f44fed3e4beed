/*
 * Base for read-only collections that read and write themselves as XML: subclasses supply ReadXml
 * and WriteXml, while ToXml and FromXml hand the whole collection to XMLHelper.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using SourceCode.Framework.Serialization;

namespace SourceCode.SmartObjects.Authoring
{
    public abstract class ReadOnlyCollectionBaseXmlSerializable : System.Collections.ReadOnlyCollectionBase, IXmlTextSerialization
	{
		#region IXmlTextSerialization Members

		public abstract void WriteXml(XmlTextWriter writer);

		#endregion

		#region IXmlTextSerialization Members

		public abstract void ReadXml(XmlTextReader reader);

		#endregion

		public string ToXml() 
		{
			return SourceCode.Framework.Serialization.XMLHelper.ToXml(this);
		}

		public void FromXml(string strXml)
		{
			SourceCode.Framework.Serialization.XMLHelper.FromXml(this, strXml);
		}

		#region Collection Methods: ContainsDisplayName, ContainsName

		/// <summary>
		/// Compares lowercased strings, so matching ignores case; every item must implement
		/// IMetadata, or the typed foreach cast throws.
		/// </summary>
		public bool ContainsDisplayName(string DisplayName)
		{
			foreach (IMetadata p in this)
			{
				if (p.Metadata.DisplayName.ToLower() == DisplayName.ToLower())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the same case-insensitive scan, but items must be
		/// PersistableContainerObjectXmlTextSerializable and are matched on Name.
		/// </summary>
		public bool ContainsName(string Name)
		{
			foreach (PersistableContainerObjectXmlTextSerializable c in this)
			{
				if (c.Name.ToLower() == Name.ToLower())
				{
					return true;
				}
			}
			return false;
		}

		#endregion
	}
}
