// Files of the control pack import this namespace but use none of its types, and no assembly of the build declares
// it; this declaration gives that using directive its namespace.
namespace SourceCode.Forms.Controls.Web.SDK.Diagnostics {}
