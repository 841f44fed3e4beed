/*
 * Bit flags, combinable with |, picking which kinds of type to ignore; None is zero.
 */
using System;

namespace SourceCode.SmartObjects.Services.Endpoints.Common
{
	[Flags]
	public enum JsonDeserializerContractResolverIgnoreTypes
	{
		None			= 0x0,
		Interfaces		= 0x2,
		Objects			= 0x4,
		AbstractClasses	= 0x8,
	}
}
