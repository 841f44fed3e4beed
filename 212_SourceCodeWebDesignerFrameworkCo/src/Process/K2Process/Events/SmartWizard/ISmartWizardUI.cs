namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.SmartWizard
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.ProcessDefinitions.FormsPD;
    using System.Collections.Generic;

    /// <summary>
    /// Smart Wizard UI
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.SmartWizardEventUI)]
    public interface ISmartWizardUI : IEventUI
    {
        /// <summary>
        /// Gets or sets a collection of key / value pairs of the UI values for the smart wizard
        /// </summary>
        [PropertyDefinition(IsComponent = false)]
        Dictionary<string, IUIValueCollection> savedUIValues { get; set; }
    }
}
