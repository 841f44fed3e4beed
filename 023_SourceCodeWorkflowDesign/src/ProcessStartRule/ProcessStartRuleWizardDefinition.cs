/*
 * A default process start rule chooses its extender from an output type. When that extender has a
 * process but no code files yet, it fills the code files from disk through a CodeFileResolver
 * under a fixed start-rule path. A matching property wizard definition adds only the start-rule
 * image attribute.
 */
using System.Resources;

using SourceCode.Configuration;
using SourceCode.Framework.Design;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.ProcessStartRule;
using SourceCode.Framework;



namespace SourceCode.Workflow.Design.ProcessStartRule
{
    #region DefaultProcessStartRule
    public class DefaultProcessStartRule : SourceCode.Workflow.Authoring.ProcessStartRule
    {
        #region Construction / Clean-up
        /// <summary>
        /// Public construction always goes through the Windows Workflow extender.
        /// </summary>
        public DefaultProcessStartRule()
            : this(ExtenderOutputType.WindowsWorkflow)
        { }

        private DefaultProcessStartRule(ExtenderOutputType outputType)
            : base()
        {
            // Only the two listed output types set Extender here; any other value leaves Extender
            // as it stood after base().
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
        #endregion

        #region Methods
        protected override void PrepareCodeFiles()
        {
            // Nothing loads while no process is attached or once code files exist, so calling this
            // more than once does not add duplicates.
            if (this.Extender.Process != null && this.Extender.CodeFiles.Count == 0)
            {
                // The using block disposes the resolver as soon as the files are copied into the
                // extender.
                using (CodeFileResolver resolver = new CodeFileResolver(this.Extender, @"Design.DefaultProcessStartRule\StartRule"))
                {
                    foreach (CodeFile codeFile in resolver.GetCodeFilesFromDisk())
                        this.Extender.CodeFiles.Add(codeFile);
                }
            }
        }
        #endregion
    }
    #endregion

    #region DefaultProcessStartRuleWizardDefinition
    [K2Image(typeof(ProcessStartRuleWizardImage))]
    public class DefaultProcessStartRuleWizardDefinition : PropertyWizardDefinition
    {
        #region Constructors
        public DefaultProcessStartRuleWizardDefinition() : base() { }
        public DefaultProcessStartRuleWizardDefinition(PropertyWizardElement propertyWizardElement) : base(propertyWizardElement) { }
        #endregion
    }
    #endregion
}
