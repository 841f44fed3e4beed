using System;
using SourceCode.Configuration.Checklist.Properties;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	/// <summary>
	/// A value of the task file that could not be resolved; Value holds its unresolved text.
	/// </summary>
	public class ResolverException : Exception
	{
		public ResolverException(Resolver resolver, string value, Exception innerException)
			: base(string.Format(Resources.ResolverException, value), innerException)
		{
			Resolver = resolver;
			Value = value;
		}

		public Resolver Resolver { get; }

		public string Value { get; }
	}
}
