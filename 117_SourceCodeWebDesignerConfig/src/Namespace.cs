// CtxPlugin/CtxPlugin.cs imports SourceCode.HostClientAPI but uses none of its types; this declaration gives its
// using directive its namespace.
namespace SourceCode.HostClientAPI
{
}
