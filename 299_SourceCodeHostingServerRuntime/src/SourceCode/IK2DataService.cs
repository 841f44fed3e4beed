/*
 * Defines the contract a data service fulfils for the hosting runtime: resolving security labels,
 * looking up, creating, caching and removing credentials, and querying user mappings. Several
 * members take a session cookie together with an ICredential, so callers need both in hand. Every
 * Boolean parameter and return value here is marshalled as UnmanagedType.U1, a single byte, rather
 * than the four-byte default used for interop booleans.
 */
namespace SourceCode
{
namespace Hosting
{
namespace Server
{
namespace Runtime
{
public interface IK2DataService {
    System.String GetDefaultSecurityLabel();
    System.String GetSecurityLabelID(System.String securityLabelName);
    System.Guid GetCredentialID(System.String sessionCookie, SourceCode.Hosting.Server.Interfaces.ICredential credential, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] System.Boolean createIfNotExist);
    /// <summary>
    /// Takes both the plain ICredential and an EncryptedCredentials value, with cachePassword as a
    /// separate one-byte flag alongside the encrypted payload.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    System.Boolean CacheCredentials(System.String sessionCookie, SourceCode.Hosting.Server.Interfaces.ICredential credential, SourceCode.Hosting.Server.Interfaces.EncryptedCredentials credentialsToCache, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] System.Boolean cachePassword);
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    System.Boolean CreateCredential(System.String sessionCookie, SourceCode.Hosting.Server.Interfaces.ICredential credential);
    SourceCode.Hosting.Server.Interfaces.ICredentialSet CreateCredentialSetForUser(System.String sessionCookie, SourceCode.Hosting.Server.Interfaces.ICredential credential);
    void InitializeCryptography();
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    System.Boolean CacheNativeCredentials(System.String sessionCookie, SourceCode.Hosting.Server.Interfaces.ICredential credential);
    /// <summary>
    /// Keyed by FQName alone, with no session cookie, unlike GetCredentialID.
    /// </summary>
    System.Guid GetCredentialGuid(SourceCode.Hosting.Server.Interfaces.FQName fqn);
    /// <summary>
    /// Mappings come back as an untyped DataSet, so callers must know the table and column layout
    /// the implementation fills.
    /// </summary>
    System.Data.DataSet SelectApplicationMappings(System.String user, System.String application, System.String domain);
    System.Data.DataSet SelectObjectMappings(System.String user, System.String objectUid, System.String application, System.String domain);
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    System.Boolean RemoveServerCredential(System.Guid primaryCredentialID);
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    System.Boolean AddServerCredential(System.Guid primaryCredentialID);
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    System.Boolean GetExpiredCredential(SourceCode.Hosting.Server.Interfaces.ICredential primaryCredential);
    /// <summary>
    /// Removal by primary credential Guid takes a single label here, while RemoveCredentialPassword
    /// accepts a sequence of labels.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    System.Boolean RemoveCredential(System.Guid primaryCredentialID, System.String label);
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    System.Boolean RemoveCredentialPassword(SourceCode.Hosting.Server.Interfaces.FQName fqn, System.Collections.Generic.IEnumerable<System.String> labels);
}
}
}
}
}
