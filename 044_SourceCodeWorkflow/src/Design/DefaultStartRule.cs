/*
 * Start rule that picks its extender by output type: WindowsWorkflowExtender by default,
 * CodeExtender for Code, and none for any other value.
 */
namespace SourceCode.Workflow.Design
{
	using SourceCode.Workflow.Authoring;
	
	public class DefaultStartRule : StartRule
	{
		public DefaultStartRule() : this(ExtenderOutputType.WindowsWorkflow) { }
		public DefaultStartRule(ExtenderOutputType outputType)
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
			// Template code files from the StartRule folder are loaded only when the extender has
			// a process and no code files yet; the resolver is disposed after the loop.
			if (this.Extender.Process != null)
			{
				if (this.Extender.CodeFiles.Count == 0)
				{
					using (CodeFileResolver resolver = new CodeFileResolver(this.Extender, "Design.DefaultStartRule\\StartRule"))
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
