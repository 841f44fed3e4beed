using System;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.Providers.SharePoint
{
    /// <summary>
    /// Additional field to temporarily hold the FQNames constructs during the code process.
    /// </summary>
    public struct TempPrincipal
    {
        /// <summary>
        /// Lightweight holder for a principal while its qualified name is being worked out.
        /// </summary>
        public string Label { get; internal set; }
        public string LoginName { get; internal set; }
        public string IssuerName { get; internal set; }
        public bool IsExternal { get; internal set; }
        public IdentityType Type { get; internal set; }
        /// <summary>
        /// Resolved only when both label and login name have non-whitespace text; FQName builds
        /// regardless.
        /// </summary>
        public bool Resolved { get { return !string.IsNullOrWhiteSpace(Label) && !string.IsNullOrWhiteSpace(LoginName); } }
        public FQName FQName { get { return new FQName(Label, LoginName); } }
    };
}
