namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.SmartWizard
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using System.Collections.Generic;

    /// <summary>
    /// Interface definition for the Smart Wizard event.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.jalteTecWizardEventItemHandler, "SourceCode.WebDesigner.Deployment.K2Process.Events.SmartWizards.SmartWizardEventItemHandler, SourceCode.WebDesigner.Deployment.K2Process, Version = 4.0.0.0, Culture = neutral, PublicKeyToken = 16a2c5aaaa1b130d", AuthoringTypes = new string[] { "SourceCode.WebDesigner.Deployment.K2Process.Events.SmartWizards.JalteTecWizardEventItem" })]
    public interface ISmartWizardConfiguration : IEventConfiguration
    {
        /// <summary>
        /// Gets or sets Control values for this instance of the wizard.
        /// </summary>
        [PropertyDefinition(IsComponent = false)]
        Dictionary<string, IControlValueCollection> controlValues { get; set; }

        /// <summary>
        /// Gets or sets the references added to this instance
        /// </summary>
        [TypeScriptOptional]
        List<string> itemReferences { get; set; }

        /// <summary>
        /// Gets or sets list of datafields configured on the Smart Wizard
        /// </summary>
        [TypeScriptOptional]
        List<string> dataFields { get; set; }

        /// <summary>
        /// Gets or sets first load validation to ensure when updated, the HTML is never being loaded twice.
        /// </summary>
        [ClientSideOnly]
        [TypeScriptOptional]
        bool firstLoadEvaluated { get; set; }
    }
}
