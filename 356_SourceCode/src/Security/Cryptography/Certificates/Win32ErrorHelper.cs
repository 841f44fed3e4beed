/*
 * Throws the exception matching the thread's last Win32 error, converted to an HRESULT, when that
 * error is non-zero.
 */
using System.Runtime.InteropServices;

namespace SourceCode.Security.Cryptography.Certificates
{
  internal static class Win32ErrorHelper
  {
    internal static void ThrowExceptionIfGetLastErrorIsNotZero()
    {
      var err = Marshal.GetLastWin32Error();
      if (err != 0)
        Marshal.ThrowExceptionForHR(HResultFromWin32(err));
    }

    private static int HResultFromWin32(int win32ErrorCode)
    {
      // Positive codes keep their low 16 bits under the failure and Win32 facility bits, so 5
      // becomes 0x80070005.
      if (win32ErrorCode > 0)
        win32ErrorCode = (win32ErrorCode & 0x0000FFFF) | unchecked((int)0x80070000);

      return win32ErrorCode;
    }
  }
}
