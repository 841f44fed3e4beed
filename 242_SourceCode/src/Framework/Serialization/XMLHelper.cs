/*
 * Turns an object into XML text and back. The object writes itself to an XmlTextWriter backed by a
 * string, and reads itself from an XmlTextReader backed by a string.
 */
using System;
using System.IO;
using System.Xml;

namespace SourceCode.Framework.Serialization
{
	/// <summary>
	/// Turns an <see cref="IXmlTextSerialization"/> object into XML text and back.
	/// </summary>
	public static class XMLHelper
	{
		public static string ToXml(IXmlTextSerialization obj)
		{
			using (StringWriter stringWriter = new StringWriter())
			{
				using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
				{
					obj.WriteXml(writer);
					writer.Flush();
				}
				return stringWriter.ToString();
			}
		}

		public static void FromXml(IXmlTextSerialization obj, string xml)
		{
			// Empty text throws ArgumentNullException as well, not only null.
			if (string.IsNullOrEmpty(xml))
				throw new ArgumentNullException("xml");

			using (StringReader stringReader = new StringReader(xml))
			using (XmlTextReader reader = new XmlTextReader(stringReader))
			{
				// With DTDs prohibited, text containing a DOCTYPE makes the reader throw
				// XmlException.
				reader.DtdProcessing = DtdProcessing.Prohibit;
				obj.ReadXml(reader);
			}
		}
	}
}
