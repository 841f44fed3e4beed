/*
 * Stores each log message as a row in a SQL Server table named LogArchive. Init must run first: it
 * reads a connection string from a named configuration file beside the calling assembly, opens a
 * connection that stays open afterwards, and creates the table if it is not listed. LogMessage
 * then reuses that connection for one parameterized insert per message, turning null fields into
 * database NULLs.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;

namespace SourceCode.Logging.Extension {
	public class ArchiveExtension : BaseExtension {
		/// <summary>
		/// Opened in Init and kept open, then shared by every LogMessage call.
		/// </summary>
		private SqlConnection	sqlConnection;
		private string			hostServerConfigPath;
		/// <summary>
		/// File name, relative to the calling assembly's directory, of the configuration file
		/// GetConnectionString opens; must be set before Init.
		/// </summary>
		private string			hostServerConfigFileName;
		/// <summary>
		/// Key of the entry in that file's connectionStrings section; must be set before Init.
		/// </summary>
		private string			configDBConnectionName;

		//----------------------------------------------------------------------
		public string HostServerConfigPath {
			get { return hostServerConfigPath; }
			set { hostServerConfigPath = value; }
		}

		//----------------------------------------------------------------------
		public string HostServerConfigFileName {
			get { return hostServerConfigFileName; }
			set { hostServerConfigFileName = value; }
		}

		//----------------------------------------------------------------------
		public string ConfigDBConnectionName {
			get { return configDBConnectionName; }
			set { configDBConnectionName = value; }
		}

		//----------------------------------------------------------------------
		public override bool Init() {
			try {
				sqlConnection = new SqlConnection(this.GetConnectionString());
				sqlConnection.Open();

				using (SqlCommand sqlCommand = new SqlCommand()) {
					sqlCommand.Connection = sqlConnection;
					// sp_tables returns one row per table or view visible to the connection; the
					// rows are loaded into a DataTable so its TABLE_NAME column can be searched.
					sqlCommand.CommandText = "sp_tables";
					sqlCommand.CommandType = CommandType.StoredProcedure;

					using (SqlDataReader dataReader = sqlCommand.ExecuteReader()) {
						DataTable	table = new DataTable();

						table.Load(dataReader);
						// The reader is closed before the same connection runs the create command,
						// since a connection allows one open reader at a time by default.
						dataReader.Close();
                        
						// No matching row means the archive table does not exist yet, so it is
						// created with every column nullable.
						if (table.Select("TABLE_NAME='LogArchive'").Length == 0) {
							sqlCommand.CommandText = "create table LogArchive (MessageTimestamp datetime NULL, MessageID bigint NULL, MessageCategory nvarchar(max) NULL, MessageName nvarchar(max) NULL, MessageSeverity nvarchar(50) NULL, MessageSource nvarchar(max) NULL, MessageString nvarchar(max) NULL, MessageUser nvarchar(max) NULL, MessageUserIP nvarchar(max) NULL, MessageHost nvarchar(max) NULL, MessageOriginalSeqNum bigint NULL)";
							sqlCommand.CommandType = CommandType.Text;
							sqlCommand.ExecuteNonQuery();
						}
					}
				}
			} catch {
				// Any failure, including a missing configuration file or connection name, makes
				// Init report false rather than throw.
				return false;
			}

			return true;
		}

		//----------------------------------------------------------------------
		protected override void LogMessage(MessageObject messageObject, string logStrMsg) {
			try {
				using (SqlCommand sqlCommand = new SqlCommand()) {
					sqlCommand.Connection = sqlConnection;
					sqlCommand.CommandText = "insert into LogArchive (MessageTimestamp, MessageID, MessageCategory, MessageName, MessageSeverity, MessageSource, MessageString, MessageUser, MessageUserIP, MessageHost, MessageOriginalSeqNum) values (@MessageTimestamp, @MessageID, @MessageCategory, @MessageName, @MessageSeverity, @MessageSource, @MessageString, @MessageUser, @MessageUserIP, @MessageHost, @MessageOriginalSeqNum)";
					// DbValue turns null into DBNull.Value, because a parameter whose value is
					// null is not sent to the server and the insert would fail.
					sqlCommand.Parameters.AddWithValue("@MessageTimestamp", DbValue(messageObject.MessageTimestamp));
					sqlCommand.Parameters.AddWithValue("@MessageID", DbValue(messageObject.MessageID));
					sqlCommand.Parameters.AddWithValue("@MessageCategory", DbValue(messageObject.MessageCategory));
					sqlCommand.Parameters.AddWithValue("@MessageName", DbValue(messageObject.MessageName));
					// Severity is stored as its enum name text in the nvarchar(50) column and is
					// never null.
					sqlCommand.Parameters.AddWithValue("@MessageSeverity", messageObject.MessageSeverity.ToString());
					sqlCommand.Parameters.AddWithValue("@MessageSource", DbValue(messageObject.MessageSource));
					sqlCommand.Parameters.AddWithValue("@MessageString", DbValue(messageObject.MessageString));
					sqlCommand.Parameters.AddWithValue("@MessageUser", DbValue(messageObject.MessageIdentity.MessageUser));
					sqlCommand.Parameters.AddWithValue("@MessageUserIP", DbValue(messageObject.MessageIdentity.MessageUserIP));
					sqlCommand.Parameters.AddWithValue("@MessageHost", DbValue(messageObject.MessageHost));
					sqlCommand.Parameters.AddWithValue("@MessageOriginalSeqNum", DbValue(messageObject.MessageOriginalSeqNum));
					sqlCommand.CommandType = CommandType.Text;
					// A failed insert is discarded by the catch below, so that message is lost
					// without any report.
					sqlCommand.ExecuteNonQuery();
				}
			} catch(Exception) {
            }
		}

		//----------------------------------------------------------------------
		private static object DbValue(object value) {
			// Null becomes DBNull.Value; any other value is passed through unchanged.
			return value ?? DBNull.Value;
		}

		//----------------------------------------------------------------------
		private string GetConnectionString() {
			// The configuration file is looked up in the directory of the calling assembly's
			// CodeBase URI, converted to a local path.
			Uri uri = new Uri(Assembly.GetCallingAssembly().CodeBase);
			string path = System.IO.Path.GetDirectoryName(uri.LocalPath);
			System.Configuration.ExeConfigurationFileMap configFileMap = new System.Configuration.ExeConfigurationFileMap();
			configFileMap.ExeConfigFilename = System.IO.Path.Combine(path, hostServerConfigFileName);

			System.IO.FileInfo fileInfo = new System.IO.FileInfo(configFileMap.ExeConfigFilename);

			if (!fileInfo.Exists) {
				// Propagates to Init, which turns it into a false result.
				throw new Exception("Configuration File" + configFileMap.ExeConfigFilename + " Missing!");
			}

			System.Configuration.Configuration hostServerConfig = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(configFileMap, System.Configuration.ConfigurationUserLevel.None);

			// Reads the connection string stored under ConfigDBConnectionName in the mapped file.
			return hostServerConfig.ConnectionStrings.ConnectionStrings[configDBConnectionName].ConnectionString;
		}
	}
}
