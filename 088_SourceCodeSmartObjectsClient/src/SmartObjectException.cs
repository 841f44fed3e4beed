using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Thrown when the server answers a SmartObject call with an unsuccessful result. The messages
    /// of each service instance are kept in <see cref="BrokerData"/>.
    /// </summary>
    [Serializable]
    public class SmartObjectException : Exception
    {
        private const string BROKERDATA = "BrokerData";

        private SmartObjectExceptionDataCollection _brokerData;

        /// <summary>
        /// Creates the exception from the server's messages. The collection may be null when the
        /// result held no messages.
        /// </summary>
        /// <param name="brokerData">The messages returned by the server.</param>
        public SmartObjectException(SmartObjectExceptionDataCollection brokerData)
            : base(GetMessage(brokerData))
        {
            _brokerData = brokerData;
        }

        protected SmartObjectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _brokerData = (SmartObjectExceptionDataCollection)info.GetValue(BROKERDATA, typeof(SmartObjectExceptionDataCollection));
        }

        /// <summary>
        /// Gets the messages returned by the server, one entry per message or server exception.
        /// </summary>
        public SmartObjectExceptionDataCollection BrokerData
        {
            get { return _brokerData; }
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(BROKERDATA, _brokerData, typeof(SmartObjectExceptionDataCollection));
        }

        /// <summary>
        /// Joins the messages of the entries, one a line.
        /// </summary>
        private static string GetMessage(SmartObjectExceptionDataCollection brokerData)
        {
            if (brokerData == null || brokerData.Count == 0)
            {
                return null;
            }

            StringBuilder message = new StringBuilder();
            foreach (SmartObjectExceptionData data in brokerData)
            {
                if (message.Length > 0)
                {
                    message.AppendLine();
                }
                message.Append(data.Message);
            }
            return message.ToString();
        }
    }
}
