/*
 * Process finish rule whose extender type is chosen at construction, WindowsWorkflow by default.
 * Its code files are loaded once from disk under the FinishRule key.
 */
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    public class DefaultProcessFinishRule : ProcessFinishRule
    {
        public DefaultProcessFinishRule() : this(ExtenderOutputType.WindowsWorkflow)
        { }

        /// <summary>
        /// Only WindowsWorkflow and Code are handled; any other output type leaves Extender as the
        /// base constructor set it.
        /// </summary>
        public DefaultProcessFinishRule(ExtenderOutputType outputType)
        {
            switch (outputType)
            {
                case ExtenderOutputType.WindowsWorkflow:
                    Extender = new WindowsWorkflowExtender();
                    break;

                case ExtenderOutputType.Code:
                    Extender = new CodeExtender();
                    break;
            }
        }

        protected override void PrepareCodeFiles()
        {
            if (Extender.Process != null && Extender.CodeFiles.Count == 0)
            {
                // Files load only when a process is attached and no code files exist yet. The
                // using block disposes the resolver once the files are read.
                using (CodeFileResolver codeResolver = new CodeFileResolver(this.Extender, "Design.DefaultProcessFinishRule\\FinishRule"))
                {
                    foreach (CodeFile item in codeResolver.GetCodeFilesFromDisk())
                        Extender.CodeFiles.Add(item);
                }
            }
        }
    }
}
