using System;
using System.IO;
using System.Linq;
using System.Net.Mime;

namespace SourceCode.MessageBus
{
    public static class MessageExtensions
    {
        public static T GetExtendedInformation<T>(this IMessage message) where T : MessageExtendedInformation, new()
        {
            return message.GetExtendedInformation(() => new T());
        }

        /// <summary>
        /// The initializer runs once, on the instance the message creates, before it is handed out.
        /// </summary>
        public static T GetExtendedInformation<T>(this IMessage message, Action<T> initializer) where T : MessageExtendedInformation, new()
        {
            return message.GetExtendedInformation(() =>
            {
                var information = new T();
                initializer(information);
                return information;
            });
        }

        /// <summary>
        /// Opens the first view whose media type matches, copied into a seekable stream; null when the
        /// message has no such view.
        /// </summary>
        public static Stream OpenView(this IMessage message, ContentType contentType)
        {
            var view = (message.Views ?? Enumerable.Empty<IViewInformation>())
                .FirstOrDefault(x => string.Equals(x.ContentType.MediaType, contentType.MediaType, StringComparison.OrdinalIgnoreCase));
            if (view == null)
                return null;

            var result = new MemoryStream();
            using (var stream = view.Open())
                stream.CopyTo(result);
            result.Seek(0, SeekOrigin.Begin);
            return result;
        }
    }
}
