/*
 * Builds one-line debugger text for a K2Object. The struct formats the object's type name and
 * name, then its value (DataField or XmlField) or its description, then its container's type name
 * or null. XmlField text is first passed through EscapeValueForDebuggerDisplay so that line breaks
 * and quotes show as escape sequences.
 */
using System.Text;
using System.Xml;

namespace SourceCode.Workflow.Authoring
{
	internal struct DebuggerDisplayK2ObjectProxy
	{
		private K2Object _k2Object;

		public DebuggerDisplayK2ObjectProxy(K2Object k2Object)
		{
			_k2Object = k2Object;
		}

		public override string ToString()
		{
			string toString = string.Empty;
			string typeName = _k2Object.GetType().Name;

			if (_k2Object is DataField)
			{
				toString = string.Format("{0}, Name=\"{1}\", Value=\"{2}\"", typeName, _k2Object.Name, ((DataField)_k2Object).Value);
			}
			else if (_k2Object is XmlField)
			{
				string xml = ((XmlField)_k2Object).Value;

				// A null XML value is shown as an empty string rather than being passed to the
				// escaper.
				if (string.IsNullOrEmpty(xml))
					xml = string.Empty;
				else
					xml = XmlConvert.EscapeValueForDebuggerDisplay(xml);

				toString = string.Format("{0}, Name=\"{1}\" , Value=\"{2}\"", typeName, _k2Object.Name, xml);
			}
			else
			{
				toString = string.Format("{0}, Name=\"{1}\" , Description=\"{2}\"", typeName, _k2Object.Name, _k2Object.Description);
			}

			if (_k2Object.Container == null)
				toString += string.Format(", Container=null");
			else
				toString += string.Format(", Container=\"{0}\"", _k2Object.Container.GetType().Name);

			return toString;
		}
	}

	internal class XmlConvert
	{
    	internal static string EscapeValueForDebuggerDisplay(string value)
		{
			// The builder is created only when a character needs escaping, so a string with none
			// is returned as the same instance.
			StringBuilder sb = null;

			int i = 0;
			int segmentStart = 0;
			
			while (i < value.Length)
			{
				char ch = value[i];
				// Characters below space and double quotes end the current segment. Tab, newline,
				// carriage return and quote get backslash forms, and any other control character
				// is appended as is.
				if ((ch < ' ') || (ch == '"'))
				{
					if (sb == null)
					{
						sb = new StringBuilder(value.Length + 4);
					}
					if ((i - segmentStart) > 0)
					{
						sb.Append(value, segmentStart, i - segmentStart);
					}
					// Copying resumes after the escaped character. For example, a"b copies a,
					// appends \", and the final step appends b.
					segmentStart = i + 1;
					switch (ch)
					{
						case '\t':
						{
							sb.Append(@"\t");
							break;
						}
						case '\n':
						{
							sb.Append(@"\n");
							break;
						}
						case '\r':
						{
							sb.Append(@"\r");
							break;
						}
						case '"':
						{
							sb.Append("\\\"");
							break;
						}
						default:
						{
							sb.Append(ch);
							break;
						}
					}
				}
				i++;
			}
			if (sb == null)
			{
				return value;
			}
			if ((i - segmentStart) > 0)
			{
				sb.Append(value, segmentStart, i - segmentStart);
			}
			return sb.ToString();
		}
	}
}
