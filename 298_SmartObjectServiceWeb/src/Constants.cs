/*
 * Holds the shared names, route segments, content types, settings keys and sentinels used across
 * the OData service. Most members are compile-time constants. The controller names and path
 * templates are static readonly fields computed once when the type initializes: the controller
 * names come from GetControllerName on the controller types, and the path templates are built by
 * concatenation. ServiceEnabledKey is the settings key that SmartObjectSettingsSync reads to
 * decide whether the OData routes stay mapped or are blanked out.
 */
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.Extensions;
using SmartObjectService.Web.Controllers;

namespace SmartObjectService.Web
{
  public static class Constants
  {
    public const string ApplicationName = @"CALRELIO API OData";
    internal const string ServiceType = @"odata";
    public const string ControllerRouteValueName = @"Controller";
    public const string ODataNamePrefix = @"OData_";
    public const string ODataPropertyNamePrefix = @"ODataProperty_";
    public const string ODataSettingsPrefix = @"odata_";
    public const string EntityContainerName = @"ODataService";
    public const string ApplicationAtomXml = @"application/atom+xml";
    public const string ApplicationJson = @"application/json";
    public const char ODataValueSeparator = ',';
    public const string RoutePrefix = @"v4";
    public const string ResourcesRootRoute = @"resources";
    public const string MethodsRootRoute = @"ml";
    public const string ResourcesSmartObjectNameRoute = @"smartobjectName";
    public const string ResourcesSmartObjectPropertyNameRoute = @"mediaPropertyName";
    public const string SettingsSmartObjectKey = @"SettingsSmartObjectName";
    public const string SettingsDefaultSmartObjectName = @"com_K2_API_SmartObject_Settings";
    public const string PublishedObjectsSmartObjectKey = @"PublishedObjectsSmartObjectName";
    public const string PublishedObjectsDefaultSmartObjectName = @"com_K2_API_SmartObject_PublishedObjects";
    public const int AllRows = -1;
    public const string WebServiceName = @"SmartObject OData Service";

    /// <summary>
    /// These are readonly rather than const because GetControllerName runs at runtime, on the first
    /// access to Constants.
    /// </summary>
    public static readonly string DefaultController = typeof(SmartObjectsServiceController).GetControllerName();
    public static readonly string OperationsController = typeof(OperationsController).GetControllerName();
    public static readonly string MediaResourcesController = typeof(MediaResourcesController).GetControllerName();
    public static readonly string MethodsController = typeof(MethodsController).GetControllerName();

    public static readonly string MetadataPath = @"~/$metadata";

    public static readonly string EntitySetPathTemplate = @"~/entityset";
    /// <summary>
    /// Each template extends the previous one, so this is "~/entityset/key" and
    /// NavigationPathTemplate is "~/entityset/key/navigation".
    /// </summary>
    public static readonly string EntityPathTemplate = EntitySetPathTemplate + @"/key";
    public static readonly string NavigationPathTemplate = EntityPathTemplate + @"/navigation";
    public static readonly string UnboundFunctionPathTemplate = @"~/unboundfunction";

    /// <summary>
    /// The prefix plus "ENABLE" gives "odata_ENABLE".
    /// </summary>
    public static readonly string ServiceEnabledKey = ODataSettingsPrefix + "ENABLE";
  }
}
