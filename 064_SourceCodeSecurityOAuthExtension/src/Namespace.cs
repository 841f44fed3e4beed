// SharePointS2S.cs imports SourceCode.HostClientAPI and SourceCode.Security.OAuth.Common but uses
// none of their types; these declarations give those using directives their namespaces.
namespace SourceCode.HostClientAPI
{
}

namespace SourceCode.Security.OAuth.Common
{
}
