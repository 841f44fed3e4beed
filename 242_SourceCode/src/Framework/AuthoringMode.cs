namespace SourceCode.Framework
{
	/// <summary>
	/// How an environment is authored: with a designer host, or in code only.
	/// </summary>
	public enum AuthoringMode
	{
		CodeOnly,
		Graphical
	}
}
