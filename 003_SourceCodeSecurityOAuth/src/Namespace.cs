// OAuthManagement.cs imports SourceCode.Hosting.Common.Interfaces and SourceCode.HostClientAPI
// but uses none of their types; these declarations give those using directives their namespaces.
namespace SourceCode.Hosting.Common.Interfaces
{
}

namespace SourceCode.HostClientAPI
{
}
