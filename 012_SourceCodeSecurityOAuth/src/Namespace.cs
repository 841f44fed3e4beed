// OAuthManagement.cs imports SourceCode.Security.OAuth.Common but uses none of its types; this
// declaration gives that using directive its namespace.
namespace SourceCode.Security.OAuth.Common
{
}
