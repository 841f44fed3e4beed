/*
 * Defines the configuration API's resource paths as RestSharp templates. Each braced token has the
 * form {name:constraint}, and RequestFactory fills it by passing that same name:constraint text,
 * the Segment constant, to AddUrlSegment. Paths nest under the versioned prefix and then the
 * environment. For example, Feature.One is
 * api/v{version:apiVersion}/environments/{environmentId:guid}/features/{featureName:featureName}.
 * Most members are compile-time constants, but Variable's paths are static fields computed once
 * from the machine name before first use.
 */
namespace SourceCode.Configuration.Client.Constants
{
    internal static class RouteConstants
    {
        /// <summary>
        /// Id and Constraint are both variableToken, so Segment is variableToken:variableToken. Id
        /// alone is also the query parameter name used when a variable is set or deleted.
        /// </summary>
        internal static class Variable
        {
            internal const string Constraint = "variableToken";
            internal const string Id = "variableToken";
            internal const string Segment = Id + ":" + Constraint;
            internal const string Token = "{" + Segment + "}";

            /// <summary>
            /// Static field initializers run in textual order, so NodeName, PluralToken, All and
            /// One must stay in this order. If NodeName were moved below PluralToken, it would
            /// still be null when interpolated and the path would end in variables/node/.
            /// </summary>
            internal static string NodeName = System.Environment.MachineName;
            internal static string PluralToken = $"variables/node/{NodeName}";

            /// <summary>
            /// Example: on a machine named HOST, All is
            /// api/v{version:apiVersion}/environments/{environmentId:guid}/variables/node/HOST, and
            /// One appends /{variableToken:variableToken}.
            /// </summary>
            internal static string All = $"{Environment.One}/{PluralToken}";
            internal static string One = $"{All}/{Token}";

        }
        internal static class Environment
        {
            /// <summary>
            /// Constants may refer to constants declared after them, so All and One can use
            /// PluralToken and Token from the lines below.
            /// </summary>
            internal const string All = ApiConstants.Version.Route + "/" + PluralToken;
            internal const string Constraint = "guid";
            internal const string Id = "environmentId";
            internal const string One = ApiConstants.Version.Route + "/" + PluralToken + "/" + Token;
            internal const string PluralToken = "environments";
            internal const string Segment = Id + ":" + Constraint;
            internal const string Token = "{" + Segment + "}";
        }

        internal static class Feature
        {
            /// <summary>
            /// Feature paths sit inside one environment, so the version and environment tokens must
            /// be filled as well as the feature name.
            /// </summary>
            internal const string All = ApiConstants.Version.Route + "/" + Environment.PluralToken + "/" + Environment.Token + "/" + PluralToken;
            internal const string Constraint = "featureName";
            internal const string Id = "featureName";
            internal const string One = ApiConstants.Version.Route + "/" + Environment.PluralToken + "/" + Environment.Token + "/" + PluralToken + "/" + Token;
            internal const string PluralToken = "features";
            internal const string Segment = Id + ":" + Constraint;
            internal const string Token = "{" + Segment + "}";
        }

        internal static class FeatureStatus
        {
            internal const string Constraint = "enabled";
            /// <summary>
            /// Route reads one feature's status. Update appends a {status:enabled} token, whose
            /// value is the new state.
            /// </summary>
            internal const string Route = ApiConstants.Version.Route + "/" + Environment.PluralToken + "/" + Environment.Token + "/" + Feature.PluralToken + "/" + Feature.Token + "/" + Status;
            internal const string Segment = Status + ":" + Constraint;
            internal const string Status = "status";
            internal const string Token = "{" + Segment + "}";
            internal const string Update = ApiConstants.Version.Route + "/" + Environment.PluralToken + "/" + Environment.Token + "/" + Feature.PluralToken + "/" + Feature.Token + "/" + Status + "/" + Token;

        }

        internal static class Service
        {
            /// <summary>
            /// Services nest under a service type within an environment. All lists them, and One
            /// adds {serviceId:serviceId}.
            /// </summary>
            internal const string All = ApiConstants.Version.Route + "/" + Environment.PluralToken + "/" + Environment.Token + "/" + ServiceType.PluralToken + "/" + ServiceType.Token + "/" + PluralToken;
            internal const string Constraint = "serviceId";
            internal const string Id = "serviceId";
            internal const string One = ApiConstants.Version.Route + "/" + Environment.PluralToken + "/" + Environment.Token + "/" + ServiceType.PluralToken + "/" + ServiceType.Token + "/" + PluralToken + "/" + Token;
            internal const string PluralToken = "services";
            internal const string Segment = Id + ":" + Constraint;
            internal const string Token = "{" + Segment + "}";
        }

        internal static class ServiceStatus
        {
            internal const string Constraint = "serviceState";
            /// <summary>
            /// The status token comes last, after environment, service type and service id, so four
            /// segments plus the version must be filled.
            /// </summary>
            internal const string Route = ApiConstants.Version.Route + "/" + Environment.PluralToken + "/" + Environment.Token + "/" + ServiceType.PluralToken + "/" + ServiceType.Token + "/" + Service.PluralToken + "/" + Service.Token + "/" + Status + "/" + Token;
            internal const string Segment = Status + ":" + Constraint;
            internal const string Status = "status";
            internal const string Token = "{" + Segment + "}";
        }
        /// <summary>
        /// Name doubles as Constraint, so Segment is serviceTypeId:serviceTypeId. Id is the bare
        /// braced name, not the Token form, and the request builders substitute through Segment.
        /// </summary>
        public static class ServiceType
        {
            public const string All = ApiConstants.Version.Route + "/" + Environment.PluralToken + "/" + Environment.Token + "/" + PluralToken;
            public const string Name = "serviceTypeId";
            public const string Constraint = Name;
            public const string Id = "{serviceTypeId}";
            public const string Segment = Name + ":" + Constraint;
            public const string Token = "{" + Segment + "}";
            public const string One = ApiConstants.Version.Route + "/" + Environment.PluralToken + "/" + Environment.Token + "/" + PluralToken + "/" + Token;
            public const string PluralToken = "serviceTypes";
        }

        public static class Shard
        {
            /// <summary>
            /// A shard is addressed by the environment id, because its token is Environment's. One
            /// is therefore api/v{version:apiVersion}/shards/{environmentId:guid}, and the
            /// environment segment that every base request adds fills it.
            /// </summary>
            public const string All = ApiConstants.Version.Route + "/" + PluralToken;
            public const string Id = Environment.Id;
            public const string IdSegment = Environment.Segment;
            public const string IdToken = Environment.Token;
            private const string IdConstraint = Environment.Constraint;
            public const string One = ApiConstants.Version.Route + "/" + PluralToken + "/" + IdToken;
            public const string PluralToken = "shards";
            /// <summary>
            /// Query parameter name that carries a shard's new value.
            /// </summary>
            public const string ValueId = "value";
        }

        internal static class Version
        {
            /// <summary>
            /// MajorMinor combines these into 1.0.
            /// </summary>
            internal const string Major = "1";
            internal const string MajorMinor = Major + "." + Minor;
            internal const string Minor = "0";
        }
    }
}
