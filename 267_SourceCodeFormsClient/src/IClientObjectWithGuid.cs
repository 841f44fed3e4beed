/*
 * Lets code read an object's Guid without knowing its type.
 */
namespace SourceCode.Forms.Client
{
	using System;

	internal interface IClientObjectWithGuid
	{
		Guid Guid { get; }
	}
}
