namespace SourceCode.Framework.Data
{
	/// <summary>
	/// A provider whose runtime data is built from its resolver id and its property maps by
	/// <see cref="RuntimeDataBuilder.GetRuntimeData(IRuntimeDataProvider2)"/>.
	/// </summary>
	public interface IRuntimeDataProvider2
	{
		string ResolverId { get; }
		string GetRuntimeData();
	}
}
