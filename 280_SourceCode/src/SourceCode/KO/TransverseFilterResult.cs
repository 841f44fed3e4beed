namespace SourceCode.KO
{
	/// <summary>
	/// What ActivityInstance.Transverse does with an activity instance: bits, tested with HasFlag.
	/// </summary>
	[System.Flags]
	public enum TransverseFilterResult
	{
		None = 0,
		Add = 1,
		Break = 2
	}
}
