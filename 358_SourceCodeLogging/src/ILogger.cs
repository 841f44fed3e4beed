using System;
using System.Threading;
using System.Security.Cryptography;
using SourceCode.Logging.Extension;

namespace SourceCode.Logging
{
    /// <summary>
    /// SourceCode Logger utility
    /// </summary>
    public interface ILogger
    {

        /// <summary>
        /// Add the specified extension to internally managed collection
        /// </summary>
        /// <param name="extension">Extension to Add</param>
        void AddExtension(IExtension extension);

        /// <summary>
        /// Is a GUID added to each message
        /// </summary>
        bool AddGUID
        {
            // Read-only here; the interface has no setter.
            get;
        }

        /// <summary>
        /// Add a specific LogLocation
        /// </summary>
        /// <param name="scope">Namespace</param>
        /// <param name="name">Message Name</param>
        /// <param name="active">Is it Active</param>
        /// <param name="logLevel">Log Level</param>
        void AddLogLocation(string scope, string name, bool active, Severity logLevel);


        /// <summary>
        /// Is using async queue enabled
        /// </summary>
        bool AsyncQueueEnabled
        {
            get;
        }

        /// <summary>
        /// Create an instance of specific extension type. Note: Create should be used before calling Logger.Init().
        /// </summary>
        /// <param name="name">Name of the extension</param>
        /// <param name="type">Type of the extension</param>
        /// <param name="assemblyPath">Extension assembly path</param>
        /// <returns>Extension instance</returns>
        IExtension CreateExtension(string name, string type, string assemblyPath);

        /// <summary>
        /// Get Extension instance for a given extension name. Note: GetExtension should be used before calling Logger.Init().
        /// </summary>
        /// <param name="name">Extension Name</param>
        /// <returns>Extension instance</returns>
        IExtension GetExtension(string name);

        /// <summary>
        /// Get the message object corresponding to the message ID.
        /// </summary>
        /// <param name="MessageID">Message ID</param>
        /// <param name="MessageParameters">Parameters string array</param>
        /// <returns>Message object</returns>
        MessageObject GetMessageAndParseObjFromID(long MessageID, string[] MessageParameters);


        /// <summary>
        /// Get the message object corresponding to the message ID.
        /// </summary>
        /// <param name="MessageID">Message ID</param>
        /// <returns>Messsage object</returns>
        MessageObject GetMessageObjFromID(long MessageID);

        /// <summary>
        /// Is stack trace included when LogMessage is called.
        /// </summary>
        bool IncludeStackTrace
        {
            get;
        }


        /// <summary>
        ///  Log a debug message 
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="MessageCategory">Message category</param>
        bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory);

        /// <summary>
        ///  Log a debug message with the raw message string
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageString">Message string</param>
        bool LogDebugMessage(string MessageSource, string MessageString);

        /// <summary>
        ///  Log a debug message with only a message name. Calling this function would cause the logger to look up the 
        ///  available resource file to get the message.
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        bool LogDebugMessage(string MessageSource, string MessageName, string MessageString);


