/*
 * Applies one attribute edit to the target element that the patch is currently editing. Nested
 * meta elements run first so that their output becomes part of the new value, and the method
 * returns true so that the caller does not merge this element as content.
 */
using System;
using System.Xml.Linq;

namespace SourceCode.Install.IO
{
	public class AttributeMetaNode : IMetaNode
	{
		public string LocalName
		{
			get
			{
				return "attribute";
			}
		}

		public bool Execute(PatchInformation patchInfo, XElement node, XContainer container, Action<XNode> append)
		{

			var match = (string)node.Attribute("name");
			if (match == null)
				throw new InvalidOperationException(XmlResources.Attribute_MissingName);

			var parent = container as XElement;
			if (parent == null)
				throw new InvalidOperationException(XmlResources.Attribute_NotOnElement);

			// The name check and the container check run before the match-target check, so a
			// malformed element throws even when its predicate is false.
			if (!patchInfo.CheckPredicate(node, string.Empty))
				return true;

			var action = (string)node.Attribute("action") ?? "ensure";

			var name = PatchInformation.ResolveName(node, match);
			var att = parent.Attribute(name);

			// Nested meta output is written into this copy, so node.Value below is the combined
			// text; for example, a value-of yielding C:\app followed by the text \bin gives
			// C:\app\bin.
			node = (XElement)patchInfo.PrepareNode(node);
			patchInfo.ExecuteMetaNodes(node, container);

			switch (action)
			{
				case "delete":
					if (att != null)
						att.Remove();
					break;
				case "ensure":
					if (att == null)
						container.Add(new XAttribute(name, node.Value));
					break;
				case "replace":
					if (att != null)
						att.Remove();
					container.Add(new XAttribute(name, node.Value));
					break;
				// Keeps the current value but moves the attribute to the end of the attribute
				// list; a missing attribute stays missing.
				case "readd":
					if (att != null)
					{
						var value = att.Value;
						att.Remove();
						container.Add(new XAttribute(name, value));
					}
					break;
				default:
					throw new NotSupportedException(string.Format(XmlResources.InvalidAction, action));
			}

			return true;
		}
	}
}
