/*
 * Succeeding rule that picks its extender by output type. WindowsWorkflow, the default, yields
 * WindowsWorkflowExtender; Code yields CodeExtender; other values assign none.
 */
namespace SourceCode.Workflow.Design
{
	using SourceCode.Workflow.Authoring;
	
	public class DefaultSucceedingRule : SucceedingRule
	{
		public DefaultSucceedingRule() : this(ExtenderOutputType.WindowsWorkflow) { }
		public DefaultSucceedingRule(ExtenderOutputType outputType)
		{
			switch (outputType)
			{
				case ExtenderOutputType.WindowsWorkflow:
					this.Extender = new WindowsWorkflowExtender();
					break;
				case ExtenderOutputType.Code:
					this.Extender = new CodeExtender();
					break;
			}
		}

		protected override void PrepareCodeFiles()
		{
			// Code files come from the SucceedingRule template folder and are added only once,
			// when a process is attached and the extender's list is empty. The resolver is
			// disposed after use.
			if (this.Extender.Process != null)
			{
				if (this.Extender.CodeFiles.Count == 0)
				{
					using (CodeFileResolver resolver = new CodeFileResolver(this.Extender, "Design.DefaultSucceedingRule\\SucceedingRule"))
					{
						foreach (CodeFile codeFile in resolver.GetCodeFilesFromDisk())
						{
							this.Extender.CodeFiles.Add(codeFile);
						}
					}
				}
			}
		}
	}
}
