// Files of this assembly import these namespaces but use none of their types; these declarations give those using
// directives their namespaces.
namespace SourceCode.Clients.Management.Servers {}
namespace SourceCode.Management.Controls.Framework.Behavior {}
namespace SourceCode.Management.Controls.Framework.Commands {}
