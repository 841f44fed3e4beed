/*
 * Exposes the socket service's messages as static properties that look up their own names in one
 * shared resource manager.
 */
using System.Globalization;
using System.Resources;

namespace SourceCode.SocketService.Properties
{
    /// <summary>
    /// The service's messages, read from Resources.resx in the current UI culture.
    /// </summary>
    internal static class Resources
    {
        static readonly ResourceManager _resourceManager = new ResourceManager("SourceCode.SocketService.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// While this stays null, each lookup uses the calling thread's current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// The key comes from nameof, so renaming a property changes the resource it reads.
        /// </summary>
        internal static string ServerFailedToStart => _resourceManager.GetString(nameof(ServerFailedToStart), Culture);

        internal static string AuthenticationNotSupported => _resourceManager.GetString(nameof(AuthenticationNotSupported), Culture);

        internal static string SamlTokenEmpty => _resourceManager.GetString(nameof(SamlTokenEmpty), Culture);
    }
}
