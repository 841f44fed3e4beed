/*
 * Holds the four parts of an email notification (body, subject, recipient list and sender) and
 * carries them through serialization by writing and reading each as a named string. Only the
 * constructors set the properties.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.EventBus.Mapping.OutOfOffice
{
    [Serializable]
    public class NotificationContext : ISerializable
    {
        public NotificationContext(string body, string subject, string recipients, string from)
        {
            Body = body;
            Subject = subject;
            To = recipients;
            From = from;
        }

        /// <summary>
        /// The serializer uses this constructor to rebuild an instance. The keys read here must
        /// match those written in GetObjectData, or SerializationInfo.GetString fails.
        /// </summary>
        private NotificationContext(SerializationInfo info, StreamingContext context)
        {
            Body = info.GetString("Body");
            Subject = info.GetString("Subject");
            To = info.GetString("To");
            From = info.GetString("From");
        }

        public string Body { get; private set; }
        public string Subject { get; private set; }
        public string To { get; private set; }
        public string From { get; private set; }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Body", Body);
            info.AddValue("Subject", Subject);
            info.AddValue("To", To);
            info.AddValue("From", From);
        }
    }
}
