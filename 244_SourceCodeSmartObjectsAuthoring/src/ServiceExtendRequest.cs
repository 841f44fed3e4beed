/*
 * Enumerates three request kinds, Create, Update and Delete, numbered 0 to 2.
 */
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	public enum ServiceExtendRequest
	{
		Create,
		Update,
		Delete
	}
}
