// Files of the reporting control pack import these namespaces but use none of their types, and no assembly of the
// build declares them; these declarations give those using directives their namespaces.
namespace SourceCode.HostClientAPI {}
namespace SourceCode.Forms.Controls.Web.Shared.Exceptions {}
namespace SourceCode.Forms.Controls.Web.Shared.Helpers {}
namespace SourceCode.Forms.Controls.Web.SDK.Extensions {}
namespace SourceCode.Forms.Authoring.Views {}
namespace SourceCode.Forms.Authoring.ViewControls {}
