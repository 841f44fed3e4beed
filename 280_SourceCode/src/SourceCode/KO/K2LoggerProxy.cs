namespace SourceCode.KO
{
  using System;
  using System.CodeDom.Compiler;
  using SC = SourceCode.Workflow.Runtime;
  using SourceCode.Workflow.Runtime;
  using Microsoft.VisualBasic;
  using Microsoft.CSharp;
  using System.Runtime.InteropServices;
  using System.Runtime.Remoting.Messaging;
  using System.Runtime.Remoting;
  using System.Security.Policy;
  using System.Security;
  using SourceCode.Logging;
  using System.Runtime.Remoting.Lifetime;

  /// <summary>
  /// Forwards each call to the server logger, so callers in other application domains log through
  /// one instance.
  /// </summary>
  [Serializable]
  public class K2LoggerProxy : MarshalByRefObject, IDisposable
  {
    public K2LoggerProxy()
    {
    }
    /// <summary>
    /// Holds nothing, so disposing only suppresses finalization.
    /// </summary>
    private void ReleaseResources()
    {
    }

    // Summary:
    //     Publish a debug message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageName:
    //     Name of the message text (for reporting purposes).
    //
    //   MessageString:
    //     Text of the message.
    //
    //   MessageCategory:
    //     Category name of the message.
    //
    //   MessageID:
    //     Identifier of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
    {
      return K2Server.m_SCLogger.LogDebugMessage(MessageSource, MessageName, MessageString, MessageCategory, MessageID);
    }
    //
    // Summary:
    //     Publish a debug message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageName:
    //     Name of the message text (for reporting purposes).
    //
    //   MessageString:
    //     Text of the message.
    //
    //   MessageCategory:
    //     Category name of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory)
    {
      return K2Server.m_SCLogger.LogDebugMessage(MessageSource, MessageName, MessageString, MessageCategory);
    }
    //
    // Summary:
    //     Publish a debug message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageName:
    //     Name of the message text (for reporting purposes).
    //
    //   MessageString:
    //     Text of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogDebugMessage(string MessageSource, string MessageName, string MessageString)
    {
      return K2Server.m_SCLogger.LogDebugMessage(MessageSource, MessageName, MessageString);
    }
    //
    // Summary:
    //     Publish a debug message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageString:
    //     Text of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogDebugMessage(string MessageSource, string MessageString)
    {
      return K2Server.m_SCLogger.LogDebugMessage(MessageSource, MessageString);
    }
    //
    // Summary:
    //     Publish an informational message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageName:
    //     Name of the message text (for reporting purposes).
    //
    //   MessageString:
    //     Text of the message.
    //
    //   MessageCategory:
    //     Category name of the message.
    //
    //   MessageID:
    //     Identifier of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
    {
      return K2Server.m_SCLogger.LogInfoMessage(MessageSource, MessageName, MessageString, MessageCategory, MessageID);
    }
    //
    // Summary:
    //     Publish an informational message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageName:
    //     Name of the message text (for reporting purposes).
    //
    //   MessageString:
    //     Text of the message.
    //
    //   MessageCategory:
    //     Category name of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory)
    {
      return K2Server.m_SCLogger.LogInfoMessage(MessageSource, MessageName, MessageString, MessageCategory);
    }
    //
    // Summary:
    //     Publish an informational message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageName:
    //     Name of the message text (for reporting purposes).
    //
    //   MessageString:
    //     Text of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogInfoMessage(string MessageSource, string MessageName, string MessageString)
    {
      return K2Server.m_SCLogger.LogInfoMessage(MessageSource, MessageName, MessageString);
    }
    //
    // Summary:
    //     Publish an informational message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageString:
    //     Text of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogInfoMessage(string MessageSource, string MessageString)
    {
      return K2Server.m_SCLogger.LogInfoMessage(MessageSource, MessageString);
    }
    //
    // Summary:
    //     Publish a warning message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageName:
    //     Name of the message text (for reporting purposes).
    //
    //   MessageString:
    //     Text of the message.
    //
    //   MessageCategory:
    //     Category name of the message.
    //
    //   MessageID:
    //     Identifier of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
    {
      return K2Server.m_SCLogger.LogWarningMessage(MessageSource, MessageName, MessageString, MessageCategory, MessageID);
    }
    //
    // Summary:
    //     Publish a warning message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageName:
    //     Name of the message text (for reporting purposes).
    //
    //   MessageString:
    //     Text of the message.
    //
    //   MessageCategory:
    //     Category name of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory)
    {
      return K2Server.m_SCLogger.LogWarningMessage(MessageSource, MessageName, MessageString, MessageCategory);
    }
    //
    // Summary:
    //     Publish a warning message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageName:
    //     Name of the message text (for reporting purposes).
    //
    //   MessageString:
    //     Text of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogWarningMessage(string MessageSource, string MessageName, string MessageString)
    {
      return K2Server.m_SCLogger.LogWarningMessage(MessageSource, MessageName, MessageString);
    }
    //
    // Summary:
    //     Publish a warning message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageString:
    //     Text of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogWarningMessage(string MessageSource, string MessageString)
    {
      return K2Server.m_SCLogger.LogWarningMessage(MessageSource, MessageString);
    }
    //
    // Summary:
    //     Publish an error message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageName:
    //     Name of the message text (for reporting purposes).
    //
    //   MessageString:
    //     Text of the message.
    //
    //   MessageCategory:
    //     Category name of the message.
    //
    //   MessageID:
    //     Identifier of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
    {
      return K2Server.m_SCLogger.LogErrorMessage(MessageSource, MessageName, MessageString, MessageCategory, MessageID);
    }
    //
    // Summary:
    //     Publish an error message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageName:
    //     Name of the message text (for reporting purposes).
    //
    //   MessageString:
    //     Text of the message.
    //
    //   MessageCategory:
    //     Category name of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString, string MessageCategory)
    {
      return K2Server.m_SCLogger.LogErrorMessage(MessageSource, MessageName, MessageString, MessageCategory);
    }
    //
    // Summary:
    //     Publish an error message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageName:
    //     Name of the message text (for reporting purposes).
    //
    //   MessageString:
    //     Text of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogErrorMessage(string MessageSource, string MessageName, string MessageString)
    {
      return K2Server.m_SCLogger.LogErrorMessage(MessageSource, MessageName, MessageString);
    }
    //
    // Summary:
    //     Publish an error message.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageString:
    //     Text of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogErrorMessage(string MessageSource, string MessageString)
    {
      return K2Server.m_SCLogger.LogErrorMessage(MessageSource, MessageString);
    }
    //
    // Summary:
    //     Publish a message constructed from a message template.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageID:
    //     Identifier of the message.
    //
    //   MessageParameters:
    //     Parameters required to complete the message string.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogMessage(string MessageSource, long MessageID, string[] MessageParameters)
    {
      return K2Server.m_SCLogger.LogMessage(MessageSource, MessageID, MessageParameters);
    }
    //
    // Summary:
    //     Publish a message constructed from a message template.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageID:
    //     Identifier of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogMessage(string MessageSource, long MessageID)
    {
      return K2Server.m_SCLogger.LogMessage(MessageSource, MessageID);
    }
    //
    // Summary:
    //     Publish a message with the given severity.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageName:
    //     Name of the message text (for reporting purposes).
    //
    //   MessageString:
    //     Text of the message.
    //
    //   MessageCategory:
    //     Category name of the message.
    //
    //   MessageID:
    //     Identifier of the message.
    //
    //   MessageSeverity:
    //     Severity of the message.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogMessage(Severity MessageSeverity, string MessageSource, string MessageName, string MessageString, string MessageCategory, long MessageID)
    {
      return K2Server.m_SCLogger.LogMessage(MessageSeverity, MessageSource, MessageName, MessageString, MessageCategory, MessageID);
    }
    //
    // Summary:
    //     Publish an error message and then throws a GenericLogException.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageID:
    //     Identifier of the message.
    //
    //   MessageParameters:
    //     Parameters required to complete the message string.
    //
    // Exceptions:
    //   T:SourceCode.Logging.GenericLogException:
    //     Publish an error message and then throws a GenericLogException.
    public void ThrowLogMessage(string MessageSource, long MessageID, string[] MessageParameters)
    {
      // Throws, so code after a call to this method does not run.
      K2Server.m_SCLogger.ThrowLogMessage(MessageSource, MessageID, MessageParameters);
    }
    //
    // Summary:
    //     Publish an error message and then throws a GenericLogException.
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageID:
    //     Identifier of the message.
    //
    //   MessageParameters:
    //     Parameters required to complete the message string.
    //
    //   rootException:
    //     The root cause of the message.
    //
    // Exceptions:
    //   T:SourceCode.Logging.GenericLogException:
    //     Publish an error message and then throws a GenericLogException.
    public void ThrowLogMessage(string MessageSource, long MessageID, string[] MessageParameters, Exception rootException)
    {
      // Throws, carrying rootException as the cause.
      K2Server.m_SCLogger.ThrowLogMessage(MessageSource, MessageID, MessageParameters, rootException);
    }
    //
    // Summary:
    //     Ensures that the generic exception is recorded correctly in the database. (In
    //     addition to the exception message data.)
    //
    // Parameters:
    //   MessageSource:
    //     Source of the message.
    //
    //   MessageID:
    //     Identifier of the message.
    //
    //   MessageParameters:
    //     Parameters required to complete the message string.
    //
    //   genericException:
    //     The exception to log.
    //
    // Returns:
    //     True indicates that the message was successfully loaded and published; otherwise
    //     false.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool LogExceptionMsg(string MessageSource, long MessageID, string[] MessageParameters, Exception genericException)
    {
      return K2Server.m_SCLogger.LogExceptionMsg(MessageSource, MessageID, MessageParameters, genericException);
    }

    #region IDisposable Members
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
        ReleaseResources();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }

}
