/*
 * Converts the secret columns of five tables between clear text and salted, MAC-protected Base64,
 * inside a transaction the caller supplies. GetEncryptionInfo must run first: it reads a
 * certificate thumbprint, an IKM value and per-context salts from the database, and fills
 * _protectors with one symmetric protector per context GUID. EncryptData and DecryptData then walk
 * the same five tables in the same order. Each table routine reads its rows under a table lock,
 * passes each value through Encrypt64 or Decrypt64 with a fixed context, and writes the result
 * back by key. SetEncryptionInfo separately creates a new secret, encrypts it with a certificate
 * and stores it.
 */
using SourceCode.Install.Logging;
using SourceCode.Security.Cryptography;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Cryptography.X509Certificates;

namespace SourceCode.Install.SQL
{
    /// <summary>
    /// Keeps the derived protectors in memory between GetEncryptionInfo and the encrypt or decrypt
    /// passes, so the same instance must serve both; nothing here clears that state between calls.
    /// </summary>
    public class DatabaseEncryption
    {
        /// <summary>
        /// Number of fresh random salt bytes Encrypt64 draws for each value; Decrypt64 reads the
        /// salt from the stored item instead, so changing this affects only newly encrypted values.
        /// </summary>
        private const int SaltSize = 16;

        /// <summary>
        /// Protector per encryption-context GUID, filled only by GetEncryptionInfo; Encrypt64 and
        /// Decrypt64 index it directly, so a context that had no row in the database makes them
        /// throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Guid, SourceCode.Security.Cryptography.SymmetricProtector>
            _protectors =
                new Dictionary<Guid, SourceCode.Security.Cryptography.SymmetricProtector>();

        /// <summary>
        /// Reverses EncryptData table by table in sqlTxn; the first value that cannot be decrypted
        /// stops the pass with its exception, leaving the earlier updates uncommitted in the
        /// transaction for the caller to handle.
        /// </summary>
        public void DecryptData(SqlTransaction sqlTxn)
        {
            // Each routine reads and updates only its own table, so this order decides only which
            // table a failure stops at.
            Do_Authorization_OAuthAppOnlyToken(sqlTxn, true);
            Do_Authorization_OAuthToken(sqlTxn, true);
            Do_Authorization_OAuthIdentity(sqlTxn, true);
            Do_HostServer_SecurityCredentialCache(sqlTxn, true);
            Do_SmartBroker_ServiceInstance(sqlTxn, true);
        }

        /// <summary>
        /// Expects the columns to hold clear text: nothing here checks their current state, so a
        /// second run would encrypt the Base64 text again.
        /// </summary>
        public void EncryptData(SqlTransaction sqlTxn)
        {
            Do_Authorization_OAuthAppOnlyToken(sqlTxn, false);
            Do_Authorization_OAuthToken(sqlTxn, false);
            Do_Authorization_OAuthIdentity(sqlTxn, false);
            Do_HostServer_SecurityCredentialCache(sqlTxn, false);
            Do_SmartBroker_ServiceInstance(sqlTxn, false);
        }

