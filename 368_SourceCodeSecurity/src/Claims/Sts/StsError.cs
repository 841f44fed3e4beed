/*
 * Carries an error message and detail to the error page inside a URL-safe token. GetEncryptedError
 * joins the two with "$$", gzips the UTF-8 bytes, protects them with MachineKey under a fixed
 * purpose and URL-token encodes the result. DecryptError reverses these steps. The exception
 * constructor keeps the joined text within MaxErrorTextLength and includes the stack trace only
 * when ExtendedExceptionDetailEnabled is true.
 */
using System;
using System.Configuration;
using System.IO.Compression;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Xml;


namespace SourceCode.Security.Claims.Sts
{
    public class StsError
    {
        internal const string MesssageSeparator = "$$";
        private const string ErrorMessagePurpose = "StsErrorMessages";

        public static bool ShowExtendedDetailForExceptions { get; internal set; }
            = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["ExtendedExceptionDetailEnabled"] ?? "false")
                .ToLowerInvariant());

        public const int MaxErrorTextLength = 4096;

        public string Message { get; set; }

        public string Detail { get; set; }

        public StsError()
        { }

        public StsError(string message, string detail)
        {
            Message = message;
            Detail = detail;
        }

        public StsError(Exception ex)
        {
            Message = null;
            Detail = null;

            if (ex != null)
            {
                Message = ex.Message;

                // 4096 minus the 2-character separator gives at most 4094 characters for the
                // message alone.
                var maxMessageLength = MaxErrorTextLength - StsError.MesssageSeparator.Length;

                //- Confirm that the reason & text will not exceed max text length
                //    - If a text overflow is about to occur
                //        - Cap or Restrict the size of the REASON (rare as it is) to the same size as TEXT MAX
                //    - Else (no overflow) proceed normally
                if (!String.IsNullOrEmpty(Message) && Message.Length > maxMessageLength)
                    Message = Message.Substring(0, maxMessageLength);

                if (ShowExtendedDetailForExceptions)
                {
                    Detail = ex.StackTrace;
                    // Example: a 3000-character message, the separator and a 2000-character stack
                    // trace make 5002 characters, so the trace is cut to 4096 - 3000 - 2 = 1094
                    // characters.
                    if (Message.Length + StsError.MesssageSeparator.Length + Detail.Length > MaxErrorTextLength)
                        Detail = Detail.Substring(0,
                            MaxErrorTextLength - Message.Length - StsError.MesssageSeparator.Length);
                }
            }
        }

        public string GetEncryptedError()
        {
            return HttpServerUtility.UrlTokenEncode(MachineKey.Protect(
                CompressionUtility.GZip(Encoding.UTF8.GetBytes(Message + MesssageSeparator + Detail),
                    CompressionMode.Compress), ErrorMessagePurpose));
        }

        public static StsError DecryptError(String value)
        {
            var error = new StsError();
            // When decoding yields null, the returned error has no message or detail.
            var encoded = HttpServerUtility.UrlTokenDecode(value);

            if (encoded != null)
            {
                try
                {
                    // Unprotect succeeds only with the same purpose string. Tampered or foreign
                    // data throws, and the catch below then substitutes a generic message.
                    var encrypted = MachineKey.Unprotect(encoded, ErrorMessagePurpose);
                    var encrytped = CompressionUtility.GZip(encrypted, CompressionMode.Decompress);
                    // The limit of 2 keeps any later "$$" inside the detail. Text without a
                    // separator makes errors[1] throw, which also lands in the catch.
                    var errors = Encoding.UTF8.GetString(encrytped).Split(new [] { MesssageSeparator }, 2, StringSplitOptions.None);

                    error.Message = errors[0];
                    error.Detail = errors[1];
                }
                catch
                {
                    error.Message = Properties.Resources.error_UnableToDisplayStsError;
                }
            }
            return error;
        }
    }
}
