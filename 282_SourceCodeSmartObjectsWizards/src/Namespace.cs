// Files of the SmartObject wizards import these namespaces but use none of their types; these
// declarations give those using directives their namespaces.
namespace SourceCode.SmartObjects.Authoring.MethodService {}
namespace SourceCode.SmartObjects.Management.Server {}
namespace SourceCode.SmartObjects.Wizards.XmlHelpers {}
namespace SourceCode.HostClientAPI {}
namespace SourceCode.SmartObjects.Wizards.Methods.Pages.Wizards.Method.Parameters {}
namespace SourceCode.Workflow.VisualDesigners.QueryBuilder.Controls {}
namespace SourceCode.Workflow.WizardFramework.SOExtension {}
