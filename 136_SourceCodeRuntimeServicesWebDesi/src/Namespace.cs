// WebDesignerRuntimeService.cs imports these namespaces but uses none of their types; no assembly
// of the build holds them. These declarations give those using directives their namespaces.
namespace SourceCode.HostClientAPI
{
}

namespace SourceCode.Runtime.Administration.Core
{
}

namespace SourceCode.Workflow.Design
{
}
