using System;
using System.Globalization;
using System.Text;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    /// <summary>
    /// The converter's own log of errors and steps, kept in one file in the log folder for the
    /// life of the process.
    /// </summary>
    internal static class ErrorMessageLogger
    {
        private static readonly MessageLogger _logger = new MessageLogger(DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + "_Error_");

        public static void Log(string message)
        {
            _logger.Log(message);
        }

        public static void Log(StringBuilder message)
        {
            _logger.Log(message);
        }

        public static void Log(Exception exception)
        {
            _logger.Log(exception.ToString());
        }

        public static void FlushContent()
        {
            _logger.FlushContent();
        }
    }
}
