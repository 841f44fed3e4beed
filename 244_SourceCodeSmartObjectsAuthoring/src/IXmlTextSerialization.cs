using System.Xml;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Interface that defines a simple xml serialization methods
	/// </summary>
	public interface IXmlTextSerialization : SourceCode.Framework.Serialization.IXmlTextSerialization
	{
		/// <summary>
		/// Writes the current element to the text stream
		/// </summary>
		/// <param name="writer">Xml text stream writer</param>
		void WriteXml(XmlTextWriter writer);

		/// <summary>
		/// Reads from text stream
		/// </summary>
		/// <param name="reader">xml text stream reader</param>
		void ReadXml(XmlTextReader reader);

		/// <summary>
		/// Gets the XML representation of the current instance.
		/// </summary>
		/// <returns>A String containing the XML representation of the current instance.</returns>
		string ToXml();
	}
}
