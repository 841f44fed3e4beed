using System;

namespace SourceCode.Forms.Runtime.Server.Execution.Sources
{
	/// <summary>
	/// Returns a literal value with JavaScript-style escape sequences unescaped.
	/// </summary>
	internal class Value : BaseSource
	{
		internal override string Evaluate()
		{
			return this.UnescapeStringJS(this.SourceModel.SourceValue);
		}

		private string UnescapeStringJS(string value)
		{
			if (!string.IsNullOrEmpty(value))
			{

				// The text is split at each double backslash first, so a sequence such as
				// backslash-backslash-n becomes backslash followed by n, and other sequences are
				// left as they are.
				value = string.Join("\\", Array.ConvertAll(value.Split(new[] { "\\\\" }, StringSplitOptions.None),
								part => part
									.Replace("\\r", "\r")
									.Replace("\\n", "\n")
									.Replace("\\t", "\t")
									.Replace(@"\'", "'")
									.Replace("\\\"", "\"")));
			}
			return value;
		}
	}
}
