/*
 * Exception rule whose extender is chosen by output type. WindowsWorkflow, the default, uses
 * WindowsWorkflowExtender; Code uses CodeExtender; any other value assigns none here.
 */
namespace SourceCode.Workflow.Design
{
	using SourceCode.Workflow.Authoring;

	public class DefaultExceptionRule : ExceptionRule
	{
		public DefaultExceptionRule() : this(ExtenderOutputType.WindowsWorkflow) { }
		public DefaultExceptionRule(ExtenderOutputType outputType)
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
			// Template code files are loaded from disk only when the extender has a process and no
			// code files yet. The using block disposes the resolver afterwards.
			if (this.Extender.Process != null)
			{
				if (this.Extender.CodeFiles.Count == 0)
				{
					using (CodeFileResolver resolver = new CodeFileResolver(this.Extender, "Design.DefaultExceptionRule\\ExceptionRule"))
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
