/*
 * Supplies WCF service helpers: it wraps an exception in a typed fault, keeps one value per
 * operation, and decodes underscore escape sequences in strings only when the current request is a
 * REST call. Unescape asks IsRestRequest about OperationContext.Current. For REST requests it
 * passes the text to UnescapeAlways, a character-by-character state machine that maps each
 * completed code through DecodeEscape.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using SourceCode.Forms.Controls.Web.ControlPack.Service.FrameWork;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    internal static class Helpers
    {
        /// <summary>
        /// Wraps an exception in a service fault.
        /// </summary>
        public static FaultException<Failure> CreateFailure(this Exception ex)
        {
            // The fault reason carries only the exception message, while the Failure detail is
            // built from the whole exception.
            return new FaultException<Failure>(new Failure(ex), new FaultReason(ex.Message));
        }

        /// <summary>
        /// Returns one instance per operation context, creating a new one when the context changes.
        /// </summary>
        public static TValue GetOperationSingleton<TValue>(ref TValue memberField, ref OperationContext sentinel, Func<TValue> ctor)
        {
            // Reference equality on the context ties the cached value to one operation. When there
            // is no operation context, the sentinel stays null, so ctor runs again on every call.
            if (sentinel == null || !ReferenceEquals(sentinel, OperationContext.Current))
            {
                sentinel = OperationContext.Current;
                memberField = ctor();
            }
            return memberField;
        }

        public static bool IsRestRequest(this OperationContext context)
        {
            if (context == null)
            {
                return false;
            }

            MessageVersion version = context.RequestContext.RequestMessage.Version;
            // A request counts as REST only when its message version has neither WS-Addressing nor
            // a SOAP envelope, which is the shape of MessageVersion.None.
            return ReferenceEquals(version.Addressing, AddressingVersion.None) && ReferenceEquals(version.Envelope, EnvelopeVersion.None);
        }

        public static string Unescape(string escaped)
        {
            // Outside an operation the context is null, IsRestRequest returns false, and the text
            // comes back unchanged.
            if (!OperationContext.Current.IsRestRequest())
            {
                return escaped;
            }
            return UnescapeAlways(escaped);
        }

        /// <summary>
        /// Decodes the sequences _C_, _S_, _B_ and _U_ into ':', '/', '\' and '_'.
        /// </summary>
        public static string UnescapeAlways(string escaped)
        {
            if (string.IsNullOrEmpty(escaped))
            {
                return escaped;
            }

            StringBuilder result = new StringBuilder(escaped.Length);
            // afterUnderscore marks an underscore still waiting for its code letter, and
            // pendingCode holds a recognised letter still waiting for its closing underscore, with
            // '\0' meaning none.
            bool afterUnderscore = false;
            char pendingCode = '\0';

            foreach (char current in escaped)
            {
                if (pendingCode != '\0')
                {
                    if (current == '_')
                    {
                        result.Append(DecodeEscape(pendingCode));
                    }
                    else
                    {
                        // An unclosed sequence is written out as it was, so "_Cx" stays "_Cx".
                        // With the closing underscore, "a_C_b" becomes "a:b".
                        result.Append('_').Append(pendingCode).Append(current);
                    }
                    pendingCode = '\0';
                }
                else if (afterUnderscore)
                {
                    if (current == 'C' || current == 'S' || current == 'B' || current == 'U')
                    {
                        pendingCode = current;
                    }
                    else
                    {
                        // Any other character, including a second underscore, is copied along with
                        // its underscore and does not start a new sequence, so "__C_" stays
                        // unchanged.
                        result.AppendFormat("_{0}", current);
                    }
                    afterUnderscore = false;
                }
                else if (current == '_')
                {
                    afterUnderscore = true;
                }
                else
                {
                    result.Append(current);
                }
            }

            // A sequence cut off by the end of the string is flushed exactly as written.
            if (afterUnderscore)
            {
                result.Append('_');
            }
            else if (pendingCode != '\0')
            {
                result.Append('_').Append(pendingCode);
            }

            return result.ToString();
        }

        private static char DecodeEscape(char code)
        {
            switch (code)
            {
                case 'C':
                    return ':';
                case 'S':
                    return '/';
                case 'B':
                    return '\\';
                // From UnescapeAlways only 'U' reaches this branch, because the letters are
                // filtered before a code is stored.
                default:
                    return '_';
            }
        }
    }
}
