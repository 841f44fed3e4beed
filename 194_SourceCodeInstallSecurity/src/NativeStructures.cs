/*
 * Declares managed copies of the Windows LSA and access-token data shapes: object-attribute and
 * counted Unicode string structures, policy access-right bit flags, the token information classes,
 * and the elevation values read back from a token. Field order and widths mirror the native
 * layouts, so the marshaller can copy them field by field. Reordering fields, changing a field's
 * type, or renumbering enum members changes what native code reads.
 */
using System;
using System.Runtime.InteropServices;

namespace SourceCode.Install.Security
{
    #region Native structures

    /// <summary>
    /// With no StructLayout attribute a C# struct still gets sequential layout, so fields marshal
    /// in declaration order. The IntPtr members make the size differ between 32- and 64-bit
    /// processes, so a Length taken from Marshal.SizeOf follows the process bitness.
    /// </summary>
    internal struct LSA_OBJECT_ATTRIBUTES
    {
        internal int Length;
        internal IntPtr RootDirectory;
        internal IntPtr ObjectName;
        internal int Attributes;
        internal IntPtr SecurityDescriptor;
        internal IntPtr SecurityQualityOfService;
    }

    /// <summary>
    /// Buffer is a raw pointer, so the characters it points to are allocated and released apart
    /// from the struct (for example with Marshal.StringToHGlobalUni and Marshal.FreeHGlobal).
    /// CharSet here does not copy any text into it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct LSA_UNICODE_STRING
    {
        /// <summary>
        /// Under the UNICODE_STRING convention both lengths count bytes, not characters, and
        /// exclude a terminator, so "abc" gives Length 6. A UInt16 caps a string at 65535 bytes,
        /// which is 32767 UTF-16 units.
        /// </summary>
        public UInt16 Length;
        public UInt16 MaximumLength;
        public IntPtr Buffer;
    }

    /// <summary>
    /// Matches LSA_OBJECT_ATTRIBUTES except that ObjectName is embedded by value rather than held
    /// as a pointer, and Attributes is unsigned. The inline string takes 16 bytes against an 8-byte
    /// pointer on 64-bit, and 8 against 4 on 32-bit, so the two structs differ in size.
    /// </summary>
    internal struct LSA_OBJECT_ATTRIBUTES2
    {
        public int Length;
        public IntPtr RootDirectory;
        public LSA_UNICODE_STRING ObjectName;
        public UInt32 Attributes;
        public IntPtr SecurityDescriptor;
        public IntPtr SecurityQualityOfService;
    }

    #endregion

    #region Native enumerations

    /// <summary>
    /// Each member is a single bit, so rights combine with |; for example
    /// POLICY_VIEW_LOCAL_INFORMATION | POLICY_LOOKUP_NAMES is 0x801. Every member fits in the low
    /// 13 bits, so narrowing a combination to a 32-bit mask loses nothing.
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

    /// <summary>
    /// Members after TokenUser take consecutive implicit values: TokenGroups is 2,
    /// TokenElevationType 18, TokenElevation 20 and MaxTokenInfoClass 29. These numbers are what a
    /// native query receives, so inserting or reordering members changes which class is requested.
    /// MaxTokenInfoClass is an upper bound, not a class to query.
    /// </summary>
    public enum TOKEN_INFORMATION_CLASS
    {
        /// <summary>
        /// The buffer receives a TOKEN_USER structure that contains the user account of the token.
        /// </summary>
        TokenUser = 1,

        /// <summary>
        /// The buffer receives a TOKEN_GROUPS structure that contains the group accounts associated with the token.
        /// </summary>
        TokenGroups,

        /// <summary>
        /// The buffer receives a TOKEN_PRIVILEGES structure that contains the privileges of the token.
        /// </summary>
        TokenPrivileges,

        /// <summary>
        /// The buffer receives a TOKEN_OWNER structure that contains the default owner security identifier (SID) for newly created objects.
        /// </summary>
        TokenOwner,

        /// <summary>
        /// The buffer receives a TOKEN_PRIMARY_GROUP structure that contains the default primary group SID for newly created objects.
        /// </summary>
        TokenPrimaryGroup,

        /// <summary>
        /// The buffer receives a TOKEN_DEFAULT_DACL structure that contains the default DACL for newly created objects.
        /// </summary>
        TokenDefaultDacl,

        /// <summary>
        /// The buffer receives a TOKEN_SOURCE structure that contains the source of the token. TOKEN_QUERY_SOURCE access is needed to retrieve this information.
        /// </summary>
        TokenSource,

