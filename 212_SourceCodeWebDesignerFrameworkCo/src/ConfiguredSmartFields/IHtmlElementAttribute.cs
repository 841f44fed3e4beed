/*
 * Declares a name and value string pair that extends IValidatedComponent directly and shares the
 * smart field JSON path. Its Component attribute names no handler type.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredSmartFields
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.HTMLElementAttribute)]
    public interface IHtmlElementAttribute : IValidatedComponent
    {
        string name { get; set; }
        string value { get; set; }
    }
}
