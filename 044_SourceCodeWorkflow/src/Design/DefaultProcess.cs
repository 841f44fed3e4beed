/*
 * Concrete Process that adds only a public parameterless constructor.
 */
namespace SourceCode.Workflow.Design
{
	using System.Windows.Forms;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Framework;

	public class DefaultProcess: Process
	{
		public DefaultProcess() {}
	}
}
