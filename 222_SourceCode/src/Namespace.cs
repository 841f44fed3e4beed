// Files of this part import these namespaces but use none of their types, and no assembly of the
// build declares them; these declarations give those using directives their namespaces.
namespace SourceCode.Expressions.Sceil.Build
{
}

namespace SourceCode.Expressions.Sceil.Definitions.TypeResolvers
{
}

namespace SourceCode.HostClientAPI
{
}

namespace SourceCode.ResolverFramework
{
}
