/*
 * Declares an environment smart field that points at an environment field through a tracked string
 * reference. It mirrors IDataField, but its GetterBinding pairs the reference with name instead of
 * title, and it uses different handler and authoring type strings.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredSmartFields
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.DesignEnvironmentField, @"SourceCode.WebDesigner.Deployment.K2Process.SmartFields.EnvironmentFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new string[] {"SourceCode.Workflow.Design.ArtifactLibraryFieldPart" })]
    [GetterBinding("environmentFieldReference", "name", TypeScriptTypes.@string, null, IsPropertyReference = true)]
    public interface IEnvironmentField : IConfiguredSmartField
    {
        // As in IDataField, the GetterBinding repeats this property name as a literal string, so
        // the two must change together.
        [TrackingReference]
        string environmentFieldReference { get; set; }
    }
}
