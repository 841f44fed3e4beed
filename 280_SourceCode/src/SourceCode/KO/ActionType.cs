namespace SourceCode.KO
{
	/// <summary>
	/// Kind of action an event definition offers.
	/// </summary>
	public enum ActionType
	{
		Client = 0
	}
}
