/*
 * Trims the Swagger document to the paths of allowed controllers, each optionally gated by a
 * feature flag. A path stays when its lowercased text contains "/api/{controller}/" for some entry
 * whose feature name is empty or enabled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Description;

using Autofac;

using SourceCode.WebDesigner.Interfaces.Providers;

using Swashbuckle.Swagger;

namespace SourceCode.BeltaTia.Filters
{
    public class AllowedControllersOnlyDocumentFilter : IDocumentFilter
    {
        /// <summary>
        /// Resolved lazily from the application container on the first Apply and reused afterwards.
        /// </summary>
        private IFeatureStatusProvider featureStatusProvider;
        public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer)
        {
            if (featureStatusProvider == null)
            {
                featureStatusProvider = ProcessBase.StartUp.Container.Resolve<IFeatureStatusProvider>();
            }

            // The key is the controller name and the value the feature that must be enabled, where
            // null means no gate. Example: "/api/Conversion/Convert" matches, but
            // "/api/conversion" without the trailing slash does not.
            Dictionary<string, string> allowedControllers = new()
            {
                    { "Conversion", null }
            };

            // Filter paths to include only those that match the allowed controllers
            var filteredPaths = swaggerDoc.paths
                .Where(p => allowedControllers.Any(controller =>
                {
                    var controllerName = controller.Key;

                    var controllerModifier = controller.Value;

                    var apiCheck = p.Key.ToLower().Contains($"/api/{controllerName.ToLower()}/");
                    var featureCheck = (string.IsNullOrEmpty(controllerModifier) || featureStatusProvider.IsFeatureEnabled(controllerModifier));


                    return apiCheck && featureCheck;
                }))
                .ToDictionary(p => p.Key, p => p.Value);

            swaggerDoc.paths = filteredPaths;
        }
    }
}
