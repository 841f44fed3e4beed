/*
 * Defines an exception type whose three constructors only forward a message and an optional inner
 * exception to Exception.
 */
using System;

namespace ADUM
{

    //EXCEPTIONS

    public class LoggerException : Exception
    {

        public LoggerException() : base()
        {
        }

        public LoggerException(string message) : base(message)
        {
        }

        public LoggerException(string message, Exception inner) : base(message, inner)
        {
        }

    }

}
