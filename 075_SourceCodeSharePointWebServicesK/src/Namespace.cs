// The site and web functions import these namespaces but use none of their types; these
// declarations give those using directives their namespaces.
namespace Microsoft.SharePoint.Administration.Health {}
namespace SourceCode.SharePoint.Administration.Core {}
