/*
 * Interop declarations for local security authority (LSA) policy calls: access-mask bits as a
 * long-based enum and sequential structs that mirror the unmanaged string and object-attribute
 * layouts.
 */
using System;
using System.Runtime.InteropServices;

namespace SourceCode.Install.Common
{
    /// <summary>
    /// Each value is a single bit, so several rights are OR-ed together into one access mask.
    /// </summary>
    internal enum LSA_AccessPolicy : long
    {
        POLICY_VIEW_LOCAL_INFORMATION = 0x00000001L,
        POLICY_VIEW_AUDIT_INFORMATION = 0x00000002L,
        POLICY_GET_PRIVATE_INFORMATION = 0x00000004L,
        POLICY_TRUST_ADMIN = 0x00000008L,
        POLICY_CREATE_ACCOUNT = 0x00000010L,
        POLICY_CREATE_SECRET = 0x00000020L,
        POLICY_CREATE_PRIVILEGE = 0x00000040L,
        POLICY_SET_DEFAULT_QUOTA_LIMITS = 0x00000080L,
        POLICY_SET_AUDIT_REQUIREMENTS = 0x00000100L,
        POLICY_AUDIT_LOG_ADMIN = 0x00000200L,
        POLICY_SERVER_ADMIN = 0x00000400L,
        POLICY_LOOKUP_NAMES = 0x00000800L,
        POLICY_NOTIFICATION = 0x00001000L
    }

    [StructLayout(LayoutKind.Sequential,CharSet=CharSet.Unicode)]
    internal struct LSA_UNICODE_STRING
    {
        /// <summary>
        /// As in the Windows UNICODE_STRING layout, Length and MaximumLength count bytes, not
        /// characters.
        /// </summary>
        public ushort Length;
        public ushort MaximumLength;
        public IntPtr Buffer;
    }
    /// <summary>
    /// Embeds the string struct inline, while LSA_OBJECT_ATTRIBUTES below carries ObjectName as a
    /// pointer.
    /// </summary>
    internal struct LSA_OBJECT_ATTRIBUTES2
    {
        public int Length;
        public IntPtr RootDirectory;
        public LSA_UNICODE_STRING ObjectName;
        public uint Attributes;
        public IntPtr SecurityDescriptor;
        public IntPtr SecurityQualityOfService;
    }
    internal struct LSA_OBJECT_ATTRIBUTES
    {
        internal int Length;
        internal IntPtr RootDirectory;
        internal IntPtr ObjectName;
        internal int Attributes;
        internal IntPtr SecurityDescriptor;
        internal IntPtr SecurityQualityOfService;
    }
}