        /// <summary>
        /// Rebuilds _protectors from key material in the database. The stored procedure must return
        /// two result sets: one row with Thumbprint and IKM, then rows of Context and Salt. The
        /// certificate must be in the local machine's personal store, and each context's protector
        /// is derived from the IKM bytes, the certificate decryptor, the context GUID bytes and
        /// that context's salt.
        /// </summary>
        public void GetEncryptionInfo(SqlTransaction sqlTxn)
        {
            using (var cmd = new SqlCommand("[HostServer].[GetEncryptionInfo]", sqlTxn.Connection, sqlTxn)
                               {
                                   CommandType = CommandType.StoredProcedure
                               })
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                // An empty first result set means no asymmetric setup has been stored.
                if (!reader.HasRows || !reader.Read())
                    throw new InvalidOperationException(
                        "Database is not configured for asymmetric encryption");

                SqlString thumbPrintSql =
                    reader.GetSqlString(reader.GetOrdinal("Thumbprint"));
                SqlBytes sqlMasterKey = reader.GetSqlBytes(reader.GetOrdinal("IKM"));
                // Every derivation below needs both values, so a null in either one stops before
                // any protector is built.
                if (thumbPrintSql.IsNull || sqlMasterKey.IsNull)
                    throw new InvalidOperationException(
                        "Database has invalid Thumbprint or IKM");

                // Moves to the second result set; if the procedure returned only one, there are no
                // context salts to derive from.
                if (!reader.NextResult())
                    throw new InvalidOperationException(
                        "Database is not configured for symmetric encryption");

                // The decryptor is disposed as soon as the loop ends, so it is used only during
                // derivation.
                using (IAsymmetricDecryptor decryptor =
                    AsymmetricProtector.CreateDecryptor(
                        thumbPrintSql.Value,
                        StoreName.My,
                        StoreLocation.LocalMachine))
                {
                    int contextOrdinal = reader.GetOrdinal("Context");
                    int saltOrdinal = reader.GetOrdinal("Salt");
                    while (reader.Read())
                    {
                        SqlGuid context = reader.GetSqlGuid(contextOrdinal);
                        SqlBytes salt = reader.GetSqlBytes(saltOrdinal);
                        // Rows with a null context or salt are skipped, a repeated context
                        // replaces the earlier protector, and contexts loaded by earlier calls
                        // remain unless replaced.
                        if (!context.IsNull && !salt.IsNull)
                            _protectors[context.Value] =
                                SourceCode.Security.Cryptography.SymmetricProtector.Derive(
                                    sqlMasterKey.Value, decryptor,
                                    context.Value.ToByteArray(), salt.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Generates random password-style characters, serializes them to bytes, encrypts those
        /// bytes with the certificate matching thumbPrint, and stores the thumbprint and ciphertext
        /// through the stored procedure. It does not refresh _protectors, so protectors already
        /// loaded stay as they were.
        /// </summary>
        public void SetEncryptionInfo(SqlTransaction sqlTxn, string thumbPrint)
        {
            // Each form of the generated secret is wrapped in a BufferCleaner, and the using
            // blocks dispose them in reverse order when the block ends.
            using (
                var irreversible =
                    new BufferCleaner<char>(
                        SourceCode.Security.Cryptography.CryptoFactory.GeneratePasswordChars(
                            30, 50, true, true, true, new[] {"!?+-_#@^.*"})))
            using (
                var raw =
                    new BufferCleaner<byte>(
                        SourceCode.Security.Cryptography.CryptoFactory.SerializeToRaw(
                            irreversible.Buffer)))
            using (
                IAsymmetricDecryptor decryptor =
                    AsymmetricProtector.CreateDecryptor(
                        thumbPrint,
                        StoreName.My,
                        StoreLocation.LocalMachine))
            using (var encrypted = new BufferCleaner<byte>(decryptor.Encrypt(raw.Buffer)))
            using (var cmd = new SqlCommand("[HostServer].[SetEncryptionInfo]", sqlTxn.Connection, sqlTxn)
                             {
                                 CommandType = CommandType.StoredProcedure
                             })
            {
                cmd.Parameters.AddWithValue("Thumbprint", thumbPrint);
                cmd.Parameters.AddWithValue("EncryptedMaster", encrypted.Buffer);
                // Runs inside sqlTxn, so the new key information persists only if the caller
                // commits.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inverse of Encrypt64: parses the Base64 into a salted item, runs its data and stored
        /// salt through the context's DecryptThenMac, then turns the bytes back into characters.
        /// Any exception propagates to the table routine, which logs it and rethrows.
        /// </summary>
        private string Decrypt64(string base64, Guid context)
        {
            SourceCode.Security.Cryptography.SymmetricProtector prot = _protectors[context];
            var x = SourceCode.Security.Cryptography.SaltedItem.FromBase64(base64);
            using (var c = new BufferCleaner<byte>(prot.DecryptThenMac(x.Data, x.Salt)))
            using (
                var d =
                    new BufferCleaner<char>(
                        SourceCode.Security.Cryptography.CryptoFactory.DeserializeCharsFromRaw(
                            c.Buffer)))
            {
                // The string is built from the character buffer before that buffer's cleaner is
                // disposed.
                return new string(d.Buffer);
            }
        }

        /// <summary>
        /// Handles one access token per ResourceID in the OAuth context. Unlike the other routines,
        /// it issues the UPDATE for every loaded row, so empty tokens are written back unchanged.
        /// </summary>
        private void Do_Authorization_OAuthAppOnlyToken(SqlTransaction sqlTxn, bool decrypt)
        {
            Log.Write("Loading {0}", "[Authorization].[OAuthAppOnlyToken]");
            // Rows are buffered so that the UPDATEs run only after the reader is closed; an open
            // reader on the connection blocks new commands unless multiple active result sets are
            // enabled.
            var data = new Dictionary<Guid, string>();
            // TABLOCK with UPDLOCK holds an update lock on the whole table until the transaction
            // ends, so other writers cannot change rows between this read and the updates below.
            using (
                var cmd =
                    new SqlCommand(
                        "SELECT [ResourceID], [AccessToken] FROM [Authorization].[OAuthAppOnlyToken] WITH (TABLOCK, UPDLOCK);",
                        sqlTxn.Connection, sqlTxn)
                    {CommandType = CommandType.Text})
            using (SqlDataReader r = cmd.ExecuteReader(CommandBehavior.Default))
            {
                int iRID = r.GetOrdinal("ResourceID");
                int iAPT = r.GetOrdinal("AccessToken");
                while (r.Read())
                {
                    SqlGuid id = r.GetSqlGuid(iRID);
                    SqlString apt = r.GetSqlString(iAPT);
                    // Rows with a null key or token are left out and so keep their stored value.
                    if (!id.IsNull && !apt.IsNull)
                        data[id.Value] = apt.Value;
                }
            }
            Log.Write("Found {0} rows", data.Count);
            // With no rows, nothing is transformed or written.
            if (data.Count > 0)
            {
                Log.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting",
                    "[Authorization].[OAuthAppOnlyToken]");
                foreach (KeyValuePair<Guid, string> kv in data)
                {
                    string tok = kv.Value;
                    // Empty tokens skip the transform; Decrypt64 would have no salted item to
                    // parse.
                    if (!string.IsNullOrEmpty(tok))
                    {
                        try
                        {
                            Guid context = EncryptionContextType.OAuth;
                            tok = decrypt ? Decrypt64(tok, context) : Encrypt64(tok, context);
                        }
                        catch (Exception dex)
                        {
                            Log.Write("Could not {0} value ({1})",
                                decrypt ? "decrypt" : "encrypt", dex.Message);
                            // Rethrows after logging, so the whole pass stops at the first bad
                            // value.
                            throw;
                        }
                    }
                    using (
                        var cmd =
                            new SqlCommand(
                                "UPDATE [Authorization].[OAuthAppOnlyToken] SET [AccessToken] = @token WHERE [ResourceID] = @rid;",
                                sqlTxn.Connection, sqlTxn)
                            {CommandType = CommandType.Text})
                    {
                        cmd.Parameters.AddWithValue("@rid", kv.Key);
                        cmd.Parameters.AddWithValue("@token", tok);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Refresh tokens keyed by ResourceID plus PrimaryCredentialID, in the OAuth context; a row
        /// is updated only when its token is non-empty.
        /// </summary>
        private void Do_Authorization_OAuthIdentity(SqlTransaction sqlTxn, bool decrypt)
        {
            Log.Write("Loading {0}", "[Authorization].[OAuthIdentity]");
            // Composite key; KeyValuePair of two GUIDs compares by value, so each distinct pair
            // keeps its own entry.
            var data = new Dictionary<KeyValuePair<Guid, Guid>, string>();
            using (
                var cmd =
                    new SqlCommand(
                        "SELECT [ResourceID], [PrimaryCredentialID], [RefreshToken] FROM [Authorization].[OAuthIdentity] WITH (TABLOCK, UPDLOCK);",
                        sqlTxn.Connection,
                        sqlTxn)
                    {CommandType = CommandType.Text})
            using (SqlDataReader r = cmd.ExecuteReader(CommandBehavior.Default))
            {
                int iRID = r.GetOrdinal("ResourceID");
                int iPID = r.GetOrdinal("PrimaryCredentialID");
                int iRT = r.GetOrdinal("RefreshToken");
                while (r.Read())
                {
                    SqlGuid rid = r.GetSqlGuid(iRID);
                    SqlGuid pid = r.GetSqlGuid(iPID);
                    SqlString rt = r.GetSqlString(iRT);
                    // All three columns must be non-null, because the UPDATE matches on both IDs.
                    if (!rid.IsNull && !pid.IsNull && !rt.IsNull)
                    {
                        var key = new KeyValuePair<Guid, Guid>(rid.Value, pid.Value);
                        data[key] = rt.Value;
                    }
                }
            }
            Log.Write("Found {0} rows", data.Count);
            if (data.Count > 0)
            {
                Log.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting",
                    "[Authorization].[OAuthIdentity]");
                foreach (KeyValuePair<KeyValuePair<Guid, Guid>, string> kv in data)
                {
                    string tok = kv.Value;
                    if (!string.IsNullOrEmpty(tok))
                    {
                        try
                        {
                            Guid context = EncryptionContextType.OAuth;
                            tok = decrypt ? Decrypt64(tok, context) : Encrypt64(tok, context);
                        }
                        catch (Exception dex)
                        {
                            Log.Write("Could not {0} value ({1})",
                                decrypt ? "decrypt" : "encrypt", dex.Message);
                            throw;
                        }
                        using (
                            var cmd =
                                new SqlCommand(
                                    "UPDATE [Authorization].[OAuthIdentity] SET [RefreshToken] = @token WHERE [ResourceID] = @rid AND [PrimaryCredentialID] = @pid;",
                                    sqlTxn.Connection, sqlTxn)
                                {CommandType = CommandType.Text})
                        {
                            cmd.Parameters.AddWithValue("@rid", kv.Key.Key);
                            cmd.Parameters.AddWithValue("@pid", kv.Key.Value);
                            cmd.Parameters.AddWithValue("@token", tok);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Access tokens keyed by OAuthIdentityID and ResourceAudience, also in the OAuth context;
        /// only non-empty tokens are rewritten.
        /// </summary>
        private void Do_Authorization_OAuthToken(SqlTransaction sqlTxn, bool decrypt)
        {
            Log.Write("Loading {0}", "[Authorization].[OAuthToken]");
            var data = new Dictionary<KeyValuePair<int, string>, string>();
            using (
                var cmd =
                    new SqlCommand(
                        "SELECT [OAuthIdentityID], [ResourceAudience], [AccessToken] FROM [Authorization].[OAuthToken] WITH (TABLOCK, UPDLOCK);",
                        sqlTxn.Connection,
                        sqlTxn)
                    {CommandType = CommandType.Text})
            using (SqlDataReader r = cmd.ExecuteReader(CommandBehavior.Default))
            {
                int iOID = r.GetOrdinal("OAuthIdentityID");
                int iAID = r.GetOrdinal("ResourceAudience");
                int iAPY = r.GetOrdinal("AccessToken");
                while (r.Read())
                {
                    SqlInt32 oid = r.GetSqlInt32(iOID);
                    SqlString aid = r.GetSqlString(iAID);
                    SqlString apy = r.GetSqlString(iAPY);
                    if (!oid.IsNull && !aid.IsNull && !apy.IsNull)
                    {
                        // The audience string is part of the key, matching the two-column WHERE
                        // clause of the update.
                        var key = new KeyValuePair<int, string>(oid.Value, aid.Value);
                        data[key] = apy.Value;
                    }
                }
            }
            Log.Write("Found {0} rows", data.Count);
            if (data.Count > 0)
            {
                Log.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting",
                    "[Authorization].[OAuthToken]");
                foreach (KeyValuePair<KeyValuePair<int, string>, string> kv in data)
                {
                    string tok = kv.Value;
                    if (!string.IsNullOrEmpty(tok))
                    {
                        try
                        {
                            Guid context = EncryptionContextType.OAuth;
                            tok = decrypt ? Decrypt64(tok, context) : Encrypt64(tok, context);
                        }
                        catch (Exception dex)
                        {
                            Log.Write("Could not {0} value ({1})",
                                decrypt ? "decrypt" : "encrypt", dex.Message);
                            throw;
                        }
                        using (
                            var cmd =
                                new SqlCommand(
                                    "UPDATE [Authorization].[OAuthToken] SET [AccessToken] = @token WHERE [OAuthIdentityID] = @oid AND [ResourceAudience] = @aid;",
                                    sqlTxn.Connection, sqlTxn)
                                {CommandType = CommandType.Text})
                        {
                            cmd.Parameters.AddWithValue("@oid", kv.Key.Key);
                            cmd.Parameters.AddWithValue("@aid", kv.Key.Value);
                            cmd.Parameters.AddWithValue("@token", tok);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Transforms two columns per credential, Password and ClaimsTokenXml, both in the
        /// SingleSignOn context, and writes them back together in one UPDATE per row.
        /// </summary>
        private void Do_HostServer_SecurityCredentialCache(SqlTransaction sqlTxn, bool decrypt)
        {
            Log.Write("Loading {0}", "[HostServer].[SecurityCredentialCache]");
            // Value pair is (Password, ClaimsTokenXml); the claims part may be null.
            var data = new Dictionary<Guid, KeyValuePair<string, string>>();
            using (
                var cmd =
                    new SqlCommand(
                        "SELECT [CredentialID], [Password], [ClaimsTokenXml] FROM [HostServer].[SecurityCredentialCache] WITH (TABLOCK, UPDLOCK);",
                        sqlTxn.Connection,
                        sqlTxn)
                    {CommandType = CommandType.Text})
            using (SqlDataReader r = cmd.ExecuteReader(CommandBehavior.Default))
            {
                int iCID = r.GetOrdinal("CredentialID");
                int iPD = r.GetOrdinal("Password");
                int iCT = r.GetOrdinal("ClaimsTokenXml");
                while (r.Read())
                {
                    SqlGuid cid = r.GetSqlGuid(iCID);
                    SqlString pd = r.GetSqlString(iPD);
                    SqlString ct = r.GetSqlString(iCT);
                    if (!cid.IsNull)
                    {
                        // A password of "0" with no claims token has nothing to transform, so the
                        // row is not loaded at all.
                        if (pd.Value == "0" && ct.IsNull)
                            continue;
                        // A null claims token is kept as null so that it can be written back as
                        // DBNull.
                        data[cid.Value] = new KeyValuePair<string, string>(pd.Value,
                            ct.IsNull ? null : ct.Value);
                    }
                }
            }
            Log.Write("Found {0} rows", data.Count);
            if (data.Count > 0)
            {
                Log.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting",
                    "[HostServer].[SecurityCredentialCache]");
                foreach (KeyValuePair<Guid, KeyValuePair<string, string>> kv in data)
                {
                    Guid context = EncryptionContextType.SingleSignOn;
                    string pd = kv.Value.Key;
                    // A "0" password passes through unchanged, even when the row's claims token is
                    // transformed.
                    if (!string.IsNullOrEmpty(pd) && pd != "0")
                    {
                        try
                        {
                            pd = decrypt ? Decrypt64(pd, context) : Encrypt64(pd, context);
                        }
                        catch (Exception dex)
                        {
                            Log.Write("Could not {0} value ({1})",
                                decrypt ? "decrypt" : "encrypt", dex.Message);
                            throw;
                        }
                    }
                    string ct = kv.Value.Value;
                    if (!string.IsNullOrEmpty(ct))
                    {
                        try
                        {
                            ct = decrypt ? Decrypt64(ct, context) : Encrypt64(ct, context);
                        }
                        catch (Exception dex)
                        {
                            Log.Write("Could not {0} value ({1})",
                                decrypt ? "decrypt" : "encrypt", dex.Message);
                            throw;
                        }
                    }
                    using (
                        var cmd =
                            new SqlCommand(
                                "UPDATE [HostServer].[SecurityCredentialCache] SET [Password] = @password, [ClaimsTokenXml] = @token WHERE [CredentialID] = @cid;",
                                sqlTxn.Connection, sqlTxn)
                            {CommandType = CommandType.Text})
                    {
                        cmd.Parameters.AddWithValue("@cid", kv.Key);
                        cmd.Parameters.AddWithValue("@password", pd);
                        // A null claims token becomes DBNull so that SQL receives NULL for the
                        // column.
                        cmd.Parameters.AddWithValue("@token", ct ?? (object) DBNull.Value);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Service-instance authentication passwords keyed by the bigint ID, in the SmartObject
        /// context; empty passwords are not rewritten.
        /// </summary>
        private void Do_SmartBroker_ServiceInstance(SqlTransaction sqlTxn, bool decrypt)
        {
            Log.Write("Loading {0}", "[SmartBroker].[ServiceInstance]");
            // Rows with a null ID or password are dropped from the pass.
            var data = new Dictionary<long, string>();
            using (
                var cmd =
                    new SqlCommand(
                        "SELECT [ID], [AuthenticationPassword] FROM [SmartBroker].[ServiceInstance] WITH (TABLOCK, UPDLOCK);",
                        sqlTxn.Connection, sqlTxn)
                    {CommandType = CommandType.Text})
            using (SqlDataReader r = cmd.ExecuteReader(CommandBehavior.Default))
            {
                int iRID = r.GetOrdinal("ID");
                int iAPT = r.GetOrdinal("AuthenticationPassword");
                while (r.Read())
                {
                    SqlInt64 id = r.GetSqlInt64(iRID);
                    SqlString apt = r.GetSqlString(iAPT);
                    if (!id.IsNull && !apt.IsNull)
                        data[id.Value] = apt.Value;
                }
            }
            Log.Write("Found {0} rows", data.Count);
            if (data.Count > 0)
            {
                Log.Write("{0} {1}", decrypt ? "Decrypting" : "Encrypting",
                    "[SmartBroker].[ServiceInstance]");
                foreach (KeyValuePair<long, string> kv in data)
                {
                    string pwd = kv.Value;
                    if (!string.IsNullOrEmpty(pwd))
                    {
                        try
                        {
                            Guid context = EncryptionContextType.SmartObject;
                            pwd = decrypt ? Decrypt64(pwd, context) : Encrypt64(pwd, context);
                        }
                        catch (Exception dex)
                        {
                            Log.Write("Could not {0} value ({1})",
                                decrypt ? "decrypt" : "encrypt", dex.Message);
                            throw;
                        }
                        using (
                            var cmd =
                                new SqlCommand(
                                    "UPDATE [SmartBroker].[ServiceInstance] SET [AuthenticationPassword] = @password WHERE [ID] = @rid;",
                                    sqlTxn.Connection, sqlTxn)
                                {CommandType = CommandType.Text})
                        {
                            cmd.Parameters.AddWithValue("@rid", kv.Key);
                            cmd.Parameters.AddWithValue("@password", pwd);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the clear text to bytes, draws SaltSize random bytes, runs EncryptThenMac
        /// with the context's protector, and packs ciphertext and salt into a SaltedItem tagged
        /// "Version1" as Base64. Each call uses a new salt, so encrypting the same text twice gives
        /// different output.
        /// </summary>
        private string Encrypt64(string clear, Guid context)
        {
            SourceCode.Security.Cryptography.SymmetricProtector prot = _protectors[context];
            // With SaltSize 16, every stored item carries 16 salt bytes next to its ciphertext.
            using (var raw = new BufferCleaner<byte>(CryptoFactory.SerializeToRaw(clear)))
            using (var salt = new BufferCleaner<byte>(CryptoRandom.Default.NextBytes(SaltSize)))
            using (
                var encrypted =
                    new BufferCleaner<byte>(prot.EncryptThenMac(raw.Buffer, salt.Buffer)))
                return new SourceCode.Security.Cryptography.SaltedItem(
                    "Version1", encrypted.Buffer, salt.Buffer).ToBase64();
        }
    }
}
