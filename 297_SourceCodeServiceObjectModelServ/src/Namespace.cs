// Files of this part import these namespaces but use none of their types, and no assembly of the
// build declares them; these declarations give those using directives their namespaces.
namespace SourceCode.ServiceObjectModel.Core.Remoting.Intercepts
{
}

namespace SourceCode.ServiceObjectModel.Server.StubClasses
{
}
