/*
 * Exercises the host security manager inside a started HostServerEngine. It hands the manager
 * DataTable readers holding the result sets it would otherwise read from the host server database.
 * WithManager owns the engine's start and stop around each test, and SignedOnSession supplies an
 * authenticated session for the tests that need one. The encryption test first installs a
 * certificate and its private key, then loads a master key encrypted to that certificate. The
 * claims tests load one mapping table and query its lookups. The rest cover group provider
 * loading, token handoff, reads bound to the database, connection tokens and credential
 * delegation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IdentityModel.Tokens;
using System.IO;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.Hosting.Tests.Client;
using SourceCode.Security.Claims;
using SourceCode.Security.Cryptography;
using Xunit;
using ClaimTypes = System.Security.Claims.ClaimTypes;
using ClaimsTokenType = SourceCode.Hosting.Server.Interfaces.ClaimsTokenType;

namespace SourceCode.Hosting.Tests.Server
{
    /// <summary>
    /// The host's security manager in a started engine, with the database's answers (the
    /// encryption keys, the claims configuration) handed to it as its readers take them.
    /// </summary>
    public class HostSecurityManagerTests
    {
        /// <summary>
        /// Starts a fresh engine for each test and stops it in finally even when an assertion
        /// fails, so no test leaves the host running for the next. The manager is taken from the
        /// engine rather than built separately, so it shares the engine's session and provider
        /// contexts.
        /// </summary>
        private static void WithManager(Action<HostServerEngine, HostSecurityManager> test)
        {
            using (var engine = new HostServerEngine())
            {
                engine.StartHostServer();
                try
                {
                    test(engine, (HostSecurityManager)engine.GetSecurityManagerContext());
                }
                finally
                {
                    engine.StopHostServer();
                }
            }
        }

        /// <summary>
        /// A session signed on as alice of the K2 label (whose provider takes the password "pw").
        /// </summary>
        private static string SignedOnSession(HostServerEngine engine, HostSecurityManager manager)
        {
            // The fake provider answers only AuthenticateUser, returning true when the second
            // argument equals "pw"; any other call returns null. It is registered under the label
            // that the connection string below names, so AuthenticateSession reaches it.
            engine.AddAuthenticationProvider("K2", Fake<IAuthenticationProvider>.Create((name, args) => name == "AuthenticateUser" ? (object)Equals(args[1], "pw") : null));
            // The session must exist before it can be authenticated, and its cookie is the key for
            // every later call.
            string cookie = engine.GetSessionManagerContext().StartSession("127.0.0.1");
            Assert.Equal(AuthResult.Authenticated, manager.AuthenticateSession(cookie, "SecurityLabelName=K2;UserID=alice;Password=pw;Integrated=False", "test"));
            return cookie;
        }

        /// <summary>
        /// Mono keeps the private key of a machine store certificate in the machine key container
        /// named by the hex SHA-256 (the certificate's signature hash) of its signed part.
        /// </summary>
        private static string MonoKeyContainerName(X509Certificate2 certificate)
        {
            byte[] der = certificate.RawData;
            // DER layout: byte 0 is the certificate's outer SEQUENCE tag and byte 1 starts its
            // length. A length byte below 0x80 is the length itself; otherwise its low seven bits
            // count the length bytes that follow. start therefore lands on the tag of the first
            // inner element, the signed part. For example, der[1] = 0x82 gives start = 2 + 2 = 4.
            int start = der[1] < 0x80 ? 2 : 2 + (der[1] & 0x7f);
            // The same rule is applied to the signed part's own length, and lengthSize counts its
            // first length byte plus any extra length bytes.
            int lengthSize = 1, length = der[start + 1];
            if (length >= 0x80)
            {
                // Long form: der[start+1] = 0x82 gives lengthSize 3, and the length is built
                // big-endian as der[start+2]*256 + der[start+3].
                lengthSize += length & 0x7f;
                length = 0;
                for (int i = 2; i <= lengthSize; i++)
                    length = length * 256 + der[start + i];
            }
            // The hash covers the tag, the length bytes and the content of the signed part, which
            // is 1 + lengthSize + length bytes from start. It is written as uppercase hex with
            // BitConverter's dashes removed.
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(der, start, 1 + lengthSize + length)).Replace("-", "");
        }

        [Fact]
        public void ValuesEncryptAndDecryptBackAndHmacsAreComputedWithTheDatabaseKeys()
        {
            // The database's certificate with its private key, in the machine's store as the
            // installer leaves it.
            var certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server", "HostEncryption.pfx"), "hostserver", X509KeyStorageFlags.Exportable);
            // The private key is imported into a machine-store CSP container under the computed
            // name and persisted. The using only releases the handle, because PersistKeyInCsp
            // keeps the key stored after disposal.
            var container = new CspParameters { KeyContainerName = MonoKeyContainerName(certificate), Flags = CspProviderFlags.UseMachineKeyStore };
            using (var key = new RSACryptoServiceProvider(container))
            {
                // Loading with Exportable is what lets ExportParameters(true) include the private
                // part.
                key.ImportParameters(certificate.GetRSAPrivateKey().ExportParameters(true));
                key.PersistKeyInCsp = true;
            }
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            // Only the public certificate, rebuilt from RawData, goes into the store; its private
            // key lives in the container above.
            store.Add(new X509Certificate2(certificate.RawData));
            try
            {
                // [HostServer].[GetEncryptionInfo]: the thumbprint and the master key encrypted for
                // the certificate, then the contexts with their salts.
                var encryptionInfo = new DataSet();
                // The reader yields the tables in order as result sets: first the thumbprint with
                // the encrypted master key material, then one row per context with its salt.
                DataTable master = encryptionInfo.Tables.Add();
                master.Columns.Add("Thumbprint", typeof(string));
                master.Columns.Add("IKM", typeof(byte[]));
                // The master key is encrypted to the certificate's public key with OAEP-SHA1, so
                // recovering it needs the private key installed above.
                master.Rows.Add(certificate.Thumbprint, certificate.GetRSAPublicKey().Encrypt(CryptoFactory.SerializeToRaw("MasterKey-0123456789-abcdefghij"), RSAEncryptionPadding.OaepSHA1));
                DataTable contexts = encryptionInfo.Tables.Add();
                contexts.Columns.Add("Context", typeof(Guid));
                contexts.Columns.Add("Salt", typeof(byte[]));
                // Only these two contexts receive salts; OAuth is left out, and the exception
                // check below relies on that.
                contexts.Rows.Add(EncryptionContextType.SingleSignOn, CryptoRandom.Default.NextBytes(16));
                contexts.Rows.Add(EncryptionContextType.HostServerConfiguration, CryptoRandom.Default.NextBytes(16));

                WithManager((engine, manager) =>
                {
                    // Loading must come before any encrypt, decrypt or HMAC call on the manager.
                    manager.LoadEncryptionInfo(encryptionInfo.CreateDataReader());
                    Assert.True(manager.UseHostServerEncryption());

                    Guid sso = EncryptionContextType.SingleSignOn;
                    var item = (SaltedItem)manager.EncryptToSaltedItem("p@ssw0rd", sso);
                    Assert.Equal("p@ssw0rd", manager.DecryptToString(item, sso));
                    Assert.Equal("p@ssw0rd", manager.DecryptToString(item.ToBase64(), sso));
                    // Two encryptions of the same text must differ, so each item carries fresh
                    // randomness.
                    Assert.NotEqual(item, manager.EncryptToSaltedItem("p@ssw0rd", sso));
                    // A context other than the one used to encrypt yields null, not an exception.
                    Assert.Null(manager.DecryptToString(item, EncryptionContextType.HostServerConfiguration));
                    byte[] data = { 1, 2, 3, 250 };
                    Assert.Equal(data, manager.DecryptToByteArray(manager.EncryptToSaltedItem(data, sso), sso));
                    // Flipping the low bit of the last data byte must make decryption return null,
                    // so the item's integrity is checked and not only decrypted.
                    item.Data[item.Data.Length - 1] ^= 1;
                    Assert.Null(manager.DecryptToString(item, sso));
                    // Encrypting under a context that has no salt row in the loaded info throws
                    // CryptographicException.
                    Assert.Throws<CryptographicException>(() => manager.EncryptToSaltedItem("token", EncryptionContextType.OAuth));

                    byte[] hmac = manager.GetHMAC(sso, data);
                    // Each HMAC is 64 bytes. Equal inputs give equal output, while a change to one
                    // data byte, to the context or to the extra authentication bytes changes it.
                    Assert.Equal(64, hmac.Length);
                    Assert.Equal(hmac, manager.GetHMAC(sso, new byte[] { 1, 2, 3, 250 }));
                    Assert.NotEqual(hmac, manager.GetHMAC(sso, new byte[] { 1, 2, 3, 251 }));
                    Assert.NotEqual(hmac, manager.GetHMAC(EncryptionContextType.HostServerConfiguration, data));
                    byte[] withAuth = manager.GetHMAC(sso, data, new byte[] { 9 });
                    Assert.NotEqual(hmac, withAuth);
                    Assert.Equal(withAuth, manager.GetHMAC(sso, data, new byte[] { 9 }));
                });
            }
            finally
            {
                // Cleanup mirrors setup. It removes the certificate by its raw data, then deletes
                // the persisted container by reopening it with PersistKeyInCsp false and calling
                // Clear.
                store.Remove(new X509Certificate2(certificate.RawData));
                store.Close();
                using (var key = new RSACryptoServiceProvider(container) { PersistKeyInCsp = false })
                    key.Clear();
            }
        }

        /// <summary>
        /// Each row is one claim type map joined with its mapping and issuer columns. Rows 1 and 2
        /// share mapping 10 for label SP, and row 3 is mapping 20 for Forms. Row 4 is an issuer
        /// with every mapping column null. Only mapping 10 sets ClaimTypeInfo to true.
        /// </summary>
        private static DataTable ClaimTypeMappingRows()
        {
            var rows = new DataTable();
            foreach (string column in new[] { "ClaimTypeMapID", "ClaimMappingType", "OriginalIssuer", "ClaimType", "ClaimValue", "ClaimTypeMappingID", "SecurityLabel",
                "ClaimTypeInfo", "NameIdentityIssuer", "GroupSPSTSRSTR", "UserSPSTSRSTR", "IssuerID", "Name", "Issuer", "Thumbprint" })
                rows.Columns.Add(column, typeof(object));
            const string sts = "TrustedProvider:ADFS";
            rows.Rows.Add(1, "IdentityClaim", sts, ClaimTypes.Upn, null, 10, "SP", true, "urn:sp", "c:0-.t|adfs|", "i:0e.t|adfs|", 1, "ADFS", "https://adfs/trust", "AB12");
            rows.Rows.Add(2, "RoleClaim", sts, ClaimTypes.Role, null, 10, "SP", true, "urn:sp", "c:0-.t|adfs|", "i:0e.t|adfs|", 1, "ADFS", "https://adfs/trust", "AB12");
            rows.Rows.Add(3, "IdentityClaim", "Forms", ClaimTypes.Name, null, 20, "Forms", false, null, null, null, 2, "FormsSTS", "https://forms", "CD34");
            rows.Rows.Add(null, null, null, null, null, null, null, null, null, null, null, 3, "Unmapped", "https://other", "EF56");
            return rows;
        }

        [Fact]
        public void ClaimsConfigurationMapsIssuersAndLabelsAndGivesTheClaimTypesOfItsInformationMappings()
        {
            WithManager((engine, manager) =>
            {
                manager.LoadClaimsConfig(ClaimTypeMappingRows().CreateDataReader());

                // Keys match without regard to case: the first issuer is found by its uppercase
                // form, and label SP is found by "sp" below.
                Assert.Equal("SP", manager.OriginalIssuerToSecurityLabelMap()["TRUSTEDPROVIDER:ADFS"]);
                Assert.Equal("Forms", manager.OriginalIssuerToSecurityLabelMap()["Forms"]);
                Assert.Equal("SP", manager.NameIdentityIssuerToSecurityLabelMap()["urn:sp"]);
                Assert.Equal("c:0-.t|adfs|", manager.LabelToGroupSPStsRstrMap()["sp"]);
                Assert.Equal("i:0e.t|adfs|", manager.LabelToUserSPStsRstrMap()["SP"]);
                // Forms has null group and user values, so it gets no entry in these label maps.
                Assert.False(manager.LabelToUserSPStsRstrMap().ContainsKey("Forms"));

                // Rows are grouped by ClaimTypeMappingID into one mapping each, in row order; the
                // issuer-only row produces no mapping.
                var mappings = Assert.IsType<List<ClaimTypeMapping>>(manager.ClaimTypeMappings);
                Assert.Equal(new[] { "SP", "Forms" }, mappings.ConvertAll(m => m.SecurityLabel));
                Assert.Equal("https://adfs/trust", mappings[0].GetClaimTypeMap("IdentityClaim").ClaimTypeMapping.Issuer.IssuerName);
                Assert.Equal(2, mappings[0].ClaimTypeMaps.Count);

                // Only the mapping that gives claim type information answers.
                Assert.Equal(2, manager.GetClaimTypeInformation().Count);
                Assert.Equal(2, manager.GetClaimTypeInformation("sp", ClaimInfo.SecurityLabel).Count);
                // Forms is a known issuer but yields nothing, because its mapping has
                // ClaimTypeInfo false.
                Assert.Empty(manager.GetClaimTypeInformation("Forms", ClaimInfo.OriginalIssuer));
                ClaimTypeInfo role = manager.GetClaimTypeInformation("TrustedProvider:ADFS", ClaimInfo.OriginalIssuer, ClaimMappingType.RoleClaim);
                Assert.Equal(ClaimTypes.Role, role.ClaimType);
                Assert.Equal("SP", role.SecurityLabel);
                // SP is a label, not an original issuer, so a lookup by issuer finds nothing.
                Assert.Null(manager.GetClaimTypeInformation("SP", ClaimInfo.OriginalIssuer, ClaimMappingType.IdentityClaim));

                // Without claim type mappings no token service signs users on.
                manager.LoadClaimsConfig(ClaimTypeMappingRows().Clone().CreateDataReader());
                Assert.Null(manager.OriginalIssuerToSecurityLabelMap());
                Assert.Empty(manager.GetClaimTypeInformation());
            });
        }

        [Fact]
        public void ClaimTypeLookupsTakeALabelOrAnIssuerForAllAndEitherMappingForBoth()
        {
            WithManager((engine, manager) =>
            {
                manager.LoadClaimsConfig(ClaimTypeMappingRows().CreateDataReader());

                // All accepts either a label or an original issuer, and both lead to mapping 10
                // with its two maps.
                Assert.Equal(2, manager.GetClaimTypeInformation("SP", ClaimInfo.All).Count);
                Assert.Equal(2, manager.GetClaimTypeInformation("TrustedProvider:ADFS", ClaimInfo.All).Count);
                // With Both, the identity claim map is the one returned.
                Assert.Equal(ClaimMappingType.IdentityClaim, manager.GetClaimTypeInformation("SP", ClaimInfo.All, ClaimMappingType.Both).ClaimTypeMap);
                // Reverse maps from the claim to the identity: the identity claim answers.
                Assert.Equal(ClaimTypes.Upn, manager.GetClaimTypeInformation("SP", ClaimInfo.All, ClaimMappingType.Reverse).ClaimType);
                // A label with no claim type mapping gives null.
                Assert.Null(manager.GetClaimTypeInformation("K2", ClaimInfo.All, ClaimMappingType.Both));
            });
        }

        /// <summary>
        /// A group provider as the host creates one by its type name; it keeps what its Init was given.
        /// </summary>
        public sealed class RecordingGroupProvider : IGroupProvider
        {
            /// <summary>
            /// Set only by the three-argument Init, so the test can compare what the host passed:
            /// initialization data, role provider and provider name.
            /// </summary>
            public object[] InitArgs;
            public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling) { }
            public void Unload() { }
            public void Init(string initializationData, IRoleProvider roleProviderContext, string name) { InitArgs = new object[] { initializationData, roleProviderContext, name }; }
            public IGroup GetGroup(string groupName) { return null; }
            public IDictionary<string, IdentityType> GetGroupMembers(string groupName) { return null; }
            public IDictionary<string, IdentityType> GetGroupContainers(string groupName) { return null; }
            public IGroupCollection GetGroups(string userName) { return null; }
            public IGroupCollection GetGroups(IDictionary<string, object> properties) { return null; }
            public IDictionary<string, object> QueryGroupProperties() { return null; }
        }

        [Fact]
        public void LoadedLabelsEnrollTheirStoredGroupProvidersWithTheLabelsRoleProvider()
        {
            WithManager((engine, manager) =>
            {
                IRoleProvider role = Fake<IRoleProvider>.Create();
                engine.AddRoleProvider("SP", role);
                // Enrolling the type lets the host create it from the full type name given in the
                // group provider row.
                engine.EnrollHostableType(typeof(RecordingGroupProvider));

                // One label row with only its name set, then group provider rows of label,
                // provider name, type name and initialization data. The second row names a type
                // that was never enrolled.
                manager.LoadSecurityLabels(new List<string[]> { new string[] { "SP", null, null, null, null } }, new List<string[]>
                {
                    new[] { "SP", "SPGroups", typeof(RecordingGroupProvider).FullName, "<init />" },
                    new[] { "SP", "Gone", "SourceCode.Missing.GroupProvider", "<init />" },
                });

                var provider = Assert.IsType<RecordingGroupProvider>(manager.GetGroupProviderContext("SP", "SPGroups"));
                Assert.Equal(new object[] { "<init />", role, "SPGroups" }, provider.InitArgs);
                // The unresolvable provider is skipped without failing the load, and looking it up
                // gives null.
                Assert.Null(manager.GetGroupProviderContext("SP", "Gone"));
            });
        }

        [Fact]
        public void ClaimsIdentityTokenIsHandedToTheSecurityClaimsContext()
        {
            const string saml2 = "<saml2:Assertion xmlns:saml2=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_a1\" Version=\"2.0\"/>";
            const string saml11 = "<saml:Assertion xmlns:saml=\"urn:oasis:names:tc:SAML:1.0:assertion\" AssertionID=\"_a2\"/>";
            WithManager((engine, manager) =>
            {
                ISecurityClaims claims = manager.GetSecurityClaimsContext(ClaimsVersion.v43);
                var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Upn, "alice@example.org") }, "Federation") { BootstrapContext = new BootstrapContext(saml2) };

                ClaimsTokenType tokenType = ClaimsTokenType.None;
                // The token in the identity's BootstrapContext wins over the cached token passed
                // as the third argument. Its type is set from the assertion's form, here SAML 2.0.
                Assert.Equal(saml2, claims.AuthenticateIIdentity(identity, ref tokenType, saml11));
                Assert.Equal(ClaimsTokenType.SAML2, tokenType);

                // An identity without its token signs on with the token cached for its user.
                identity.BootstrapContext = null;
                Assert.Equal(saml11, claims.AuthenticateIIdentity(identity, ref tokenType, saml11));
                Assert.Equal(ClaimsTokenType.SAML11, tokenType);
                // With neither a bootstrap token nor a cached one, the result is null.
                Assert.Null(claims.AuthenticateIIdentity(identity, ref tokenType, null));
            });
        }

        [Fact]
        public void ConfigurationReadsRunUpToTheSqlServerCall()
        {
            WithManager((engine, manager) =>
            {
                // The host server database's connection, before the engine has opened it.
                manager.Init(new SqlConnection("Data Source=127.0.0.1,6101;Initial Catalog=K2;Connect Timeout=1"));
                foreach (Action read in new Action[]
                {
                    manager.LoadClaimsConfigFromDB,
                    () => manager.UseHostServerEncryption(),
                    () => manager.GetEncryptedCredentials(Guid.NewGuid()),
                    () => manager.GetClaimsTokenXml(Guid.NewGuid()),
                })
                    Assert.Contains("requires an open and available Connection", Assert.Throws<InvalidOperationException>(read).Message);
            });
        }

        [Fact]
        public void ConnectionSecurityContextSignsAnotherSessionOnAsTheSameUser()
        {
            WithManager((engine, manager) =>
            {
                string cookie = SignedOnSession(engine, manager);
                ISessionManager sessions = engine.GetSessionManagerContext();
                string other = sessions.StartSession("127.0.0.1");
                // A session that has not been authenticated cannot obtain a connection token.
                Assert.Throws<AuthenticationException>(() => manager.GetConnectionSecurityContext(other, "token-x"));

                // An authenticated session gets back the token it gave, and that token is what
                // another session can later present.
                Assert.Equal("token-1", manager.GetConnectionSecurityContext(cookie, "token-1"));
                // An unknown token is refused and leaves the other session unauthenticated.
                Assert.False(manager.SetConnectionSecurityContext(other, "token-2"));
                Assert.False(manager.IsSessionAuthenticatedByAny(other));
                // Presenting the first session's token signs the other session on as the same
                // user, which its primary credentials show.
                Assert.True(manager.SetConnectionSecurityContext(other, "token-1"));
                Assert.Equal("K2:alice", manager.GetSessionPrimaryCredentials(other).FullyQualifiedName.FQN);
            });
        }

        [Fact]
        public void CredentialsAreExportedEncryptedForTheirServerAndDelegationTicketsAreSpent()
        {
            WithManager((engine, manager) =>
            {
                string cookie = SignedOnSession(engine, manager);
                ICredentialSet owner = engine.GetSessionManagerContext().GetActiveSession(cookie).Owner;
                using (var rsa = new RSACryptoServiceProvider(1024))
                {
                    // User name and password come back encrypted to the given RSA key with PKCS#1
                    // v1.5 padding (Decrypt's false) and Base64-encoded.
                    EncryptedCredentials exported = manager.GetEncryptedSecondaryCredential(owner, "K2", rsa);
                    Assert.Equal("alice", Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(exported.EncryptedUserName), false)));
                    Assert.Equal("pw", Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(exported.EncryptedPassword), false)));
                }
                // Asking for a label the owner holds no credentials for throws.
                Assert.Throws<AuthenticationException>(() => manager.GetEncryptedSecondaryCredential(owner, "Other", null));

                // A ticket of one use: redeeming it looks up the key of the hosted server in the
                // database (here none is connected), and then it is spent.
                string ticket = manager.GetDelegationTicket(cookie, new EncryptedCredentials { SecurityLabelName = "K2" }, DateTime.UtcNow.AddHours(1), 1);
                // Assert.Throws matches the exact type, so this first failure is a plain
                // Exception, unlike the AuthenticationException raised for the spent ticket on the
                // second call.
                Assert.Throws<Exception>(() => manager.GetEncryptedCredentials(ticket, "HASH"));
                Assert.Throws<AuthenticationException>(() => manager.GetEncryptedCredentials(ticket, "HASH"));
                // A ticket whose expiry is an hour in the past is refused even though it still has
                // uses left.
                string expired = manager.GetDelegationTicket(cookie, new EncryptedCredentials { SecurityLabelName = "K2", EncryptedUserName = "alice" }, DateTime.UtcNow.AddHours(-1), 5);
                Assert.Throws<AuthenticationException>(() => manager.GetEncryptedCredentials(expired, "HASH"));
                // A ticket naming a user other than the session's user is refused when it is
                // created.
                Assert.Throws<AuthenticationException>(() => manager.GetDelegationTicket(cookie, new EncryptedCredentials { SecurityLabelName = "K2", EncryptedUserName = "bob" }, DateTime.UtcNow.AddHours(1), 1));
            });
        }
    }
}
