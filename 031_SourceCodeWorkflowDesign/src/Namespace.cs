// Files of this part import these namespaces but use none of their types, and no assembly of the
// build declares them; these declarations give those using directives their namespaces.
namespace SourceCode.Framework.Assemblies
{
}

namespace SourceCode.Framework.CodeDom.Compiler
{
}

namespace SourceCode.Framework.Configuration
{
}

namespace SourceCode.ResolverFramework
{
}

namespace SourceCode.Workflow.Authoring.PropertyFramework
{
}

namespace SourceCode.Workflow.Authoring.Validation
{
}
