/*
 * Declares a smart-wizard property mapper on the base wizard control. It holds mapper rows,
 * groupings and a list of property descriptions, with an optional heading, icon and
 * mapToDataFields flag.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls {
    [Component((LookupTypes)60010)]
    [GenerateCode(@"ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    public interface ISmartWizardPropertyMapper:ISmartWizardControl {
        [TypeScriptOptional]
        string heading { get; set; }

        [TypeScriptOptional]
        string icon { get; set; }

        [PropertyDefinition(IsComponent = true), TypeScriptOptional]
        List<IPropertyMapperRow> rows { get; set; }

        /// <summary>
        /// groupings has the same IPropertyMapperRow element type as rows but is not flagged
        /// IsComponent.
        /// </summary>
        [TypeScriptOptional]
        List<IPropertyMapperRow> groupings { get; set; }

        [TypeScriptOptional]
        bool mapToDataFields { get; set; }

        /// <summary>
        /// properties carries no attribute, and its elements are the property descriptions declared
        /// in ISmartWizardPropertyMapperProperty.
        /// </summary>
        List<ISmartWizardPropertyMapperProperty> properties { get; set; }
    }
}
