/*
 * String constants that name JavaScript console log levels, plus a prefix marker for messages that
 * come from the JavaScript console.
 */
namespace SourceCode.JsServiceProvider.Host.Constants
{
    internal static class JsLogLevels
    {
        public const string JSConsoleMessagePrefix = "[JS Console Log]";

        public const string Trace = "trace"; 
        
        public const string Debug = "debug"; 
        
        public const string Warn = "warn"; 
        
        public const string Error = "error"; 

        public const string Info = "info"; 
        
        public const string Message = "message"; 
    }
}
