using System.Linq;
using System.Web.Http.OData.Routing;
using Microsoft.Data.Edm;
using SmartObjectService.Web.OData;

namespace SmartObjectService.Web.Handlers
{
  /// <summary>
  /// Custom <see cref="DefaultODataPathHandler"/> that handles navigation properties configured in the <see cref="IEdmModel"/>.
  /// </summary>
  public class CustomODataPathHandler : DefaultODataPathHandler
  {
    /// <summary>
    /// Inspect the model to handle navigation property paths.
    /// </summary>
    /// <param name="model"> The Edm model.</param>
    /// <param name="previous"> The previous segment.</param>
    /// <param name="previousEdmType"> The previous segment type.</param>
    /// <param name="segment"> The segment to parse.</param>
    /// <returns>
    /// The path segment. Null if the segment string is empty or the previous segment is null.
    /// </returns>
    protected override ODataPathSegment ParseAtEntity(IEdmModel model, ODataPathSegment previous, IEdmType previousEdmType, string segment)
    {
      // Empty segments, $links and segments with no previous segment keep the default parsing.
      if (previous == null || string.IsNullOrEmpty(segment) || segment == ODataSegmentKinds.Links)
      {
        return base.ParseAtEntity(model, previous, previousEdmType, segment);
      }

      // If previous is an entitytype and not a link.
      if (!(previousEdmType is IEdmEntityType previousEdmEntity))
      {
        return base.ParseAtEntity(model, previous, previousEdmType, segment);
      }

      // SingleOrDefault throws if two navigation properties share the name, and that exception
      // surfaces from path parsing.
      IEdmNavigationProperty navigationProperty = previousEdmEntity.NavigationProperties().SingleOrDefault(np => np.Name == segment);

      if (navigationProperty != null)
      {
        // The custom segment carries the model so later stages can read navigation metadata such
        // as keys.
        return new CustomNavigationPathSegment(navigationProperty, model);
      }

      return base.ParseAtEntity(model, previous, previousEdmType, segment);
    }
  }
}
