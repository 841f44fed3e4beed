/*
 * Wraps a native registry key handle that is closed through RegCloseKey when released, and calls
 * advapi32 directly on it. Callers start from the shared LocalMachine root, call CreateSubKey to
 * open or create a child key, then write or read 32-bit DWORD values on that child. Failing calls
 * throw Win32Exception with the native code, except that a missing value reads as null.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Security;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.ComponentModel;

namespace SourceCode.Logging
{
    internal sealed class RegistryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// The interop marshaller uses this constructor to build the out key of RegCreateKeyEx;
        /// owning the handle means it is closed on Dispose or finalization.
        /// </summary>
        internal RegistryHandle() : base(true) { }
        internal RegistryHandle(IntPtr preexistingHandle, bool ownsHandle) : base(ownsHandle) { SetHandle(preexistingHandle); }

        protected override bool ReleaseHandle()
        {
            return (NativeMethods.RegCloseKey(handle) == 0);
        }

        /// <summary>
        /// The predefined root key is not owned, so it is never closed. The unchecked cast gives a
        /// negative int that IntPtr sign-extends, so the value also matches the predefined key on
        /// 64-bit.
        /// </summary>
        public static readonly RegistryHandle LocalMachine = new RegistryHandle(new IntPtr(unchecked((int)0x80000002)), false);

        public RegistryHandle CreateSubKey(string path)
        {
            RegistryHandle key;
            int disposition;

            // Opens the subkey if it exists or creates it, and discards the disposition that says
            // which. A zero status with an invalid handle falls through and returns null.
            int ret = NativeMethods.RegCreateKeyEx(this, path, 0, null, 0, 0x2001f, IntPtr.Zero, out key, out disposition);
            if(ret == 0 && !key.IsInvalid)
            {
                return key;
            }

            if(ret != 0)
            {
                throw new Win32Exception(ret);
            }
            return null;
        }

        public void SetInt32(string name, int value)
        {
            // Passes the int by reference with a length of four bytes, stored as a DWORD.
            int ret = NativeMethods.RegSetValueEx(this, name, 0, RegistryValueKind.DWord, ref value, sizeof(int));
            if(ret != 0)
            {
                throw new Win32Exception(ret);
            }
        }

        public int? GetInt32(string name)
        {
            RegistryValueKind regType = RegistryValueKind.Unknown;
            int regLength = 0;
            int value = 0;

            // The first call passes no buffer, only to learn the type and size. Status 2 (value
            // not found) returns null, and a non-DWORD or non-four-byte value also returns null
            // instead of throwing.
            int ret = NativeMethods.RegQueryValueEx(this, name, null, ref regType, null, ref regLength);
            switch (ret)
            {
                case 0:
                case 2:
                    if (regType != RegistryValueKind.DWord || regLength != sizeof(int) || ret == 2)
                    {
                        return null;
                    }

                    ret = NativeMethods.RegQueryValueEx(this, name, null, ref regType, ref value, ref regLength);
                    if (ret != 0)
                    {
                        throw new Win32Exception(ret);
                    }
                    // Checked again because the value may have changed between the two queries.
                    if (regType != RegistryValueKind.DWord || regLength != sizeof(int))
                    {
                        return null;
                    }

                    return value;
                default:
                throw new Win32Exception(ret);
            }
        }

        [SuppressUnmanagedCodeSecurity()]
        static class NativeMethods
        {
            [DllImport("advapi32.dll", CharSet=CharSet.Auto, BestFitMapping=false)]
            public static extern int RegSetValueEx(RegistryHandle current, string name, int reserved, RegistryValueKind type, ref int data, int dataLength);

            [DllImport("advapi32.dll", CharSet = CharSet.Auto, BestFitMapping = false)]
            public static extern int RegCreateKeyEx(RegistryHandle current, string path, int reserved, string @class, int options, int samDesigner, IntPtr securityAttributes, out RegistryHandle result, out int disposition);

            [DllImport("advapi32.dll", CharSet = CharSet.Auto, BestFitMapping = false)]
            internal static extern int RegQueryValueEx(RegistryHandle current, string name, int[] reserved, ref RegistryValueKind type, [Out] byte[] data, ref int dataLength);

            [DllImport("advapi32.dll", CharSet = CharSet.Auto, BestFitMapping = false)]
            internal static extern int RegQueryValueEx(RegistryHandle current, string name, int[] reserved, ref RegistryValueKind type, ref int data, ref int dataLength);

            /// <summary>
            /// The reliability contract lets ReleaseHandle call this inside the constrained region
            /// used for safe-handle cleanup.
            /// </summary>
            [DllImport("advapi32.dll"), ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            public static extern int RegCloseKey(IntPtr key);
        }
    }
}
