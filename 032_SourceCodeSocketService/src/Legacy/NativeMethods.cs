/*
 * Tells whether this machine is joined to a domain by calling the Windows NetGetJoinInformation
 * API once and caching the answer for the process.
 */
namespace SourceCode.SocketService.Legacy
{
  using System;
  using System.Runtime.InteropServices;
  using System.Security;

  [SuppressUnmanagedCodeSecurity]
  internal class NativeMethods
  {
    private const int ErrorSuccess = 0;
    private static bool? _isInDomain;

    private enum NetJoinStatus
    {
      NetSetupUnknownStatus = 0,
      NetSetupUnjoined,
      NetSetupWorkgroupName,
      NetSetupDomainName,
    }

    /// <summary>
    /// A null server argument queries the local machine; the call also returns a name buffer that
    /// must be freed with NetApiBufferFree.
    /// </summary>
    [DllImport("Netapi32.dll", EntryPoint = "NetGetJoinInformation", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int NetGetJoinInformation(string server, out IntPtr domain, out NetJoinStatus status);

    [DllImport("Netapi32.dll", EntryPoint = "NetApiBufferFree")]
    private static extern int NetApiBufferFree(IntPtr Buffer);

    /// <summary>
    /// The first read queries the join status and caches it. The returned buffer is freed whenever
    /// its pointer is non-zero, even after a failed call. A non-zero return code counts as not
    /// joined, and only NetSetupDomainName yields true.
    /// </summary>
    public static bool IsInDomain
    {
      get
      {
        if (!_isInDomain.HasValue)
        {
          var joinStatus = NetJoinStatus.NetSetupUnknownStatus;
          IntPtr joinStatusPointer = IntPtr.Zero;
          int returnValue = NativeMethods.NetGetJoinInformation(null, out joinStatusPointer, out joinStatus);
          if (joinStatusPointer != IntPtr.Zero)
          {
            NativeMethods.NetApiBufferFree(joinStatusPointer);
          }

          if (returnValue == ErrorSuccess)
          {
            _isInDomain = (joinStatus == NetJoinStatus.NetSetupDomainName);
          }
          else
          {
            _isInDomain = false;
          }
        }

        return _isInDomain.Value;
      }
    }
  }
}
