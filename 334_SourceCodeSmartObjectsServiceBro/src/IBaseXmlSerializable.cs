/*
 * Contract for types that fill themselves from an XmlReader.
 */
#region Imports

using System.Xml;

#endregion

namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public interface IBaseXmlSerializable
	{
		void ReadXml(XmlReader reader);
	}
}
