using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;

namespace SourceCode.Web.Api.Common.Extensions
{
    /// <summary>
    /// Extensions for <see cref="HttpResponseMessage"/>.
    /// </summary>
    [SuppressMessage("Design", "CA1062", Justification = "Private use only.")]
    public static class HttpResponseExtensions
    {
        /// <summary>
        /// Sets the authentication challenge to <paramref name="headers"/>.
        /// </summary>
        /// <param name="headers">The instance of <see cref="HttpResponseHeaders"/>.</param>
        /// <param name="scheme">The authorization scheme.</param>
        /// <param name="parameter">The parameter associated with the authentication.</param>
        public static void SetAuthenticationChallenge(this HttpResponseHeaders headers, string scheme, string parameter)
        {
            // Replaces at most one existing challenge with the same scheme, ignoring case, then
            // adds the new one at the end.
            if (headers == null)
            {
                throw new ArgumentNullException(nameof(headers));
            }

            // If scheme already exists the update the parameter.
            var items = headers.WwwAuthenticate;
            var challenge = items.FirstOrDefault(a => a.Scheme.Equals(scheme, StringComparison.OrdinalIgnoreCase));
            if (challenge != null)
            {
                items.Remove(challenge);
            }

            items.Add(new AuthenticationHeaderValue(scheme, parameter));
        }

        /// <summary>
        /// Sets the authentication challenge to <paramref name="headers"/>.
        /// </summary>
        /// <param name="headers">The instance of <see cref="HttpResponseHeaders"/>.</param>
        /// <param name="scheme">The authorization scheme.</param>
        /// <param name="parameter">The parameter associated with the authentication.</param>
        public static void SetAuthenticationChallenge(this HttpResponseHeaders headers, AuthenticationSchemes scheme, string parameter)
        {
            // If scheme already exists the update the parameter.
            SetAuthenticationChallenge(headers, scheme.ToString("G"), parameter);
        }
    }
}
