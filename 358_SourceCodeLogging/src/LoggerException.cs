using System;
using System.Runtime.Serialization;

namespace SourceCode.Logging
{
    /// <summary>
    /// Logger specific exception
    /// </summary>
    [Serializable]
    public class LoggerException : Exception, ISerializable
    {
        /// <summary>
        /// Deserializer ctor
        /// </summary>
        protected LoggerException(SerializationInfo info, StreamingContext context):
            base(info, context)
        {
            // The root cause is stored under its own key, so it survives serialization alongside
            // the base exception data; the key must match GetObjectData.
            m_rootException = (Exception)info.GetValue("m_rootException", typeof(Exception));
            m_msgObject = (MessageObject)info.GetValue("m_msgObject", typeof(MessageObject));
        }

        /// <summary>
        /// Serializing exposes the exception's internal state, so callers must hold the
        /// serialization formatter permission.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // We must call the base class GetObjectData member to ensure that the Exception
            // base class can store base class specific data before Exception.GetObjectData
            // calls IObjectReference.GetRealObject
            base.GetObjectData(info, context);
            // These key names must match the ones read back in the deserialization constructor.
            info.AddValue("m_rootException", this.m_rootException);
            info.AddValue("m_msgObject", this.m_msgObject);
        }
        /// <summary>
        /// Message object
        /// </summary>
        private MessageObject m_msgObject;

        /// <summary>
        /// Create a new instance of the <see cref="LoggerException" /> class.
        /// </summary>
        /// <param name="msgObject">Contains the message definition</param>
        public LoggerException(MessageObject msgObject)
        {
            this.m_msgObject = msgObject;
        }

        public LoggerException(MessageObject msgObject, Exception rootException)
        {
            this.m_msgObject = msgObject;
            this.m_rootException = rootException;
        }

        public Exception RootException
        {
            get { return m_rootException; }
            set { m_rootException = value; }
        }

        private Exception m_rootException;

        /// <summary>
        /// Gets or sets the message object of this exception
        /// </summary>
        public MessageObject MsgObject
        {
            get { return this.m_msgObject; }
            set { this.m_msgObject = value; }
        }

        /// <summary>
        /// The text comes from the message object, so an exception built with a null message object
        /// throws here instead of returning text.
        /// </summary>
        public override string Message
        {
            get
            {
                return this.m_msgObject.MessageString;
            }
        }

        /// <summary>
        /// Source is read from and written to the message object, not kept on the exception itself.
        /// </summary>
        public override string Source
        {
            get
            {
                return this.m_msgObject.MessageSource;
            }
            set
            {
                this.m_msgObject.MessageSource = value;
            }
        }

        /// <summary>
        /// When a root cause is held, it is returned directly rather than walking InnerException,
        /// which is never set by these constructors.
        /// </summary>
        public override Exception GetBaseException()
        {
            if(m_rootException != null)
            {
                return this.m_rootException;
            }
            else
            {
                return base.GetBaseException();
            }
        }

        /// <summary>
        /// The root cause's stack trace is reported so the log points at where the original failure
        /// happened, not where it was wrapped.
        /// </summary>
        public override string StackTrace
        {
            get 
            {
                if(m_rootException != null)
                {
                    return m_rootException.StackTrace;
                }
                else
                {
                    return base.StackTrace;
                }
            }
        }
    }
}
