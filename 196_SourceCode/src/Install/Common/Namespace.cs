// Files of this assembly import these namespaces but use none of their types; these declarations
// give those using directives their namespaces.
namespace SourceCode.Install.Common.Xml {}
namespace SourceCode.Install.Common.Configuration {}
namespace SourceCode.Install.Common.Classes.Rollback {}
namespace SourceCode.Install.Common.Classes.Execution.FileSystem {}
namespace SourceCode.Install.Windows.Globals {}
namespace SourceCode.Install.Windows.Classes {}
namespace SourceCode.Security.UI.LicensingUI {}
