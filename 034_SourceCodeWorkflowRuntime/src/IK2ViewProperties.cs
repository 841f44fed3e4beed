using System.Collections;

namespace SourceCode.Workflow.Runtime
{
	/// <summary>
	/// The name/value properties a client passes with a view request.
	/// </summary>
	public interface IK2ViewProperties : IEnumerable
	{
		string this[string name] { get; }
		int Count { get; }
		bool ContainsKey(string name);
	}
}
