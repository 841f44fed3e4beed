namespace SourceCode.Workflow.Runtime
{
	/// <summary>
	/// A process extender loaded by type name into a process's app domain: Init receives the data
	/// registered with it, Execute runs it against a process context with the layer's data.
	/// </summary>
	public interface IK2Extender
	{
		void Init(string Data);
		void Execute(object Context, string Data);
	}
}
