// QueryBuilderHelper.cs, SqlQueryBuilderHelper.cs and ServiceObjectDefinitionStore.cs import these
// namespaces but use none of their types, and no assembly they reference declares them; these
// declarations give those using directives their namespaces.
namespace SourceCode.SmartObjects.Interfaces
{
}

namespace SourceCode.SmartObjects.Services.ServiceSDK.Config
{
}

namespace SourceCode.SmartObjects.Services.ServiceSDK.Exceptions
{
}
