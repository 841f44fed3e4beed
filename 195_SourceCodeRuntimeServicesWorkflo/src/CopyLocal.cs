namespace SourceCode.Runtime.Services.Workflow
{
	/// <summary>
	/// The CopyLocal value of a process's assembly reference, stored as a number.
	/// </summary>
	public enum CopyLocal
	{
		False = 0,
		True = 1,
	}
}
