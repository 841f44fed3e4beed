using System.Collections.Generic;

namespace SourceCode.Workflow.Runtime.Extenders
{
	/// <summary>
	/// The configured values of one shape: each key holds runtime data, resolved against the
	/// workflow server's context when it is read.
	/// </summary>
	public interface IResolverContext
	{
		ICollection<string> Keys { get; }

		/// <summary>
		/// Resolves the runtime data held under the key.
		/// </summary>
		T ResolveValue<T>(string key);

		/// <summary>
		/// Resolves runtime data given as text.
		/// </summary>
		T Resolve<T>(string runtimeData);

		/// <summary>
		/// Returns the runtime data held under the key, unresolved.
		/// </summary>
		string GetInputData(string key);
	}
}
