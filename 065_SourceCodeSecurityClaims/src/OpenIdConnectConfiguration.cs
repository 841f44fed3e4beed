/*
 * Serializable holder of three independently settable strings, each null until assigned.
 */
using System;

namespace SourceCode.Security.Claims
{
    [Serializable]
    public class OpenIdConnectConfiguration
    {
        public string ClientId { get; set; }

        public string Authority { get; set; }
        public string ClientSecret { get; set; }
    }
}
