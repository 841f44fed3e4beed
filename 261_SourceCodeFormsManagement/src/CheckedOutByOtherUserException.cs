using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Forms.Management
{
    /// <summary>
    /// Exception raised if a content can not be changed or moved because it is checkout by another user.
    /// </summary>
    [Serializable]
    public class CheckedOutByOtherUserException : FormsManagementException
    {
        #region Fields
        Collection<ContextInfo> _contexts;
        #endregion

        #region .ctor
        /// <summary>
        /// Initializes a new instance of the CheckedOutByOtherUserException class.
        /// </summary>
        public CheckedOutByOtherUserException()
            : base(SR.GetString("ErrorCheckedOutByOtherUser"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the CheckedOutByOtherUserException class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference.</param>
        public CheckedOutByOtherUserException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CheckedOutByOtherUserException class.
        /// </summary>
        protected CheckedOutByOtherUserException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The Contexts entry must exist in the stream, or GetValue throws
            // SerializationException.
            _contexts = (Collection<ContextInfo>)info.GetValue("Contexts", typeof(Collection<ContextInfo>));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the context info.
        /// </summary>
        public Collection<ContextInfo> Contexts
        {
            get
            {
                // Created on first access, so callers never get null, even after deserializing a
                // null value.
                if (_contexts == null)
                {
                    _contexts = new Collection<ContextInfo>();
                }

                return _contexts;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the serialization data for this exception.
        /// </summary>
        /// <param name="info">The information about the serialized exception.</param>
        /// <param name="context">The streaming context.</param>
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Reading through the property stores an empty collection rather than null, so the
            // deserializing constructor can always find the entry.
            info.AddValue("Contexts", Contexts);

            base.GetObjectData(info, context);
        }
        #endregion

        #region ContextType

        /// <summary>
        /// Establishes the SmartObject Context Type
        /// </summary>
        public enum ContextType
        {
            /// <summary>
            /// *Internal use only*
            /// </summary>
            Form,

            /// <summary>
            /// *Internal use only*
            /// </summary>
            View,

            /// <summary>
            /// *Internal use only*
            /// </summary>
            StyleProfile
        }

        #endregion

        #region ContextInfo
        /// <summary>
        /// Stores strongly typed context information about a CheckedOutByOtherUserException.
        /// </summary>
        [DebuggerDisplay("Type={ContextType}, Name={Name}, Guid={Guid}, DisplayName={DisplayName}, CheckedOutBy={CheckedOutBy}")]
        [Serializable]
        public class ContextInfo
        {
            /// <summary>
            /// Initializes a new instance of the ContextInfo class.
            /// </summary>
            /// <param name="guid">The Guid.</param>
            /// <param name="name">The name.</param>
            /// <param name="displayName">The display name.</param>
            /// <param name="contextType">The type.</param>
            /// <param name="checkedOutBy">Checked out by.</param>
            public ContextInfo(Guid guid, string name, string displayName, ContextType contextType, string checkedOutBy)
            {
                Guid = guid;
                Name = name;
                DisplayName = displayName;
                ContextType = contextType;
                CheckedOutBy = checkedOutBy;
            }

            /// <summary>
            /// Gets the Guid.
            /// </summary>
            public Guid Guid { get; private set; }

            /// <summary>
            /// Gets the name.
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// Gets the display name.
            /// </summary>
            public string DisplayName { get; private set; }

            /// <summary>
            /// Gets the type.
            /// </summary>
            public ContextType ContextType { get; private set; }

            /// <summary>
            /// Gets the checked out by.
            /// </summary>
            public string CheckedOutBy { get; private set; }
        }
        #endregion
    }
}
