/*
 * Destination rule that chooses its extender from an output type and, when the extender's process
 * has no code files yet, fills them from the disk templates found by CodeFileResolver.
 */
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using System.Windows;

namespace SourceCode.Workflow.Design
{
    public class DefaultDestinationRule : SourceCode.Workflow.Authoring.DestinationRule
    {
        /// <summary>
        /// The parameterless form always produces a Windows Workflow extender.
        /// </summary>
        public DefaultDestinationRule()
            : this(ExtenderOutputType.WindowsWorkflow)
        {
        }

        public DefaultDestinationRule(ExtenderOutputType outputType)
            : base()
        {
            // Only WindowsWorkflow and Code assign an extender; any other value leaves Extender as
            // the base constructor set it.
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
        /// Prepares the code files for the given design.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            CodeFileResolver codeFileResolver;

            // The Count check means templates are loaded only into an empty collection, so code
            // files already present are never replaced or duplicated.
            if ((Extender.Process != null) && (Extender.CodeFiles.Count == 0))
            {
                // The collection name resolves to two nested folders below the extender's
                // language, type and culture folders; the using block disposes the resolver once
                // the files are copied.
                using (codeFileResolver = new CodeFileResolver(Extender, @"Design.DefaultDestinationRule\DestinationRule"))
                {
                    foreach (CodeFile codeFile in codeFileResolver.GetCodeFilesFromDisk())
                    {
                        Extender.CodeFiles.Add(codeFile);
                    }
                }
            }
        }
    }
}
