// RoutingSourceConfig.cs imports SourceCode.Forms.Controls.Web.Shared.Data but uses none of its types, and no assembly
// of the build declares it; this declaration gives its using directive its namespace.
namespace SourceCode.Forms.Controls.Web.Shared.Data
{
}
