/*
 * Enumerations for parameter shape, project language, parameter direction and calling convention.
 */
namespace SourceCode.ServiceObjectModel.Core.Metadata
{
	public enum Types
	{
		Flat = 0,
		TableStructure = 1,
		Structure = 2,
	}

	public enum ProjectType
	{
		CSharp = 0,
		VBNET = 1
	}

	public enum Direction
	{
		In = 1,
		Out = 2,
		InOut = 3,
	}

	public enum CallingConvention
	{
		Async = 0,
		Sync = 1,
	}
}
