using Microsoft.AspNet.OData.Routing;

namespace SmartObjectService.Web.Handlers
{
  /// <summary>
  /// The path handler of the SmartObject routes (<see cref="OData.SmartObjectODataMapper"/>). On OData v4 the
  /// default handler's URI parser resolves the navigation properties of the model itself, which the
  /// v3 handler (154) had to add by overriding ParseAtEntity.
  /// </summary>
  public class CustomODataPathHandler : DefaultODataPathHandler
  {
  }
}
