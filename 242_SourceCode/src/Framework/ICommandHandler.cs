namespace SourceCode.Framework
{
	/// <summary>
	/// Answers and carries out the designer commands a host routes to it.
	/// </summary>
	public interface ICommandHandler
	{
		QueryCommandResult QueryCommandStatus(DesignerCommandId commandId);
		void ExecuteCommand(DesignerCommandId commandId, ExecuteCommandEventArgs e);
	}
}
