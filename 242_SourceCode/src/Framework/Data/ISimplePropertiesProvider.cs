using System.Collections.Generic;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// A provider with named values that are resolved before its own resolver runs.
	/// </summary>
	public interface ISimplePropertiesProvider
	{
		Dictionary<string, IRuntimeDataProvider> Properties { get; }
	}
}
