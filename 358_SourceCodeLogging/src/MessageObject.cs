using System;
using System.IO;
using System.Xml.Serialization;

namespace SourceCode.Logging
{
    /// <summary>
    /// One log entry as it is handed to each extension: what was logged, by whom, where and when.
    /// </summary>
    [Serializable]
    public class MessageObject
    {
        public DateTime MessageTimestamp;
        public long MessageID;
        public string MessageCategory;
        public string MessageName;
        public Severity MessageSeverity;
        public string MessageSource;
        public string MessageString;
        public MessageIdentityObject MessageIdentity;
        public string MessageHost;
        public long MessageOriginalSeqNum;

        /// <summary>
        /// The entry as an XML document, one element per field.
        /// </summary>
        public string ToXml()
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(MessageObject)).Serialize(writer, this);
                return writer.ToString();
            }
        }
    }
}
