using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SourceCode.Sync.Runtime.Exceptions
{
    /// <summary>
    /// Exception thrown when a sync is already running.
    /// </summary>
    [Serializable]
    public class SyncRunningException : InvalidOperationException
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncRunningException"/> class.
        /// </summary>
        /// <param name="providerInstanceName">Name of the provider instance.</param>
        /// <param name="serverId">The server identifier.</param>
        public SyncRunningException(
            string providerInstanceName,
            int? serverId)
            : this(string.Format(
                CultureInfo.CurrentCulture,
                Properties.Resources.error_SyncAlreadyRunning,
                providerInstanceName,
                serverId))
        {
            // The chained constructor only formats the message, so both values are stored here as
            // well for callers and for serialization.
            ProviderInstanceName = providerInstanceName;
            ServerId = serverId;
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="SyncRunningException"/> class.
        /// </summary>
        public SyncRunningException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncRunningException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public SyncRunningException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncRunningException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public SyncRunningException(
            string message,
            Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncRunningException"/> class.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected SyncRunningException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // These names must match the keys written in GetObjectData, or deserialization will
            // fail to find the values.
            ProviderInstanceName = info.GetString(nameof(ProviderInstanceName));
            // ServerId is read back as a nullable int because it was written with typeof(int?), so
            // a missing server identifier survives the round trip as null.
            ServerId = (int?)info.GetValue(nameof(ServerId), typeof(int?));
        }

        #endregion Constructors

        /// <summary>
        /// Gets the server identifier.
        /// </summary>
        /// <value>The server identifier.</value>
        public int? ServerId { get; }

        /// <summary>
        /// Gets the name of the provider instance.
        /// </summary>
        /// <value>Name of the provider instance.</value>
        public string ProviderInstanceName { get; }

        #region Methods

        /// <summary>
        /// Sets the <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// The <paramref name="info" /> parameter is a null reference (Nothing in Visual Basic). </exception>
        /// <permission cref="T:System.Security.Permissions.SecurityPermission" /><PermissionSet><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter" /></PermissionSet>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // This guard runs before any AddValue so a null info raises ArgumentNullException
            // rather than a NullReferenceException.
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // The derived values are added before the base data; keys are property names, which
            // must stay unique against those the base Exception writes.
            info.AddValue(nameof(ProviderInstanceName), ProviderInstanceName);
            info.AddValue(nameof(ServerId), ServerId, typeof(int?));

            base.GetObjectData(info, context);
        }

        #endregion Methods
    }
}
