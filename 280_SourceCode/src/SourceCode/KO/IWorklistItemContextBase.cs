namespace SourceCode.KO
{
	/// <summary>
	/// What an activity instance destination exposes of its worklist item.
	/// </summary>
	public interface IWorklistItemContextBase
	{
		string InstructionField { get; }
		string SerialNumber { get; }
		string Data { get; }
		EventActions EventActions { get; }
	}
}
