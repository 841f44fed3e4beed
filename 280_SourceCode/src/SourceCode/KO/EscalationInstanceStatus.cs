namespace SourceCode.KO
{
	/// <summary>
	/// Status of an escalation instance; stored as a byte.
	/// </summary>
	public enum EscalationInstanceStatus
	{
		Empty = 0,
		Active = 1,
		Expired = 2,
		Completed = 3,
		Error = 4,
		New = 5
	}
}
