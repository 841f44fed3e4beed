/*
 * Holds a smart wizard's exception settings as an optional list of controls. The definition
 * exposes it through its exceptions property.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.Exceptions
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages;
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls;
    using System.Collections.Generic;

    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardExceptions)]
    public interface ISmartWizardExceptions : IValidatedComponent
    {
        /// <summary>
        /// The list is declared with the ISmartWizardControl interface. CustomArrayItemResolver
        /// names SmartWizardControlResolver and binds it to each item's type property, which is how
        /// an item's concrete control type is identified.
        /// </summary>
        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = true)]
        [CustomArrayItemResolver(ResolverClass = typeof(SmartWizardControlResolver), PropertyBinding = "type")]
        List<ISmartWizardControl> controls { get; set; }
    }
}
