/*
 * Carries an HTTP status code and an optional user-facing message alongside the normal exception
 * message, for failures raised by Ajax calls. Constructors without a status code default to 500
 * Internal Server Error, and those without a friendly message leave it null. GetObjectData writes
 * both extra values and the serialization constructor reads them back, so they survive
 * serialization.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace SourceCode.Forms.Controls.Web.Framework
{
  [Serializable]
  public class AjaxException : Exception
  {
    public string FriendlyMessage { get; private set; }

    public HttpStatusCode StatusCode { get; private set; }

    public AjaxException()
    {
      StatusCode = HttpStatusCode.InternalServerError;
    }

    public AjaxException(string message) : base(message)
    {
      StatusCode = HttpStatusCode.InternalServerError;
    }

    public AjaxException(string friendlyMessage, string message) : base(message)
    {
      StatusCode = HttpStatusCode.InternalServerError;
      FriendlyMessage = friendlyMessage;
    }

    public AjaxException(string friendlyMessage, string message, Exception innerException) : base(message, innerException)
    {
      StatusCode = HttpStatusCode.InternalServerError;
      FriendlyMessage = friendlyMessage;
    }

    /// <summary>
    /// Exception.Message takes the inner exception's message when there is one, else the friendly
    /// text: inner "Timeout" with friendly "Try again" gives Message "Timeout", while a null inner
    /// gives Message "Try again".
    /// </summary>
    public AjaxException(string friendlyMessage, Exception innerException) : base(innerException == null ? friendlyMessage : innerException.Message, innerException)
    {
      StatusCode = HttpStatusCode.InternalServerError;
      FriendlyMessage = friendlyMessage;
    }

    /// <summary>
    /// No message is passed to the base, so Message falls back to the framework's default text.
    /// </summary>
    public AjaxException(HttpStatusCode statusCode)
    {
      StatusCode = statusCode;
    }

    public AjaxException(HttpStatusCode statusCode, string message) : base(message)
    {
      StatusCode = statusCode;
    }

    public AjaxException(HttpStatusCode statusCode, string friendlyMessage, string message) : base(message)
    {
      StatusCode = statusCode;
      FriendlyMessage = friendlyMessage;
    }

    public AjaxException(HttpStatusCode statusCode, string friendlyMessage, string message, Exception innerException) : base(message, innerException)
    {
      StatusCode = statusCode;
      FriendlyMessage = friendlyMessage;
    }

    /// <summary>
    /// Same message choice as the overload without a status, but with the caller's status code
    /// instead of 500.
    /// </summary>
    public AjaxException(HttpStatusCode statusCode, string friendlyMessage, Exception innerException) : base(innerException == null ? friendlyMessage : innerException.Message, innerException)
    {
      StatusCode = statusCode;
      FriendlyMessage = friendlyMessage;
    }

    protected AjaxException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
      // Runs while deserializing and reads StatusCode and FriendlyMessage back from the keys
      // written by GetObjectData.
      StatusCode = (HttpStatusCode)info.GetInt32("StatusCode");
      FriendlyMessage = info.GetString("FriendlyMessage");
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      // GetObjectData writes the base state and then these keys, which the deserialization
      // constructor reads back.
      info.AddValue("StatusCode", (int)StatusCode);
      info.AddValue("FriendlyMessage", FriendlyMessage);
    }
  }
}
