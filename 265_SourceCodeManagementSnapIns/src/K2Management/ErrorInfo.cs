/*
 * Turns an exception whose inner exception is a Win32Exception into a NativeErrorCodes value or a
 * localized message. Any other exception yields Unknown or its own Message.
 */
using System;
using System.ComponentModel;

namespace SourceCode.Management.SnapIns.K2Management
{
    public static class ErrorInfo
    {
        public static NativeErrorCodes GetNativeErrorCode(this Exception ex)
        {
            if (ex.InnerException is Win32Exception && ex.InnerException is Win32Exception)
            {
                Win32Exception win32 = (Win32Exception)ex.InnerException;
                // Enum.Parse on the numeric string also accepts codes that NativeErrorCodes does
                // not name, giving an unnamed value rather than throwing.
                return (NativeErrorCodes)Enum.Parse(typeof(NativeErrorCodes), win32.NativeErrorCode.ToString());
            }
            return NativeErrorCodes.Unknown;
        }

        public static string GetExceptionMessage(Exception ex)
        {
            if (ex.InnerException is Win32Exception)
            {
                Win32Exception win32 = (Win32Exception)ex.InnerException;
                NativeErrorCodes error = (NativeErrorCodes)Enum.Parse(typeof(NativeErrorCodes), win32.NativeErrorCode.ToString());
                // Three codes map to fixed resource strings. Any other code, named or not, is
                // formatted into the NativeError_Unknown text.
                if (error == NativeErrorCodes.AccessDenied)
                    return Resources.NativeError_AccessDenied;
                else if (error == NativeErrorCodes.ServiceDoesNotExist)
                    return Resources.NativeError_ServiceDoesNotExist;
                else if (error == NativeErrorCodes.RPCServerUnavailable)
                    return Resources.NativeError_RPC;
                else
                    return string.Format(Resources.NativeError_Unknown, win32.NativeErrorCode.ToString());
            }
            return ex.Message;
        }
    }
}
