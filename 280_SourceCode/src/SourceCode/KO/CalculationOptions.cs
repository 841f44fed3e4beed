namespace SourceCode.KO
{
	/// <summary>
	/// Direction of an availability zone calculation from its start date.
	/// </summary>
	public enum CalculationOptions
	{
		CalculateFutureDate = 0,
		CalculatePastDate = 1
	}
}
