/*
 * Expands %NAME% environment references in the joined child values, such as the %PROGRAMFILES%
 * token ProgramFiles returns.
 */
using System;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	/// <summary>
	/// Summary description for Expand.
	/// </summary>
	public class Expand : Resolver
	{
		#region Properties and Accessors
		protected override string GetValue()
		{
			return Environment.ExpandEnvironmentVariables(base.GetValue());
		}
		#endregion
	}
}
