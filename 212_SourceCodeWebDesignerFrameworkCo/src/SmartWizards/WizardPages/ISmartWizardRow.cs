/*
 * Describes one row of controls, as held by a smart wizard page or accordion. It has an optional
 * list of controls and an optional CSS class string.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardPageRow)]
    public interface ISmartWizardRow : IValidatedComponent, IComponent
    {
        /// <summary>
        /// These controls use the same CustomArrayItemResolver setup as ISmartWizardPage.controls,
        /// binding to each item's type property with SmartWizardControlResolver.
        /// </summary>
        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = true)]
        [CustomArrayItemResolver(PropertyBinding = "type", ResolverClass = typeof(SmartWizardControlResolver))]
        List<ISmartWizardControl> controls { get; set; }

        [TypeScriptOptional]
        string cssClass { get; set; }
    }
}
