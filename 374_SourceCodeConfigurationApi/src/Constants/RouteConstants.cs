/*
 * Assembles the API's route templates as compile-time string constants, each nested class building
 * its paths from Version.Route or from another class's One template. C# resolves const values
 * regardless of declaration order, so One can use All even though All is declared below it.
 */
namespace SourceCode.Configuration.Api.Constants
{
	public static class RouteConstants
	{
		public static class Api
		{
			public const string Route = "api";
		}
		public static class Environment
		{
			private const string IdConstraint = "guid";

			/// <summary>
			/// Resolves to "api/v1.0/environments/{environmentId:guid}"; the guid constraint makes
			/// a non-GUID segment fail to match rather than reach an action.
			/// </summary>
			public const string One = All + "/" + IdToken;
			public const string All = Version.Route + "/" + PluralToken;
			public const string PluralToken = "environments";

			public const string Id = "environmentId";
			public const string IdSegment = Id + ":" + IdConstraint;
			public const string IdToken = "{" + IdSegment + "}";
		}

		public static class Feature
		{
			/// <summary>
			/// Nests under one environment, e.g.
			/// "api/v1.0/environments/{environmentId:guid}/features/{featureName}".
			/// </summary>
			public const string One = Environment.One + "/" + PluralToken + "/" + NameToken;
			public const string All = Environment.One + "/" + PluralToken;
			public const string PluralToken = "features";

			public const string Name = "featureName";
			public const string NameToken = "{" + Name + "}";
			public const string NameConstraint = Name;
			public const string GetFeatureRouteName = "GetFeature";
		}

		public static class FeatureStatus
		{
			/// <summary>
			/// Relative template "{featureName}/Status" with no api or environment prefix; it forms
			/// a full path only when joined to a controller-level route.
			/// </summary>
			public const string One = Feature.NameToken + "/Status";
			public const string Token = "{status}";
			public const string Set = One + "/" + Token;
		}

		public static class Service
		{
			public const string One = ServiceType.One + "/" + PluralToken + "/" + IdToken;
			public const string All = ServiceType.One + "/" + PluralToken;
			public const string PluralToken = "services";

			public const string Id = "serviceId";
			public const string IdToken = "{" + Id + "}";
		}

		public static class ServiceStatus
		{
			public const string Name = "status";
			public const string Token = "{" + Name + "}";
			/// <summary>
			/// Relative: yields "{serviceId}/status/{status}", with Name used both as a literal
			/// segment and as the parameter name.
			/// </summary>
			public const string Set = Service.IdToken + "/" + Name + "/" + Token;
		}

		public static class ServiceType
		{
			public const string One = Environment.One + "/" + PluralToken + "/" + NameToken;
			public const string All = Environment.One + "/" + PluralToken;
			public const string PluralToken = "serviceTypes";

			/// <summary>
			/// The route parameter is named serviceTypeId, which the service types controller binds
			/// through its Guid parameter of that name.
			/// </summary>
			public const string Name = "serviceTypeId";
			public const string NameToken = "{" + Name + "}";
		}

		public static class Shard
		{
			private const string IdConstraint = "guid";

			public const string One = All + "/" + IdToken;
			public const string All = Version.Route + "/" + PluralToken;
			public const string PluralToken = "shards";

			/// <summary>
			/// Shares the parameter name environmentId with Environment.Id, which is why the shards
			/// controller binds it through Environment.Id; the full template is
			/// "api/v1.0/shards/{environmentId:guid}".
			/// </summary>
			public const string Id = "environmentId";
			public const string IdSegment = Id + ":" + IdConstraint;
			public const string IdToken = "{" + IdSegment + "}";
		}

		public static class Variable
		{
			public const string One = Environment.One + "/" + PluralToken + "/" + NameToken;
			public const string OneNode = AllNode + "/" + NameToken;
			public const string All = Environment.One + "/" + PluralToken;
			public const string AllNode = NodeToken + "/" + NodeName;
			public const string PluralToken = "variables";

			public const string NodeToken = "node";
			public const string NodeName = "{nodeName}";
			public const string Name = "variableToken";
			public const string NameToken = "{" + Name + "}";
		}

		public static class Version
		{
			public const string Major = "1";
			public const string Minor = "0";
			public const string Prefix = "v";
			/// <summary>
			/// "api" + "/" + "v" + "1" + "." + "0" gives "api/v1.0", the root of every absolute
			/// template in this class.
			/// </summary>
			public const string Route = Api.Route + "/" + Prefix + Major + "." + Minor;
		}
	}
}
