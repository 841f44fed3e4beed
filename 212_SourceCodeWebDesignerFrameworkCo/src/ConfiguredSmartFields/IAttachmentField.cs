/*
 * Declares an attachment smart field with one optional url string. Its Component attribute ties
 * the design lookup type to a handler type given as an assembly-qualified string, not a type
 * reference, so the compiler does not check that name.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;



namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredSmartFields
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.DesignAttachmentField, @"SourceCode.WebDesigner.Deployment.K2Process.SmartFields.AttachmentFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    public interface IAttachmentField : IConfiguredSmartField
    {

        [TypeScriptOptional]
        string url { get; set; }
    }
}
