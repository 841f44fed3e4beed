namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.SetFolio
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;

    /// <summary>
    /// Interface definition for the Set folio event.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.k2SetFolioEventItemHandler, "SourceCode.WebDesigner.Deployment.K2Process.Events.SetFolio.SetFolioEventItemHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    public interface ISetFolioConfiguration : IEventConfiguration
    {
        /// <summary>
        /// Gets or sets the folio field to use
        /// </summary>
        [TypeScriptOptional]
        IExpression folioField { get; set; }
    }
}
