namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// Names this assembly, whose parts a deployment session's container composes with the runtime
	/// services.
	/// </summary>
	public static class ExportedParts
	{
	}
}
