// BaseAPI.cs and LocalHost.cs import SourceCode.Hosting.Common but use none of its types; this
// declaration gives their using directive its namespace.
namespace SourceCode.Hosting.Common
{
}
