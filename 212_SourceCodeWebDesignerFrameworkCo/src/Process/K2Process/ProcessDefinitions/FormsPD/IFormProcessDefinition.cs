namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.ProcessDefinitions.FormsPD
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;

    /// <summary>
    /// Defines a Forms processes model
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.FormProcessDefinition)]
    public interface IFormProcessDefinition : IK2ProcessDefinition
    {
        /// <summary>
        /// Gets or sets a Deployment LayoutId for the form populated when the form is designed.
        /// </summary>
        string formSystemName { get; set; }

        /// <summary>
        /// Gets or sets a Deployment TaskName or Client Event Name for the forn populated when the form
        /// is designed.
        /// </summary>
        string formDisplayName { get; set; }
    }
}
