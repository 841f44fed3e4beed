/*
 * Swagger operation filter that marks each documented operation as requiring the oauth2 and basic
 * schemes. An operation whose action filter pipeline contains an OverrideAuthorizationAttribute is
 * left as it is.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Swagger;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Common.Security
{
    /// <summary>
    /// Sets up the generated Swagger definition's per-operation security requirements.
    /// </summary>
    public class AssignOperationSecurityRequirements : IOperationFilter
    {
        /// <summary>
        /// Applies the filter to the specified operation using the given controller action metadata.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="schemaRegistry">The schema registry.</param>
        /// <param name="apiDescription">The API description.</param>
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
        {
            DevLog.Debug("{0}.{1}(operation: {2}, <schemaRegistry>, <apiDescription>)", nameof(AssignOperationSecurityRequirements), nameof(Apply), operation?.operationId);

            if (operation == null)
            {
                DevLog.Debug("Swagger {0} is null; nothing to do.", nameof(operation));
                return;
            }
            // Collects OverrideAuthorizationAttribute instances from the action's filter pipeline;
            // a missing description or descriptor gives null, which is treated the same as finding
            // none.
            var unAuthorised = apiDescription?.ActionDescriptor?.GetFilterPipeline()
                ?.Where(f => f != null)
                .Select(f => f.Instance)
                .OfType<OverrideAuthorizationAttribute>()
                .ToList();

            if (unAuthorised != null && unAuthorised.Any())
            {
                DevLog.Debug("{0} AuthorizationOverrideAttributes found for {1}; aborting security setup.",
                    unAuthorised?.Count ?? 0, operation.operationId);
                return;
            }

            // Each scheme becomes its own requirement entry, so an empty list ends up holding two
            // entries: {oauth2: []} and {basic: []}.
            if (operation.security == null)
                operation.security = new List<IDictionary<string, IEnumerable<string>>>();
            SetSecurityRequirement(operation.security, "oauth2");
            SetSecurityRequirement(operation.security, "basic");
        }

        /// <summary>
        /// Adds a requirement for authType with no scopes only when no existing entry already names
        /// it, so running again, or a preset oauth2 entry, adds no duplicate. A null list or a
        /// blank name is ignored.
        /// </summary>
        private static void SetSecurityRequirement(
            IList<IDictionary<string, IEnumerable<string>>> securityNode,
            string authType)
        {
            if ((securityNode == null) || string.IsNullOrWhiteSpace(authType))
                return;

            if ((securityNode.Count == 0) ||
                (!securityNode.Any(s => (s != null) && s.ContainsKey(authType))))
            {
                securityNode.Add(new Dictionary<string, IEnumerable<string>> { { authType, Enumerable.Empty<string>() } });
            }
        }
    }
}
