// CtxPlugin/CtxPlugin.cs imports SourceCode.HostClientAPI but uses none of its types; this declaration gives its
// using directive its namespace.
namespace SourceCode.HostClientAPI
{
}

// Categories.cs and Wizards.Wizards.cs import these too, and use none of their types.
namespace SourceCode.Designer.Client.Models
{
}

namespace SourceCode.WebDesigner.Config.Ocs
{
}
