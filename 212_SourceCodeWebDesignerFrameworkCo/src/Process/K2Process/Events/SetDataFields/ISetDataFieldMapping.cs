/*
 * Describes one data-field assignment: a tracked, required reference to the target field and an
 * IExpression value. IData in the event-platform classes holds a list of these.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.SetDataFields
{
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.K2ProcessSetDataField)]
    [GetterBinding("dataFieldReference", "title", TypeScriptTypes.@Array, null, IsPropertyReference = true)]
    public interface ISetDataFieldMapping : IValidatedComponent
    {
        /// <summary>
        /// The class-level binding reads "title" through this reference, passing null in place of a
        /// result name.
        /// </summary>
        [TrackingReference]
        [RequiredProperty]
        string dataFieldReference { get; set; }

        [PropertyDefinition(IsComponent = true)]
        IExpression value { get; set; }
    }
}
