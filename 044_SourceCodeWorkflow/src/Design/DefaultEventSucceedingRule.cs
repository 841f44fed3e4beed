using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// An <see cref="EventSucceedingRule"/> capable of producing it's <see cref="Extender"/> in different formats
    /// </summary>
    public class DefaultEventSucceedingRule : EventSucceedingRule
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultEventSucceedingRule"/> class
        /// </summary>
        public DefaultEventSucceedingRule()
            : this(ExtenderOutputType.WindowsWorkflow)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultEventSucceedingRule"/> class
        /// </summary>
        /// <param name="outputType">A value indicating the output type of the extender to initialize</param>
        public DefaultEventSucceedingRule(ExtenderOutputType outputType)
            : base()
        {
            // Any other output type leaves Extender as the base constructor set it.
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

        #endregion

        protected override void PrepareCodeFiles()
        {
            // Files are loaded only for an extender attached to a process that has none yet, so
            // existing or edited files are never replaced or duplicated.
            if ((Extender.Process != null) && (Extender.CodeFiles.Count == 0))
            {
                // The resolver is disposed once the files have been copied into the extender.
                using (CodeFileResolver resolver = new CodeFileResolver(Extender, "Design.DefaultEventSucceedingRule\\SucceedingRule"))
                {
                    foreach (CodeFile file in resolver.GetCodeFilesFromDisk())
                    {
                        Extender.CodeFiles.Add(file);
                    }
                }
            }
        }
    }
}
