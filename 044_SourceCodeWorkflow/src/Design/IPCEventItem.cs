using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Default event item for IPC events.
	/// </summary>
	public class IPCEventItem : EventItem
	{
		/// <summary>
		/// Prepares the default code files for this event item.
		/// </summary>
		protected override void PrepareCodeFiles()
		{
			//Resolve Code Files
			if (this.Extender != null && this.Extender.Process != null && this.Extender.CodeFiles.Count == 0)
			{
				// Default code files come from the Design.IPCEventItem\Default location, and are
				// only loaded when the extender has none yet, so existing files are never replaced
				// or duplicated.
				CodeFileResolver codeFileResolver = new CodeFileResolver(this.Extender, @"Design.IPCEventItem\Default");
				System.Collections.Generic.IList<CodeFile> fileList = codeFileResolver.GetCodeFilesFromDisk();

				foreach (CodeFile codeFile in fileList)
				{
					this.Extender.CodeFiles.Add(codeFile);
				}
			}
		}

		/// <summary>
		/// Creates a default event item with the WindowsWorkflowExtender
		/// </summary>
		public IPCEventItem(): this(ExtenderOutputType.WindowsWorkflow)
		{ 

		}

		/// <summary>
		/// Creates a default IPC event item with the desired output type
		/// </summary>
		/// <param name="outputType"></param>
		public IPCEventItem(ExtenderOutputType outputType)
		{
			// Output types other than these two leave Extender unset, and PrepareCodeFiles then
			// does nothing.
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
    }
}
