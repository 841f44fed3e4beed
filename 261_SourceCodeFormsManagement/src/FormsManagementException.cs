/*
 * Abstract base from which each exception type here derives, so callers can catch them with one
 * clause; its constructors only forward to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace SourceCode.Forms.Management
{
  [Serializable()]
  public abstract class FormsManagementException : Exception
  {
    public FormsManagementException(string message, Exception innerException) : base(message, innerException) { }

    public FormsManagementException(string message) : base(message) { }

    public FormsManagementException() { }

    protected FormsManagementException(SerializationInfo info, StreamingContext context)
      : base(info, context) { }
  }
}
