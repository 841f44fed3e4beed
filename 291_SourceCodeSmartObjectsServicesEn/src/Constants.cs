/*
 * Holds the shared settings of the REST broker: fixed names, header formats, placeholder tokens,
 * compiled regular expressions and lookup tables. Other code reads them directly. For example, the
 * method builder joins name parts with InternalWordSeparator and replaces characters matched by
 * InternalIllegalCharacters. The Swagger endpoints factory splits a host at UriPortSeparator.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web.Security.AntiXss;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
	public static class Constants
	{
		public const int DefaultResponseCode = 0;
		public const string ServiceMethodsClassName = "RequestMethods";
		public const string DisplayWordSeparator = " ";
		public const string InternalWordSeparator = "_";
		public const string DefaultContentType = "application/json";
		public const string HttpResponseCode = "HttpResponseCode";
		public const string ReadItemMethodNamePrefix = "ReadItem";
		public const string IdentifierPrefix = "k2RESTidentifier_";
		public const string VoidReturnType = "void";
		public const string AuthorizationHeader = "Authorization";
		/// <summary>
		/// The {0} slot receives the token, and the format satisfies AuthorizationHeaderFormat
		/// below.
		/// </summary>
		public const string DefaultAuthorizationHeaderPrefix = "Bearer {0}";
		public const string WwwAuthenticateHeader = "WWW-Authenticate";
		public const string AuthenticationHeader_Basic = "Basic";
		public const string ContentTypeHeader = "Content-Type";
		public const string AccountIdTokenName = "[ACCOUNT_ID]";
		public const string DBConnectionName = "HostServerDB";
		public const string IntegratorKeyName = "[INTEGRATOR_KEY]";
		public const string SiteKeyName = "[K2SITEURL]";
		public const string SiteSSLKeyName = "[K2SITEURL_SSL]";
		public const string ConfigurationArticleURL = "/management/help.aspx?ID=1040";
		public const string BrokerName = "RestBroker";

		public static readonly Version RequiredDescriptorVersion = new Version(2, 0);
		/// <summary>
		/// Matches every character that is not a word character, newline, form feed or carriage
		/// return. For example, "get-items" becomes "get_items" once each match is replaced with
		/// "_".
		/// </summary>
		public static readonly Regex InternalIllegalCharacters = new Regex(@"[^\w\n\f\r_]", RegexOptions.Compiled);
		/// <summary>
		/// Matches a "." or ".." segment that is bounded by the start, the end, a slash or a
		/// backslash, such as "a/../b" or "./x". It does not match "a..b".
		/// </summary>
		public static readonly Regex PathTraversalCharacters = new Regex(@"(^|[\/\\])(\.{1,2})([\/\\]|$)", RegexOptions.Compiled);
		/// <summary>
		/// Matches semicolons, double and single quotes, equals signs, braces and parentheses.
		/// </summary>
		public static readonly Regex InjectionCodeCharacters = new Regex(@"[\;""\=\{\}\(\)\']", RegexOptions.Compiled);
		/// <summary>
		/// A format passes only if it ends in "{0}" and any text before it ends with a space.
		/// "Bearer {0}" and "{0}" pass, but "Bearer{0}" fails.
		/// </summary>
		public static readonly Regex AuthorizationHeaderFormat = new Regex(@"(^.* |^)\{0\}$", RegexOptions.Compiled);

		/// <summary>
		/// HTTPS is listed before HTTP.
		/// </summary>
		public static IList<string> SupportedUrlSchemes = new List<string> { Uri.UriSchemeHttps, Uri.UriSchemeHttp };
		/// <summary>
		/// Holds the URL-encoded form of a colon, not a plain ":".
		/// </summary>
		public static readonly string UriPortSeparator = AntiXssEncoder.UrlEncode(":");
		/// <summary>
		/// Lookups ignore case, so "INT", "Int32" and "int" all resolve to int. "float" and
		/// "single" both map to float.
		/// </summary>
		public static readonly Dictionary<string, Type> FriendlyTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
		{
			{ "bool", typeof(bool) },
			{ "byte", typeof(byte) },
			{ "sbyte", typeof(sbyte) },
			{ "char", typeof(char) },
			{ "decimal", typeof(decimal) },
			{ "double", typeof(double) },
			{ "float", typeof(float) },
			{ "single", typeof(float) },
			{ "int", typeof(int) },
			{ "uint", typeof(uint) },
			{ "long", typeof(long) },
			{ "ulong", typeof(ulong) },
			{ "short", typeof(short) },
			{ "ushort", typeof(ushort) },
			{ nameof(DateTime), typeof(DateTime) },
			{ nameof(Guid), typeof(Guid) },
			{ nameof(Boolean), typeof(bool) },
			{ nameof(Int32), typeof(int) },
			{ nameof(UInt32), typeof(uint) },
			{ nameof(Int64), typeof(long) },
			{ nameof(UInt64), typeof(ulong) },
			{ nameof(Int16), typeof(short) },
			{ nameof(UInt16), typeof(ushort) }
		};

		/// <summary>
		/// Maps a service type Guid to its display name.
		/// </summary>
		public static readonly Dictionary<Guid, string> LicensedServiceTypes = new Dictionary<Guid, string>
		{
			{ new Guid("F8BD6030-557C-46DC-8F57-B2ABB062B633"), "Dynamics 365 for Sales" }
		};
	}
}
