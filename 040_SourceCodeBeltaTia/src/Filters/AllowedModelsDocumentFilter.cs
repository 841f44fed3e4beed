/*
 * Removes every schema definition from the Swagger document whose name is not in a fixed allow
 * list, regardless of which paths still reference it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Description;

using Swashbuckle.Swagger;

namespace SourceCode.BeltaTia.Filters
{
    public class AllowedModelsDocumentFilter : IDocumentFilter
    {
        /// <summary>
        /// Names must match the definition keys exactly, including the KeyValuePair[...] form of
        /// generic names, because the set uses the default case-sensitive ordinal string
        /// comparison.
        /// </summary>
        private static readonly HashSet<string> AllowedModels = new HashSet<string>
        {
            "ConversionResponse",
            "FileUploadInfo",
            "WorkflowConversionResult",
            "HealthCheckResult",
            "HealthCheckResponse",
            "KeyValuePair[String,Object]",
            "KeyValuePair[String,Int32]",
            "KeyValuePair[String,Int64]"
        };

        public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer)
        {
            // Fetch all model names from the Swagger document
            HashSet<string> allowed = AllowedModels; // Use cached allowed models
            // Keys are copied to a list first because the dictionary cannot be modified while it
            // is being enumerated.
            List<string> modelsToRemove = (from k in swaggerDoc.definitions.Keys
                                           where !allowed.Contains(k)
                                           select k).ToList();

            // Remove models not in the allowed list
            foreach (string modelToRemove in modelsToRemove)
            {
                swaggerDoc.definitions.Remove(modelToRemove);
            }
        }
    }
}
