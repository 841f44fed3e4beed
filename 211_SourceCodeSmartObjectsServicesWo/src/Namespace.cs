// Process.cs, ProcessXMLCollection.cs and WorkflowReportingService.cs import these namespaces but
// use none of their types; no assembly of the build holds them. These declarations give those
// using directives their namespaces.
namespace SourceCode.HostClientAPI
{
}

namespace SourceCode.SmartObjects.Services.ServiceSDK.Configuration
{
}
