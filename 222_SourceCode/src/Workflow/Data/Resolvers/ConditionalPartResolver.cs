/*
 * Chooses between two nested resolver expressions by a third. The data is XML whose c element
 * holds the condition, t the branch used when it holds and e the branch used otherwise. Reads and
 * writes both go to the chosen branch, so a write lands where a read would come from.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Data.Resolvers
{
	public class ConditionalPartResolver : RuntimeDataResolverBase
	{
		public override string Id => "a76b5b59-b804-4ad3-a6fa-f1bf476b21bf";

		public override object OnGetValue(string data)
		{
			XElement xe = XElement.Parse(data);
			if (ResolveCondition(xe))
				return ResolveValue(xe.Element("t"), x => ResolverManager.GetValue(x));
			return ResolveValue(xe.Element("e"), x => ResolverManager.GetValue(x));
		}

		public override void OnSetValue(string data, object value)
		{
			XElement xe = XElement.Parse(data);
			if (ResolveCondition(xe))
				ResolveValue(xe.Element("t"), x =>
				{
					ResolverManager.SetValue(x, value);
					return null;
				});
			else
				ResolveValue(xe.Element("e"), x =>
				{
					ResolverManager.SetValue(x, value);
					return null;
				});
		}

		/// <summary>
		/// The check ignores case: "false", "no", or an empty or null result count as false, and
		/// any other text, such as "0" or "Off", counts as true.
		/// </summary>
		private bool ResolveCondition(XElement xe)
		{
			bool result = true;
			object tmp = ResolveValue(xe.Element("c"), x => ResolverManager.GetValue(x));
			switch (Convert.ToString(tmp).ToUpperInvariant())
			{
				case "FALSE":
				case "NO":
				case "":
					result = false;
					break;
				default:
					result = (tmp != null);
					break;
			}

			return result;
		}

		/// <summary>
		/// Gives an empty string without calling the callback when the element is absent, has no
		/// text or has no child element; otherwise only the first child's XML is resolved.
		/// </summary>
		private static object ResolveValue(XElement element, Func<string, object> resolveValue)
		{
			if (element == null)
				return string.Empty;
			if (string.IsNullOrEmpty(element.Value))
				return string.Empty;

			XElement field = element.Elements().FirstOrDefault();
			if (field == null)
				return string.Empty;

			return resolveValue(field.ToString());
		}
	}
}
