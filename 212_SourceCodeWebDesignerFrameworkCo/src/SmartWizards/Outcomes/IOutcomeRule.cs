/*
 * Describes an outcome rule as a component. It holds a left value, an operator value and a right
 * value, plus two lists of outcomes: one for the true case and one for the false case. All five
 * members are marked required.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.Outcomes
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardOutcomeRule)]
    public interface IOutcomeRule : IValidatedComponent, IComponent
    {
        [RequiredProperty]
        string left { get; set; }

        [RequiredProperty]
        string operatorValue { get; set; }

        [RequiredProperty]
        string right { get; set; }

        /// <summary>
        /// Unlike the component lists in IDefaultLoad and ISmartObjectMapping, neither outcome list
        /// carries PropertyDefinition(IsComponent = true).
        /// </summary>
        [RequiredProperty]
        List<IOutcome> trueOutcomes { get; set; }

        [RequiredProperty]
        List<IOutcome> falseOutcomes { get; set; }
    }
}
