/*
 * Runs one encryption action against a database inside a single serializable transaction by
 * passing that transaction to a helper that calls DatabaseEncryption methods. Each helper calls
 * GetEncryptionInfo before EncryptData or DecryptData, and Initialize and Rotate call
 * SetEncryptionInfo with a thumbprint first. Errors are logged and not rethrown, so a caller
 * cannot tell failure from success.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Install.Logging;

namespace SourceCode.Install.SQL
{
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
		/// Only Initialze and Rotate use the thumbprint, and both throw when it is null or empty.
		/// </summary>
		public static void RunEncryptionAction(string connectionString, Action action, string thumbprint = "")
		{
			DatabaseEncryption encryption = new DatabaseEncryption();
			Log.WriteIndent("Start RunEncryptionAction");
			try
			{
				using (var connection = new SqlConnection(connectionString))
				{
					connection.Open();

					using(var txn = connection.BeginTransaction(IsolationLevel.Serializable))
					{
						Log.Write("Selected action: {0}", action);

						switch (action)
						{
							case Action.Initialze:
								Initialize(txn, encryption, thumbprint);
								break;
							case Action.Encrypt:
								Encrypt(txn, encryption);
								break;
							case Action.Decrypt:
								Decrypt(txn, encryption);
								break;
							case Action.Rotate:
								Rotate(txn, encryption, thumbprint);
								break;
						}

						// Commit is reached only when the chosen action returns. If it throws, the
						// transaction is disposed without committing, so none of its changes are
						// kept.
						txn.Commit();
					}
				}
			}
			catch (Exception e)
			{
				Log.WriteError("Could not upgrade encryption: {0}", e);
			}

			Log.WriteUnindent("End RunEncryptionAction");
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
			Log.Write("Given thumbprint: {0}", thumbPrint);

			if (string.IsNullOrEmpty(thumbPrint))
				throw new Exception("Thumbprint cannot be null or empty");

			encryption.SetEncryptionInfo(sqlTxn, thumbPrint);
			encryption.GetEncryptionInfo(sqlTxn);
			encryption.EncryptData(sqlTxn);
		}

		private static void Rotate(SqlTransaction sqlTxn, DatabaseEncryption encryption, string thumbPrint)
		{
			Log.Write("Given thumbprint: {0}", thumbPrint);

			if (string.IsNullOrEmpty(thumbPrint))
				throw new Exception("Thumbprint cannot be null or empty");

			encryption.GetEncryptionInfo(sqlTxn);
			encryption.DecryptData(sqlTxn);
			// Decryption runs before the new thumbprint is set, so the data is read with the old
			// encryption info and rewritten with the new info.
			encryption.SetEncryptionInfo(sqlTxn, thumbPrint);
			encryption.GetEncryptionInfo(sqlTxn);
			encryption.EncryptData(sqlTxn);
		}
	}
}
