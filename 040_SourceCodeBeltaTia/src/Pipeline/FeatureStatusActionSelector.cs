/*
 * Hides actions whose feature is switched off by answering 404 at action selection, as if the
 * route did not exist. The normal Web API selection runs first, and only then is the
 * VisibilityByFeatureStatus attribute looked up and the feature provider asked.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;

using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Pipeline
{
    public class FeatureStatusActionSelector : ApiControllerActionSelector
    {
        private readonly IFeatureStatusProvider _featureStatusProvider;

        public FeatureStatusActionSelector(IFeatureStatusProvider featureStatusProvider)
        {
            _featureStatusProvider = featureStatusProvider;
        }

        public override HttpActionDescriptor SelectAction(HttpControllerContext controllerContext)
        {
            var actionDescriptor = base.SelectAction(controllerContext);

            // An attribute on the action wins over one on its controller; the controller's
            // attribute is used only when the action has none.
            var attribute = actionDescriptor.GetCustomAttributes<VisibilityByFeatureStatusAttribute>().FirstOrDefault()
                         ?? actionDescriptor.ControllerDescriptor.GetCustomAttributes<VisibilityByFeatureStatusAttribute>().FirstOrDefault();

            if (attribute != null && !_featureStatusProvider.IsFeatureEnabled(attribute.FeatureName))
            {
                throw new HttpResponseException(controllerContext.Request.CreateResponse(HttpStatusCode.NotFound));
            }

            return actionDescriptor;
        }
    }
}
