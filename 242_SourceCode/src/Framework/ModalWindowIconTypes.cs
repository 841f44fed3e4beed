namespace SourceCode.Framework
{
    /// <summary>
    /// An enumeration that lists the icon types of a modal window
    /// </summary>
    public enum ModalWindowIconTypes
    {
        /// <summary>
        /// No Icon
        /// </summary>
        None,
	
        /// <summary>
        /// Represents type Error
        /// </summary>
        Error,

        /// <summary>
        /// Represents type Information
        /// </summary>
        Information,

        /// <summary>
        /// Represents type Warning
        /// </summary>
        Warning,

        /// <summary>
        /// Represents type Question
        /// </summary>
        Question,

        Stop = Error,

        Info = Information,

        Exclamation = Warning,

        Success = Information,

        ErrorOK = Error,

        OkNotOK = Question,

        MSG_ERROR = Error,

        Hint = Question
    }
}
