// The partial files of WorkflowManagementHostServer import these namespaces but use none of their
// types; these declarations give those using directives their namespaces.
namespace SourceCode.Context {}
namespace SourceCode.Data.ADODB {}
namespace SourceCode.Data.SMOHelper {}
namespace SourceCode.Framework.ServiceBroker.Management {}
namespace HServer {}
namespace SourceCode.HostClientAPI {}
namespace SourceCode.HostServerInterfaces {}
namespace SourceCode.Hosting.Security {}
namespace SourceCode.Hosting.Server.Interfaces.SecurityFramework {}
namespace SourceCode.Hosting.Server.Kernel {}
namespace SourceCode.Logging.Diagnostics {}
namespace SourceCode.Logging.Tracing {}
namespace SourceCode.Security.UserRoleManager.Client.ActiveDirectory {}
namespace SourceCode.Utilities.Encryption {}
namespace SourceCode.Workflow.Execution {}
namespace SourceCode.Workflow.Management.Messaging {}
namespace SourceCode.Workflow.Management.Serializers {}
namespace SourceCode.Workflow.Security {}
