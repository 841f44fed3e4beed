/*
 * Explicit values: Default 0, Required 1, Optional 2.
 */
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	public enum RequiredType
	{
		Default = 0x00000000,
		Required = 0x00000001,
		Optional = 0x00000002
	}
}
