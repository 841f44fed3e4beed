/*
 * Declares a data smart field that points at a data field through a tracked string reference. Its
 * GetterBinding attribute pairs dataFieldReference with the name title, a string TypeScript type
 * and a null fourth argument, and sets IsPropertyReference to true.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System;



namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredSmartFields
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.DesignDataField, @"SourceCode.WebDesigner.Deployment.K2Process.SmartFields.DataFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new string[] {"SourceCode.Workflow.Design.DataFieldPart" })]
    [GetterBinding("dataFieldReference", "title", TypeScriptTypes.@string, null, IsPropertyReference = true)]
    public interface IDataField : IConfiguredSmartField
    {
        // GetterBinding repeats this property name as a literal string, so renaming the property
        // means updating the attribute too.
        [TrackingReference]
        string dataFieldReference { get; set; }
    }
}
