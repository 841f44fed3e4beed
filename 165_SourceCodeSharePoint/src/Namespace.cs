// The administration service, the configuration manager and the database configuration import these namespaces but use none of
// their types, as do the grid fields SourceCode.SharePoint.Services; these declarations give those using directives their
// namespaces.
namespace Microsoft.SharePoint.Deployment {}
namespace SourceCode.SharePoint.BCSService.Server {}
namespace SourceCode.SharePoint.Services {}
namespace SourceCode.Utilities {}
namespace SourceCode.Web.WebPages {}
