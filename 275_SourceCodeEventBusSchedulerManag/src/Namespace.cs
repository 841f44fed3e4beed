// ClientServer.cs imports SourceCode.HostClientAPI and SourceCode.Hosting.Service but uses none of
// their types; these declarations give its using directives their namespaces.
namespace SourceCode.HostClientAPI
{
}

namespace SourceCode.Hosting.Service
{
}
