// Files of this assembly import these namespaces but use none of their types; these declarations
// give those using directives their namespaces.
namespace SourceCode.Hosting.Calculations {}
namespace SourceCode.Workflow.Serialization {}
namespace SourceCode.Workflow.UI.Component {}
