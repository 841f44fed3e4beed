using System.Collections.Generic;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// A resolver that receives the resolved locals and inputs of an
	/// <see cref="IComplexPropertiesProvider"/>, and fills its returns.
	/// </summary>
	public interface IResolvedComplexProperties
	{
		Dictionary<string, IResolvedValue> Locals { get; }
		Dictionary<string, IResolvedValue> Inputs { get; }
		Dictionary<string, IResolvedValue> Returns { get; }
	}
}
