// ConfiguredClaims.cs and K2AuthenticationHandlerFactory.cs import SourceCode.Security.Claims.Common
// and SourceCode.Security.Claims.Web.Providers, ConnectionClass.cs SourceCode.Security.OAuth.Common,
// but they use none of their types; these declarations give those using directives their namespaces.
namespace SourceCode.Security.Claims.Common
{
}

namespace SourceCode.Security.Claims.Web.Providers
{
}

namespace SourceCode.Security.OAuth.Common
{
}
