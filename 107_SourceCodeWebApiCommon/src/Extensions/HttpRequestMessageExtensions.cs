/*
 * Helpers that inspect an incoming Web API request. They report whether its principal is an
 * authenticated identity of the expected type, whether its path ends with a given suffix, and
 * produce a loggable text form with blacklisted headers removed.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Serialization;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Security.Web;

namespace SourceCode.Web.Api.Common.Extensions
{
	/// <summary>
	/// Extension methods for HttpRequestMessages
	/// </summary>
	public static class HttpRequestMessageExtensions
	{
		/// <summary/>
		public static bool IsAuthenticated(this HttpRequestMessage request)
		{
			K2AuthenticationIdentity k2Principal;
			if (!K2AuthenticationIdentity.TryCast(request.GetRequestContext()?.Principal, out k2Principal))
			{
				return false;
			}
			return (k2Principal != null) && k2Principal.IsAuthenticated;
		}

		/// <summary/>
		public static bool DoesLocalPathEndWith(this HttpRequestMessage request, string endsWith)
		{
			// Trailing slashes are trimmed first, so "/api/items/" and "/api/items" both match
			// "items", and the comparison ignores case.
			var check = request?.RequestUri?.LocalPath?.TrimEnd('/');
			if (check == null)
			{
				return false;
			}
			
			return check.EndsWith(endsWith, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// CORS will log Origin by default not headers... Therefore we re-write CORS to match.
		/// </summary>
		public static string ToSafeString(this HttpRequestMessage request)
		{
			if (request == null)
			{
				return null;
			}

			// Only the method, URI, version and headers are copied, so the request body never
			// appears in the logged text. Headers whose name is in
			// ApiConstants.BlackListHeadersFromLogs, in any casing, are skipped.
			var cleanRequest = new HttpRequestMessage
			{
				Method = request.Method,
				RequestUri = request.RequestUri,
				Version = request.Version,
			};

			if (request.Headers != null)
			{
				foreach (var header in request.Headers)
				{
					if (ApiConstants.BlackListHeadersFromLogs.Any(a => a.Equals(header.Key, StringComparison.OrdinalIgnoreCase)))
					{
						continue;
					}
					cleanRequest.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}

			return cleanRequest.ToString();
		}

	}
}
