/*
 * Declares a formula smart field whose single required value is an IExpression. Its Component
 * attribute binds it to a handler type string and one authoring type string.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System;



namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredSmartFields
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.DesignFormulaField, @"SourceCode.WebDesigner.Deployment.K2Process.SmartFields.FormulaFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new string[] {"SourceCode.Workflow.Expressions.Design.ExpressionFieldPart"})]
    public interface IFormulaField : IConfiguredSmartField
    {
        // The value is an expression object, not text; the two response expressions use the same
        // IExpression type for their operand values.
        IExpression value { get; set; }
    }
}
