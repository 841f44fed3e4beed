/*
 * Describes one row of a property mapper. It has four required strings for the key, row title,
 * type and type icon. It also has optional flags, a component-marked value collection and an
 * optional list of parent groupings.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.SmartWizard;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardPropertyMapperRow)]
    public interface IPropertyMapperRow : IValidatedComponent, IComponent
    {
        [RequiredProperty]
        string key { get; set; } // String  E.g. 'Folder_Path'

        [RequiredProperty]
        string rowTitle { get; set; } // String  E.g. 'Folder Path'

        [RequiredProperty]
        string type { get; set; } // String  E.g. 'text'

        [RequiredProperty]
        string typeIcon { get; set; } // String  E.g. 'fa fa-font'

        [TypeScriptOptional]
        bool locked { get; set; } // Boolean

        [TypeScriptOptional]
        bool altered { get; set; } // Boolean

        /// <summary>
        /// The @ prefix lets required serve as the member name, since required is a contextual
        /// keyword in newer C#.
        /// </summary>
        [TypeScriptOptional]
        bool @required { get; set; } // Boolean

        /// <summary>
        /// value is marked as a component but carries neither RequiredProperty nor
        /// TypeScriptOptional.
        /// </summary>
        [PropertyDefinition(IsComponent = true)]
        IPropertyMapperRowValueCollection value { get; set; }

        [TypeScriptOptional]
        List<string> parentGroupings { get; set; }

        /// <summary>
        /// isParameter and isReturnProperty are separate bools, so nothing in this interface stops
        /// both from being true.
        /// </summary>
        [TypeScriptOptional]
        bool isParameter { get; set; } // Boolean

        [TypeScriptOptional]
        bool isReturnProperty { get; set; } // Boolean
    }
}
