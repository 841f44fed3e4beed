// Store_1.cs, Store.cs, Store.PublicApi.cs, Store.ReadersAndCache.cs, SerializationExtensions.cs and five model classes
// import these namespaces but use none of their types; no assembly of the build holds them. These
// declarations give those using directives their namespaces.
namespace SourceCode.Authorization.Common
{
}

namespace SourceCode.Authorization.Constants
{
}

namespace SourceCode.Authorization.DefinitionFS.Client
{
}

namespace SourceCode.Authorization.DefinitionFS.Common
{
}

namespace SourceCode.Clients.Management
{
}

namespace SourceCode.Configuration.Cryptography.Interfaces
{
}

namespace SourceCode.Configuration.Cryptography.Managed
{
}

namespace SourceCode.Data.DacClient.Setup
{
}

namespace SourceCode.Data.HelperToolkit
{
}

namespace SourceCode.Data.SQLClient
{
}

namespace SourceCode.Exceptions
{
}

namespace SourceCode.Framework.Cryptography
{
}

namespace SourceCode.HostClientAPI
{
}

namespace SourceCode.Hosting.Common
{
}

namespace SourceCode.Logging
{
}

namespace SourceCode.SmartObjects.Interfaces
{
}

namespace SourceCode.SmartObjects.MetadataRepository
{
}

namespace SourceCode.SmartObjects.ServiceBrokerStore.FeatureConfiguration
{
}

namespace SourceCode.SmartObjects.ServiceBrokerStore.Properties
{
}
