// CustomEventProcessing.cs and ClientServerImplimentation.cs import these namespaces but use none
// of their types; these declarations give their using directives their namespaces.
namespace SourceCode.EventBus.Eventing {}
namespace SourceCode.EventBus.Utils.GenericQueue {}
namespace SourceCode.EventBus.Utils.ServerComponents {}
namespace SourceCode.Logging.Diagnostics {}
namespace SourceCode.Logging.Diagnostics.Configuration {}
namespace SourceCode.HostClientAPI {}
namespace SourceCode.Hosting.Common {}
namespace SourceCode.Utilities.HostingService {}
