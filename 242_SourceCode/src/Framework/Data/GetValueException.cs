using System;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// Thrown by <see cref="ResolverManager.GetValue"/> when a resolver fails to resolve its value;
	/// the resolver's own exception is the inner exception.
	/// </summary>
	[Serializable]
	public class GetValueException : Exception
	{
		public GetValueException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
