/*
 * Appends the value of the select XPath, evaluated against the target element, as a text node; for
 * example, selecting @port on a server element whose port is 80 inserts 80.
 */
using System;
using System.Xml.Linq;

namespace SourceCode.Install.IO
{
	public class ValueOfNode : IMetaNode
	{
		public string LocalName
		{
			get
			{
				return "value-of";
			}
		}

		public bool Execute(PatchInformation patchInfo, XElement node, XContainer container, Action<XNode> append)
		{
			var match = (string)node.Attribute("select");
			if (match == null)
				throw new InvalidOperationException(XmlResources.Attribute_MissingName);

			append(new XText(PatchInformation.XPathEvaluateSingleValue(container, null, match)));
			return true;
		}
	}
}
