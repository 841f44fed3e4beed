/*
 * Preceding rule that picks its extender by output type. WindowsWorkflow, the default, gives
 * WindowsWorkflowExtender; Code gives CodeExtender; other values assign none.
 */
namespace SourceCode.Workflow.Design
{
	using SourceCode.Workflow.Authoring;
	
	public class DefaultPrecedingRule : PrecedingRule
	{
		public DefaultPrecedingRule() : this(ExtenderOutputType.WindowsWorkflow) { }
		public DefaultPrecedingRule(ExtenderOutputType outputType)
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
			// The template code files are added only when the extender has a process and its code
			// file list is still empty. The using block disposes the resolver.
			if (this.Extender.Process != null)
			{
				if (Extender.CodeFiles.Count == 0)
				{
					using (CodeFileResolver resolver = new CodeFileResolver(this.Extender, "Design.DefaultPrecedingRule\\PrecedingRule"))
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
