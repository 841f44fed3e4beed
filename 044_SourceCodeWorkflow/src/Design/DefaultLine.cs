/*
 * Concrete Line that adds only a public parameterless constructor.
 */
namespace SourceCode.Workflow.Design
{
	using SourceCode.Workflow.Authoring;
	
	public class DefaultLine : Line
	{
		public DefaultLine() { }
	}
}
