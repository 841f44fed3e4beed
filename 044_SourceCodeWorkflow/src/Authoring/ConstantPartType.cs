/*
 * Which process value, folio or name, a constant field part supplies.
 */
namespace SourceCode.Workflow.Authoring
{
	public enum ConstantPartType
	{
		ProcessFolio = 1,
		ProcessName = 2,
	}
}
