using System.Collections.Generic;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// A provider with locals and inputs that are resolved before its resolver runs, and returns
	/// that are written to their targets after it has run.
	/// </summary>
	public interface IComplexPropertiesProvider
	{
		Dictionary<string, IRuntimeDataProvider> Locals { get; }
		Dictionary<string, IRuntimeDataProvider> Inputs { get; }
		Dictionary<string, IRuntimeDataProvider> Returns { get; }
	}
}
