// Files of the forms controls import these namespaces but use none of their types, and no assembly of the
// build declares them; these declarations give those using directives their namespaces.
namespace SourceCode.Forms.Controls.Web.AttachmentPostBack.Support {}
namespace SourceCode.Forms.Controls.Web.DataContext {}
namespace SourceCode.Forms.Controls.Web.Localization {}
namespace SourceCode.Forms.Controls.Web.Shared.Contracts {}
namespace SourceCode.Forms.Controls.Web.Shared.Interfaces {}
namespace SourceCode.Forms.Controls.Web.Shared.RenderSupportControls {}
namespace SourceCode.Forms.Controls.Web.Support {}
namespace SourceCode.Forms.Utility {}
namespace SourceCode.Forms.Web.Controls.Static {}
namespace SourceCode.HostClientAPI {}
namespace SourceCode.Utilities {}
