/*
 * LsaWrapper opens the local LSA policy once, in its constructor, and keeps the handle in _policy.
 * SetRights uses that handle to add one named right to an account. Every status an LSA function
 * returns goes through Check, which turns a non-zero status into a Win32Exception. Dispose closes
 * the handle, so rights can only be set between construction and disposal.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Security
{
    /// <summary>
    /// The local security policy of this machine, through the LSA functions of advapi32: grants
    /// account rights such as SeServiceLogonRight.
    /// </summary>
    public sealed class LsaWrapper : IDisposable
    {
        /// <summary>
        /// These are LSA access flags, combined into the mask passed to LsaOpenPolicy: 0x10 | 0x800
        /// = 0x810.
        /// </summary>
        private const int PolicyCreateAccount = 0x10;
        private const int PolicyLookupNames = 0x800;

        /// <summary>
        /// A native handle, owned by this instance until Dispose closes it and sets it to zero.
        /// </summary>
        private IntPtr _policy;

        public LsaWrapper()
        {
            // Length must hold the struct's own size in bytes. The other fields stay zero.
            var attributes = new LsaObjectAttributes { Length = Marshal.SizeOf(typeof(LsaObjectAttributes)) };
            // An all-zero string is passed as the system name.
            var system = new LsaUnicodeString();
            Check(LsaOpenPolicy(ref system, ref attributes, PolicyCreateAccount | PolicyLookupNames, out _policy));
        }

        /// <summary>
        /// Grants the right to the account, given as a name such as "DOMAIN\user".
        /// </summary>
        public void SetRights(string accountName, string privilegeName)
        {
            Log.Write("Grant {0} to {1}", privilegeName, accountName);
            // The account name is converted to a SID, and this throws if the name cannot be
            // resolved. The right is granted to the SID, not to the name.
            var sid = (SecurityIdentifier)new NTAccount(accountName).Translate(typeof(SecurityIdentifier));
            var sidBytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(sidBytes, 0);
            // LsaAddAccountRights takes a pointer to the SID, so the SID's bytes are copied into
            // unmanaged memory.
            var sidPointer = Marshal.AllocHGlobal(sidBytes.Length);
            // Lengths are in bytes and exclude the terminator. For "SeServiceLogonRight", 19
            // characters give a Length of 38 and a MaximumLength of 40.
            var privilege = new LsaUnicodeString
            {
                Buffer = Marshal.StringToHGlobalUni(privilegeName),
                Length = (ushort)(privilegeName.Length * UnicodeEncodingSize),
                MaximumLength = (ushort)((privilegeName.Length + 1) * UnicodeEncodingSize)
            };
            try
            {
                Marshal.Copy(sidBytes, 0, sidPointer, sidBytes.Length);
                // The count of 1 matches the one-element array.
                Check(LsaAddAccountRights(_policy, sidPointer, new[] { privilege }, 1));
            }
            finally
            {
                // Both unmanaged blocks are freed whether the call succeeds or throws.
                Marshal.FreeHGlobal(privilege.Buffer);
                Marshal.FreeHGlobal(sidPointer);
            }
        }

        public void Dispose()
        {
            // Zeroing the handle after closing it makes a second Dispose do nothing.
            if (_policy != IntPtr.Zero)
            {
                LsaClose(_policy);
                _policy = IntPtr.Zero;
            }
        }

        /// <summary>
        /// A UTF-16 code unit is 2 bytes. This multiplies character counts into the byte lengths
        /// LSA expects.
        /// </summary>
        private const int UnicodeEncodingSize = 2;

        private static void Check(uint status)
        {
            // Any non-zero status is treated as a failure. It is converted to a Win32 error code
            // so the exception carries a Windows message.
            if (status != 0)
            {
                throw new Win32Exception(LsaNtStatusToWinError(status));
            }
        }

        /// <summary>
        /// Sequential layout keeps the field order, and so the memory layout, that the native LSA
        /// string uses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LsaUnicodeString
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        /// <summary>
        /// Its size is written into Length before LsaOpenPolicy is called.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LsaObjectAttributes
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public int Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        [DllImport("advapi32.dll", PreserveSig = true)]
        private static extern uint LsaOpenPolicy(ref LsaUnicodeString systemName, ref LsaObjectAttributes objectAttributes, int desiredAccess, out IntPtr policyHandle);

        [DllImport("advapi32.dll", SetLastError = true, PreserveSig = true)]
        private static extern uint LsaAddAccountRights(IntPtr policyHandle, IntPtr accountSid, LsaUnicodeString[] userRights, int countOfRights);

        [DllImport("advapi32.dll")]
        private static extern uint LsaClose(IntPtr policyHandle);

        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);
    }
}
