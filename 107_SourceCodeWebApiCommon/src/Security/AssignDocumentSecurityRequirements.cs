using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Description;
using SourceCode.Web.Api.Common.Logging;
using Swashbuckle.Swagger;

namespace SourceCode.Web.Api.Common.Security
{
    /// <summary>
    /// Sets up the generated Swagger definition's root-level security requirements.
    /// </summary>
    public class AssignDocumentSecurityRequirements : IDocumentFilter
    {
        /// <summary>
        /// Applies the filter to the specified Swagger document.
        /// </summary>
        /// <param name="swaggerDoc">The Swagger document that will be produced.</param>
        /// <param name="schemaRegistry">The Swagger type schemas.</param>
        /// <param name="apiExplorer">The current controller actions.</param>
        public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer)
        {
            DevLog.Debug("{0}.{1}(<swaggerDoc>, <schemaRegistry>, <apiExplorer>)", nameof(AssignDocumentSecurityRequirements), nameof(Apply));

            // With no definitions there is nothing to reference, and the document is left as is.
            if ((swaggerDoc?.securityDefinitions == null) || (!swaggerDoc.securityDefinitions.Keys.Any()))
            {
                DevLog.Warn("No securityDefinitions defined!");
                return;
            }

            // Existing entries are kept; each definition is appended as its own requirement, so
            // any one scheme alone satisfies the document.
            if (swaggerDoc.security == null)
                swaggerDoc.security = new List<IDictionary<string, IEnumerable<string>>>();
            foreach (var auth in swaggerDoc.securityDefinitions.Keys)
            {
                DevLog.Debug("Adding 'security': {0}", auth);
                // no scopes are requested; each security scheme is simply selected
                swaggerDoc.security.Add(new Dictionary<string, IEnumerable<string>>
                {
                    {auth, Enumerable.Empty<string>()}
                });
            }
        }
    }
}
