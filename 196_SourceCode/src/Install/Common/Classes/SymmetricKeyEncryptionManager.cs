/*
 * Runs one encryption action on the database inside a single serializable transaction, delegating
 * the work to DatabaseEncryption. Encrypt and Decrypt load the current encryption info and then
 * transform the data. Initialze stores a given thumbprint, reads the info back, then encrypts.
 * Rotate decrypts with the current info, stores the new thumbprint, reads it back and re-encrypts.
 * The transaction commits only when the chosen action finishes without throwing. Errors are
 * traced, not rethrown.
 */
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// A class to control encryption using symmetric encryption
    /// </summary>
    public static class SymmetricKeyEncryptionManager
    {
        public enum Action
        {
            Initialze,
            Encrypt,
            Decrypt,
            Rotate
        }

        /// <summary>
        /// The thumbprint is used only by Initialze and Rotate. Failures, including an empty
        /// thumbprint, are written to the trace, and the method returns normally either way.
        /// </summary>
        public static void RunEncryptionAction(string connectionString, Action action, string thumbprint = "")
        {
            DatabaseEncryption encryption = new DatabaseEncryption();
            SC_Trace.WriteIndent("Start RunEncryptionAction");
            try {
                using (SqlConnection connection = new SqlConnection(connectionString)) {
                    connection.Open();
                    // If any step throws, Commit is never reached, and disposing the uncommitted
                    // transaction rolls back every earlier step of the action.
                    using (SqlTransaction transaction = connection.BeginTransaction(System.Data.IsolationLevel.Serializable)) {
                        SC_Trace.Write("Selected action: {0}", action);
                        switch (action) {
                            case Action.Initialze:
                                Initialize(transaction, encryption, thumbprint);
                                break;
                            case Action.Encrypt:
                                Encrypt(transaction, encryption);
                                break;
                            case Action.Decrypt:
                                Decrypt(transaction, encryption);
                                break;
                            case Action.Rotate:
                                Rotate(transaction, encryption, thumbprint);
                                break;
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex) {
                SC_Trace.WriteError("Could not upgrade encryption: {0}", ex.ToString());
            }
            SC_Trace.WriteIndent("End RunEncryptionAction");
        }

        private static void Decrypt(SqlTransaction sqlTxn, DatabaseEncryption encryption)
        {
            encryption.GetEncryptionInfo(sqlTxn);
            encryption.DecryptData(sqlTxn);
        }

        private static void Encrypt(SqlTransaction sqlTxn, DatabaseEncryption encryption)
        {
            encryption.GetEncryptionInfo(sqlTxn);
            encryption.EncryptData(sqlTxn);
        }

        private static void Initialize(SqlTransaction sqlTxn, DatabaseEncryption encryption, string thumbPrint)
        {
            SC_Trace.Write("Given thumbprint: {0}", thumbPrint);
            // The check comes before any database call, so an empty thumbprint changes nothing and
            // rolls back the empty transaction.
            if (String.IsNullOrEmpty(thumbPrint)) {
                throw new Exception("Thumbprint cannot be null or empty");
            }
            encryption.SetEncryptionInfo(sqlTxn, thumbPrint);
            // The info is read back after being stored and before any data is encrypted.
            encryption.GetEncryptionInfo(sqlTxn);
            encryption.EncryptData(sqlTxn);
        }

        private static void Rotate(SqlTransaction sqlTxn, DatabaseEncryption encryption, string thumbPrint)
        {
            SC_Trace.Write("Given thumbprint: {0}", thumbPrint);
            if (String.IsNullOrEmpty(thumbPrint)) {
                throw new Exception("Thumbprint cannot be null or empty");
            }
            // The order matters: data is decrypted while the current info is loaded, and encrypted
            // again only after the new thumbprint has been stored and read back.
            encryption.GetEncryptionInfo(sqlTxn);
            encryption.DecryptData(sqlTxn);
            encryption.SetEncryptionInfo(sqlTxn, thumbPrint);
            encryption.GetEncryptionInfo(sqlTxn);
            encryption.EncryptData(sqlTxn);
        }
    }
}
