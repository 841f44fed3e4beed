namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.SmartWizard
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
    using System.Collections.Generic;

    /// <summary>
    /// Configuration describing control values for an individual control within a Smart Wizard.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.SecurityControlValueCollection)]
    public interface ISecurityControlValueCollection : IValidatedComponent
    {
        /// <summary>
        /// Gets or sets value set against a control.
        /// </summary>
        [PropertyDefinition(IsComponent = true)]
        IExpression user { get; set; }

        /// <summary>
        /// Gets or sets the user type
        /// </summary>
        int userType { get; set; }

        /// <summary>
        /// Gets or sets the permissions
        /// </summary>
        List<string> permissions { get; set; }
    }
}
