/*
 * Runs the children of the first when branch whose match XPath is true against the target element,
 * or of the else branch when none matches, adding text and comments as well as elements. When the
 * container is not an element, the method returns false, so the caller merges the case element as
 * ordinary content.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.Install.IO
{
	public class CaseNode : IMetaNode
	{
		public string LocalName
		{
			get
			{
				return "case";
			}
		}

		public bool Execute(PatchInformation patchInfo, XElement node, XContainer container, Action<XNode> append)
		{
			var target = container as XElement;
			if (target == null)
				return false;

			foreach (var whenNode in node.Elements(PatchInformation.XmlPatch + "when"))
			{
				var match = (string)whenNode.Attribute("match");
				if (match == null)
					throw new InvalidOperationException(XmlResources.Attribute_MissingName);
				if (PatchInformation.CheckPredicate(match, container as XElement))
				{
					patchInfo.ExecuteNodes(whenNode, target, true);
					return true;
				}
			}
			var elseNode = node.Elements(PatchInformation.XmlPatch + "else").FirstOrDefault();
			if (elseNode != null)
			{
				patchInfo.ExecuteNodes(elseNode, target, true);
				return true;
			}
			return true;
		}
	}
}
