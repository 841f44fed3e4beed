using System.Collections.Generic;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// A resolver that receives the resolved values of an <see cref="ISimplePropertiesProvider"/>.
	/// </summary>
	public interface IResolvedSimpleProperties
	{
		Dictionary<string, IResolvedValue> Properties { get; }
	}
}
