namespace SourceCode.KO
{
	/// <summary>
	/// Kind of saved process instance state item; stored as a byte.
	/// </summary>
	public enum ItemStateType
	{
		Activity = 0,
		Line = 1
	}
}
