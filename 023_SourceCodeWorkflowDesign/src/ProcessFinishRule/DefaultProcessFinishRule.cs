using System.Diagnostics;
using System.Security.Permissions;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.ProcessFinishRule
{
    /// <summary>
    /// This class is used to extend the designer functionality
    /// </summary>
    public class DefaultProcessFinishRule : SourceCode.Workflow.Authoring.ProcessFinishRule
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultProcessFinishRule"/> class.
        /// </summary>
        public DefaultProcessFinishRule()
            : this(ExtenderOutputType.WindowsWorkflow)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultProcessFinishRule" /> class.
        /// </summary>
        /// <param name="outputType">The process type.</param>
        private DefaultProcessFinishRule(ExtenderOutputType outputType)
        {
            // Only the public constructor calls this, always with WindowsWorkflow; any other
            // output type leaves Extender unset.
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

        /// <summary>
        /// Prepares the code files for adding to the process folder and defered process.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            // Skips loading when no process is attached, and never reloads once files exist, so
            // repeated calls do not add duplicates.
            if (this.Extender.Process != null && this.Extender.CodeFiles.Count == 0)
            {
                // The resolver is disposed after the files are read; the path names the folder the
                // finish rule's code files come from.
                using (CodeFileResolver resolver = new CodeFileResolver(this.Extender, "Design.DefaultProcessFinishRule\\FinishRule"))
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
