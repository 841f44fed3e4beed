/*
 * Treats the first child value as a composite format string and the rest as its arguments:
 * "{0}:{1}", "host", "80" gives "host:80".
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	/// <summary>
	/// Summary description for Format.
	/// </summary>
	public class Format : Resolver
	{
		#region Properties and Accessors
		protected override string GetValue()
		{
			List<string> list = new List<string>(Values);
			if(list.Count == 0)
			{
				// With no format string, ToString wraps this in a ResolverException.
				throw new InvalidOperationException();
			}
			string format = list[0];
			list.RemoveAt(0);
			return string.Format(format,list.ToArray());
		}
		#endregion
	}
}
