using System;
using System.Configuration;
using System.Globalization;
using System.Runtime.Serialization;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Common
{
    /// <summary>
    /// AppSettings-specific exception type.
    /// </summary>
    [Serializable]
    public class AppSettingsException : ConfigurationErrorsException
    {
        /// <summary>
        /// Path to the configuration file this exception applies to.
        /// </summary>
        public string ConfigFile { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public AppSettingsException() : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        public AppSettingsException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public AppSettingsException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Restores ConfigFile written by GetObjectData; the key "ConfigFile" must match in both
        /// places.
        /// </summary>
        protected AppSettingsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // GetString returns null when ConfigFile was never set, which is the case for
            // exceptions built with the plain constructors.
            ConfigFile = info.GetString("ConfigFile");
        }

        /// <summary>
        /// ConfigFile only survives serialization because it is written here; the base type does
        /// not know about it.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            Requires.NotNull(info, nameof(info));

            info.AddValue("ConfigFile", ConfigFile);

            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Creates a new <see cref="AppSettingsException"/> object using formatted messages.
        /// </summary>
        /// <param name="appDomain">The application domain.</param>
        /// <param name="message">The message.</param>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static AppSettingsException Create(AppDomain appDomain, string message, params object[] args)
        {
            // Formatting happens once here with the invariant culture, so callers pass a composite
            // format such as "Missing {0}" plus args.
            var exception = new AppSettingsException(FormattedMessage(message, args));

            // Only the factory methods fill ConfigFile; the public constructors leave it null.
            exception.Initialize(appDomain);

            return exception;
        }

        /// <summary>
        /// Creates a new <see cref="AppSettingsException"/> objectusing formatted messages.
        /// </summary>
        /// <param name="appDomain">The application domain.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="message">The message.</param>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public static AppSettingsException Create(AppDomain appDomain, Exception innerException, string message, params object[] args)
        {
            var exception = new AppSettingsException(FormattedMessage(message, args), innerException);

            exception.Initialize(appDomain);

            return exception;
        }

        /// <summary>
        /// Reads the config path of the given domain; a null domain leaves ConfigFile null rather
        /// than throwing.
        /// </summary>
        private void Initialize(AppDomain appDomain)
        {
            try
            {
                ConfigFile = appDomain?.SetupInformation.ConfigurationFile;
            }
            catch (AppDomainUnloadedException adue)
            {
                // An unloaded domain must not turn exception creation into a second failure, so
                // the error is logged and a placeholder kept.
                DevLog.Warn("AppDomain already unloaded while initializing {0} : {1}", nameof(AppSettingsException), adue);
                ConfigFile = "<UNKNOWN>";
            }
        }

        /// <summary>
        /// A format string with placeholders beyond the supplied args makes String.Format throw
        /// FormatException.
        /// </summary>
        private static string FormattedMessage(string message, object[] args)
        {
            return String.Format(CultureInfo.InvariantCulture, message, args);
        }
    }
}
