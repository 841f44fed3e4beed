// Extensions/PropertyExtensions.cs (ServiceSDK.Enumerations), Extensions/ServiceObjectExtensions.cs
// (Endpoints.Common.Helpers, ServiceSDK.Exceptions), Helpers/Helpers.cs (Endpoints.Common.Helpers)
// and ODataOperationServiceObject.cs (OData.Attributes) import these namespaces but use none of their
// types, and no assembly they reference declares them; these declarations give those using
// directives their namespaces.
namespace SourceCode.SmartObjects.Services.ServiceSDK.Enumerations { }
namespace SourceCode.SmartObjects.Services.ServiceSDK.Exceptions { }
namespace SourceCode.SmartObjects.Services.Endpoints.Common.Helpers { }
namespace SourceCode.SmartObjects.Services.Endpoints.OData.Attributes { }
