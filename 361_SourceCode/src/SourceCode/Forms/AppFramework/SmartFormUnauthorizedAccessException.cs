/*
 * Exception carrying only a message and an optional inner exception; it adds no fields or
 * behaviour of its own.
 */
using System;

namespace SourceCode.Forms.AppFramework
{
  public class SmartFormUnauthorizedAccessException : Exception
  {
    public SmartFormUnauthorizedAccessException(string message) : base(message)
    {
    }

    public SmartFormUnauthorizedAccessException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
  }
}
