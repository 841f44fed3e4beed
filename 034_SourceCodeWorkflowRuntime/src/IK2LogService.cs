namespace SourceCode.Workflow.Runtime
{
	/// <summary>
	/// A log extension the log server loads by type name: it is initialized and started once, then
	/// given each log message of the types its LogType attributes name.
	/// </summary>
	public interface IK2LogService : IK2Service
	{
		void Initialize();
		bool Execute(IK2LogServiceContext context);
	}
}
