/*
 * Enumerates two mapping kinds, Text and XML; Text is the zero default.
 */
using SourceCode.Framework;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Authoring
{
	public enum XmlMappingType
	{
		Text,
		XML
	}
}
