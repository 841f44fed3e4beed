// Files of this part import these namespaces but use none of their types, and no assembly of the
// build declares them; these declarations give those using directives their namespaces.
namespace SourceCode.ServiceObjectModel.Builder
{
}

namespace SourceCode.ServiceObjectModel.Builder.Classes
{
}

namespace SourceCode.ServiceObjectModel.Core.Remoting.Protocols
{
}

namespace SourceCode.ServiceObjectModel.Core.XmlSerialization
{
}

namespace SourceCode.ServiceObjectModel.Editor
{
}

namespace SourceCode.ServiceObjectModel.SDK
{
}

namespace SourceCode.ServiceObjectModel.Server.Runtime.Exceptions
{
}
