/*
 * Defines four action display choices, numbered 0 for None through 3 for Later.
 */
namespace SourceCode.Workflow.Wizards.Forms.Controls
{
	public enum ActionDisplayOptions
	{
		None = 0,
		Workflow = 1,
		Existing = 2,
		Later = 3
	}
}
