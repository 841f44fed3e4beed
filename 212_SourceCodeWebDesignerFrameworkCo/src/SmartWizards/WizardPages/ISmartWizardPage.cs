/*
 * Describes a wizard page that extends IWizardPage. It adds optional controls and rows, required
 * header, title and name strings, and an optional onLoad string.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls;
using SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardPage)]

    public interface ISmartWizardPage : IWizardPage, IValidatedComponent, IComponent
    {
        /// <summary>
        /// CustomArrayItemResolver binds item resolution to the type property and names
        /// SmartWizardControlResolver as the resolver class. This lets one list declared as
        /// ISmartWizardControl hold items resolved per type, and ISmartWizardRow uses the same
        /// setup for its controls.
        /// </summary>
        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = true)]
        [CustomArrayItemResolver(PropertyBinding = "type", ResolverClass = typeof(SmartWizardControlResolver))]
        List<ISmartWizardControl> controls { get; set; }

        [TypeScriptOptional]
        List<ISmartWizardRow> rows { get; set; }

        [RequiredProperty]
        string header { get; set; }

        [RequiredProperty]
        string title { get; set; }

        [RequiredProperty]
        string name { get; set; }

        [TypeScriptOptional]
        string onLoad { get; set; }
    }
}
