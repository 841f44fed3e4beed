// DataLayer.cs imports SourceCode.Hosting.Server.Interfaces.SecurityOauth and
// SourceCode.Security.OAuth.Common but uses none of their types; these declarations give those
// using directives their namespaces.
namespace SourceCode.Hosting.Server.Interfaces.SecurityOauth
{
}

namespace SourceCode.Security.OAuth.Common
{
}
