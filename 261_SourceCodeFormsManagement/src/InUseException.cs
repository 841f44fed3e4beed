using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace SourceCode.Forms.Management
{
    /// <summary>
    /// Exception raised if the current action is not possible because it is in use.
    /// </summary>
    [Serializable]
    public class InUseException : FormsManagementException
    {
        #region Fields

        Collection<ContextInfo> _contexts;

        #endregion

        #region .ctor

        /// <summary>
        /// Initializes a new instance of the InUseException class.
        /// </summary>
        public InUseException()
            : base(SR.GetString("ErrorInUse"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the InUseException class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference.</param>
        public InUseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the InUseException class.
        /// </summary>
        protected InUseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Mirrors GetObjectData: the Contexts entry must be present, or deserialization fails.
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

        /// <summary>
        /// Gets the serialization data for this exception.
        /// </summary>
        /// <param name="info">The information about the serialized exception.</param>
        /// <param name="context">The streaming context.</param>
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Going through the property ensures an empty collection is always written under
            // Contexts.
            info.AddValue("Contexts", Contexts);

            base.GetObjectData(info, context);
        }

        #endregion

        /// <summary>
        /// Stores strongly typed context information about an InUseException.
        /// </summary>
        [DebuggerDisplay("Type={ContextType}, Name={Name}, Guid={Guid}, DisplayName={DisplayName}, UsedByType={UsedByContextType}, UsedByName={UsedByName}, UsedAs={UsedAs}")]
        [Serializable]
        public class ContextInfo
        {
            /// <summary>
            /// The item and the item using it are described separately, with their own type, guid
            /// and names; UsedAs names the role.
            /// </summary>
            public ContextInfo(InUseException.ContextType contextType, Guid guid, string name, string displayName, InUseException.ContextType usedByContextType, Guid usedByGuid, string usedByName, string usedByDisplayName, string usedAs)
            {
                ContextType = contextType;
                Guid = guid;
                Name = name;
                DisplayName = displayName;
                UsedByContextType = usedByContextType;
                UsedByGuid = usedByGuid;
                UsedByName = usedByName;
                UsedByDisplayName = usedByDisplayName;
                UsedAs = usedAs;
            }

            public InUseException.ContextType ContextType { get; private set; }

            public Guid Guid { get; private set; }

            public string Name { get; private set; }

            public string DisplayName { get; private set; }

            public InUseException.ContextType UsedByContextType { get; private set; }

            public Guid UsedByGuid { get; private set; }

            public string UsedByName { get; private set; }

            public string UsedByDisplayName { get; private set; }

            public string UsedAs { get; private set; }
        }
    }
}
