using System.ServiceModel;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.WCFService.Extensions
{
    /// <summary>
    /// Represents extension methods for the <see cref="WSHttpSecurity" /> class.
    /// </summary>
    public static class WSHttpSecurityExtensions
    {
        /// <summary>
        /// Builds the log message from the source <see cref="WSHttpSecurity" />.
        /// </summary>
        /// <param name="wsHttpSecurity">The source <see cref="WSHttpSecurity" />.</param>
        /// <returns>The built log message, or <see langword="null" /> if <paramref name="wsHttpSecurity" /> is <see langword="null" />.</returns>
        public static string ToLogMessage(this WSHttpSecurity wsHttpSecurity)
        {
            if (wsHttpSecurity == null)
            {
                return null;
            }

            var stringBuilder = new StringBuilder();

            // Mode is written on its own line so that the transport details appended after it
            // start on a fresh line.
            stringBuilder.AppendLine(Logging.GetPropertyLogMessage(wsHttpSecurity, "Mode"));

            // Only the transport settings are added, so message security settings never appear in
            // this log text.
            stringBuilder.Append(wsHttpSecurity.Transport.ToLogMessage());

            return stringBuilder.ToString();
        }
    }
}