        /// <summary>
        ///  Log a debug message with only the Message id.Calling this function would cause the logger to look up the 
        ///  available resource file to get the message.
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="MessageCategory">Message category</param>
        /// <param name="MessageID">Message ID in the resource file</param>
        bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID);

        /// <summary>
        /// Log an error messaging 
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="MessageCategory">Message category</param>
        bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory);

        /// <summary>
        /// Log an error messaging with string message
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageString">Message internal string</param>
        bool LogErrorMessage(string MessageSource, string MessageString);

        /// <summary>
        /// Log an error message only with message name.  Calling this function would cause the logger to look up the 
        ///  available resource file to get the message.
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageName">Message Unique Name</param>
        /// <param name="MessageString">Message internal string</param>
        bool LogErrorMessage(string MessageSource, string MessageName, string MessageString);

        /// <summary>
        /// Log an error message only with message ID
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageName">Message Unique Name</param>
        /// <param name="MessageString">Message internal string</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="MessageID">Message ID</param>
        bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID);

        /// <summary>
        /// Log an exceotion message using a Logger exception object
        /// </summary>
        /// <param name="loggerException"></param>
        bool LogExceptionMsg(LoggerException loggerException);

        /// <summary>
        /// Log an exceotion message using a System.Exception object
        /// </summary>
        /// <param name="MessageSource"></param>
        /// <param name="MessageID"></param>
        /// <param name="MessageParameters"></param>
        /// <param name="genericException"></param>
        bool LogExceptionMsg(string MessageSource, long MessageID, string[] MessageParameters, Exception genericException);

        /// <summary>
        ///  Log infomation message 
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageName">Message Unique Name</param>
        /// <param name="MessageString">Message internal string</param>
        /// <param name="MessageCategory">Message Category</param>
        bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory);

        /// <summary>
        ///  Log infomation message with all parameters. Calling this function would cause the logger to look up the 
        ///  available resource file to get the message.
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageName">Message Unique Name</param>
        /// <param name="MessageString">Message internal string</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="MessageID">Message ID</param>                                        
        bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID);

        /// <summary>
        ///  Log infomation message without any resource file parameters
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageName">Message Unique Name</param>
        /// <param name="MessageString">Message internal string</param>
        bool LogInfoMessage(string MessageSource, string MessageName, string MessageString);

        /// <summary>
        /// Log an infomaiton messaging 
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageString">Internal System Message</param>
        bool LogInfoMessage(string MessageSource, string MessageString);

        /// <summary>
        /// Get Log Severity
        /// </summary>
        Severity LogLevel
        {
            get;
        }

        /// <summary>
        ///  Log a message with a customized severity level
        /// </summary>
        /// <param name="MessageSeverity">Message Severity</param>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="MessageCategory">Message category</param>
        /// <param name="MessageID">Message ID</param>
        /// <param name="logLocation">Log location</param>
        bool LogMessage(Severity MessageSeverity, string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, Logger.LogLocation logLocation);

        /// <summary>
        ///  Log a message with a customized severity level
        /// </summary>
        /// <param name="MessageSeverity">Message Severity</param>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="MessageCategory">Message category</param>
        /// <param name="MessageID">Message ID</param>
        bool LogMessage(Severity MessageSeverity, string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID);

        /// <summary>
        /// Log a message by a message ID. Calling this function would cause the logger to look up the 
        ///  available resource file to find the message 
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageID">Message ID</param>
        bool LogMessage(string MessageSource, long MessageID);

        /// <summary>
        /// Get Log Thread Priority
        /// </summary>
        ThreadPriority LogThreadPriority
        {
            get;
        }

        /// <summary>
        /// Log a warning messaging 
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="MessageCategory">Message category</param>       
        bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory);

        /// <summary>
        /// Log a warning messaging 
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageString">Message internal string</param>
        bool LogWarningMessage(string MessageSource, string MessageString);

        /// <summary>
        /// Log a warning messaging 
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageName">Message Unique Name</param>
        /// <param name="MessageString">Message internal string</param>
        bool LogWarningMessage(string MessageSource, string MessageName, string MessageString);

        /// <summary>
        ///  Log warning messaging with only message ID
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageName">Message Unique Name</param>
        /// <param name="MessageString">Message internal string</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="MessageID">Message ID</param>        
        bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID);

        /// <summary>
        /// Set the specified log location Active property.
        /// </summary>
        /// <param name="scope">Namespace</param>
        /// <param name="name">Message Name</param>
        /// <param name="active">Is it Active</param>
        void SetLogLocationActive(string scope, string name, bool active);
        /// <summary>
        /// Changes the severity level of the log location given by scope and name.
        /// </summary>
        void SetLogLocationLogLevel(string scope, string name, Severity logLevel);

        /// <summary>
        /// Start Logger
        /// </summary>
        void StartLogger();
        /// <summary>
        /// Stop Logger. 
        /// </summary>
        void StopLogger();

        /// <summary>
        /// Throw an logger exception, and the exception object would contain the message
        /// </summary>
        /// <param name="loggerException"></param>
        void ThrowLogMessage(LoggerException loggerException);

        /// <summary>
        /// Throw a Logger exception 
        /// </summary>
        /// <param name="MessageSource"></param>
        /// <param name="MessageID"></param>
        /// <param name="MessageParameters"></param>
        /// <param name="rootException"></param>
        void ThrowLogMessage(string MessageSource, long MessageID, string[] MessageParameters, Exception rootException);

        /// <summary>
        /// Throw a Logger exception 
        /// </summary>
        /// <param name="LogMessageObj"></param>
        void ThrowLogMessage(MessageObject LogMessageObj);

        /// <summary>
        /// Throw a Logger exception 
        /// </summary>
        /// <param name="MessageSource"></param>
        /// <param name="MessageID"></param>
        /// <param name="MessageParameters"></param>
        void ThrowLogMessage(string MessageSource, long MessageID, string[] MessageParameters);


        /// <summary>
        /// Throw an LoggerException
        /// </summary>
        /// <param name="LogMessageObj"></param>
        /// <param name="rootException"></param>
        void ThrowLogMessage(MessageObject LogMessageObj, Exception rootException);

        /// <summary>
        /// Get the message string from specific message object and also build the message with parameters into final message string.
        /// </summary>
        /// <param name="MessageSource">Namespace or message source</param>
        /// <param name="MessageID">Message ID</param>
        /// <param name="MessageParameters">parameters string arry</param>
        /// <returns>Is it logged successfully</returns>
        bool LogMessage(string MessageSource, long MessageID, params string[] MessageParameters);


        /// <summary>
        /// Does the logger preserve the sequence of sorted messages. When using multiple threads, this property is forced to be TRUE_ to keep sorted message correctly
        /// </summary>
        bool PreserveSequence
        {
            // Per its own comment, this is forced true when multiple threads are used so that
            // sorted messages stay in order.
            get;
        }

        /// <summary>
        /// Does the logger  calculate a hash value for each row. The value can be used for duplicate detection and message integrity assurance.
        /// </summary>
        bool RowHash
        {
            get;
        }

        /// <summary>
        /// Row hash algorithm instance. This hash algorithm can be used by external script to reproduce the hash value. 
        /// </summary>
        HashAlgorithm RowHashAlgorithm
        {
            // The algorithm instance is exposed so that external scripts can compute the same row
            // hash.
            get;
        }

        /// <summary>
        /// Retrieve the current state of the logger's worker thread.
        /// </summary>
        Logger.WorkerState RunningState
        {
            // The state type is declared inside Logger.
            get;
        }

        /// <summary>
        /// Log a message by a message ID. Calling this function would cause the logger to look up the 
        ///  available resource file to find the message by message ID. If the messaage has not been
        ///  logged before, a new resource file would be created for it.
        /// </summary>
        /// <param name="MessageID">Message ID</param>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="messageIdentityObject">Messages Identity Object</param>
        /// <returns>Is it logged successfully</returns>
        bool LogMessage(string MessageSource, long MessageID, MessageIdentityObject messageIdentityObject);
        /// <summary>
        /// Log a message by passing in a MessageObject. 
        /// </summary>
        /// <param name="LogMessageObj">Message Object</param>
        /// <returns>Whether message is logged</returns>
        bool LogMessage(MessageObject LogMessageObj);

        ///<summary>
        /// Get the message string from specific message object and also build the message with parameters into final message string.
        /// </summary>
        /// <param name="MessageSource">Namespace or message source</param>
        /// <param name="MessageID">Message ID</param>
        /// <param name="MessageParameters">parameters string array</param>
        /// <param name="messageIdentityObject">Messages Identity Object</param>
        /// <returns></returns>
        bool LogMessage(string MessageSource, long MessageID, string[] MessageParameters, MessageIdentityObject messageIdentityObject);

        /// <summary>
        ///  Log a debug message 
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="messageIdentityObject">Messages Identity Object</param>
        bool LogDebugMessage(string MessageSource, string MessageString, MessageIdentityObject messageIdentityObject);

        /// <summary>
        ///  Log a debug message 
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="messageIdentityObject">Messages Identity Object</param>
        bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, MessageIdentityObject messageIdentityObject);

        /// <summary>
        /// Log an infomaiton messaging 
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="messageIdentityObject">Messages Identity Object</param>
        bool LogInfoMessage(string MessageSource, string MessageString, MessageIdentityObject messageIdentityObject);

        /// <summary>
        /// Log an error message
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageString">Message internal string</param>
        /// <param name="messageIdentityObject">Messages Identity Object</param>
        bool LogErrorMessage(string MessageSource, string MessageString, MessageIdentityObject messageIdentityObject);

        /// <summary>
        /// Log a warning messaging 
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageString">Message internal string</param>
        /// <param name="messageIdentityObject">Messeages Identity Object</param>
        bool LogWarningMessage(string MessageSource, string MessageString, MessageIdentityObject messageIdentityObject);

        /// <summary>
        /// Log a warning messaging 
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageName">Message Unique Name</param>
        /// <param name="MessageString">Message internal string</param>
        /// <param name="messageIdentityObject">Messeages Identity Object</param>
        bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, MessageIdentityObject messageIdentityObject);

        /// <summary>
        /// Log a warning messaging 
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageName">Message Unique Name</param>
        /// <param name="MessageString">Message internal string</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="MessageID">Message ID</param>
        /// <param name="messageIdentityObject">Message Identity Object</param>
        bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject);

        /// <summary>
        ///  Log a debug message with only Message Object
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="MessageID">Message ID in the resource file</param>
        /// <param name="messageIdentityObject">Message Identity object</param>        
        bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject);

        /// <summary>
        ///  Log a debug message with only Message Object. 
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="messageIdentityObject">Message Identity object</param>        
        bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, MessageIdentityObject messageIdentityObject);

        /// <summary>
        /// Log an error message
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageName">Message Unique Name</param>
        /// <param name="MessageString">Message internal string</param>        
        /// <param name="messageIdentityObject">Messages Identity Object</param>
        bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, MessageIdentityObject messageIdentityObject);

        /// <summary>
        /// Log an error messaging 
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="MessageCategory">Message category</param>
        /// <param name="messageIdentityObject">Messages Identity Object</param>        
        bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, MessageIdentityObject messageIdentityObject);

        /// <summary>
        /// Log an error messaging 
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="MessageCategory">Message category</param>
        /// <param name="MessageID">Message ID</param>
        /// <param name="messageIdentityObject">Messages Identity Object</param>
        bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject);

        /// <summary>
        /// Log a warning messaging 
        /// </summary>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="MessageCategory">Message category</param>
        /// <param name="messageIdentityObject">Messages Identity Object</param>
        bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, MessageIdentityObject messageIdentityObject);

        /// <summary>
        ///  Log infomation message 
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageName">Message Unique Name</param>
        /// <param name="MessageString">Message internal string</param>
        /// <param name="messageIdentityObject">Messages Identity Object</param>
        bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, MessageIdentityObject messageIdentityObject);


        /// <summary>
        ///  Log infomation message 
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageName">Message Unique Name</param>
        /// <param name="MessageString">Message internal string</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="MessageID">Message ID</param>
        /// <param name="messageIdentityObject">Messages Identity Object</param>
        bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject);

        /// <summary>
        ///  Log infomation message 
        /// </summary>
        /// <param name="MessageSource">Message Source Namespace </param>
        /// <param name="MessageName">Message Unique Name</param>
        /// <param name="MessageString">Message internal string</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="messageIdentityObject">Messages Identity Object</param>
        bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, MessageIdentityObject messageIdentityObject);

        /// <summary>
        ///  Log a message with a customized severity level
        /// </summary>
        /// <param name="MessageSeverity">Message Severity</param>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="MessageID">Message ID</param>
        /// <param name="messageIdentityObject">Messages Identity Object</param>
        bool LogMessage(Severity MessageSeverity, string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject);

        /// <summary>
        ///  Log a message with a customized severity level
        /// </summary>
        /// <param name="MessageSeverity">Message Severity</param>
        /// <param name="MessageSource">Namespace</param>
        /// <param name="MessageName">Message Name</param>
        /// <param name="MessageString">Internal System Message</param>
        /// <param name="MessageCategory">Message Category</param>
        /// <param name="MessageID">Message ID in the resource file</param>
        /// <param name="messageIdentityObject">Messages Identity Object</param>
        /// <param name="logLocation">Log location</param>
        bool LogMessage(Severity MessageSeverity, string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID, MessageIdentityObject messageIdentityObject, Logger.LogLocation logLocation);

    }
}
