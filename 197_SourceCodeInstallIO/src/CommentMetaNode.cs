/*
 * Writes a comment with the meta element's text at the caller's insertion point. Before that, it
 * removes each direct child comment of the target whose text matches the optional regex; variables
 * are applied to the pattern, which is compiled once and cached by its text.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SourceCode.Install.IO
{
	public sealed class CommentMetaNode : IMetaNode
	{
		public string LocalName
		{
			get
			{
				return "comment";
			}
		}

		public bool Execute(PatchInformation patchInfo, XElement node, XContainer container, Action<XNode> append)
		{
			var matchRegExp = (string)node.Attribute("match");
			if (!string.IsNullOrEmpty(matchRegExp))
			{
				// Compile the regex if it's not in the cache.
				var regex = ExpensiveTypeCache<string, Regex>.GetOrAdd(patchInfo.ApplyVariables(matchRegExp), x => new Regex(x, RegexOptions.Compiled | RegexOptions.Multiline));

				bool changed = true;
				while (changed)
				{
					changed = false;
					// The scan restarts after each removal, so it never goes on enumerating from a
					// comment that has been detached.
					foreach (var c in container.Nodes())
					{
						XComment comment = c as XComment;
						if (comment == null)
							continue;
						if (regex.IsMatch(comment.Value))
						{
							comment.Remove();
							changed = true;
							break;
						}
					}
				}
			}

			var newNode = patchInfo.PrepareNode(new XComment(node.Value));
			append(newNode);
			return true;
		}
	}
}
