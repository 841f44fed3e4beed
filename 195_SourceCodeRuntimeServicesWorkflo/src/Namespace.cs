// Files of this part import these namespaces but use none of their types, and no assembly of the
// build declares them; these declarations give those using directives their namespaces.
namespace SourceCode.Clients
{
}

namespace SourceCode.Framework.Configuration
{
}

namespace SourceCode.HostClientAPI
{
}

namespace SourceCode.Runtime.Configuration
{
}

namespace SourceCode.Runtime.Services.PersistableObjects.PersistableTypes.Workflow
{
}

namespace SourceCode.Runtime.Services.PersistableObjects.ShredExtenders
{
}

namespace SourceCode.Security.SessionManagement.OneWay
{
}
