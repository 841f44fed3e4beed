namespace SourceCode.Framework.Data
{
	/// <summary>
	/// Reads and writes the values that runtime data with its id describes, for a
	/// <see cref="ResolverManager"/>.
	/// </summary>
	public interface IRuntimeDataResolver
	{
		string Id { get; }
		ResolverManager ResolverManager { get; set; }

		object GetValue(string data, RuntimeDataValueInfo valueInfo);
		void SetValue(string data, RuntimeDataValueInfo valueInfo, object value);
		void Commit();
	}
}
