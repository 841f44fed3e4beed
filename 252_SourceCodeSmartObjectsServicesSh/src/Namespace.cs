// Definition/Groups.cs and Definition/MetaData.cs import these namespaces but use none of their
// types, and no assembly of the build declares them; these declarations give those using
// directives their namespaces.
namespace SourceCode.SmartObjects.Services.ServiceSDK.Data
{
}

namespace SourceCode.SmartObjects.Services.ServiceSDK.Exceptions
{
}
