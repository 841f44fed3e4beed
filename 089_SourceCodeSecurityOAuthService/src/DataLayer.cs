/*
 * Reads and writes OAuth resources, identities, access tokens, session state and sync
 * notifications through SQL stored procedures, and posts token requests over HTTP. Each public
 * method opens its own Dac from the shared provider and connection-string name, runs one or more
 * procedures, maps reader rows onto common OAuth types and disposes the Dac before returning. The
 * host must call Init before GetOAuthResource runs, since that method reads configuration through
 * the security manager that Init stores. Writes that touch both an identity and its token run
 * inside one transaction, so the two rows are committed together or not at all.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.IO;
using System.Net;
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Interfaces.SecurityOauth;
using SourceCode.Logging;
using SourceCode.Security.OAuth.Common;

namespace SourceCode.Security.OAuth.Service
{
	/// <summary>
	/// Hostable data layer: the host builds it, then calls Init, and later Unload, which clears the
	/// references Init set.
	/// </summary>
	public class DataLayer :
		IDataLayer,
		IHostableType
	{
		#region Fields

		/// <summary>
		/// Prefix for log source names, joined with the method name, for example Type +
		/// ".UpdateOAuthToken".
		/// </summary>
		private const string Type = "SourceCode.Security.OAuth.Service.DataLayer";
		/// <summary>
		/// Connection string name passed to every Dac, so all procedures run against the same
		/// database.
		/// </summary>
		private const string ConnectionStringName = "HostServerDB";

		/// <summary>
		/// Set once in the constructor and shared by every Dac this instance creates.
		/// </summary>
		private readonly IDataAccessProvider _provider;
		/// <summary>
		/// Assigned in Init and cleared in Unload; GetOAuthResource depends on it, so it must not
		/// run outside that window.
		/// </summary>
		private ISecurityManager _securityManager;
		/// <summary>
		/// Stays null when no logger service is hosted, which is why each log call checks it first.
		/// </summary>
		private ILogger _logger;

		#endregion

		#region IHostableType

		public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
		{
			// The security manager is fetched from the service marshalling before the optional
			// logger lookup.
			_securityManager = serviceMarshalling.GetSecurityManagerContext();

			// The logger is fetched only when it is registered, so GetHostedService is never asked
			// for a service that is absent.
			if (serviceMarshalling.IsServiceHosted(typeof (ILogger).ToString()))
				_logger = (ILogger) serviceMarshalling.GetHostedService(typeof (ILogger));
		}

		public void Unload()
		{
			_securityManager = null;
			_logger = null;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns a new Dac on each call; callers own it and dispose it with using.
		/// </summary>
		internal Dac CreateDac()
		{
			Dac dataAccess = new Dac(_provider, ConnectionStringName);
			return dataAccess;
		}

		/// <summary>
		/// Converts a column to a string; DBNull converts to an empty string, and the ?? also
		/// covers a null reference.
		/// </summary>
		internal String EmptyIfNull(IDataReader reader, String columnName)
		{
			//
			// Cast to an IDataRecord so that we can use the indexer, otherwise the get_Item method
			// is not accessible using DataReader.
			//
			return Convert.ToString(((IDataRecord) reader)[columnName]) ?? String.Empty;
		}

		#endregion

		#region Constructors

		/// <summary>
		/// The parameterless constructor uses the default SQL provider, which lets the host create
		/// the type without arguments.
		/// </summary>
		public DataLayer()
			: this(SqlDataAccessProvider.Default)
		{
		}

		/// <summary>
		/// A null provider throws here rather than later, when a Dac is first built.
		/// </summary>
		public DataLayer(IDataAccessProvider provider)
		{
			if (provider == null) throw new ArgumentNullException("provider");

			_provider = provider;
		}

		#endregion

		#region SyncServer

		/// <summary>
		/// Both IDs are nullable and passed as-is to the procedure; the Int32 it returns is handed
		/// back to the caller.
		/// </summary>
		public Int32 AllocateServer(Int32? oldID, Int32? newID)
		{
			using (Dac dataAccess = CreateDac())
			{
				return dataAccess.ExecuteScalar<Int32>(
					"[MessageBus].[AllocateServer]",
					"OldServerID", oldID,
					"NewServerID", newID);
			}
		}

		#endregion

		#region Security Synchronization

		/// <summary>
		/// Returns null when the procedure yields no row for the event, and only the first row is
		/// read.
		/// </summary>
		public NotificationData GetNotification(OAuthEventType eventType)
		{
			using (Dac dataAccess = CreateDac())
			{
				using (IDataReader reader = dataAccess.ExecuteReader(
					"[Authorization].[GetOAuthServiceSync]",
					"Event", (Int32) eventType))
				{
					if (reader.Read())
					{
						// LastUpdatedUTC is cast directly, so a DBNull in that column would throw
						// InvalidCastException; Data becomes an empty string when DBNull.
						return new NotificationData(
							eventType,
							(DateTime) reader["LastUpdatedUTC"],
							Convert.ToString(reader["Data"]));
					}
				}
			}

			return null;
		}

		/// <summary>
		/// The event is stored as its Int32 value, matching the cast that GetNotification uses for
		/// its lookup.
		/// </summary>
		public void UpdateNotification(NotificationData notification)
		{
			using (Dac dataAccess = CreateDac())
			{
				dataAccess.ExecuteNonQuery(
					"[Authorization].[MergeOAuthServiceSync]",
					"Event", (Int32) notification.ServiceSyncEvent,
					"LastUpdatedUTC", notification.LastUpdatedUTC,
					"Data", notification.Data);
			}
		}

		#endregion

		/// <summary>
		/// Only the identity's ID is sent; no other field of oAuthIdentity is read.
		/// </summary>
		public void SetRefreshTokenInvalidUtc(OAuthIdentity oAuthIdentity, DateTime refreshTokenInvalidUtc)
		{
			using (Dac dataAccess = CreateDac())
			{
				dataAccess.ExecuteNonQuery(
					"[Authorization].[SetRefreshTokenInvalidUtc]",
					"ID", oAuthIdentity.ID,
					"RefreshTokenInvalidUtc", refreshTokenInvalidUtc);
			}
		}

		/// <summary>
		/// Builds the whole list before returning, so the reader and Dac are closed by the time the
		/// caller enumerates it; no rows give an empty list.
		/// </summary>
		public IEnumerable<RefreshTokenData> GetExpirationTokens(Guid defaultSessionPrimaryCredentialID)
		{
			List<RefreshTokenData> refreshTokens = new List<RefreshTokenData>();

			using (Dac dataAccess = CreateDac())
			{
				using (IDataReader reader = dataAccess.ExecuteReader(
					"[Authorization].[GetOAuthTokensForExpirationCheck]",
					"PrimaryCredentialID", defaultSessionPrimaryCredentialID))
				{
					while (reader.Read())
					{
						RefreshTokenData refreshTokenData = new RefreshTokenData();
						// The Guid, DateTime and Int32 columns are cast directly and must be
						// non-null, while the two text columns pass through EmptyIfNull.
						refreshTokenData.ResourceID = (Guid) reader["ResourceID"];
						refreshTokenData.ResourceAudience = EmptyIfNull(reader,"ResourceAudience");
						refreshTokenData.RefreshTokenUpdatedUtc = (DateTime) reader["RefreshTokenUpdatedUtc"];
						refreshTokenData.RefreshTokenExpiration = (Int32) reader["RefreshTokenExpiration"];
						refreshTokenData.ExpirationWarningDays = (Int32) reader["ExpirationWarningDays"];
						refreshTokenData.ExpiringMessage = EmptyIfNull(reader, "ExpiringMessage");
						refreshTokenData.OAuthIdentityID = (Int32) reader["OAuthIdentityID"];

						refreshTokens.Add(refreshTokenData);
					}
				}
			}

			return refreshTokens;
		}

		/// <summary>
		/// Returns whatever scalar the procedure yields for the name, with no check here for an
		/// unknown name.
		/// </summary>
		public Guid GetOAuthResourceID(String resourceName)
		{
			using (Dac dataAccess = CreateDac())
			{
				return dataAccess.ExecuteScalar<Guid>(
					"[Authorization].[GetOAuthResourceID]",
					"Name", resourceName);
			}
		}

		/// <summary>
		/// Returns null when the resource row is missing; otherwise it loads the main row, then
		/// three parameter sets, then host configuration values.
		/// </summary>
		public OAuthResource GetOAuthResource(Guid resourceID)
		{
			OAuthResource oAuthResource = null;

			using (Dac dataAccess = CreateDac())
			{
				using (IDataReader reader = dataAccess.ExecuteReader(
					"[Authorization].[GetOAuthResourceFromView]",
					"ResourceID", resourceID))
				{
					if (reader.Read())
					{
						oAuthResource = new OAuthResource();
						oAuthResource.ResourceID = (Guid) reader["ResourceID"];
						oAuthResource.ResourceName = EmptyIfNull(reader, "ResourceName");
						oAuthResource.ResourceType = EmptyIfNull(reader, "ResourceType");
						oAuthResource.AuthorizationEndpoint = EmptyIfNull(reader, "AuthorizationEndpoint");
						oAuthResource.TokenEndpoint = EmptyIfNull(reader, "TokenEndpoint");
						oAuthResource.RefreshTokenEndpoint = EmptyIfNull(reader, "RefreshTokenEndpoint");
						oAuthResource.MetadataEndpoint = EmptyIfNull(reader, "MetadataEndpoint");
						oAuthResource.UseHostServerAuthorizationEndpoint = (Boolean) reader["UseHostServerAuthorizationEndpoint"];
						oAuthResource.Extension = EmptyIfNull(reader, "Extension");
					}
				}

				// Each child query uses its own using block, so only one reader is open on this
				// Dac at a time.
				if (oAuthResource != null)
				{
					//
					// Authorization Values
					//

					using (IDataReader reader = dataAccess.ExecuteReader(
						"[Authorization].[GetOAuthResourceAuthorizationValues]",
						"ResourceID", oAuthResource.ResourceID))
					{
						while (reader.Read())
						{
							OAuthResourceValue oAuthResourceValue = new OAuthResourceValue();
							oAuthResourceValue.Name = EmptyIfNull(reader, "ParameterName");
							oAuthResourceValue.Value = EmptyIfNull(reader, "AuthorizationValue");
							oAuthResourceValue.UrlEncode = (Boolean) reader["UrlEncode"];

							// Values are keyed by ParameterName, with empty strings standing in
							// for null names or values.
							oAuthResource.AuthorizationValues.Add(
								oAuthResourceValue.Name,
								oAuthResourceValue);
						}
					}

					//
					// Token Values
					//

					using (IDataReader reader = dataAccess.ExecuteReader(
						"[Authorization].[GetOAuthResourceTokenValues]",
						"ResourceID", oAuthResource.ResourceID))
					{
						while (reader.Read())
						{
							OAuthResourceValue oAuthResourceValue = new OAuthResourceValue();
							oAuthResourceValue.Name = EmptyIfNull(reader, "ParameterName");
							oAuthResourceValue.Value = EmptyIfNull(reader, "TokenValue");
							oAuthResourceValue.UrlEncode = (Boolean) reader["UrlEncode"];

							oAuthResource.TokenValues.Add(
								oAuthResourceValue.Name,
								oAuthResourceValue);
						}
					}

					//
					// Refresh Values
					//

					using (IDataReader reader = dataAccess.ExecuteReader(
						"[Authorization].[GetOAuthResourceRefreshValues]",
						"ResourceID", oAuthResource.ResourceID))
					{
						while (reader.Read())
						{
							OAuthResourceValue oAuthResourceValue = new OAuthResourceValue();
							oAuthResourceValue.Name = EmptyIfNull(reader, "ParameterName");
							oAuthResourceValue.Value = EmptyIfNull(reader, "RefreshValue");
							oAuthResourceValue.UrlEncode = (Boolean) reader["UrlEncode"];

							oAuthResource.RefreshValues.Add(
								oAuthResourceValue.Name,
								oAuthResourceValue);
						}
					}
					
					//
					// Configuration
					// 

					if (oAuthResource.UseHostServerAuthorizationEndpoint)
					{
						// The host authorization endpoint is filled in only when the resource opts
						// in; otherwise it keeps its default.
						oAuthResource.HostServerAuthorizationEndpoint = _securityManager.GetHostServerConfigurationValue("[HOSTSERVER_AUTHORIZATION_ENDPOINT]");
					}
					// The app-only endpoint is looked up for every resource found, whatever the
					// flag is set to.
					oAuthResource.HostServerAppOnlyAuthorizationEndpoint = _securityManager.GetHostServerConfigurationValue("[HOSTSERVER_APPONLYAUTH_ENDPOINT]");
				}
			}

			return oAuthResource;
		}

		/// <summary>
		/// Makes two round trips, each with its own Dac: one from name to ID, then a full load by
		/// ID.
		/// </summary>
		public OAuthResource GetOAuthResource(String resourceName)
		{
			Guid resourceID = GetOAuthResourceID(resourceName);

			return GetOAuthResource(resourceID);
		}

		/// <summary>
		/// Returns null when no type has that name; the three Int32 columns must be non-null for
		/// the casts to succeed.
		/// </summary>
		public OAuthResourceType GetOAuthResourceType(String resourceTypeName)
		{
			OAuthResourceType resourceType = null;

			using (Dac dataAccess = CreateDac())
			{
				using (IDataReader reader = dataAccess.ExecuteReader(
					"[Authorization].[GetOAuthResourceType]",
					"Name", resourceTypeName))
				{
					if (reader.Read())
					{
						resourceType = new OAuthResourceType();
						resourceType.Name = EmptyIfNull(reader, "Name");
						resourceType.Extension = EmptyIfNull(reader, "Extension");
						resourceType.RefreshTokenExpiration = (Int32) reader["RefreshTokenExpiration"];
						resourceType.ExpirationWarningDays = (Int32) reader["ExpirationWarningDays"];
						resourceType.InvalidMessageDelayMinutes = (Int32) reader["InvalidMessageDelayMinutes"];
						resourceType.ExpiringMessage = EmptyIfNull(reader, "ExpiringMessage");
						resourceType.InvalidMessage = EmptyIfNull(reader, "InvalidMessage");
					}
				}
			}

			return resourceType;
		}

		/// <summary>
		/// Guid.Empty counts as missing, so it is rejected with ArgumentNullException before any
		/// database call.
		/// </summary>
		public Boolean CheckOAuthIdentityExists(Guid resourceID, Guid primaryCredentialID)
		{
			if (resourceID == Guid.Empty)
			{
				throw new ArgumentNullException("resourceID");
			}

			if (primaryCredentialID == Guid.Empty)
			{
				throw new ArgumentNullException("primaryCredentialID");
			}

			using (Dac dataAccess = CreateDac())
			{
				// Any count above zero means the identity exists; for example, a count of 1 gives
				// true and 0 gives false.
				return dataAccess.ExecuteScalar<Int32>(
					"[Authorization].[CheckOAuthIdentityExists]",
					"ResourceID", resourceID,
					"PrimaryCredentialID", primaryCredentialID) > 0;
			}
		}

		/// <summary>
		/// Both IDs are echoed into the result instead of being read back, and no row gives null.
		/// </summary>
		public OAuthIdentity GetOAuthIdentity(Guid primaryCredentialID, Guid resourceID)
		{
			if (primaryCredentialID == Guid.Empty)
			{
				throw new ArgumentNullException("primaryCredentialID");
			}

			if (resourceID == Guid.Empty)
			{
				throw new ArgumentNullException("resourceID");
			}

			OAuthIdentity oAuthIdentity = null;

			using (Dac dataAccess = CreateDac())
			{
				using (IDataReader reader = dataAccess.ExecuteReader(
					"[Authorization].[GetOAuthIdentity]",
					"ResourceID", resourceID,
					"PrimaryCredentialID", primaryCredentialID))
				{
					if (reader.Read())
					{
						oAuthIdentity = new OAuthIdentity();
						oAuthIdentity.PrimaryCredentialID = primaryCredentialID;
						oAuthIdentity.ResourceID = resourceID;
						oAuthIdentity.ID = (Int32) reader["ID"];
						oAuthIdentity.ObjectID = Convert.ToString(reader["ObjectID"]);

						// Empty and null refresh tokens both become null, the reverse of the
						// writers, which store an empty token as NULL.
						String refreshToken = Convert.ToString(reader["RefreshToken"]);
						if (String.IsNullOrEmpty(refreshToken))
						{
							oAuthIdentity.RefreshToken = null;
						}
						else
						{
							oAuthIdentity.RefreshToken = refreshToken;
						}

						// A missing update time becomes the largest value SQL datetime holds, and
						// a missing invalid time becomes the smallest.
						oAuthIdentity.RefreshTokenUpdatedUtc = reader["RefreshTokenUpdatedUtc"] is DBNull ? SqlDateTime.MaxValue.Value : (DateTime) reader["RefreshTokenUpdatedUtc"];
						oAuthIdentity.RefreshTokenInvalidUtc = reader["RefreshTokenInvalidUtc"] is DBNull ? SqlDateTime.MinValue.Value : (DateTime) reader["RefreshTokenInvalidUtc"];
					}
				}
			}

			return oAuthIdentity;
		}

		/// <summary>
		/// A null audience is sent as an empty string, so null and "" find the same token row.
		/// </summary>
		public Boolean CheckOAuthTokenExists(Int32 oAuthIdentityID, String resourceAudience)
		{
			using (Dac dataAccess = CreateDac())
			{
				return dataAccess.ExecuteScalar<Int32>(
					"[Authorization].[CheckOAuthTokenExists]",
					"OAuthIdentityID", oAuthIdentityID,
					"ResourceAudience", resourceAudience ?? String.Empty) > 0;
			}
		}

		/// <summary>
		/// Joins the stored token row with fields taken from an identity loaded earlier, so callers
		/// fetch the identity first, usually with GetOAuthIdentity.
		/// </summary>
		public OAuthToken GetOAuthToken(
			OAuthIdentity oAuthIdentity,
			String resourceAudience)
		{
			if (oAuthIdentity == null)
			{
				throw new ArgumentNullException("oAuthIdentity");
			}

			OAuthToken oAuthToken = null;

			using (Dac dataAccess = CreateDac())
			{
				using (IDataReader reader = dataAccess.ExecuteReader(
					"[Authorization].[GetOAuthToken]",
					"OAuthIdentityID", oAuthIdentity.ID,
					"ResourceAudience", resourceAudience ?? String.Empty))
				{
					if (reader.Read())
					{
						oAuthToken = new OAuthToken();
						oAuthToken.PrimaryCredentialID = oAuthIdentity.PrimaryCredentialID;
						oAuthToken.ResourceID = oAuthIdentity.ResourceID;
						oAuthToken.OAuthIdentityID = oAuthIdentity.ID;
						oAuthToken.ObjectID = oAuthIdentity.ObjectID;
						oAuthToken.RefreshToken = oAuthIdentity.RefreshToken;
						oAuthToken.RefreshTokenUpdatedUtc = oAuthIdentity.RefreshTokenUpdatedUtc;
						// The audience keeps the caller's value, which may be null, even though
						// the query used an empty string in its place.
						oAuthToken.ResourceAudience = resourceAudience;
						String accessToken = EmptyIfNull(reader, "AccessToken");
						oAuthToken.AccessToken = accessToken;
						oAuthToken.ExpiresIn = (Int32) reader["ExpiresInSeconds"];
						oAuthToken.TokenUpdatedUtc = (DateTime) reader["TokenUpdatedUtc"];
					}
				}
			}

			return oAuthToken;
		}

		/// <summary>
		/// App-only tokens are keyed by resource and audience and have no identity or credential,
		/// so those fields are left unset.
		/// </summary>
		public OAuthToken GetOAuthAppOnlyToken(Guid resourceID, String resourceAudience)
		{
			OAuthToken oAuthToken = null;

			using (Dac dataAccess = CreateDac())
			{
				using (IDataReader reader = dataAccess.ExecuteReader(
					"[Authorization].[GetOAuthAppOnlyToken]",
					"ResourceID", resourceID,
					"ResourceAudience", resourceAudience ?? String.Empty))
				{
					if (reader.Read())
					{
						oAuthToken = new OAuthToken();
						oAuthToken.ResourceID = resourceID;
						oAuthToken.ResourceAudience = resourceAudience;
						String accessToken = EmptyIfNull(reader, "AccessToken");
						oAuthToken.AccessToken = accessToken;
						oAuthToken.ExpiresIn = (Int32) reader["ExpiresInSeconds"];
						oAuthToken.TokenUpdatedUtc = (DateTime) reader["TokenUpdatedUtc"];
					}
				}
			}

			return oAuthToken;
		}

		/// <summary>
		/// appOnly chooses the key: resource plus audience for app-only tokens, or OAuthIdentityID
		/// for user tokens, which must already hold a valid identity ID.
		/// </summary>
		public void AddOAuthToken(OAuthToken oAuthToken, Boolean appOnly)
		{
			using (Dac dataAccess = CreateDac())
			{
				if (appOnly)
				{
					dataAccess.ExecuteNonQuery(
						"[Authorization].[AddOAuthAppOnlyToken]",
						"ResourceID", oAuthToken.ResourceID,
						"ResourceAudience", oAuthToken.ResourceAudience ?? String.Empty,
						"AccessToken", oAuthToken.AccessToken,
						"ExpiresInSeconds", oAuthToken.ExpiresIn,
						"TokenUpdatedUtc", oAuthToken.TokenUpdatedUtc);
				}
				else
				{
					dataAccess.ExecuteNonQuery(
						"[Authorization].[AddOAuthToken]",
						"OAuthIdentityID", oAuthToken.OAuthIdentityID,
						"ResourceAudience", oAuthToken.ResourceAudience ?? String.Empty,
						"AccessToken", oAuthToken.AccessToken,
						"ExpiresInSeconds", oAuthToken.ExpiresIn,
						"TokenUpdatedUtc", oAuthToken.TokenUpdatedUtc);
				}
			}
		}

		/// <summary>
		/// Inserts the identity and its first token in one transaction, because the token row needs
		/// the identity ID that the first procedure produces.
		/// </summary>
		public void AddOAuthIdentityAndToken(OAuthToken oAuthToken)
		{
			using (Dac dataAccess = CreateDac())
			{
				try
				{

					dataAccess.ExecuteInTransaction(
						AmbientTransactionOption.Suppress,
						tran =>
						{
							// An exception inside the body is logged and rethrown, so Commit
							// is never reached and the caller is told that the write failed.
							// Callers that need the new identity ID should check OAuthIdentityID
							// afterwards.
							try
							{
								// This output parameter receives the new identity ID from
								// AddOAuthIdentity.
								DbRefValue<Int32> id = DbRefValue.Create<Int32>();

								dataAccess.ExecuteNonQuery(
									"[Authorization].[AddOAuthIdentity]",
									"ResourceID", oAuthToken.ResourceID,
									"PrimaryCredentialID", oAuthToken.PrimaryCredentialID,
									"ObjectID", String.IsNullOrEmpty(oAuthToken.ObjectID) ? null : oAuthToken.ObjectID,
									"RefreshToken", String.IsNullOrEmpty(oAuthToken.RefreshToken) ? null : oAuthToken.RefreshToken,
									"RefreshTokenUpdatedUtc", oAuthToken.RefreshTokenUpdatedUtc,
									"ID", id);

								// Writes the new ID back onto the caller's token before the second
								// insert, which keys its row on it.
								oAuthToken.OAuthIdentityID = id.Result;
								dataAccess.ExecuteNonQuery(
									"[Authorization].[AddOAuthToken]",
									"OAuthIdentityID", oAuthToken.OAuthIdentityID,
									"ResourceAudience", oAuthToken.ResourceAudience ?? String.Empty,
									"AccessToken", oAuthToken.AccessToken,
									"ExpiresInSeconds", oAuthToken.ExpiresIn,
									"TokenUpdatedUtc", oAuthToken.TokenUpdatedUtc);

								tran.Commit();
							}
							catch (Exception ex)
							{
								if (_logger != null) _logger.LogErrorMessage(Type + ".AddOAuthIdentityAndToken", String.Format(Resources.Transaction_Rolled_Back, ex.Message));
								throw;
							}
						});
				}
				catch (Exception ex)
				{
					// This outer handler sees failures raised by ExecuteInTransaction, such as
					// opening or rolling back the transaction, and failures rethrown from the
					// procedures. It logs them and rethrows.
					if (_logger != null) _logger.LogErrorMessage(Type + ".AddOAuthIdentityAndToken", String.Format(Resources.Error_Rolling_Back, ex.Message));
					throw;
				}
			}
		}

		/// <summary>
		/// App-only updates run as a single procedure with no explicit transaction, while user
		/// updates also rewrite the identity's refresh token.
		/// </summary>
		public void UpdateOAuthToken(OAuthToken oAuthToken, Boolean appOnly)
		{
			using (Dac dataAccess = CreateDac())
			{
				if (appOnly)
				{
					dataAccess.ExecuteNonQuery(
						"[Authorization].[UpdateOAuthAppOnlyToken]",
						"ResourceID", oAuthToken.ResourceID,
						"ResourceAudience", oAuthToken.ResourceAudience ?? String.Empty,
						"AccessToken", oAuthToken.AccessToken,
						"ExpiresInSeconds", oAuthToken.ExpiresIn,
						"TokenUpdatedUtc", oAuthToken.TokenUpdatedUtc);
				}
				else
				{
					try
					{

						// The identity's refresh token and the user's access token are updated
						// together in one transaction. Neither is committed unless both procedures
						// succeed. Errors are logged and rethrown in the same way as in
						// AddOAuthIdentityAndToken.
						dataAccess.ExecuteInTransaction(
							AmbientTransactionOption.Suppress,
							tran =>
							{
								try
								{
									// Clears the refresh token to NULL when it is empty, the same
									// rule the insert path uses.
									dataAccess.ExecuteNonQuery(
										"[Authorization].[UpdateOAuthIdentity]",
										"ID", oAuthToken.OAuthIdentityID,
										"RefreshToken", String.IsNullOrEmpty(oAuthToken.RefreshToken) ? null : oAuthToken.RefreshToken,
										"RefreshTokenUpdatedUtc", oAuthToken.RefreshTokenUpdatedUtc);

									dataAccess.ExecuteNonQuery(
										"[Authorization].[UpdateOAuthToken]",
										"OAuthIdentityID", oAuthToken.OAuthIdentityID,
										"ResourceAudience", oAuthToken.ResourceAudience ?? String.Empty,
										"AccessToken", oAuthToken.AccessToken,
										"ExpiresInSeconds", oAuthToken.ExpiresIn,
										"TokenUpdatedUtc", oAuthToken.TokenUpdatedUtc);

									tran.Commit();
								}
								catch (Exception ex)
								{
									if (_logger != null) _logger.LogErrorMessage(Type + ".UpdateOAuthToken", String.Format(Resources.Transaction_Rolled_Back, ex.Message));
									throw;
								}
							});
					}
					catch (Exception ex)
					{
						if (_logger != null) _logger.LogErrorMessage(Type + ".UpdateOAuthToken", String.Format(Resources.Error_Rolling_Back, ex.Message));
						throw;

					}
				}
			}
		}

		/// <summary>
		/// Updates only the refresh token and its timestamp, leaving the identity's access tokens
		/// untouched.
		/// </summary>
		public void UpdateOAuthIdentity(OAuthIdentity oAuthIdentity)
		{
			using (Dac dataAccess = CreateDac())
			{
				dataAccess.ExecuteNonQuery(
					"[Authorization].[UpdateOAuthIdentity]",
					"ID", oAuthIdentity.ID,
					"RefreshToken",
					String.IsNullOrEmpty(oAuthIdentity.RefreshToken) ? null : oAuthIdentity.RefreshToken,
					"RefreshTokenUpdatedUtc", oAuthIdentity.RefreshTokenUpdatedUtc);
			}
		}

		/// <summary>
		/// The state is serialized before any Dac is created, so a serialization error throws
		/// before the database is touched.
		/// </summary>
		public void SaveOAuthSessionState(OAuthSessionState state)
		{
			var serializedState = OAuthState.WriteToXmlString(state.OAuthState);

			using (Dac dataAccess = CreateDac())
			{
				// Passes Required where the token writes pass Suppress, and commits inside the
				// body after the single insert.
				dataAccess.ExecuteInTransaction(
					AmbientTransactionOption.Required,
					tran =>
					{
						dataAccess.ExecuteNonQuery(
							"[Authorization].[AddOAuthSessionState]",
							"SessionID", state.SessionId.ToString(),
							"OAuthState", serializedState);

						tran.Commit();
					});
			}
		}

		/// <summary>
		/// Returns null when no row matches; otherwise every column is read as text and parsed back
		/// into its typed value.
		/// </summary>
		public OAuthSessionState GetOAuthSessionState(Guid sessionId)
		{
			OAuthSessionState oAuthSessionState = null;

			using (Dac dataAccess = CreateDac())
			{
				using (IDataReader reader = dataAccess.ExecuteReader(
					"[Authorization].[GetOAuthSessionState]",
					"SessionID", sessionId.ToString()))
				{
					if (reader.Read())
					{
						oAuthSessionState = new OAuthSessionState
						{
							SessionId = new Guid(EmptyIfNull(reader, "SessionID")),
							OAuthState = OAuthState.ReadXmlToObject(EmptyIfNull(reader, "OAuthState")),
							CreatedUtc = DateTime.Parse(EmptyIfNull(reader, "CreatedUtc")),
							ExpiresInSeconds =  int.Parse(EmptyIfNull(reader, "ExpiresInSeconds"))
						};
					}
				}
			}

			return oAuthSessionState;
		}

		/// <summary>
		/// Uses the same text form of the session Guid as the save and load methods.
		/// </summary>
		public void DeleteOAuthSessionState(Guid sessionId)
		{
			using (Dac dataAccess = CreateDac())
			{
				dataAccess.ExecuteNonQuery(
					"[Authorization].[RemoveOAuthSessionState]",
					"SessionID", sessionId.ToString());
			}
		}

		/// <summary>
		/// Takes no arguments, so which sessions count as expired is decided in the procedure.
		/// </summary>
		public void RemoveExpiredOAuthSessionStates()
		{
			using (Dac dataAccess = CreateDac())
			{
				dataAccess.ExecuteNonQuery("[Authorization].[RemoveExpiredOAuthSessionStates]");
			}
		}

		/// <summary>
		/// ContentLength is set before the request stream is opened, and the stream is closed
		/// before GetResponse sends the request and waits.
		/// </summary>
		public WebResponse GetResponseFromWebRequest(WebRequest webRequest, Byte[] data)
		{
			webRequest.ContentLength = data.Length;
			using (Stream requestStream = webRequest.GetRequestStream())
			{
				requestStream.Write(data, 0, data.Length);
			}

			// GetResponse throws WebException for protocol errors, so any response returned here
			// is a success that the caller must dispose.
			return webRequest.GetResponse();
		}

		/// <summary>
		/// Takes ownership of the response and disposes it, so the caller must not use it after
		/// this call.
		/// </summary>
		public OAuthToken GetOAuthTokenFromWebResponse(WebResponse response)
		{
			using (response)
			{
				using (Stream responseStream = response.GetResponseStream())
				{
					using (StreamReader reader = new StreamReader(responseStream))
					{
						// Reads the whole body as text and parses it as JSON into a token.
						return OAuthToken.ReadJsonToObject(reader.ReadToEnd());
					}
				}
			}
		}

		/// <summary>
		/// Returns a list that has already been filled, and an empty list when the resource has no
		/// replacement values.
		/// </summary>
		public List<OAuthTokenReplacementValue> GetOAuthTokenReplacementValues(Guid oAuthResourceID)
		{
			List<OAuthTokenReplacementValue> replacementValues = new List<OAuthTokenReplacementValue>();

			using (Dac dataAccess = CreateDac())
			{
				using (IDataReader reader = dataAccess.ExecuteReader(
					"[Authorization].[GetOAuthTokenReplacementValues]",
					"ResourceID", oAuthResourceID))
				{
					while (reader.Read())
					{
						OAuthTokenReplacementValue oAuthTokenReplacementValue = new OAuthTokenReplacementValue();
						oAuthTokenReplacementValue.ResourceID = (Guid) reader["ResourceID"];
						oAuthTokenReplacementValue.ParameterName = EmptyIfNull(reader, "ParameterName");
						oAuthTokenReplacementValue.Value = EmptyIfNull(reader, "Value");

						replacementValues.Add(oAuthTokenReplacementValue);
					}
				}
			}

			return replacementValues;
		}
	}

	/// <summary>
	/// Immutable record of one sync event, its last update time and its data, passed between
	/// GetNotification and UpdateNotification.
	/// </summary>
	public class NotificationData
	{
		public NotificationData(OAuthEventType eventType, DateTime lastUpdatedUtc, String data)
		{
			ServiceSyncEvent = eventType;
			LastUpdatedUTC = lastUpdatedUtc;
			Data = data;
		}

		public OAuthEventType ServiceSyncEvent { get; private set; }
		public DateTime LastUpdatedUTC { get; private set; }
		public String Data { get; private set; }
	}
}
