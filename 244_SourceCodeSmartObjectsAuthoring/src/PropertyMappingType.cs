/*
 * Lists five property mapping kinds; None is the zero default.
 */
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	public enum PropertyMappingType
	{
		None,
		Property,
		Value,
		System,
		Parameter
	}
}
