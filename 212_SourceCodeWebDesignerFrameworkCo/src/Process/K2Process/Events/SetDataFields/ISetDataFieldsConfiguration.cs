namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.SetDataFields
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using System.Collections.Generic;

    /// <summary>
    /// Interface definition for the Set data fields event
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.SetDataFieldsEventItemHandler, "SourceCode.WebDesigner.Deployment.K2Process.Events.SetDataFields.SetDataFieldsEventItemHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    public interface ISetDataFieldsConfiguration : IEventConfiguration
    {
        /// <summary>
        /// Gets or sets mappings
        /// </summary>
        [PropertyDefinition(IsComponent = true)]
        List<ISetDataFieldMapping> mappings { get; set; }
    }
}
