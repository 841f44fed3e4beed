namespace SourceCode.KO
{
	/// <summary>
	/// Direction ActivityInstance.Transverse walks the lines.
	/// </summary>
	public enum TransverseDirection
	{
		Down = 0,
		Up = 1
	}
}
