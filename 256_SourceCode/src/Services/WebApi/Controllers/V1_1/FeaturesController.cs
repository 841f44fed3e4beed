/*
 * Returns the same feature list as FeatureController, with the same null handling and the same
 * ClientException-to-403 conversion, but the class is left out of the generated API descriptions.
 * Features come from the injected workspace management object and are copied one by one into API
 * models.
 */
using SourceCode.Client;
using SourceCode.Services.WebApi.Attributes;
using SourceCode.Services.WebApi.Models;
using SourceCode.Workspace.Management;
using SourceCode.Workspace.Management.Features;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace SourceCode.Services.WebApi.Controllers.V1_1
{
    [K2WebApiAuthenticationFilter]
    [System.Web.Http.Description.ApiExplorerSettings(IgnoreApi = true)]
    public class FeaturesController : ApiController
    {
        private WorkspaceManagement workspaceManagement;

        public FeaturesController(WorkspaceManagement workspaceManagement)
        {
            this.workspaceManagement = workspaceManagement;
        }

        public FeatureCollection Get()
        {
            try
            {
                IEnumerable<IFeature> features = workspaceManagement.GetFeatures();
                // A null feature list is answered with an empty collection rather than null.
                if (features == null)
                {
                    return new FeatureCollection();
                }

                return ConvertToFeaturesCollection(features);
            }
            catch (ClientException ex)
            {
                Elmah.ErrorSignal.FromCurrentContext().Raise(ex);
                // Only ClientException becomes a 403 with the exception message as reason phrase;
                // other exceptions propagate unchanged.
                throw new HttpResponseException(
                    new HttpResponseMessage(HttpStatusCode.Forbidden) { ReasonPhrase = ex.Message });
            }

        }

        private FeatureCollection ConvertToFeaturesCollection(IEnumerable<IFeature> features)
        {
            FeatureCollection featuresCollection = new FeatureCollection();
            // Each feature is copied field by field, and the collection keeps the source order.
            foreach (IFeature feature in features)
            {
                Models.Feature featureModel = new Models.Feature();
                featureModel.FeatureName = feature.FeatureName;
                featureModel.DisplayName = feature.DisplayName;
                featureModel.Description = feature.Description;
                featureModel.IsActive = feature.IsActive;
                featuresCollection.Add(featureModel);
            }
            return featuresCollection;
        }
    }
}
