/*
 * Returns an XML serializer or deserializer for a format version: any version up to 9 is accepted,
 * including 0 and negatives, and anything higher throws NotSupportedException.
 */
using System;

namespace SourceCode.ComponentModel.Serialization
{
	public sealed class XmlSerializationFactory
	{
		public static IXmlSerializer GetSerializer(int version = 0)
		{
			if (version <= 9)
			{
				return new XmlSerializer(version);
			}
			throw new NotSupportedException();
		}
		public static IXmlDeserializer GetDeserializer(int version = 0)
		{
			if (version <= 9)
			{
				return new XmlDeserializer(version);
			}
			throw new NotSupportedException();
		}
	}
}
