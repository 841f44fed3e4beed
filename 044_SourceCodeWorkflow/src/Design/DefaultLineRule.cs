/*
 * Line rule that picks its extender by output type: WindowsWorkflowExtender by default,
 * CodeExtender for Code, and none for any other value.
 */
namespace SourceCode.Workflow.Design
{
	using SourceCode.Workflow.Authoring;
	
	public class DefaultLineRule : LineRule
	{
		public DefaultLineRule() : this(ExtenderOutputType.WindowsWorkflow) { }
		public DefaultLineRule(ExtenderOutputType outputType)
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
			// Code files are read from the LineRule template folder only once, when a process is
			// attached and the extender holds none; the resolver is disposed after use.
			if (this.Extender.Process != null)
			{
				if (this.Extender.CodeFiles.Count == 0)
				{
					using (CodeFileResolver resolver = new CodeFileResolver(this.Extender, "Design.DefaultLineRule\\LineRule"))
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
