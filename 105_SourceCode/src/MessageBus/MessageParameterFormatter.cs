using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using SourceCode.MessageBus.Configuration;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// Fills a message template: {Subject}, {From}, {To}, {FirstWord}, {Exception} and {Now}; an
    /// address takes a key as its format, so "{From Email}" gives the sender's address.
    /// </summary>
    [Export(typeof(MessageParameterFormatter))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MessageParameterFormatter
    {
        private static readonly Dictionary<string, int> _lookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "Subject", 0 },
            { "From", 1 },
            { "To", 2 },
            { "FirstWord", 3 },
            { "Exception", 4 },
            { "Now", 5 },
        };

        [Import("SourceCode.Server.Directory", typeof(string))]
        private string _rootDirectory = null;

        /// <summary>
        /// Reads the element's plain text template from the server directory and fills it in.
        /// </summary>
        public MessageBodyReader Format(ListenerContext context, MessageConfigurationElement element)
        {
            const string contentType = "text/plain";
            return new MessageBodyReader(contentType, new StringReader(Format(context, element.GetText(_rootDirectory, contentType))));
        }

        public string Format(ListenerContext context, string format)
        {
            var extended = context.ReceivedInformation.Message.GetExtendedInformation<MessageExtendedInformation>();
            return FriendlyStringFormat.Format(format, _lookup,
                context.ReceivedInformation.Message.Title,
                extended.FromAddress,
                extended.ToAddress.FirstOrDefault(),
                context.FirstWord,
                context.Exception == null ? string.Empty : context.Exception.Message,
                DateTime.Now);
        }
    }
}
