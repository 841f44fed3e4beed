namespace SourceCode.Web.Api.Scim
{
    using System.Web.Http.Controllers;

    /// <summary>
    /// Represents members that are to used throughout the API for consistency.
    /// </summary>
    public static class ScimApiConstants
    {
        // versioning
        internal const string Version = "V1";

        internal const string VersionDescription = "Scim 2.0 Api";

        /// <summary>
        /// This is passed to the settings sync base as the service type this API refreshes under.
        /// </summary>
        internal const string ServiceType = "scim";

        // swagger
        internal const string SwaggerDocsUrlSegment = "swagger/docs";

        internal const string SwaggerPathToCheck = "scim/swagger/docs";

        /// <summary>
        /// This hard-codes the value of Version. Changing Version means updating this path too. A
        /// request for the unversioned path at 229 is sent here.
        /// </summary>
        internal const string SwaggerPathToRewrite = "scim/V1/swagger/docs";

        internal const string OperationGroupOperations = "Operations";

        // controller routes
        /// <summary>
        /// a constant that represents the key used to store the operations route name in the <see cref="HttpControllerDescriptor.Properties"/>
        /// dictionary.
        /// </summary>
        public const string OperationsController = OperationGroupOperations;

        /// <summary>
        /// A constant that represents the ControllerSuffix portion of the OperationsControllerName
        /// </summary>
        public const string ControllerSuffix = "Controller";

        /// <summary>
        /// A constant that represets the name of the refresh operation.
        /// </summary>
        public const string OperationRefresh = "refresh";

        /// <summary>
        /// A constant that represents the description for the post server event async task operation.
        /// </summary>
        public const string PostServerEventDescription = "Send a finish response to an async server task awaiting a response";

        internal const string ScimJsonContentType = "application/scim+json";

        internal const string ScimApiRole = "SCIM API";

        /// <summary>
        /// The key string is the member name itself, so renaming the constant changes the key.
        /// </summary>
        internal const string MaxListResults = nameof(MaxListResults);

        /// <summary>
        /// This stays 0 until something assigns it.
        /// </summary>
        internal static int MaxListResultsCount { get; set; }
    }
}