        /// <summary>
        /// The buffer receives a TOKEN_TYPE value that indicates whether the token is a primary or impersonation token.
        /// </summary>
        TokenType,

        /// <summary>
        /// The buffer receives a SECURITY_IMPERSONATION_LEVEL value that indicates the impersonation level of the token. If the access token is not an impersonation token, the function fails.
        /// </summary>
        TokenImpersonationLevel,

        /// <summary>
        /// The buffer receives a TOKEN_STATISTICS structure that contains various token statistics.
        /// </summary>
        TokenStatistics,

        /// <summary>
        /// The buffer receives a TOKEN_GROUPS structure that contains the list of restricting SIDs in a restricted token.
        /// </summary>
        TokenRestrictedSids,

        /// <summary>
        /// The buffer receives a DWORD value that indicates the Terminal Services session identifier that is associated with the token.
        /// </summary>
        TokenSessionId,

        /// <summary>
        /// The buffer receives a TOKEN_GROUPS_AND_PRIVILEGES structure that contains the user SID, the group accounts, the restricted SIDs, and the authentication ID associated with the token.
        /// </summary>
        TokenGroupsAndPrivileges,

        /// <summary>
        /// Reserved.
        /// </summary>
        TokenSessionReference,

        /// <summary>
        /// The buffer receives a DWORD value that is nonzero if the token includes the SANDBOX_INERT flag.
        /// </summary>
        TokenSandBoxInert,

        /// <summary>
        /// Reserved.
        /// </summary>
        TokenAuditPolicy,

        /// <summary>
        /// The buffer receives a TOKEN_ORIGIN value.
        /// </summary>
        TokenOrigin,

        /// <summary>
        /// The buffer receives a TOKEN_ELEVATION_TYPE value that specifies the elevation level of the token.
        /// </summary>
        TokenElevationType,

        /// <summary>
        /// The buffer receives a TOKEN_LINKED_TOKEN structure that contains a handle to another token that is linked to this token.
        /// </summary>
        TokenLinkedToken,

        /// <summary>
        /// The buffer receives a TOKEN_ELEVATION structure that specifies whether the token is elevated.
        /// </summary>
        TokenElevation,

        /// <summary>
        /// The buffer receives a DWORD value that is nonzero if the token has ever been filtered.
        /// </summary>
        TokenHasRestrictions,

        /// <summary>
        /// The buffer receives a TOKEN_ACCESS_INFORMATION structure that specifies security information contained in the token.
        /// </summary>
        TokenAccessInformation,

        /// <summary>
        /// The buffer receives a DWORD value that is nonzero if virtualization is allowed for the token.
        /// </summary>
        TokenVirtualizationAllowed,

        /// <summary>
        /// The buffer receives a DWORD value that is nonzero if virtualization is enabled for the token.
        /// </summary>
        TokenVirtualizationEnabled,

        /// <summary>
        /// The buffer receives a TOKEN_MANDATORY_LABEL structure that specifies the token's integrity level.
        /// </summary>
        TokenIntegrityLevel,

        /// <summary>
        /// The buffer receives a DWORD value that is nonzero if the token has the UIAccess flag set.
        /// </summary>
        TokenUIAccess,

        /// <summary>
        /// The buffer receives a TOKEN_MANDATORY_POLICY structure that specifies the token's mandatory integrity policy.
        /// </summary>
        TokenMandatoryPolicy,

        /// <summary>
        /// The buffer receives a TOKEN_GROUPS structure that specifies the token's logon SID.
        /// </summary>
        TokenLogonSid,

        /// <summary>
        /// The maximum value for this enumeration
        /// </summary>
        MaxTokenInfoClass
    }

    /// <summary>
    /// Values run Default = 1, Full = 2 and Limited = 3. Because the enum is int-backed it matches
    /// the 4-byte value written for this class, so a buffer can be read with Marshal.ReadInt32 and
    /// cast.
    /// </summary>
    public enum TOKEN_ELEVATION_TYPE
    {
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull,
        TokenElevationTypeLimited
    }

    #endregion

    #region Native structures

    public struct TOKEN_ELEVATION
    {
        /// <summary>
        /// A single uint makes Marshal.SizeOf return 4, matching the native DWORD. Any nonzero
        /// value means elevated, so test for != 0 rather than == 1.
        /// </summary>
        public uint TokenIsElevated;
    }

    #endregion
}
