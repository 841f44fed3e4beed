/*
 * Enumerates five default method kinds: Read, List, Report, UpdateRow and Load.
 */
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	public enum DefaultMethodType
	{
		Read,
		List,
		Report,
		UpdateRow,
		Load
	}
}
