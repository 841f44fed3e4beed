// GroupProvider.cs (SharePoint.WebServices.Client) and Shared/SPCsomClient.cs (Shared.Parsers: its
// TempPrincipalParser is this assembly's, in the provider's own namespace) import these namespaces
// but use none of their types, and no assembly they reference declares them; these declarations
// give those using directives their namespaces.
namespace SourceCode.SharePoint.WebServices.Client { }
namespace SourceCode.Security.Providers.SharePoint.Shared.Parsers { }
