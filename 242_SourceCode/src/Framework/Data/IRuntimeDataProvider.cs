namespace SourceCode.Framework.Data
{
	/// <summary>
	/// A design-time item that describes, as runtime data, where its value is read from and
	/// written to.
	/// </summary>
	public interface IRuntimeDataProvider
	{
		string GetGetRuntimeData();
		string GetSetRuntimeData();
	}
}
