using System.Xml;

namespace SourceCode.Framework.Serialization
{
	/// <summary>
	/// An object that writes itself to, and fills itself from, XML text.
	/// </summary>
	public interface IXmlTextSerialization
	{
		void WriteXml(XmlTextWriter writer);
		void ReadXml(XmlTextReader reader);
	}
}
