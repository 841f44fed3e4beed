namespace SourceCode.Categories.Runtime
{
    /// <summary>
    /// Enumeration of log message identifiers.
    /// </summary>
    public enum LogMessage
    {
    	/// <summary>
    	/// error; SourceCode.Categories Runtime Server failed to initialize.
    	/// </summary>
    	Server_InitializationFailure = 14000,
    }
}
