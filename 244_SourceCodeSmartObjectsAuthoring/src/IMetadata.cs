/*
 * Declares a single read-only Metadata property exposing a MetaDataDefinition.
 */
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	public interface IMetadata
	{
		MetaDataDefinition Metadata { get; }
	}
}
