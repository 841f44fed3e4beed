/*
 * Declares a smart field that holds one required reference string. Its Component attribute binds
 * it to a handler type named by an assembly-qualified string.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredSmartFields
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.DesignClientEventConfigurationActionReferenceField, @"SourceCode.WebDesigner.Deployment.K2Process.SmartFields.ReferenceFields.ClientEventConfigurationActionReferenceFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    public interface IClientEventConfigurationActionReferenceField : IConfiguredSmartField
    {
        /// <summary>
        /// Unlike dataFieldReference and environmentFieldReference, this reference is not flagged
        /// TrackingReference or TypeScriptOptional.
        /// </summary>
        string reference { get; set; }
    }

}
