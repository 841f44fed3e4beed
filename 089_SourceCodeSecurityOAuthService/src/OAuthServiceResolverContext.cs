/*
 * Holds an immutable subject, body, sender and recipient as an IMessageContext. Only code in this
 * assembly can build one, because the constructor is internal.
 */
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.OAuth.Service
{
    public class OAuthServiceResolverContext : IMessageContext
    {
        internal OAuthServiceResolverContext(string subject, string body, string from, string to)
        {
            Body = body;
            Subject = subject;
            From = from;
            To = to;
        }

        public string Body { get; private set; }

        public string Subject { get; private set; }

        public string From { get; private set; }

        public string To { get; private set; }
    }
}
