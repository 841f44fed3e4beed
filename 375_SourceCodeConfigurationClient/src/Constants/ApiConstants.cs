/*
 * Builds the versioned API route prefix, api/v{version:apiVersion}, that the route strings in
 * RouteConstants start with. A URL segment named version:apiVersion fills the braced token.
 */
namespace SourceCode.Configuration.Client.Constants
{
    public static class ApiConstants
    {
        public static class Api
        {
            private const string Token = "api";
            public const string Route = Token;
        }

        public static class Version
        {
            public const string Name = "version";
            public const string Constraint = "apiVersion";
            public const string Segment = Name + ":" + Constraint;
            public const string Token = "{" + Segment + "}";
            public const string Prefix = "v";
            /// <summary>
            /// The literal /v comes before the token, so an API version of 1.0 yields api/v1.0.
            /// </summary>
            public const string Route = Api.Route + "/v" + Token;
        }
    }
}
