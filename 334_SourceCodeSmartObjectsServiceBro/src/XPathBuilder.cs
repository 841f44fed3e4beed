/*
 * Quotes text as an XPath string literal. Because XPath literals cannot escape a quote, the text
 * is split at each double quote into a concat call that supplies the quote from a single-quoted
 * literal.
 */
using System;
using System.Text;

namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	internal static class XPathBuilder
	{
		internal static string EscapeString(string value)
		{
			if (String.IsNullOrEmpty(value))
			{
				return "\"\"";
			}

			var xpathStringBuilder = new StringBuilder("\"");
			var insertConcat = false;
			for(int i = 0; i < value.Length; i++)
			{
				var c = value[i];
				if (c.Equals('"'))
				{
					if (!insertConcat)
					{
						// Tracing a"b: the builder holds "a, the quote prepends concat( and
						// appends ",'"'," and then b follows, so the result is
						// concat("a",'"',"b").
						xpathStringBuilder.Insert(0, "concat(");
					}
					insertConcat = true;
					xpathStringBuilder.Append("\",'\"',\"");
				}
				else
				{
					xpathStringBuilder.Append(c);
				}
			}
			xpathStringBuilder.Append('"');
			if (insertConcat)
			{
				xpathStringBuilder.Append(")");
			}
			return xpathStringBuilder.ToString();
		}
	}
}
