using System;

namespace SourceCode.JsServiceProvider.Clearscript;

// Thrown when script execution exceeds the configured timeout.
public class ScriptTimeoutException : Exception
{
    public ScriptTimeoutException()
        : base("Script execution timed out.")
    { }

    /// <summary>
    /// The value is only formatted into the message, not stored.
    /// </summary>
    public ScriptTimeoutException(int milliSeconds)
        : base($"Script execution timed out after {milliSeconds} milliseconds.")
    { }
}
