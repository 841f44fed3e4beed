// ServiceBroker.cs and ServiceInstanceConverter.cs import these namespaces but use none of their
// types; no assembly of the build holds them. These declarations give those using directives
// their namespaces.
namespace SourceCode.Data.AssemblyDB
{
}

namespace SourceCode.Diagnostics.Extensions
{
}

namespace SourceCode.Logging.Extensions
{
}

namespace SourceCode.SmartObjects.Extensions
{
}

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.Diagnostics
{
}

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.Metadata
{
}

namespace SourceCode.XmlSerialization.Extensions
{
}
