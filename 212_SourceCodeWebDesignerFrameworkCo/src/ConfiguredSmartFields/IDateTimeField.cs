/*
 * Declares a date-time smart field that holds one DateTime value. Its Component attribute binds it
 * to a handler type named in an assembly-qualified string.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredSmartFields
{

    [GenerateCode(@"ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.DesignDateTimeField, @"SourceCode.WebDesigner.Deployment.K2Process.SmartFields.DateTimeHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    public interface IDateTimeField : IConfiguredSmartField
    {
        /// <summary>
        /// DateTime is a value type, so the C# side always holds a value (DateTime.MinValue by
        /// default) even though the property is flagged TypeScriptOptional.
        /// </summary>
        [TypeScriptOptional]
        DateTime dateTime { get; set; }
    }
}
