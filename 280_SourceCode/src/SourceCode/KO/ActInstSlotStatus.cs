namespace SourceCode.KO
{
	/// <summary>
	/// Status of an activity instance slot; stored as an Int32.
	/// </summary>
	public enum ActInstSlotStatus
	{
		Available = 0,
		Completed = 1,
		// The name the resolvers read a completed slot under.
		Done = Completed
	}
}
