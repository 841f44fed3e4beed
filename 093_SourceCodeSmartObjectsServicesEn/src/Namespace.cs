// Broker.cs and ODataConnector.cs (Objects.General), Helpers/NamedResourceHelper.cs (Data,
// Management), Helpers/WebRequestAuthHelper.cs (Management) and ODataEntityServiceObject.cs
// (Attributes) import these namespaces but use none of their types, and no assembly they reference
// declares them; these declarations give those using directives their namespaces.
namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.General { }
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Data { }
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Management { }
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Attributes { }
