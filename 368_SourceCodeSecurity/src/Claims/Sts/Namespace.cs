// WsFedControllerBase.cs imports SourceCode.Security.Claims.UserManagement but uses none of its
// types; this declaration gives that using directive its namespace.
namespace SourceCode.Security.Claims.UserManagement
{
}
