// Files of this part import these namespaces but use none of their types, and no assembly of the
// build declares them; these declarations give those using directives their namespaces.
namespace SourceCode.Clients
{
}

namespace SourceCode.ComponentModel.Common
{
}

namespace SourceCode.ComponentModel.Composition
{
}

namespace SourceCode.ComponentModel.Composition.Core
{
}

namespace SourceCode.ComponentModel.Design.Services
{
}

namespace SourceCode.ComponentModel.Diagnostics
{
}

namespace SourceCode.Data.ProfileManager
{
}

namespace SourceCode.HostClientAPI
{
}

namespace SourceCode.Logging.Database
{
}

namespace SourceCode.Logging.Database.Reader
{
}

namespace SourceCode.Logging.Database.Writer
{
}

namespace SourceCode.Logging.Diagnostics
{
}

namespace SourceCode.Logging.EventLog
{
}

namespace SourceCode.Logging.EventLog.Reader
{
}

namespace SourceCode.Logging.EventLog.Writer
{
}

namespace SourceCode.Logging.Response
{
}

namespace SourceCode.MetadataWebServicesClient.Description
{
}

namespace SourceCode.Runtime.Services.Deployment
{
}

namespace SourceCode.Runtime.Services.Deployment.DeploymentItems
{
}

namespace SourceCode.Runtime.Services.Extensions
{
}

namespace SourceCode.Runtime.SmartObjects.Definitions
{
}

namespace SourceCode.Runtime.WebServices
{
}

namespace SourceCode.SmartObjects.DesignItems
{
}

namespace SourceCode.SmartObjects.Objects
{
}

namespace SourceCode.SmartObjects.Packaging
{
}

namespace SourceCode.SmartObjects.Runtime.ServiceBroker
{
}

namespace SourceCode.SmartObjects.ServiceBroker.Design
{
}

namespace SourceCode.SmartObjects.Services.Management.Batch
{
}

namespace SourceCode.SmartObjects.Services.Management.SchemaElements
{
}

namespace SourceCode.Soap.XmlSchema
{
}
