/*
 * Shared constants for the SCIM API: version labels, swagger routing paths, controller and
 * operation names, the SCIM JSON content type, the API role name and an appSettings key. It also
 * holds two mutable statics, a version dictionary and the list-size limit that Application_Start
 * fills from configuration.
 */
using System.Collections.Generic;

namespace SourceCode.Web.Api.Scim
{
    internal static class Versioning
    {
        public static System.Collections.Generic.Dictionary<string, object> Versions { get; set; }
    }

    public static class ScimApiConstants
    {
        internal const string
             // Versioning
             Version = "V1"
            ,VersionDescription = "Scim 2.0 Api"
            ,ServiceType = "scim"
            // Routing
            ,SwaggerDocsUrlSegment = "swagger/docs"
            ,SwaggerPathToCheck = "scim/swagger/docs"
            ,SwaggerPathToRewrite = "scim/V1/swagger/docs"

            // Controller names
            ,OperationGroupOperations = "Operations"

            ;

        public const string
             OperationsController = "Operations"

            ,ControllerSuffix = "Controller"
            // Operations
            ,OperationRefresh = "refresh"

            // Operations - search
            ,PostServerEventDescription = "Send a finish response to an async server task awaiting a response"
            ;

        internal const string
             // Http response constants
             ScimJsonContentType = "application/scim+json"

            // SCIM
            ,ScimApiRole = "SCIM API"
            ,MaxListResults = "MaxListResults"
            ;

        /// <summary>
        /// Set once at startup from the MaxListResults setting, or 100 when that setting is missing
        /// or not an integer. It reads 0 before Application_Start runs.
        /// </summary>
        internal static int MaxListResultsCount { get; set; }
    }
}
