namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects {
    using System;
    using System.Resources;

    /// <summary>
    /// The LogMessage Class.
    /// </summary>
    [Serializable]
    public class LogMessage {
        #region Constructors

        /// <summary>
        /// Parameterless constructor so the type can be built empty and filled through its setters.
        /// </summary>
        public LogMessage() {
        }

        /// <param name="messageSource">
        /// The message source.
        /// </param>
        /// <param name="messageID">
        /// The message ID.
        /// </param>
        /// <param name="messageParameters">
        /// The message parameters.
        /// </param>
        public LogMessage(string messageSource, long messageID, params string[] messageParameters) {
            MessageSource = messageSource;
            MessageID = messageID;
            MessageParameters = messageParameters;
        }

        public long MessageID { get; set; }
        public string MessageSource { get; set; }
        public string[] MessageParameters { get; set; }
        #endregion
    }
}
