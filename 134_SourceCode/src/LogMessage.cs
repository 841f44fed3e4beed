    /// <summary>
    /// Holds one log entry: its category, type, message, and the page and function it came from;
    /// constructors start the text fields empty rather than null.
    /// </summary>
    public class LogMessage
    {
        public Logging.CategoryType Category;
        public string Message;
        public string PageName;
        public string FunctionName;
        public Logging.LogType TypeOfMessage;

        public LogMessage()
        {
            Message = string.Empty;
            PageName = string.Empty;
            FunctionName = string.Empty;
        }

        /// <summary>
        /// The message is stored as given, so a null argument stays null.
        /// </summary>
        public LogMessage(string message)
        {
            Message = message;
            PageName = string.Empty;
            FunctionName = string.Empty;
        }
    }

