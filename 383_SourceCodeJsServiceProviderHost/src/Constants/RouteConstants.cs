/*
 * Builds the API's route templates as compile-time constant strings, each nested class composing
 * its templates from earlier ones. Version puts the api segment and a versioned segment in front
 * of everything. Environment adds an environments collection and a GUID-constrained id. Scripts
 * and Services then hang off a single environment. Because every piece is const, changing one
 * token changes every template that embeds it.
 */
namespace SourceCode.JsServiceProvider.Host.Constants;
internal static class RouteConstants
{
    public static class Api
    {
        private const string Token = "api";
        public const string Route = Token;
    }

    public static class Environment
    {
        public const string Id = "environmentId";
        private const string IdConstraint = "guid";
        /// <summary>
        /// The guid constraint means a non-GUID environment id does not match these templates.
        /// </summary>
        public const string IdSegment = $"{Id}:{IdConstraint}";
        public const string IdToken = "{" + IdSegment + "}";
        public const string PluralToken = "environments";

        /// <summary>
        /// Example: All expands to api/v{version:apiVersion}/environments, and One to
        /// api/v{version:apiVersion}/environments/{environmentId:guid}.
        /// </summary>
        public const string All = $"{RouteConstants.Version.Route}/{PluralToken}";

        public const string One = $"{All}/{IdToken}";
    }

    public static class Scripts
    {
        public const string Token = "scripts";

        public const string Route = $"{RouteConstants.Environment.One}/{Token}";

        public const string Id = "scriptId";
        public const string IdConstraint = "guid";
        public const string IdSegment = $"{Id}:{IdConstraint}";
        public const string IdToken = "{" + IdSegment + "}";
        public const string FileUri = "fileUri";
        public const string FileUriToken = "{" + FileUri + "}";

        public const string FileUriRoute = $"{Route}/{FileUriToken}";

        public const string Name = "name";
        public const string NameToken = "{" + Name + "}";
        /// <summary>
        /// NameRoute and DeleteByNameRoute expand to the same template, {Route}/{name}.
        /// </summary>
        public const string NameRoute = $"{Route}/{NameToken}";

        public const string DeleteRoute = $"{Route}/{IdToken}";

        public const string DeleteByNameRoute = $"{Route}/{NameToken}";

        public const string ClearCacheRoute = $"{Route}/{IdToken}/clearcache";
    }

    public static class Services
    {
        public const string Token = "services";

        public const string Route = $"{RouteConstants.Environment.One}/{Token}";

        public const string MetadataRoute = $"{Route}/{RouteConstants.Scripts.IdToken}/metadata";
        public const string DescribeRoute = $"{Route}/{RouteConstants.Scripts.IdToken}/schema";

        public const string ExecuteName = "execute";
        public const string MessageName = "message";
        public const string Object = "object";
        public const string ObjectToken = "{" + Object + "}";
        public const string Method = "method";
        public const string MethodToken = "{" + Method + "}";
        public const string Inbox = "inbox";
        public const string InboxToken = "{" + Inbox + "}";

        /// <summary>
        /// Expands to
        /// api/v{version:apiVersion}/environments/{environmentId:guid}/services/{scriptId:guid}/execute/{object}/{method},
        /// reusing the script id token from Scripts.
        /// </summary>
        public const string ExecuteRoute = $"{Route}/{RouteConstants.Scripts.IdToken}/{ExecuteName}/{ObjectToken}/{MethodToken}";

        public const string MessageRoute = $"{Route}/{RouteConstants.Scripts.IdToken}/{MessageName}/{InboxToken}";
    }

    public static class Version
    {
        public const string Prefix = "v";
        private const string Segment = "version:apiVersion";
        private const string Token = "{" + Segment + "}";
        /// <summary>
        /// Every template above starts from this value, api/v{version:apiVersion}.
        /// </summary>
        public const string Route = $"{Api.Route}/{Prefix}{Token}";
    }
}
