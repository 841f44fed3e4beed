/*
 * Converts stored secrets in several database tables between ciphertext and plaintext, all inside
 * a transaction the caller supplies. GetEncryptionInfo must be called on an instance first. It
 * reads the certificate thumbprint, the input key material and the per-context salts, and fills
 * _protectors with one symmetric protector per context GUID. Encrypt64 and Decrypt64 later look
 * protectors up in that map. EncryptData and DecryptData run the same five table handlers in a
 * fixed order; each handler reads its candidate rows into memory, transforms each value with its
 * context's protector and writes it back by key. SetEncryptionInfo stores a newly generated master
 * secret encrypted under a certificate, and does not touch _protectors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using SourceCode.Install.Logging;
using SourceCode.Security.Cryptography;

namespace SourceCode.Install.Package.Actions.Database
{
    /// <summary>
    /// Instances hold state: the protector map reflects whatever GetEncryptionInfo last read, and a
    /// later call overwrites entries for the same context.
    /// </summary>
    public class DatabaseEncryption
    {
        /// <summary>
        /// Length in bytes of the random salt that Encrypt64 draws for each value. Decrypt64 takes
        /// the salt from the stored item instead, so changing this affects only newly encrypted
        /// values.
        /// </summary>
        private const int SaltSize = 16;

        /// <summary>
        /// Every handler runs with decrypt set to true. Decrypt64 throws if a value was not
        /// produced by Encrypt64 with the matching protector, and that exception stops the
        /// remaining tables from being processed.
        /// </summary>
        public void DecryptData(SqlTransaction sqlTxn)
        {
            Do_Authorization_OAuthAppOnlyToken(sqlTxn, true);
            Do_Authorization_OAuthToken(sqlTxn, true);
            Do_Authorization_OAuthIdentity(sqlTxn, true);
            Do_HostServer_SecurityCredentialCache(sqlTxn, true);
            Do_SmartBroker_ServiceInstance(sqlTxn, true);
        }

        /// <summary>
        /// Mirror of DecryptData with the flag reversed. Nothing here checks a value's current
        /// state, so text that is already encrypted is passed to Encrypt64 like any other value.
        /// </summary>
        public void EncryptData(SqlTransaction sqlTxn)
        {
            Do_Authorization_OAuthAppOnlyToken(sqlTxn, false);
            Do_Authorization_OAuthToken(sqlTxn, false);
            Do_Authorization_OAuthIdentity(sqlTxn, false);
            Do_HostServer_SecurityCredentialCache(sqlTxn, false);
            Do_SmartBroker_ServiceInstance(sqlTxn, false);
        }

        //  [HostServer].[GetEncryptionInfo]
        public void GetEncryptionInfo(SqlTransaction sqlTxn)
        {
            // The command is created before the using blocks so the reader can share its using
            // statement; both are disposed when that block ends.
            var command = new SqlCommand("[HostServer].[GetEncryptionInfo]", sqlTxn.Connection, sqlTxn)
            {
                CommandType = CommandType.StoredProcedure,
            };

            using (command)
            using (var reader = command.ExecuteReader())
            {
                // The procedure returns two result sets: the first row carries the certificate
                // thumbprint and the input key material, and the second lists context/salt pairs.
                // An empty first set is reported as missing asymmetric configuration.
                if (!reader.HasRows || !reader.Read())
                    throw new InvalidOperationException("Database is not configured for asymmetric encryption");

                SqlString thumbPrint = reader.GetSqlString(reader.GetOrdinal("Thumbprint"));
                SqlBytes ikmData = reader.GetSqlBytes(reader.GetOrdinal("IKM"));
                if (thumbPrint.IsNull || ikmData.IsNull)
                    throw new InvalidOperationException("Database has invalid Thumbprint or IKM");

                // NextResult moves the reader to the second set, positioned before its first row
                // so the loop below reads every row. A false return means no salt set was
                // produced.
                if (!reader.NextResult())
                    throw new InvalidOperationException("Database is not configured for symmetric encryption");

                // The certificate is found by thumbprint in the local machine's personal store.
                // The decryptor is needed only while deriving keys and is disposed once all rows
                // have been read.
                using (IAsymmetricDecryptor decryptor = AsymmetricProtector.CreateDecryptor(thumbPrint.Value, StoreName.My, StoreLocation.LocalMachine))
                {
                    int ordinalId = reader.GetOrdinal("Context");
                    int ordinalSalt = reader.GetOrdinal("Salt");
                    while (reader.Read())
                    {
                        SqlGuid context = reader.GetSqlGuid(ordinalId);
                        SqlBytes salt = reader.GetSqlBytes(ordinalSalt);
                        // Rows missing a context or salt are skipped, so Encrypt64 and Decrypt64
                        // will later fail with a missing key for that context.
                        if (context.IsNull || salt.IsNull)
                            continue;

                        // Each protector is derived from the shared input key material, the
                        // certificate decryptor, the context GUID's bytes and that row's salt. A
                        // repeated context overwrites the earlier entry, so the last row wins.
                        _protectors[context.Value] = SymmetricProtector.Derive(ikmData.Value, decryptor, context.Value.ToByteArray(), salt.Value);
                    }
                }
            }
        }

        // [HostServer].[SetEncryptionInfo]
        public void SetEncryptionInfo(SqlTransaction sqlTxn, string thumbPrint)
        {
            // Generates random password characters, serializes them to bytes and encrypts them
            // with the certificate. Each intermediate buffer is held in a BufferCleaner that is
            // disposed when the block ends.
            using (var clear = new BufferCleaner<char>(CryptoFactory.GeneratePasswordChars(30, 50, true, true, true, new string[] { "!?+-_#@^.*" })))
            using (var sleep = new BufferCleaner<byte>(CryptoFactory.SerializeToRaw(clear.Buffer)))
            using (IAsymmetricDecryptor encryptor = AsymmetricProtector.CreateDecryptor(thumbPrint, StoreName.My, StoreLocation.LocalMachine))
            using (var enc = new BufferCleaner<byte>(((IAsymmetricEncryptor)encryptor).Encrypt(sleep.Buffer)))
            {
                var command = new SqlCommand("[HostServer].[SetEncryptionInfo]", sqlTxn.Connection, sqlTxn)
                {
                    CommandType = CommandType.StoredProcedure,
                };

                using (command)
                {
                    command.Parameters.AddWithValue("Thumbprint", thumbPrint);
                    // Only the certificate-encrypted bytes and the thumbprint are sent to the
                    // procedure; the generated characters themselves are never passed to the
                    // database.
                    command.Parameters.AddWithValue("EncryptedMaster", enc.Buffer);

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reverses Encrypt64: the base64 text is parsed into data and salt, verified and decrypted
        /// with the context's protector, and then turned back into a string. An unknown context
        /// throws KeyNotFoundException, as does calling this before GetEncryptionInfo.
        /// </summary>
        private string Decrypt64(string base64, Guid context)
        {
            SymmetricProtector sm = _protectors[context];
            SaltedItem si = SaltedItem.FromBase64(base64);

            using (var crypt = new BufferCleaner<byte>(sm.DecryptThenMac(si.Data, si.Salt)))
            using (var slurp = new BufferCleaner<char>(CryptoFactory.DeserializeCharsFromRaw(crypt.Buffer)))
            {
                return new string(slurp.Buffer);
            }
        }

        private void Do_Authorization_OAuthAppOnlyToken(SqlTransaction sqlTxn, bool decrypt)
        {
            Log.Write("Loading {0}", "[Authorization].[OAuthAppOnlyToken]");

            // Rows are gathered first and updated afterwards because the connection cannot run the
            // UPDATE commands while this reader is still open on it, unless multiple active result
            // sets are enabled.
            var lookup = new Dictionary<Guid, string>();

            // TABLOCK with UPDLOCK takes update locks on the whole table for the rest of the
            // transaction. No other session can then change rows between this read and the writes
            // below.
            using (SqlCommand command = new SqlCommand("SELECT [ResourceID], [AccessToken] FROM [Authorization].[OAuthAppOnlyToken] WITH (TABLOCK, UPDLOCK);", sqlTxn.Connection, sqlTxn))
            {
                command.CommandType = CommandType.Text;
                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    int resourceId = reader.GetOrdinal("ResourceID");
                    int accessToken = reader.GetOrdinal("AccessToken");

                    while (reader.Read())
                    {
                        var id = reader.GetSqlGuid(resourceId);
                        var token = reader.GetSqlString(accessToken);
                        // Rows with a null key or token are left untouched. A duplicate ResourceID
                        // would overwrite the earlier token in the lookup.
                        if (id.IsNull || token.IsNull)
                            continue;

                        lookup[id.Value] = token.Value;
                    }
                }
            }

            Log.Write("Found {0} rows", lookup.Count);

            if (lookup.Count > 0)
            {
                Log.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting", "[Authorization].[OAuthAppOnlyToken]");
                foreach (var entry in lookup)
                {
                    string newToken = entry.Value;

                    // Empty tokens are not transformed, but in this handler the UPDATE below still
                    // runs for them and writes the value back unchanged.
                    if (!string.IsNullOrEmpty(newToken))
                    {
                        try
                        {
                            // All three Authorization tables use the OAuth context, so one
                            // protector serves them all.
                            Guid context = EncryptionContextType.OAuth;
                            newToken = decrypt ? Decrypt64(newToken, context) : Encrypt64(newToken, context);
                        }
                        catch (Exception ex)
                        {
                            Log.Write("Could not {0} value ({1})", decrypt ? "decrypt" : "encrypt", ex.Message);
                            // The error is rethrown so the whole pass stops. Whether the rows
                            // already updated in this transaction are kept is up to the caller.
                            throw;
                        }
                    }

                    using (SqlCommand command = new SqlCommand("UPDATE [Authorization].[OAuthAppOnlyToken] SET [AccessToken] = @token WHERE [ResourceID] = @rid;", sqlTxn.Connection, sqlTxn))
                    {
                        command.CommandType = CommandType.Text;

                        command.Parameters.AddWithValue("@rid", entry.Key);
                        command.Parameters.AddWithValue("@token", newToken);

                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private void Do_Authorization_OAuthIdentity(SqlTransaction sqlTxn, bool decrypt)
        {
            Log.Write("Loading {0}", "[Authorization].[OAuthIdentity]");

            // The key pairs ResourceID with PrimaryCredentialID because the UPDATE matches rows on
            // both columns.
            var lookup = new Dictionary<KeyValuePair<Guid, Guid>, string>();

            using (SqlCommand command = new SqlCommand("SELECT [ResourceID], [PrimaryCredentialID], [RefreshToken] FROM [Authorization].[OAuthIdentity] WITH (TABLOCK, UPDLOCK);", sqlTxn.Connection, sqlTxn))
            {
                command.CommandType = CommandType.Text;
                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    int resourceId = reader.GetOrdinal("ResourceID");
                    int primaryCredentialId = reader.GetOrdinal("PrimaryCredentialID");
                    int refreshToken = reader.GetOrdinal("RefreshToken");

                    while (reader.Read())
                    {
                        SqlGuid resourceIdentifier = reader.GetSqlGuid(resourceId);
                        SqlGuid primaryCredentialIdentifier = reader.GetSqlGuid(primaryCredentialId);
                        SqlString token = reader.GetSqlString(refreshToken);

                        if (resourceIdentifier.IsNull || primaryCredentialIdentifier.IsNull || token.IsNull)
                            continue;

                        var key = new KeyValuePair<Guid, Guid>(resourceIdentifier.Value, primaryCredentialIdentifier.Value);
                        lookup[key] = token.Value;
                    }
                }
            }

            Log.Write("Found {0} rows", lookup.Count);

            if (lookup.Count > 0)
            {
                Log.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting", "[Authorization].[OAuthIdentity]");
                foreach (var entry in lookup)
                {
                    string newToken = entry.Value;

                    // Here an empty token skips both the transform and the UPDATE, so that row
                    // stays exactly as it was read.
                    if (!string.IsNullOrEmpty(newToken))
                    {
                        try
                        {
                            Guid context = EncryptionContextType.OAuth;
                            newToken = decrypt ? Decrypt64(newToken, context) : Encrypt64(newToken, context);
                        }
                        catch (Exception ex)
                        {
                            Log.Write("Could not {0} value ({1})", decrypt ? "decrypt" : "encrypt", ex.Message);
                            throw;
                        }

                        using (SqlCommand command = new SqlCommand("UPDATE [Authorization].[OAuthIdentity] SET [RefreshToken] = @token WHERE [ResourceID] = @rid AND [PrimaryCredentialID] = @pid;", sqlTxn.Connection, sqlTxn))
                        {
                            command.CommandType = CommandType.Text;

                            command.Parameters.AddWithValue("@rid", entry.Key.Key);
                            command.Parameters.AddWithValue("@pid", entry.Key.Value);
                            command.Parameters.AddWithValue("@token", newToken);

                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        private void Do_Authorization_OAuthToken(SqlTransaction sqlTxn, bool decrypt)
        {
            Log.Write("Loading {0}", "[Authorization].[OAuthToken]");

            // Keyed by identity ID plus audience, matching the two-column WHERE clause of the
            // UPDATE below.
            var lookup = new Dictionary<KeyValuePair<int, string>, string>();

            using (SqlCommand command = new SqlCommand("SELECT [OAuthIdentityID], [ResourceAudience], [AccessToken] FROM [Authorization].[OAuthToken] WITH (TABLOCK, UPDLOCK);", sqlTxn.Connection, sqlTxn))
            {
                command.CommandType = CommandType.Text;
                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    int identityId = reader.GetOrdinal("OAuthIdentityID");
                    int resourceAudience = reader.GetOrdinal("ResourceAudience");
                    int accessToken = reader.GetOrdinal("AccessToken");

                    while (reader.Read())
                    {
                        SqlInt32 tokenIdentity = reader.GetSqlInt32(identityId);
                        SqlString audience = reader.GetSqlString(resourceAudience);
                        SqlString token = reader.GetSqlString(accessToken);

                        if (tokenIdentity.IsNull || audience.IsNull || token.IsNull)
                            continue;

                        var key = new KeyValuePair<int, string>(tokenIdentity.Value, audience.Value);
                        lookup[key] = token.Value;
                    }
                }
            }

            Log.Write("Found {0} rows", lookup.Count);

            if (lookup.Count > 0)
            {
                Log.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting", "[Authorization].[OAuthToken]");
                foreach (var entry in lookup)
                {
                    string newToken = entry.Value;

                    if (!string.IsNullOrEmpty(newToken))
                    {
                        try
                        {
                            Guid context = EncryptionContextType.OAuth;
                            newToken = decrypt ? Decrypt64(newToken, context) : Encrypt64(newToken, context);
                        }
                        catch (Exception ex)
                        {
                            Log.Write("Could not {0} value ({1})", decrypt ? "decrypt" : "encrypt", ex.Message);
                            throw;
                        }

                        using (SqlCommand command = new SqlCommand("UPDATE [Authorization].[OAuthToken] SET [AccessToken] = @token WHERE [OAuthIdentityID] = @oid AND [ResourceAudience] = @aid;", sqlTxn.Connection, sqlTxn))
                        {
                            command.CommandType = CommandType.Text;

                            command.Parameters.AddWithValue("@oid", entry.Key.Key);
                            command.Parameters.AddWithValue("@aid", entry.Key.Value);
                            command.Parameters.AddWithValue("@token", newToken);

                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        private void Do_HostServer_SecurityCredentialCache(SqlTransaction sqlTxn, bool decrypt)
        {
            Log.Write("Loading {0}", "[HostServer].[SecurityCredentialCache]");

            // Each credential maps to its password and its claims XML; both are transformed with
            // the SingleSignOn context.
            var lookup = new Dictionary<Guid, KeyValuePair<string, string>>();

            using (SqlCommand command = new SqlCommand("SELECT [CredentialID], [Password], [ClaimsTokenXml] FROM [HostServer].[SecurityCredentialCache] WITH (TABLOCK, UPDLOCK);", sqlTxn.Connection, sqlTxn))
            {
                command.CommandType = CommandType.Text;
                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    int credentialId = reader.GetOrdinal("CredentialID");
                    int passwordId = reader.GetOrdinal("Password");
                    int claimsTokenId = reader.GetOrdinal("ClaimsTokenXml");

                    while (reader.Read())
                    {
                        SqlGuid credential = reader.GetSqlGuid(credentialId);
                        SqlString password = reader.GetSqlString(passwordId);
                        SqlString claims = reader.GetSqlString(claimsTokenId);

                        // A row is skipped when its credential is null, or when its password is
                        // the literal "0" and it has no claims XML, because then nothing would be
                        // transformed.
                        if (credential.IsNull || (password.Value == "0" && claims.IsNull))
                            continue;

                        lookup[credential.Value] = new KeyValuePair<string, string>(password.Value, claims.IsNull ? null : claims.Value);
                    }
                }
            }

            Log.Write("Found {0} rows", lookup.Count);

            if (lookup.Count > 0)
            {
                Log.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting", "[HostServer].[SecurityCredentialCache]");
                foreach (var entry in lookup)
                {
                    Guid context = EncryptionContextType.SingleSignOn;

                    string password = entry.Value.Key;
                    // A password of "0" is written back as is, while the claims XML in the same
                    // row may still be transformed.
                    if (!string.IsNullOrEmpty(password) && password != "0")
                    {
                        try
                        {
                            password = decrypt ? Decrypt64(password, context) : Encrypt64(password, context);
                        }
                        catch (Exception ex)
                        {
                            Log.Write("Could not {0} value ({1})", decrypt ? "decrypt" : "encrypt", ex.Message);
                            throw;
                        }
                    }

                    string claims = entry.Value.Value;
                    if (!string.IsNullOrEmpty(claims))
                    {
                        try
                        {
                            claims = decrypt ? Decrypt64(claims, context) : Encrypt64(claims, context);
                        }
                        catch (Exception ex)
                        {
                            Log.Write("Could not {0} value ({1})", decrypt ? "decrypt" : "encrypt", ex.Message);
                            throw;
                        }
                    }

                    // Password and claims go out in one UPDATE, so the row is rewritten even when
                    // only one of the two values changed.
                    using (SqlCommand command = new SqlCommand("UPDATE [HostServer].[SecurityCredentialCache] SET [Password] = @password, [ClaimsTokenXml] = @token WHERE [CredentialID] = @cid;", sqlTxn.Connection, sqlTxn))
                    {
                        command.CommandType = CommandType.Text;

                        command.Parameters.AddWithValue("@cid", entry.Key);
                        command.Parameters.AddWithValue("@password", password);
                        // A null claims value is sent as DBNull, because a parameter whose value
                        // is null is treated as not supplied and the statement would fail.
                        command.Parameters.AddWithValue("@token", claims ?? (object)DBNull.Value);

                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private void Do_SmartBroker_ServiceInstance(SqlTransaction sqlTxn, bool decrypt)
        {
            Log.Write("Loading {0}", "[SmartBroker].[ServiceInstance]");

            var lookup = new Dictionary<long, string>();

            using (SqlCommand command = new SqlCommand("SELECT [ID], [AuthenticationPassword] FROM [SmartBroker].[ServiceInstance] WITH (TABLOCK, UPDLOCK);", sqlTxn.Connection, sqlTxn))
            {
                command.CommandType = CommandType.Text;
                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    int identity = reader.GetOrdinal("ID");
                    int authenticationPassword = reader.GetOrdinal("AuthenticationPassword");

                    while (reader.Read())
                    {
                        SqlInt64 id = reader.GetSqlInt64(identity);
                        SqlString password = reader.GetSqlString(authenticationPassword);
                        if (id.IsNull || password.IsNull)
                            continue;

                        lookup[id.Value] = password.Value;
                    }
                }
            }

            Log.Write("Found {0} rows", lookup.Count);

            if (lookup.Count > 0)
            {
                Log.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting", "[SmartBroker].[ServiceInstance]");
                foreach (var entry in lookup)
                {
                    string newPassword = entry.Value;
                    if (!string.IsNullOrEmpty(newPassword))
                    {
                        try
                        {
                            // Service passwords use the SmartObject context, so GetEncryptionInfo
                            // must have loaded a protector for it as well as for OAuth and
                            // SingleSignOn.
                            Guid context = EncryptionContextType.SmartObject;
                            newPassword = decrypt ? Decrypt64(newPassword, context) : Encrypt64(newPassword, context);
                        }
                        catch (Exception ex)
                        {
                            Log.Write("Could not {0} value ({1})", decrypt ? "decrypt" : "encrypt", ex.Message);
                            throw;
                        }

                        using (SqlCommand command = new SqlCommand("UPDATE [SmartBroker].[ServiceInstance] SET [AuthenticationPassword] = @password WHERE [ID] = @rid;", sqlTxn.Connection, sqlTxn))
                        {
                            command.CommandType = CommandType.Text;

                            command.Parameters.AddWithValue("@rid", entry.Key);
                            command.Parameters.AddWithValue("@password", newPassword);

                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the text to bytes, draws a fresh random salt of SaltSize bytes, encrypts and
        /// authenticates the bytes with the context's protector, then wraps data and salt in a
        /// SaltedItem tagged "Version1" and encodes it as base64. Because the salt is new on each
        /// call, encrypting the same value twice gives different text.
        /// </summary>
        private string Encrypt64(string clear, Guid context)
        {
            SymmetricProtector sm = _protectors[context];

            using (var slurp = new BufferCleaner<byte>(CryptoFactory.SerializeToRaw(clear)))
            using (var salt = new BufferCleaner<byte>(CryptoRandom.Default.NextBytes(SaltSize)))
            using (var crypt = new BufferCleaner<byte>(sm.EncryptThenMac(slurp.Buffer, salt.Buffer)))
            {
                var si = new SaltedItem("Version1", crypt.Buffer, salt.Buffer);
                return si.ToBase64();
            }
        }

        // maintain a record of all keys created
        readonly Dictionary<Guid, SymmetricProtector> _protectors = new Dictionary<Guid, SymmetricProtector>();
    }
}
