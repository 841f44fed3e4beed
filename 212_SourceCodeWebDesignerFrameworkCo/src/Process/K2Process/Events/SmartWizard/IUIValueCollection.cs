namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.SmartWizard
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
    using System.Collections.Generic;

    /// <summary>
    /// Configuration describing UI values
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.UIValueCollection)]
    public interface IUIValueCollection : IValidatedComponent
    {
        /// <summary>
        /// Gets or sets dictionary of model control name + index and the associated control values
        /// </summary>
        [PropertyDefinition(IsComponent = false)]
        [TypeScriptOptional]
        Dictionary<string, IExpression> values { get; set; }
    }
}
