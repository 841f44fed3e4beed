/*
 * Sets up a server event item whose extender is chosen by the requested output type, then fills
 * that extender's code files from disk on demand. Both workflow extenders are given C# as their
 * language. Code files are loaded only when the extender has a process and no files yet.
 */
using SourceCode.Workflow.Authoring;
using System.Diagnostics;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Server event.
    /// </summary>
    public class ServerEventItem : EventItem
    {
        /// <summary>
        /// Initializes a new instance of the ServerEventItem class.
        /// </summary>
        public ServerEventItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ServerEventItem class.
        /// </summary>
        /// <param name="extenderOutputType">Output type of the extender.</param>
        public ServerEventItem(ExtenderOutputType extenderOutputType)
        {
            // Output types other than these three assign no extender in this constructor.
            switch (extenderOutputType)
            {
                case ExtenderOutputType.WindowsWorkflow:
                    this.Extender = new WindowsWorkflowExtender();
                    (this.Extender as WindowsWorkflowExtender).Language = SourceCode.Framework.SupportedLanguages.CSharp;
                    break;
                case ExtenderOutputType.Code:
                    this.Extender = new CodeExtender();
                    break;
                case ExtenderOutputType.WindowsWorkflow4:
                    this.Extender = new WindowsWorkflow4Extender();
                    (this.Extender as WindowsWorkflow4Extender).Language = SourceCode.Framework.SupportedLanguages.CSharp;
                    break;
            }
        }

        /// <summary>
        /// Prepare code files.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            // Without a process there is nothing to resolve files against, so preparation does
            // nothing.
            if (this.Extender.Process != null)
            {
                // Loading only into an empty collection keeps repeated calls from adding the same
                // files twice.
                if (this.Extender.CodeFiles.Count == 0)
                {
                    // The using block disposes the resolver once the files have been read.
                    using (CodeFileResolver codeFileResolver = new CodeFileResolver(this.Extender, "Design.ServerEventItem\\EventItem"))
                    {
                        foreach (CodeFile codeFile in codeFileResolver.GetCodeFilesFromDisk())
                        {
                            this.Extender.CodeFiles.Add(codeFile);
                        }
                    }
                }
            }
        }
    }
}
