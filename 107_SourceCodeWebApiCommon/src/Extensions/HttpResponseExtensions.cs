using System;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;

namespace SourceCode.Web.Api.Common.Extensions
{
	/// <summary/>
	public static class HttpResponseExtensions
	{
		/// <summary>
		/// Removes the existing AuthenticationHeaderValue for '<paramref name="scheme" />' and adds the given <paramref name="parameter"/>
		/// </summary>
		public static void SetAuthenticationChallenge(this HttpResponseHeaders headers, string scheme, string parameter)
		{
			if (headers == null)
			{
				throw new ArgumentNullException(nameof(headers));
			}
			// Only one existing challenge for the scheme, matched without regard to case, is
			// removed before the new one is added.
			var existing = headers.WwwAuthenticate.FirstOrDefault(a => a.Scheme.Equals(scheme, StringComparison.OrdinalIgnoreCase));
			if (existing != null)
			{
				headers.WwwAuthenticate.Remove(existing);
			}
			headers.WwwAuthenticate.Add(new AuthenticationHeaderValue(scheme, parameter));
		}

		/// <summary>
		/// Removes the existing AuthenticationHeaderValue for '<paramref name="scheme" />' and adds the given <paramref name="parameter"/>
		/// </summary>
		public static void SetAuthenticationChallenge(this HttpResponseHeaders headers, AuthenticationSchemes scheme, string parameter)
		{
			// The "G" format gives the enum name, e.g. "Negotiate".
			SetAuthenticationChallenge(headers, scheme.ToString("G"), parameter);
		}
	}
}
