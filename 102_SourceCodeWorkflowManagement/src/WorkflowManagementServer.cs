namespace SourceCode.Workflow.Management
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.InteropServices;
	using System.Security;
	using System.Web.Services;

	using SourceCode.Hosting.Client.BaseAPI;
	using SourceCode.Serialization;

	using SourceCode.Workflow.Management.Criteria;
	using SourceCode.Workflow.Management.OOF;

	/// <summary>
	/// The <see cref="WorkflowManagementServer"/> class.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	[ComVisible(true)]
	public class WorkflowManagementServer : SourceCode.Hosting.Client.BaseAPI.BaseAPI
	{
		/// <summary>
		/// Every remote call in this class is routed to the server-side type with this name. A
		/// different value sends each request to another handler, and that handler will not
		/// understand the payloads.
		/// </summary>
		internal const string SERVERQUALIFIEDNAME = "SourceCode.Workflow.Runtime.Management.WorkflowManagementHostServer";
		/// <summary>
		/// These numbers are written as the first byte of hand-built ArchiveX requests so the
		/// server knows which field layout to expect. Each method uses one fixed value, so a
		/// changed number changes that method's wire format.
		/// </summary>
		internal int BPVer = 10;
		internal int BPVerSP1 = 11;
		internal int ClientVersionSP1 = 11;
		internal int BPVerSP1_0804 = 12;
		internal int BPVer807 = 13;
		internal int BPVerSP2 = 14;
		internal int BPVerSP1_0450 = 15;
		internal int BPVerSP1_0904 = 16;
		internal int BPVerSP1_46RTM = 17;
		internal int BPVerSP1_45KB1200 = 19;
		internal int BPVerSP1_45KB1290 = 20;
		internal int BPVerSP1_45KB1370 = 21;
		internal int BPVerSP1_45KB1420 = 22;
		internal int BPVerSP1_46KB1550 = 23;
		internal int BPVerSP1_46KB1590 = 24;
		internal int BPVerSP1_4610RTM = 28;
		internal int BPVerSP1_47RTM = 30;
		/// <summary>
		/// Methods cast these to sbyte, so every value here has to stay within -128..127. A larger
		/// value would throw from sbyte.Parse or wrap round in a plain cast.
		/// </summary>
		internal int BPVerAPPIT_15RTM = 31;

		/// <summary>
		/// Shared by every ArchiveX-based method and replaced at the start of each call. Two
		/// overlapping calls on one instance would overwrite each other's request and reply, so
		/// calls on one instance must not run concurrently.
		/// </summary>
		private ArchiveX _archiveX;
		/// <summary>
		/// Only the host/port constructors fill this in. With the parameterless constructor it
		/// stays null, and only Open(string) and OpenEx can connect.
		/// </summary>
		private SCConnectionStringBuilder builder;

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkflowManagementServer"/> class.
		/// </summary>
		public WorkflowManagementServer()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkflowManagementServer"/> class.
		/// </summary>
		/// <param name="host">The host.</param>
		/// <param name="port">The port.</param>
		public WorkflowManagementServer(string host, uint port)
		{
			// The connection object is only created here, not opened. Nothing goes to the server
			// until one of the Open methods runs.
			if (Connection == null)
			{
				CreateConnection();
			}

			this.builder = new SCConnectionStringBuilder();
			this.builder.Host = host;
			this.builder.Port = port;
			// Integrated login uses the caller's Windows identity, so no user name or password is
			// stored. The connection is marked as the primary login.
			this.builder.Integrated = true;
			this.builder.IsPrimaryLogin = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkflowManagementServer"/> class.
		/// </summary>
		/// <param name="host">The host.</param>
		/// <param name="port">The port.</param>
		/// <param name="user">The user.</param>
		/// <param name="pwd">The PWD.</param>
		/// <param name="securityLabel">The security label.</param>
		/// <param name="isPrimaryLogin">if set to <c>true</c> [is primary login].</param>
		public WorkflowManagementServer(string host, uint port, string user, string pwd, string securityLabel, bool isPrimaryLogin)
		{
			if (Connection == null)
			{
				CreateConnection();
			}

			this.builder = new SCConnectionStringBuilder();
			this.builder.Host = host;
			this.builder.Port = port;
			// The security label, user and password are held in the builder until Open(), which
			// produces the connection string from them.
			this.builder.SecurityLabelName = securityLabel;
			this.builder.Integrated = false;
			this.builder.UserID = user;
			this.builder.Password = pwd;
			this.builder.IsPrimaryLogin = isPrimaryLogin;
		}

		/// <summary>
		/// Opens this instance.
		/// </summary>
		public void Open()
		{
			// Open() may run on an instance built with the parameterless constructor. Creating the
			// connection here keeps the null-builder check below as the only failure path.
			if (Connection == null)
			{
				CreateConnection();
			}

			// A null builder comes from the parameterless constructor, and an empty string means
			// the builder produced nothing. Both fail here with the same resource message, before
			// any network work.
			if ((builder == null) || (String.IsNullOrEmpty(builder.ConnectionString)))
			{
				throw new Exception(Resources.ex_ConnectionStringInit);
			}

			Connection.Open(builder.ConnectionString);
		}

		/// <summary>
		/// Opens the specified connection string.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		public void Open(string connectionString)
		{
			if (Connection == null)
			{
				CreateConnection();
			}

			// Null and empty strings are rejected locally, so the connection object never receives
			// them.
			if (String.IsNullOrEmpty(connectionString))
			{
				throw new Exception(Resources.ex_ConnectionStringInit);
			}

			Connection.Open(connectionString);
		}

		/// <summary>
		/// Opens the ex.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <returns></returns>
		public bool OpenEx(string connectionString)
		{
			if (Connection == null)
			{
				CreateConnection();
			}

			if (String.IsNullOrEmpty(connectionString))
			{
				throw new Exception(Resources.ex_ConnectionStringInit);
			}

			// Open is not expected to report failure through a return value. The connected flag is
			// read afterwards so callers of OpenEx get a plain bool.
			Connection.Open(connectionString);

			return this.Connection.IsConnected;
		}

		/// <summary>
		/// Gets the status of the user.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <returns></returns>
		public UserStatuses GetUserStatus(string userName)
		{
			byte[] result = null;
			try
			{
				_archiveX = new ArchiveX();
				// BPVer807 (13) goes through ToString and sbyte.Parse because these fields are
				// int. The result is the same as a direct (sbyte) cast as long as the value fits
				// in an sbyte.
				_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
				// The server reads request fields in exactly the order they are added after the
				// version byte. Reordering or inserting a field breaks the call.
				_archiveX.AddString(userName);
				// Update finishes the buffer. Reading Buffer before Update would send an
				// incomplete request.
				_archiveX.Update();

				object buffer = _archiveX.Buffer;
				result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetUserStatus", new object[] { buffer });

				// The request archive is reset and replaced by one that wraps the reply bytes.
				// From here on, reads come from the server's answer.
				_archiveX.Reset();
				_archiveX = new ArchiveX(result);

				// Every ArchiveX reply starts with a success flag, and the payload follows only
				// when it is true. When it is false nothing more is read and the method returns
				// UserStatuses.None.
				bool success = _archiveX.GetBool();
				UserStatuses status = UserStatuses.None;
				if (success)
				{
					// The status arrives as an int and is turned into the enum through its decimal
					// text. An int the enum does not define still parses and becomes an unnamed
					// UserStatuses value.
					status = (UserStatuses)Enum.Parse(typeof(UserStatuses), _archiveX.GetInt32().ToString());
				}

				return status;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Sets the status of the user.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="userStatus">The user status.</param>
		/// <returns></returns>
		public bool SetUserStatus(string userName, UserStatuses userStatus)
		{
			byte[] result = null;
			try
			{
				_archiveX = new ArchiveX();
				// Same layout as GetUserStatus, plus the status as an int after the user name.
				_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
				_archiveX.AddString(userName);
				_archiveX.AddInt32((int)userStatus);
				_archiveX.Update();

				object buffer = _archiveX.Buffer;
				result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "SetUserStatus", new object[] { buffer });

				_archiveX.Reset();
				_archiveX = new ArchiveX(result);

				// Only the success flag is returned. A false reply is not turned into an
				// exception.
				return _archiveX.GetBool();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Shares the work list.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="worklistShare">The worklist share.</param>
		/// <returns></returns>
		public bool ShareWorkList(string userName, WorklistShare worklistShare)
		{
			byte[] result = null;
			try
			{
				_archiveX = new ArchiveX();
				_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
				// This writes the user name into the caller's WorklistShare before it is
				// serialized, so the caller's object is changed even if the call fails.
				worklistShare.UserName = userName;
				// The share writes its own fields into the request, so its Save layout must match
				// what the server expects for version 13.
				worklistShare.Save(_archiveX);
				_archiveX.Update();

				object buffer = _archiveX.Buffer;
				result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ShareWorkList", new object[] { buffer });

				_archiveX.Reset();
				_archiveX = new ArchiveX(result);

				bool success = _archiveX.GetBool();
				if (success)
				{
					// On success the server's copy of the share is loaded back into the same
					// object. Values the server set, such as an id, become visible to the caller.
					// On failure the object keeps the values that were sent.
					worklistShare.Load(_archiveX);
				}

				return success;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Removes all sharing of the user.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <returns></returns>
		public bool UnShareAll(string userName)
		{
			byte[] result = null;
			try
			{
				_archiveX = new ArchiveX();
				_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
				// The request holds only the user name. The server removes every share for that
				// user in one call.
				_archiveX.AddString(userName);
				_archiveX.Update();

				object buffer = _archiveX.Buffer;
				result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UnShareAll", new object[] { buffer });

				_archiveX.Reset();
				_archiveX = new ArchiveX(result);

				return _archiveX.GetBool();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Gets the work types of the user.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <returns></returns>
		public WorkTypes GetWorkTypes(string userName)
		{
			byte[] result = null;
			try
			{
				_archiveX = new ArchiveX();
				_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
				_archiveX.AddString(userName);
				_archiveX.Update();

				object buffer = _archiveX.Buffer;
				result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetWorkTypes", new object[] { buffer });

				_archiveX.Reset();
				_archiveX = new ArchiveX(result);

				bool success = _archiveX.GetBool();
				// An empty collection is returned when the reply flag is false, so "no work types"
				// and "call failed" look the same to callers.
				WorkTypes workTypes = new WorkTypes();
				if (success)
				{
					workTypes.Load(_archiveX);
				}

				return workTypes;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Adds the work type.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="workType">The work type.</param>
		/// <returns></returns>
		public bool AddWorkType(string userName, WorkType workType)
		{
			// Adding and updating share one server operation. Which one happens depends on the
			// serialized work type, not on which method is called.
			return UpdateWorkType(userName, workType);
		}

		/// <summary>
		/// Updates the work type.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="workType">The work type.</param>
		/// <returns></returns>
		public bool UpdateWorkType(string userName, WorkType workType)
		{
			byte[] result = null;
			try
			{
				_archiveX = new ArchiveX();
				_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
				_archiveX.AddString(userName);
				// The whole work type is serialized after the user name, and the server's reply
				// reloads it on success. Ids assigned on add come back this way.
				workType.Save(_archiveX);
				_archiveX.Update();

				object buffer = _archiveX.Buffer;
				result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateWorkType", new object[] { buffer });

				_archiveX.Reset();
				_archiveX = new ArchiveX(result);

				bool success = _archiveX.GetBool();
				if (success)
				{
					workType.Load(_archiveX);
				}

				return success;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Deletes the work type.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="workType">The work type.</param>
		/// <returns></returns>
		public bool DeleteWorkType(string userName, WorkType workType)
		{
			byte[] result = null;
			try
			{
				_archiveX = new ArchiveX();
				_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
				_archiveX.AddString(userName);
				// Delete sends the full serialized work type rather than just an id, so the object
				// must still hold what the server needs to identify it.
				workType.Save(_archiveX);
				_archiveX.Update();

				object buffer = _archiveX.Buffer;
				result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteWorkType", new object[] { buffer });

				_archiveX.Reset();
				_archiveX = new ArchiveX(result);

				return _archiveX.GetBool();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Deletes the work type destination.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="destination">The destination.</param>
		/// <returns></returns>
		public bool DeleteWorkTypeDestination(string userName, Destination destination)
		{
			byte[] result = null;
			try
			{
				_archiveX = new ArchiveX();
				_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
				_archiveX.AddString(userName);
				// Only the destination's id is sent. Other fields on the Destination object do not
				// affect which record is deleted.
				_archiveX.AddInt32(destination._id);
				_archiveX.Update();

				object buffer = _archiveX.Buffer;
				result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteWorkTypeDestination", new object[] { buffer });

				_archiveX.Reset();
				_archiveX = new ArchiveX(result);

				return _archiveX.GetBool();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Deletes the exception destination.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="destination">The destination.</param>
		/// <returns></returns>
		public bool DeleteExceptionDestination(string userName, Destination destination)
		{
			byte[] result = null;
			try
			{
				_archiveX = new ArchiveX();
				_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
				_archiveX.AddString(userName);
				_archiveX.AddInt32(destination._id);
				_archiveX.Update();

				object buffer = _archiveX.Buffer;
				result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteExceptionDestination", new object[] { buffer });

				_archiveX.Reset();
				_archiveX = new ArchiveX(result);

				return _archiveX.GetBool();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Gets the current sharing settings.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="shareType">Type of the share.</param>
		/// <returns></returns>
		public WorklistShares GetCurrentSharingSettings(string userName, ShareType shareType)
		{
			byte[] result = null;
			try
			{
				_archiveX = new ArchiveX();
				_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
				_archiveX.AddString(userName);
				// The share type goes as its int value here, unlike GetUsers and FindUsers, which
				// send its name.
				_archiveX.AddInt32((int)shareType);
				_archiveX.Update();

				object buffer = _archiveX.Buffer;
				result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetCurrentSharingSettings", new object[] { buffer });

				_archiveX.Reset();
				_archiveX = new ArchiveX(result);

				bool success = _archiveX.GetBool();
				// When the flag is false the result is an empty WorklistShares, not null.
				WorklistShares worklistShares = new WorklistShares();
				if (success)
				{
					worklistShares.Load(_archiveX);
				}

				return worklistShares;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Removes the specified sharing.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="worklistShare">The worklist share.</param>
		/// <returns></returns>
		public bool UnShare(string userName, WorklistShare worklistShare)
		{
			byte[] result = null;
			try
			{
				_archiveX = new ArchiveX();
				_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
				_archiveX.AddString(userName);
				// Only the share id identifies what to remove. The user name scopes it on the
				// server.
				_archiveX.AddInt32(worklistShare._id);
				_archiveX.Update();

				object buffer = _archiveX.Buffer;
				result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UnShare", new object[] { buffer });

				_archiveX.Reset();
				_archiveX = new ArchiveX(result);

				return _archiveX.GetBool();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Gets the users.
		/// </summary>
		/// <param name="shareType">Type of the share.</param>
		/// <returns></returns>
		public OOF.Users GetUsers(ShareType shareType)
		{
			byte[] result = null;
			try
			{
				_archiveX = new ArchiveX();
				_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
				// The share type is sent as its enum name. Renaming an enum member changes the
				// request text the server receives.
				_archiveX.AddString(shareType.ToString());
				_archiveX.Update();

				object buffer = _archiveX.Buffer;
				result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetUsers", new object[] { buffer });

				_archiveX.Reset();
				_archiveX = new ArchiveX(result);

				bool success = _archiveX.GetBool();
				OOF.Users users = new OOF.Users();
				if (success)
				{
					users.Load(_archiveX);
				}

				return users;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Finds the users.
		/// </summary>
		/// <param name="shareType">Type of the share.</param>
		/// <returns></returns>
		public OOF.Users FindUsers(ShareType shareType)
		{
			byte[] result = null;
			try
			{
				_archiveX = new ArchiveX();
				_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
				_archiveX.AddString(shareType.ToString());
				_archiveX.Update();

				object buffer = _archiveX.Buffer;
				result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "FindUsers", new object[] { buffer });

				_archiveX.Reset();
				_archiveX = new ArchiveX(result);

				bool success = _archiveX.GetBool();
				// Same request layout as GetUsers. Only the remote method name differs.
				OOF.Users users = new OOF.Users();
				if (success)
				{
					users.Load(_archiveX);
				}

				return users;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Shares the work lists.
		/// </summary>
		/// <param name="worklistShares">The worklist shares.</param>
		public void ShareWorkLists(WorklistShares worklistShares)
		{
			byte[] result = null;
			try
			{
				// Each share makes its own remote call, in collection order. Reply flags are not
				// checked, and an exception stops the loop with earlier shares already applied.
				foreach (WorklistShare worklistShare in worklistShares)
				{
					_archiveX = new ArchiveX();
					_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
					// Unlike ShareWorkList, no user name is set here. Each share in the collection
					// must already carry its own UserName.
					worklistShare.Save(_archiveX);
					_archiveX.Update();

					object buffer = _archiveX.Buffer;
					result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ShareWorkList", new object[] { buffer });

					_archiveX.Reset();
					// The reply is wrapped but not read. A share the server declines does not stop
					// the loop or show up in the result.
					_archiveX = new ArchiveX(result);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Removes the sharing of the work lists.
		/// </summary>
		/// <param name="worklistShares">The worklist shares.</param>
		public void UnShareWorkLists(WorklistShares worklistShares)
		{
			byte[] result = null;
			try
			{
				foreach (WorklistShare worklistShare in worklistShares)
				{
					_archiveX = new ArchiveX();
					_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
					// The user name is taken from each share, so a single call can remove shares
					// belonging to different users.
					_archiveX.AddString(worklistShare.UserName);
					_archiveX.AddInt32(worklistShare._id);
					_archiveX.Update();

					object buffer = _archiveX.Buffer;
					result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UnShare", new object[] { buffer });

					_archiveX.Reset();
					_archiveX = new ArchiveX(result);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Sets the statuses of the users.
		/// </summary>
		/// <param name="users">The users.</param>
		public void SetUserStatuses(OOF.Users users)
		{
			byte[] result = null;
			try
			{
				// Each user needs its own remote call, and partial completion is possible if one
				// call throws.
				foreach (OOF.User user in users)
				{
					_archiveX = new ArchiveX();
					_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
					// The fully qualified name is sent, not a display name. The server matches the
					// user by this value.
					_archiveX.AddString(user.FQN);
					_archiveX.AddInt32((int)user.Status);
					_archiveX.Update();

					object buffer = _archiveX.Buffer;
					result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "SetUserStatus", new object[] { buffer });

					_archiveX.Reset();
					_archiveX = new ArchiveX(result);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Deletes the work types.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="workTypes">The work types.</param>
		public void DeleteWorkTypes(string userName, WorkTypes workTypes)
		{
			byte[] result = null;
			try
			{
				// The same user name goes with every work type. Deletion stops at the first
				// exception, and the earlier deletes stay.
				foreach (WorkType workType in workTypes)
				{
					_archiveX = new ArchiveX();
					_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
					_archiveX.AddString(userName);
					workType.Save(_archiveX);
					_archiveX.Update();

					object buffer = _archiveX.Buffer;
					result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteWorkType", new object[] { buffer });

					_archiveX.Reset();
					_archiveX = new ArchiveX(result);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Deletes the work type destinations.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="destinations">The destinations.</param>
		public void DeleteWorkTypeDestinations(string userName, Destinations destinations)
		{
			byte[] result = null;
			try
			{
				// One call per destination, in order, with only each destination's id sent.
				foreach (Destination destination in destinations)
				{
					_archiveX = new ArchiveX();
					_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
					_archiveX.AddString(userName);
					_archiveX.AddInt32(destination._id);
					_archiveX.Update();

					object buffer = _archiveX.Buffer;
					result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteWorkTypeDestination", new object[] { buffer });

					_archiveX.Reset();
					_archiveX = new ArchiveX(result);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Deletes the exception destinations.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="destinations">The destinations.</param>
		public void DeleteExceptionDestinations(string userName, Destinations destinations)
		{
			byte[] result = null;
			try
			{
				// Same loop shape as DeleteWorkTypeDestinations but against exception
				// destinations. Partial completion on exception applies here too.
				foreach (Destination destination in destinations)
				{
					_archiveX = new ArchiveX();
					_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
					_archiveX.AddString(userName);
					_archiveX.AddInt32(destination._id);
					_archiveX.Update();

					object buffer = _archiveX.Buffer;
					result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteExceptionDestination", new object[] { buffer });

					_archiveX.Reset();
					_archiveX = new ArchiveX(result);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Gets the processes the user participates in.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <returns></returns>
		public ProcessSets GetUserParticipatingProcesses(string userName)
		{
			byte[] result = null;
			try
			{
				_archiveX = new ArchiveX();
				_archiveX.AddVersion(sbyte.Parse(BPVer807.ToString()));
				_archiveX.AddString(userName);
				_archiveX.Update();

				object buffer = _archiveX.Buffer;
				result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetUserParticipatingProcesses", new object[] { buffer });

				_archiveX.Reset();
				_archiveX = new ArchiveX(result);

				bool success = _archiveX.GetBool();
				ProcessSets procSets = new ProcessSets();
				if (success)
				{
					// Payload layout after the flag: item count, then per item Description,
					// Folder, FullName, Name, ProcID and ProcSetID, in that order. The reads must
					// follow the server's write order exactly.
					int numItems = _archiveX.GetInt32();
					for (int i = 0; i < numItems; i++)
					{
						ProcessSet procSet = new ProcessSet();
						procSet.Description = _archiveX.GetString();
						procSet.Folder = _archiveX.GetString();
						procSet.FullName = _archiveX.GetString();
						procSet.Name = _archiveX.GetString();
						procSet.ProcID = _archiveX.GetInt32();
						procSet.ProcSetID = _archiveX.GetInt32();
						procSets.Add(procSet);
					}
				}

				return procSets;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Gets the activities of the process for the user.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="procID">The proc ID.</param>
		/// <returns></returns>
		public Activities GetProcessActivities(string userName, int procID)
		{
			// This call uses version 31 (BPVerAPPIT_15RTM) rather than 13, so the server expects
			// its newer request layout. Exceptions pass straight through, since there is no try
			// block.
			byte[] result = null;

			_archiveX = new ArchiveX();
			_archiveX.AddVersion((sbyte)BPVerAPPIT_15RTM);
			_archiveX.AddString(userName);
			_archiveX.AddInt32(procID);
			_archiveX.Update();

			object buffer = _archiveX.Buffer;
			result = (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessActivities", new object[] { buffer });

			_archiveX.Reset();
			_archiveX = new ArchiveX(result);

			bool success = _archiveX.GetBool();
			Activities activities = new Activities();
			if (success)
			{
				// After the flag the reply holds a count, then that many activities, each read by
				// Activity.Load.
				int numItems = _archiveX.GetInt32();
				for (int i = 0; i < numItems; i++)
				{
					Activity activity = new Activity();
					activity.Load(_archiveX);
					activities.Add(activity);
				}
			}

			return activities;
		}

		/// <summary>
		/// These replies have no leading success flag. The bytes start with the instance count,
		/// then per instance ID, ExpectedDuration, Folio, Originator, Priority, ProcID, StartDate
		/// and Status.
		/// </summary>
		internal ProcessInstances GetProcessInstancesFromArchiveX(byte[] byt)
		{
			ProcessInstances procInsts = new ProcessInstances();

			ArchiveX archX = new ArchiveX(byt);

			int numItems = archX.GetInt32();

			for (int i = 0; i < numItems; i++)
			{
				ProcessInstance procInst = new ProcessInstance();

				procInst.ID = archX.GetInt32();
				procInst.ExpectedDuration = archX.GetInt32();
				procInst.Folio = archX.GetString();
				procInst.Originator = archX.GetString();
				procInst.Priority = archX.GetInt32();
				procInst.ProcID = archX.GetInt32();
				procInst.StartDate = archX.GetDateTime();
				procInst.Status = archX.GetString();

				procInsts.Add(procInst);
			}

			return procInsts;
		}

		internal ProcessInstance GetProcessInstanceFromArchiveX(byte[] byt)
		{
			ArchiveX archX = new ArchiveX(byt);

			// The count is read only to move past it, so the fields of the first instance come
			// next. Only that first instance is built. Any further instances in the buffer are
			// ignored.
			int numItems = archX.GetInt32();

			ProcessInstance procInst = new ProcessInstance();

			procInst.ID = archX.GetInt32();
			procInst.ExpectedDuration = archX.GetInt32();
			procInst.Folio = archX.GetString();
			procInst.Originator = archX.GetString();
			procInst.Priority = archX.GetInt32();
			procInst.ProcID = archX.GetInt32();
			procInst.StartDate = archX.GetDateTime();
			procInst.Status = archX.GetString();

			return procInst;
		}

		/// <summary>
		/// Adds the string table entry.
		/// </summary>
		/// <param name="primaryFolder">The primary folder.</param>
		/// <param name="name">The name.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public bool AddStringTableEntry(string primaryFolder, string name, string value)
		{
			// These string table calls pass plain arguments rather than an ArchiveX buffer. The
			// server method is matched by name and argument order.
			Object[] args = new Object[3];
			args[0] = primaryFolder;
			args[1] = name;
			args[2] = value;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "AddStringTableEntry", args);
		}

		/// <summary>
		/// Deletes the string table entry.
		/// </summary>
		/// <param name="primaryFolder">The primary folder.</param>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		public bool DeleteStringTableEntry(string primaryFolder, string name)
		{
			Object[] args = new Object[2];
			args[0] = primaryFolder;
			args[1] = name;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteStringTableEntry", args);
		}

		/// <summary>
		/// Edits the string table entry.
		/// </summary>
		/// <param name="primaryFolder">The primary folder.</param>
		/// <param name="initialName">The initial name.</param>
		/// <param name="name">The name.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public bool EditStringTableEntry(string primaryFolder, string initialName, string name, string value)
		{
			Object[] args = new Object[4];
			args[0] = primaryFolder;
			// The initial name identifies the existing entry, and name and value are what it
			// becomes, so a rename and a value change happen in one call.
			args[1] = initialName;
			args[2] = name;
			args[3] = value;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "EditStringTableEntry", args);
		}

		/// <summary>
		/// Gets the string table.
		/// </summary>
		/// <param name="environment">The environment.</param>
		/// <returns></returns>
		public StringTable GetStringTable(string environment)
		{
			Object[] args = new Object[1];
			args[0] = environment;

			return (StringTable)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetStringTable", args);
		}

		/// <summary>
		/// Gets the string tables.
		/// </summary>
		/// <returns></returns>
		public StringTables GetStringTables()
		{
			// A null argument array is passed for calls that take no parameters. Other methods in
			// this class use an empty array for the same purpose.
			Object[] args = null;

			return (StringTables)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetStringTables", args);
		}

		/// <summary>
		/// Updates the string table.
		/// </summary>
		/// <returns></returns>
		public bool UpdateStringTable()
		{
			Object[] args = null;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateStringTable", args);
		}

		/// <summary>
		/// Creates the error profile.
		/// </summary>
		/// <param name="errorProfile">The error profile.</param>
		/// <returns></returns>
		public int CreateErrorProfile(ErrorProfile errorProfile)
		{
			Object[] args = new Object[1];
			args[0] = errorProfile;

			return (int)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "CreateErrorProfile", args);
		}

		/// <summary>
		/// Gets the error profiles.
		/// </summary>
		/// <returns></returns>
		public ErrorProfiles GetErrorProfiles()
		{
			Object[] args = null;

			return (ErrorProfiles)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetErrorProfiles", args);
		}

		/// <summary>
		/// Gets the error profile.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		public ErrorProfile GetErrorProfile(string name)
		{
			Object[] args = new Object[1];
			args[0] = name;

			return (ErrorProfile)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetErrorProfile", args);
		}

		/// <summary>
		/// Updates the error profile.
		/// </summary>
		/// <param name="errorProfile">The error profile.</param>
		/// <returns></returns>
		public bool UpdateErrorProfile(ErrorProfile errorProfile)
		{
			Object[] args = new Object[1];
			args[0] = errorProfile;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateErrorProfile", args);
		}

		/// <summary>
		/// Deletes the error profile.
		/// </summary>
		/// <param name="errorProfileID">The error profile ID.</param>
		/// <returns></returns>
		public bool DeleteErrorProfile(int errorProfileID)
		{
			Object[] args = new Object[1];
			args[0] = errorProfileID;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteErrorProfile", args);
		}

		/// <summary>
		/// Gets the error.
		/// </summary>
		/// <param name="procID">The proc ID.</param>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <returns></returns>
		public string GetError(int procID, int procInstID)
		{
			Object[] args = new Object[2];
			args[0] = procID;
			args[1] = procInstID;

			return (string)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetError", args);
		}

		/// <summary>
		/// Gets the stack trace.
		/// </summary>
		/// <param name="procID">The proc ID.</param>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <returns></returns>
		public string GetStackTrace(int procID, int procInstID)
		{
			Object[] args = new Object[2];
			args[0] = procID;
			args[1] = procInstID;

			return (string)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetStackTrace", args);
		}

		/// <summary>
		/// Gets the error logs.
		/// </summary>
		/// <param name="errorProfileID">The error profile ID.</param>
		/// <returns></returns>
		[WebMethod]
		public ErrorLogs GetErrorLogs(int errorProfileID)
		{
			Object[] args = new Object[1];
			args[0] = errorProfileID;

			return (ErrorLogs)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetErrorLogs", args);
		}

		/// <summary>
		/// Gets the error logs.
		/// </summary>
		/// <param name="errorProfileID">The error profile ID.</param>
		/// <param name="filter">The filter.</param>
		/// <returns></returns>
		[WebMethod]
		public ErrorLogs GetErrorLogs(int errorProfileID, ErrorLogCriteriaFilter filter)
		{
			Object[] args = new Object[2];
			args[0] = errorProfileID;
			args[1] = filter;

			return (ErrorLogs)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetErrorLogs", args);
		}

		/// <summary>
		/// Gets all the Processes Instances
		/// </summary>
		/// <returns>List of ProcInst</returns>
		public ProcessInstances GetProcessInstances()
		{
			// procID 0 and an empty folio are passed together as the "all instances" request. The
			// server's meaning of 0 and empty decides how it filters.
			return this.GetProcessInstances(0, string.Empty);
		}

		/// <summary>
		/// Gets all the Process instances, by procID.
		/// </summary>
		/// <param name="procID">The proc ID.</param>
		/// <returns>List of procInsts</returns>
		public ProcessInstances GetProcessInstances(int procID)
		{
			// An empty folio is passed with a specific procID, so only the process filter is
			// intended.
			return this.GetProcessInstances(procID, "");
		}

		/// <summary>
		/// Gets all the Process instances, by folio.
		/// </summary>
		/// <param name="folio">The folio.</param>
		/// <returns>List of procInsts</returns>
		public ProcessInstances GetProcessInstances(string folio)
		{
			return this.GetProcessInstances(0, folio);
		}

		/// <summary>
		/// Gets all the Process instances, by procID and folio.
		/// </summary>
		/// <param name="procID">The proc ID.</param>
		/// <param name="folio">The folio.</param>
		/// <returns>List of procInsts</returns>
		public ProcessInstances GetProcessInstances(int procID, string folio)
		{
			Object[] args = new Object[2];
			args[0] = procID;
			args[1] = folio;

			return (ProcessInstances)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessInstances", args);
		}

		/// <summary>
		/// Gets all process instances.
		/// </summary>
		/// <param name="filter">The filter.</param>
		/// <returns></returns>
		public ProcessInstances GetProcessInstancesAll(ProcessInstanceCriteriaFilter filter)
		{
			Object[] args = new Object[1];
			args[0] = filter;
			return (ProcessInstances)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessInstancesAll", args);
		}

		/// <summary>
		/// Gets all the Process instances.
		/// </summary>
		/// <param name="fullName">The full name.</param>
		/// <param name="folio">The folio.</param>
		/// <param name="originator">The originator.</param>
		/// <returns>List of procInsts</returns>
		public ProcessInstances GetProcessInstancesAll(string fullName, string folio, string originator)
		{
			Object[] args = new Object[3];
			args[0] = fullName;
			args[1] = folio;
			args[2] = originator;

			return (ProcessInstances)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessInstancesAll", args);
		}

		/// <summary>
		/// Gets all the Process instances.
		/// </summary>
		/// <param name="fromDate">From date.</param>
		/// <param name="toDate">To date.</param>
		/// <param name="fullName">The full name.</param>
		/// <param name="folio">The folio.</param>
		/// <param name="originator">The originator.</param>
		/// <returns>List of procInsts</returns>
		public ProcessInstances GetProcessInstancesAll(DateTime fromDate, DateTime toDate, string fullName, string folio, string originator)
		{
			Object[] args = new Object[5];
			args[0] = fromDate;
			args[1] = toDate;
			args[2] = fullName;
			args[3] = folio;
			args[4] = originator;

			return (ProcessInstances)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessInstancesAll", args);
		}

		/// <summary>
		/// Gets all the Process instances
		/// </summary>
		/// <param name="fullName">Full name of the process e.g. Receipt</param>
		/// <param name="folio">Folio of the process e.g. MY000143</param>
		/// <param name="originator">Originator of Process. Format: Label:Domain\User</param>
		/// <param name="fromDate">datetime to string e.g. for format yyyy/mm/dd hh:mm:ss</param>
		/// <param name="toDate">datetime to string</param>
		/// <returns></returns>
		public ProcessInstances GetProcessInstancesAll(string fullName, string folio, string originator, string fromDate, string toDate)
		{
			DateTime fDate = DateTime.MinValue;
			DateTime tDate = DateTime.MinValue;

			// A null or empty string leaves the date at DateTime.MinValue, which is what goes to
			// the server as the unset bound. Non-empty text is parsed with the current culture's
			// rules and throws FormatException if it cannot be read, so "01/02/2020" depends on
			// the thread culture.
			if (fromDate != "" && fromDate != null)
				fDate = DateTime.Parse(fromDate);

			if (toDate != "" && toDate != null)
				tDate = DateTime.Parse(toDate);

			// This forwards to the DateTime overload, so the string and DateTime forms send
			// identical requests.
			return GetProcessInstancesAll(fDate, tDate, fullName, folio, originator);
		}

		/// <summary>
		/// Gets all the Process instances
		/// </summary>
		/// <param name="procSetID">ID of the ProcSet.</param>
		/// <param name="folio">folio of the process.</param>
		/// <param name="originator">Originator of Process.</param>
		/// <param name="fromDate">datetime to string e.g. for format yyyy/mm/dd hh:mm:ss</param>
		/// <param name="toDate">datetime to string</param>
		/// <returns></returns>
		public ProcessInstances GetProcessInstancesProcSet(int procSetID, string folio, string originator, string fromDate, string toDate)
		{
			DateTime fDate = DateTime.MinValue;
			DateTime tDate = DateTime.MinValue;

			// Same parsing rules as GetProcessInstancesAll: empty or null becomes MinValue and
			// text is read in the current culture.
			if (fromDate != "" && fromDate != null)
				fDate = DateTime.Parse(fromDate);

			if (toDate != "" && toDate != null)
				tDate = DateTime.Parse(toDate);

			return GetProcessInstancesProcSet(fDate, tDate, procSetID, folio, originator);
		}

		/// <summary>
		/// Gets the process instances procSet.
		/// </summary>
		/// <param name="filter">The filter.</param>
		/// <param name="procSetID">The proc set ID.</param>
		/// <returns></returns>
		public ProcessInstances GetProcessInstancesProcSet(ProcessInstanceCriteriaFilter filter, int procSetID)
		{
			// The filter comes before the procSet id in this overload. The five-argument overload
			// puts the dates first, and the server tells them apart by argument count and types.
			Object[] args = new Object[2];
			args[0] = filter;
			args[1] = procSetID;

			return (ProcessInstances)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessInstancesProcSet", args);
		}

		/// <summary>
		/// Gets all the Process instances
		/// </summary>
		/// <param name="fromDate">From date.</param>
		/// <param name="toDate">To date.</param>
		/// <param name="procSetID">The proc set ID.</param>
		/// <param name="folio">The folio.</param>
		/// <param name="originator">The originator.</param>
		/// <returns>List of procInsts</returns>
		public ProcessInstances GetProcessInstancesProcSet(DateTime fromDate, DateTime toDate, int procSetID, string folio, string originator)
		{
			Object[] args = new Object[5];
			args[0] = fromDate;
			args[1] = toDate;
			args[2] = procSetID;
			args[3] = folio;
			args[4] = originator;

			return (ProcessInstances)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessInstancesProcSet", args);
		}

		/// <summary>
		/// Starts the Process instances.
		/// </summary>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <returns>True on success. Will throw exceptions otherwise.</returns>
		public bool StartProcessInstances(int procInstID)
		{
			Object[] args = new Object[1];
			args[0] = procInstID;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "StartProcessInstances", args);
		}

		/// <summary>
		/// Stops the specified Process instance.
		/// </summary>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <returns></returns>
		public bool StopProcessInstances(int procInstID)
		{
			Object[] args = new Object[1];
			args[0] = procInstID;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "StopProcessInstances", args);
		}

		/// <summary>
		/// Terminates the specified Process instance.
		/// </summary>
		/// <param name="procInstID">The proc inst ID of the process to terminated.</param>
		/// <param name="reason">The reason for termination.</param>
		public void TerminateProcessInstance(int procInstID, string reason)
		{
			// Ids of zero or below are rejected before any network call.
			if (procInstID <= 0)
				throw new ArgumentOutOfRangeException("procInstID");

			// An empty reason is also rejected, even though the exception type says null.
			if (string.IsNullOrEmpty(reason))
				throw new ArgumentNullException("reason");

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "TerminateProcessInstance", new object[]{ procInstID, reason });
		}

		/// <summary>
		/// Deletes the specified Process instance.
		/// </summary>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <param name="deleteLogEntries">if set to <c>true</c> [delete log entries].</param>
		/// <returns></returns>
		public bool DeleteProcessInstances(int procInstID, bool deleteLogEntries)
		{
			Object[] args = new Object[2];
			args[0] = procInstID;
			args[1] = deleteLogEntries;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteProcessInstances", args);
		}

		/// <summary>
		/// Deletes all specified Process instances.
		/// </summary>
		/// <param name="procInstIDs">list of procinstIDs to delete</param>
		/// <param name="deleteLogEntries">if set to <c>true</c> [delete log entries].</param>
		/// <returns></returns>
		public bool DeleteProcessInstances(IEnumerable<int> procInstIDs, bool deleteLogEntries)
		{
			// A null list is rejected locally. An empty list is still sent, and the server decides
			// what an empty list does.
			if (procInstIDs == null)
				throw new ArgumentNullException("procInstIDs");

			Object[] args = new Object[2];
			args[0] = procInstIDs;
			args[1] = deleteLogEntries;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteProcessInstances", args);
		}

		/// <summary>
		/// Deletes all process instances for the specified Process.
		/// </summary>
		/// <param name="procFullName">The full name of the Process to delete instances for.</param>
		/// <param name="version">The version of the Process to delete instances for.</param>
		/// <returns>true when the process instances have been deleted, false otherwise.</returns>
		public bool DeleteAllProcessInstances(string procFullName, int version)
		{
			// Null and empty names are rejected before the server is called.
			if (string.IsNullOrEmpty(procFullName))
				throw new ArgumentNullException(procFullName);

			object[] args = new Object[2];
			args[0] = procFullName;
			args[1] = version;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteAllProcessInstances", args);
		}

		/// <summary>
		/// Gets the Process instance status count.
		/// </summary>
		/// <param name="procSetId">The proc set id.</param>
		/// <returns>Dictionary with the first item as the status an the second amount found</returns>
		public Dictionary<ProcessInstanceStatus, int> GetProcessInstanceStatusCount(int procSetId)
		{
			// -1 is passed as the status. This overload asks for counts without naming one
			// particular status.
			return GetProcessInstanceStatusCount(procSetId, -1);
		}

		/// <summary>
		/// Gets the Process instance status count.
		/// </summary>
		/// <param name="procSetId">The proc set id</param>
		/// <param name="procInstStatus">Specific status to query for</param>
		/// <returns>Dictionary with the first item as the status an the second amount found</returns>
		public Dictionary<ProcessInstanceStatus, int> GetProcessInstanceStatusCount(int procSetId, int procInstStatus)
		{
			Dictionary<ProcessInstanceStatus, int> results = new Dictionary<ProcessInstanceStatus, int>();

			Object[] args = new Object[2];
			args[0] = procSetId;
			args[1] = procInstStatus;

			// The server returns its counts keyed by raw int status.
			Dictionary<int, int> returnedResults = (Dictionary<int, int>)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessInstanceStatusCount", args);

			foreach (KeyValuePair<int, int> item in returnedResults)
			{
				// Each int key becomes a ProcessInstanceStatus through its decimal text. A status
				// number the enum does not define still becomes an unnamed enum value rather than
				// failing, and since the source keys are distinct, the Add calls cannot collide.
				results.Add((ProcessInstanceStatus)Enum.Parse(typeof(ProcessInstanceStatus), item.Key.ToString()), item.Value);
			}

			return results;
		}

		/// <summary>
		/// Gets the default procset processes.
		/// </summary>
		/// <returns>A list of procset processes.</returns>
		public ProcessFolders GetDefaultProcSetProcesses()
		{
			try
			{
				// An empty array rather than null is sent for the no-argument form. The event-type
				// overload sends one element.
				Object[] args = new Object[0];

				return (ProcessFolders)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetDefaultProcSetProcesses", args);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Gets the default procset processes.
		/// </summary>
		/// <param name="eventType">The name of the event type</param>
		/// <returns>A list of procset processes.</returns>
		public ProcessFolders GetDefaultProcSetProcesses(EventTypes eventType)
		{
			try
			{
				Object[] args = new Object[1];
				args[0] = eventType;

				return (ProcessFolders)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetDefaultProcSetProcesses", args);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Gets all the Process sets for current user
		/// </summary>
		/// <returns>The process sets.</returns>
		public ProcessSets GetProcSets()
		{
			Object[] args = new Object[0];

			return (ProcessSets)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcSets", args);
		}

		/// <summary>
		/// Gets all the Process sets for current user
		/// </summary>
		/// <param name="viewNames">Name of the view.</param>
		/// <returns>The process sets.</returns>
		public ProcessSets GetProcSets(params string[] viewNames)
		{
			// A call with no view names binds to the parameterless overload. This check only
			// catches an explicit null array.
			if (viewNames == null)
				throw new ArgumentNullException("viewNames");

			return (ProcessSets)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcSets", new object[] { viewNames });
		}

		/// <summary>
		/// Gets all the Process sets
		/// </summary>
		/// <param name="procsetNames">An array of process set names.</param>
		/// <param name="viewNames">Name of the view.</param>
		/// <returns>The process sets.</returns>
		public ProcessSets GetProcSets(string[] procsetNames, params string[] viewNames)
		{
			if (procsetNames == null)
				throw new ArgumentNullException("procsetNames");

			if (viewNames == null)
				throw new ArgumentNullException("viewNames");

			// Both arrays are sent as two separate arguments. Empty arrays are passed on as they
			// are.
			return (ProcessSets)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcSets", new object[] { procsetNames, viewNames });
		}

		/// <summary>
		/// Gets the process set.
		/// </summary>
		/// <param name="processFullName">Full name of the process.</param>
		/// <returns>The selected ProcessSet.</returns>
		public ProcessSet GetProcSet(string processFullName)
		{
			if (string.IsNullOrEmpty(processFullName))
				throw new ArgumentNullException(processFullName);

			object[] args = new Object[1];
			args[0] = processFullName;

			return (ProcessSet)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcSet", args);
		}

		/// <summary>
		/// Gets the process set views.
		/// </summary>
		/// <param name="processFullName">Full name of the process.</param>
		/// <returns></returns>
		public List<string> GetProcSetViews(string processFullName)
		{
			if (string.IsNullOrEmpty(processFullName))
				throw new ArgumentNullException(processFullName);

			object[] args = new Object[1];
			args[0] = processFullName;

			return (List<string>)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcSetViews", args);
		}

		/// <summary>
		/// Gets the process delete versions with running instances.
		/// </summary>
		/// <param name="chosenOption">The chosen option.</param>
		/// <param name="specificVersion">The specific version.</param>
		/// <param name="procSetId">The proc set id.</param>
		/// <returns></returns>
		public Processes GetProcessDeleteVersionsWithRunningInstances(ProcessDeleteOption chosenOption
			, int specificVersion, int procSetId)
		{
			Processes processes = new Processes();
			// Each matching version costs an extra LoadInstances round trip, so the call count
			// grows with the number of versions in the procSet.
			foreach (Process process in GetProcessVersions(procSetId))
			{
				bool hasMatch = false;
				// An option other than these three matches no version, so the result is empty.
				if (chosenOption == ProcessDeleteOption.SpecificVersion)
					hasMatch = process.VersionNumber == specificVersion;
				else if (chosenOption == ProcessDeleteOption.AllExceptDefault)
					hasMatch = !process.DefaultVersion;
				else if (chosenOption == ProcessDeleteOption.All)
					hasMatch = true;

				if (hasMatch)
				{
					process.LoadInstances(this);
					// Only versions that still have instances are returned. A matching version
					// with zero instances is left out.
					if (process.Instances.Count > 0)
					{
						processes.Add(process);
					}
				}
			}

			return processes;
		}

		/// <summary>
		/// Gets the process IPC orphans.
		/// </summary>
		/// <param name="chosenOption">The chosen option.</param>
		/// <param name="specificVersion">The specific version.</param>
		/// <param name="procSetId">The proc set id.</param>
		/// <returns></returns>
		public ProcessSets GetProcessIPCOrphans(ProcessDeleteOption chosenOption
			, int specificVersion, int procSetId)
		{
			// Slot 0 is the all-versions flag and slot 1 is a version number, with -1 meaning
			// none. Slot 2 always holds the procSet id.
			object[] args = new Object[3];
			args[2] = procSetId;
			if (chosenOption == ProcessDeleteOption.SpecificVersion)
			{
				// SpecificVersion sends false and the given version.
				args[0] = false;
				args[1] = specificVersion;
			}
			else if (chosenOption == ProcessDeleteOption.AllExceptDefault)
			{
				// AllExceptDefault sends false with -1, so no single version is named.
				args[0] = false;
				args[1] = -1;
			}
			else if (chosenOption == ProcessDeleteOption.All)
			{
				// All sends true with -1.
				args[0] = true;
				args[1] = -1;
			}

			// For an option outside the three handled above, slots 0 and 1 stay null when they are
			// sent.
			return (ProcessSets)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessIPCOrphans", args);
		}

		/// <summary>
		/// Gets the process set.
		/// </summary>
		/// <param name="procSetID">The ProcSet ID.</param>
		/// <returns>The selected ProcessSet.</returns>
		public ProcessSet GetProcSet(int procSetID)
		{
			// Every procSet visible to the current user is fetched and searched on this side. The
			// result is null when no procSet has the id, and the cost grows with the number of
			// procSets.
			Object[] args = new Object[0];
			ProcessSets pSets = (ProcessSets)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcSets", args);

			ProcessSet procSet = null;
			foreach(ProcessSet pSet in pSets)
			{
				if (pSet.ProcSetID == procSetID)
				{
					procSet = pSet;
					// Stops at the first match. Ids are expected to be unique, so later entries
					// are not checked.
					break;
				}
			}

			return procSet;
		}

		/// <summary>
		/// Gets the source of the process set.
		/// </summary>
		/// <param name="procID">The procset id</param>
		/// <returns>The process file source on success</returns>
		public byte[] GetProcessSource(int procID)
		{
			Object[] args = new Object[1];
			args[0] = procID;

			return (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessSource", args);
		}

		/// <summary>
		/// Gets the source of the process set kprx.
		/// </summary>
		/// <param name="procID">The procset id</param>
		/// <returns>The process file source on success</returns>
		public byte[] GetProcessKprx(int procID)
		{
			// Built inline with the id as the only argument. The string overloads below add a
			// default-version flag.
			return (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessKprx", new object[] { procID });
		}

		/// <summary>
		/// Gets the process source.
		/// </summary>
		/// <param name="procSetFullName">Full name of the process set e.g. Reciept</param>
		/// <returns>byte array</returns>
		public byte[] GetProcessSource(string procSetFullName)
		{
			Object[] args = new Object[1];
			args[0] = procSetFullName;

			return (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessSource", args);
		}

		/// <summary>
		/// Gets the process kprx.
		/// </summary>
		/// <param name="procSetFullName">Full name of the process set e.g. Reciept</param>
		/// <returns>byte array</returns>
		public byte[] GetProcessKprx(string procSetFullName)
		{
			if (string.IsNullOrEmpty(procSetFullName))
				throw new ArgumentNullException("procSetFullName");

			// false asks for the current version rather than the default version.
			return GetProcessKprx(procSetFullName, false);
		}

		/// <summary>
		/// Gets the ProcessSet the kprx file.
		/// </summary>
		/// <param name="procSetFullName">The source process id</param>
		/// <param name="defaultVersion">Boolean value. True indicates that the default processs version should be used.</param>
		/// <returns><see cref="T:System.Byte[]"/></returns>
		/// <exception cref="T:System.ArgumentNullException"><paramref name="procSetFullName"/> is <see langword="null"/></exception>
		/// <exception cref="T:System.ArgumentNullException"><paramref name="procSetFullName"/> is <see cref="T:System.String.Empty"/></exception>
		/// <remarks>If <paramref name="defaultVersion"/> is set to <see langword="false"/> the current version is returned, otherwise the default version is returned.</remarks>
		public byte[] GetProcessKprx(string procSetFullName, bool defaultVersion)
		{
			if (string.IsNullOrEmpty(procSetFullName))
				throw new ArgumentNullException("procSetFullName");

			return (byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessKprx", new object[] { procSetFullName, defaultVersion });
		}

		/// <summary>
		/// Gets the process.
		/// </summary>
		/// <param name="procID">The proc ID.</param>
		/// <returns>The process.</returns>
		public Process GetProcess(int procID)
		{
			object[] args = new Object[1];
			args[0] = procID;

			return (Process)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcess", args);
		}

		/// <summary>
		/// Gets the process.
		/// </summary>
		/// <param name="procSetID">The proc set ID.</param>
		/// <returns></returns>
		public Processes GetProcesses(int procSetID)
		{
			object[] args = new Object[1];
			args[0] = procSetID;

			return (Processes)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcesses", args);
		}

		/// <summary>
		/// Gets the ProcessFolders
		/// </summary>
		/// <param name="filter">The filter.</param>
		/// <param name="procSetID">The process to retrieve folders for. Specify 0 for all processes.</param>
		/// <returns></returns>
		public Processes GetProcesses(ProcessCriteriaFilter filter, int procSetID)
		{
			object[] args = new Object[2];
			args[0] = filter;
			args[1] = procSetID;

			return (Processes)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcesses", args);
		}

		/// <summary>
		/// Gets all ProcessFolders
		/// </summary>
		/// <param name="filter">The filter.</param>
		/// <returns></returns>
		public Processes GetProcesses(ProcessCriteriaFilter filter)
		{
			// procSetID 0 means every process.
			return this.GetProcesses(filter, 0);
		}

		/// <summary>
		/// Gets all the versions of a Process set.
		/// </summary>
		/// <param name="procSetID">The proc set ID.</param>
		/// <returns></returns>
		public Processes GetProcessVersions(int procSetID)
		{
			object[] args = new Object[1];
			args[0] = procSetID;

			return (Processes)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessVersions", args);
		}

		/// <summary>
		/// Gets the processes from export label.
		/// </summary>
		/// <param name="exportLabel">A full export code label value</param>
		/// <param name="username">The username. Can be <see langword="null"/>.</param>
		/// <returns>A list of processes from the supplied export label</returns>
		/// <exception cref="T:System.ArgumentNullException"><paramref name="exportLabel"/> is <see langword="null"/></exception>
		public Processes GetProcessesFromExportLabel(string exportLabel, string username)
		{
			try
			{
				if (string.IsNullOrEmpty(exportLabel))
					throw new ArgumentNullException(exportLabel);

				object[] args = new Object[2];
				args[0] = exportLabel;
				args[1] = username;

				return (Processes)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessesFromExportLabel", args);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Gets the processes current version.
		/// </summary>
		/// <returns></returns>
		public Processes GetProcessesCurrentVersion()
		{
			try
			{
				Object[] args = null;

				return (Processes)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessesCurrentVersion", args);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Gets the process folders.
		/// </summary>
		/// <returns>List of ProcessFolders</returns>
		public ProcessFolders GetProcessFolders()
		{
			Object[] args = null;

			return (ProcessFolders)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessFolders", args);
		}

		/// <summary>
		/// Gets the process data fields.
		/// </summary>
		/// <param name="procID">The proc ID.</param>
		/// <returns>The process data fields.</returns>
		public ProcessDataFields GetProcessDataFields(int procID)
		{
			object[] args = new Object[1];
			args[0] = procID;

			return (ProcessDataFields)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessDataFields", args);
		}

		/// <summary>
		/// Gets the process XML fields.
		/// </summary>
		/// <param name="procID">The proc ID.</param>
		/// <returns>The process XML fields.</returns>
		public ProcessXMLFields GetProcessXMLFields(int procID)
		{
			object[] args = new Object[1];
			args[0] = procID;

			return (ProcessXMLFields)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessXMLFields", args);
		}


		/// <summary>
		/// Sets the default process.
		/// </summary>
		/// <param name="procSetName">Name of the proc set.</param>
		/// <param name="processID">The process ID.</param>
		/// <returns></returns>
		public bool SetDefaultProcess(string procSetName, int processID)
		{
			object[] args = new Object[2];
			args[0] = procSetName;
			args[1] = processID;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "SetDefaultProcess", args);
		}

		/// <summary>
		/// Deletes the process definition.
		/// </summary>
		/// <param name="procFullName">Full name of the proc.</param>
		/// <param name="version">The version.</param>
		/// <param name="deleteLogEntries">if set to <c>true</c> [delete log entries].</param>
		/// <returns></returns>
		public bool DeleteProcessDefinition(string procFullName, int version, bool deleteLogEntries)
		{
			// Version 0 skips the local default-version check entirely and goes straight to the
			// server.
			if (version != 0)
			{
				// All procSets are fetched to find the one with a matching full name. This costs a
				// remote round trip on top of the delete.
				ProcessSets procSets = GetProcSets();
				foreach (ProcessSet pSet in procSets)
				{
					// The names are compared ignoring case under the invariant culture, so
					// "Receipt" and "RECEIPT" match the same set.
					if (String.Equals(pSet.FullName, procFullName, StringComparison.InvariantCultureIgnoreCase))
					{
						Processes processes = GetProcesses(pSet.ProcSetID);
						foreach (Process process in processes)
						{
							if (process.VersionNumber == version)
							{
								if (process.DefaultVersion)
								{
									// This throws before the delete request is sent when the
									// requested version is the default. Nothing on the server has
									// changed at that point.
									throw new Exception("Default version cannot be deleted.");
								}

								break;
							}
						}
						// Only the first procSet with a matching name is checked.
						break;
					}
				}
			}

			object[] args = new Object[3];
			args[0] = procFullName;
			args[1] = version;
			args[2] = deleteLogEntries;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteProcessDefinition", args);
		}

		/// <summary>
		/// Sets the process instance version.
		/// </summary>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <param name="targetProcVersion">The target proc version.</param>
		public void SetProcessInstanceVersion(int procInstID, int targetProcVersion)
		{
			object[] args = new Object[2];
			args[0] = procInstID;
			args[1] = targetProcVersion;

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "SetProcessInstanceVersion", args);
		}

		/// <summary>
		/// Moves the process instance to another activity.
		/// </summary>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <param name="fromActName">The name of activity we are moving from.</param>
		/// <param name="toActName">The name of activity we are moving to.</param>
		public void GotoActivity(int procInstID, string fromActName, string toActName)
		{
			object[] args = new Object[3];
			args[0] = procInstID;
			args[1] = fromActName;
			args[2] = toActName;

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GotoActivity", args);
		}

		/// <summary>
		/// Gets the proc activities.
		/// </summary>
		/// <param name="procID">The proc ID.</param>
		/// <returns></returns>
		public Activities GetProcActivities(int procID)
		{
			object[] args = new Object[1];
			args[0] = procID;

			return (Activities)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcActivities", args);
		}

		/// <summary>
		/// Gets the proc inst activities.
		/// </summary>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <returns></returns>
		public Activities GetProcInstActivities(int procInstID)
		{
			object[] args = new Object[1];
			args[0] = procInstID;

			return (Activities)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcInstActivities", args);
		}

		/// <summary>
		/// Gets the activity data fields.
		/// </summary>
		/// <param name="procID">The proc ID.</param>
		/// <param name="actID">The act ID.</param>
		/// <returns></returns>
		public ActivityDataFields GetActivityDataFields(int procID, int actID)
		{
			object[] args = new Object[2];
			args[0] = procID;
			args[1] = actID;

			return (ActivityDataFields)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetActivityDataFields", args);
		}

		/// <summary>
		/// Gets the activity XML fields.
		/// </summary>
		/// <param name="procID">The proc ID.</param>
		/// <param name="actID">The act ID.</param>
		/// <returns></returns>
		public ActivityXMLFields GetActivityXmlFields(int procID, int actID)
		{
			object[] args = new Object[2];
			args[0] = procID;
			args[1] = actID;

			return (ActivityXMLFields)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetActivityXmlFields", args);
		}

		/// <summary>
		/// Gets the run as identifier to be used for submitting to a non secure field on the logins form
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="password">The password.</param>
		/// <param name="securityLabel">The security label.</param>
		/// <returns>runAsIdentifier</returns>
		public Guid GetWorkflowRunAsIdentifier(string userName, string password, string securityLabel)
		{
			object[] args = new Object[3];
			args[0] = userName;
			args[1] = password;
			args[2] = securityLabel;

			return (Guid)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetWorkflowRunAsIdentifier", args);
		}

		/// <summary>
		/// Deletes the run as user.
		/// </summary>
		/// <param name="objectGuid">The object GUID.</param>
		/// <param name="procID">The proc ID.</param>
		/// <returns></returns>
		public bool DeleteRunAsUser(Guid objectGuid, int procID)
		{
			object[] args = new Object[2];
			args[0] = objectGuid;
			args[1] = procID;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteRunAsUser", args);
		}

		/// <summary>
		/// Set a windows based user/password on a processes
		/// </summary>
		/// <param name="userName">User name in the format domain\user.</param>
		/// <param name="password">The password.</param>
		/// <param name="securityLabel">Security label name.</param>
		/// <param name="objectGuid">The object GUID.</param>
		/// <param name="procID">The proc ID.</param>
		/// <returns></returns>
		public bool SetRunAsUser(string userName, string password, string securityLabel, Guid objectGuid, int procID)
		{
			object[] args = new Object[5];
			args[0] = userName;
			args[1] = password;
			args[2] = securityLabel;
			args[3] = objectGuid;
			args[4] = procID;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "SetRunAsUser", args);
		}

		/// <summary>
		/// Gets the process events.
		/// </summary>
		/// <param name="procID">The proc ID.</param>
		/// <returns></returns>
		public Events GetProcessEvents(int procID)
		{
			object[] args = new Object[1];
			args[0] = procID;

			return (Events)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessEvents", args);
		}

		/// <summary>
		/// Gets the activity events.
		/// </summary>
		/// <param name="actID">The act ID.</param>
		/// <returns></returns>
		public Events GetActivityEvents(int actID)
		{
			object[] args = new Object[1];
			args[0] = actID;

			return (Events)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetActivityEvents", args);
		}

		/// <summary>
		/// Gets the event actions.
		/// </summary>
		/// <param name="eventID">The event ID.</param>
		/// <returns></returns>
		public EventActions GetEventActions(int eventID)
		{
			object[] args = new Object[1];
			args[0] = eventID;

			return (EventActions)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetEventActions", args);
		}

		/// <summary>
		/// Gets the event actions allowed for the user.
		/// </summary>
		/// <param name="procInstId">The proc inst id.</param>
		/// <param name="eventId">The event id.</param>
		/// <param name="user">The user.</param>
		/// <returns></returns>
		public EventActions GetEventActionsByRights(int procInstId, int eventId, string user)
		{
			object[] args = new Object[3];
			args[0] = procInstId;
			args[1] = eventId;
			args[2] = user;

			return (EventActions)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetEventActionsByRights", args);
		}

		/// <summary>
		/// Gets the worklist items.
		/// </summary>
		/// <param name="fromDate">From date.</param>
		/// <param name="toDate">To date.</param>
		/// <param name="destination">The destination.</param>
		/// <param name="processName">Name of the process.</param>
		/// <param name="activityName">Name of the activity.</param>
		/// <param name="eventName">Name of the event.</param>
		/// <param name="folio">The folio.</param>
		/// <returns></returns>
		public WorklistItems GetWorklistItems(DateTime fromDate, DateTime toDate, string destination, string processName, string activityName, string eventName, string folio)
		{
			object[] args = new Object[7];
			args[0] = fromDate;
			args[1] = toDate;
			args[2] = destination;
			args[3] = processName;
			args[4] = activityName;
			args[5] = eventName;
			args[6] = folio;

			return (WorklistItems)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetWorklistItems", args);
		}

		/// <summary>
		/// Gets the worklist items.
		/// </summary>
		/// <param name="destination">The destination.</param>
		/// <param name="processName">Name of the process.</param>
		/// <param name="activityName">Name of the activity.</param>
		/// <param name="eventName">Name of the event.</param>
		/// <param name="folio">The folio.</param>
		/// <param name="fromDate">From date.</param>
		/// <param name="toDate">To date.</param>
		/// <returns></returns>
		public WorklistItems GetWorklistItems(string destination, string processName, string activityName, string eventName, string folio, string fromDate, string toDate)
		{
			DateTime fDate = DateTime.MinValue;
			DateTime tDate = DateTime.MinValue;

			if (fromDate != "" && fromDate != null)
				fDate = DateTime.Parse(fromDate);

			if (toDate != "" && toDate != null)
				tDate = DateTime.Parse(toDate);

			return GetWorklistItems(fDate, tDate, destination, processName, activityName, eventName, folio);
		}

		/// <summary>
		/// Gets the worklist items.
		/// </summary>
		/// <param name="filter">The filter.</param>
		/// <returns></returns>
		public WorklistItems GetWorklistItems(WorklistCriteriaFilter filter)
		{
			object[] args = new Object[1];
			args[0] = filter;

			// The reply is a byte array read from offset 0. Unlike the hand-built replies above,
			// it has no leading success flag, and WorklistItems.Load reads it directly.
			ArchiveX archX = new ArchiveX((byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetWorklistItems", args), 0);

			WorklistItems wl = new WorklistItems();

			wl.Load(archX);

			return wl;
		}

		/// <summary>
		/// Gets the worklist items.
		/// </summary>
		/// <param name="fromDate">From date.</param>
		/// <param name="toDate">To date.</param>
		/// <param name="destination">The destination.</param>
		/// <param name="destinationCoparison">The destination coparison.</param>
		/// <param name="destinationCondition">The destination condition.</param>
		/// <param name="processName">Name of the process.</param>
		/// <param name="processNameComparison">The process name comparison.</param>
		/// <param name="processNameCondition">The process name condition.</param>
		/// <param name="activityName">Name of the activity.</param>
		/// <param name="activityNameComparison">The activity name comparison.</param>
		/// <param name="activityNameCondition">The activity name condition.</param>
		/// <param name="eventName">Name of the event.</param>
		/// <param name="eventNameComparison">The event name comparison.</param>
		/// <param name="eventNameCondition">The event name condition.</param>
		/// <param name="folio">The folio.</param>
		/// <param name="folioComparison">The folio comparison.</param>
		/// <param name="folioCondition">The folio condition.</param>
		/// <param name="StartIndex">The start index.</param>
		/// <param name="PageSize">Size of the page.</param>
		/// <returns></returns>
		[Obsolete("This method has been deprecated and will be removed in future versions. Use \"GetWorklistItems(WorklistCriteriaFilter filter)\" instead.")]
		public WorklistItems GetWorklistItems(List<DateTime> fromDate, List<DateTime> toDate, List<string> destination, List<string> destinationCoparison, List<string> destinationCondition, List<string> processName, List<string> processNameComparison, List<string> processNameCondition, List<string> activityName, List<string> activityNameComparison, List<string> activityNameCondition, List<string> eventName, List<string> eventNameComparison, List<string> eventNameCondition, List<string> folio, List<string> folioComparison, List<string> folioCondition, string StartIndex, string PageSize)
		{
			object[] args = new Object[9];
			args[0] = fromDate;
			args[1] = toDate;
			args[2] = destination;
			args[3] = processName;
			args[4] = activityName;
			args[5] = eventName;
			args[6] = folio;
			args[7] = StartIndex;
			args[8] = PageSize;

			return (WorklistItems)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetWorklistItems", args);
		}

		/// <summary>
		/// Gets the worklist items.
		/// </summary>
		/// <param name="wl">The wl.</param>
		/// <returns></returns>
		[Obsolete("This method has been deprecated and will be removed in future versions.")]
		public WorklistItems GetWorklistItems(WorklistCriteria wl)
		{
			Object[] args = new Object[1];
			args[0] = wl;

			return (WorklistItems)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetWorklistItems", args);
		}

		/// <summary>
		/// Gets the worklist items.
		/// </summary>
		/// <param name="fromDate">From date.</param>
		/// <param name="toDate">To date.</param>
		/// <param name="destination">The destination.</param>
		/// <param name="processName">Name of the process.</param>
		/// <param name="activityName">Name of the activity.</param>
		/// <param name="eventName">Name of the event.</param>
		/// <param name="folio">The folio.</param>
		/// <param name="start">The start.</param>
		/// <param name="count">The count.</param>
		/// <param name="recordCount">The record count.</param>
		/// <returns></returns>
		[Obsolete("This method has been deprecated and will be removed in future versions.")]
		public WorklistItems GetWorklistItems(DateTime fromDate, DateTime toDate, string destination, string processName, string activityName, string eventName, string folio, int start, int count, out int recordCount)
		{
			ArchiveX archX = new ArchiveX();
			// Request layout version 16. The server reads the dates, the five strings, start and
			// count in exactly this order.
			archX.AddVersion((sbyte)16);
			archX.AddDateTime(fromDate);
			archX.AddDateTime(toDate);
			archX.AddString(destination);
			archX.AddString(processName);
			archX.AddString(activityName);
			archX.AddString(eventName);
			archX.AddString(folio);
			archX.AddInt32(start);
			archX.AddInt32(count);
			archX.Update();

			object[] args = new Object[1];
			// The archive object itself is sent, not its Buffer.
			args[0] = archX;

			ArchiveX retArchX = (ArchiveX)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetWorklistItems", args);

			// The reply is cast straight to ArchiveX. It holds a count, the items, and finally the
			// total record count.
			int numItems = retArchX.GetInt32();

			WorklistItems wlItems = new WorklistItems();

			for (int i = 0; i < numItems; i++)
			{
				WorklistItem wlItem = new WorklistItem();

				wlItem.ActID = retArchX.GetInt32();
				wlItem.ActInstDestID = retArchX.GetInt32();
				wlItem.ActInstID = retArchX.GetInt32();
				wlItem.Actioner.Name = retArchX.GetString();
				// The actioner type arrives as its enum name. An unknown name makes Enum.Parse
				// throw, and the rest of the list is lost.
				wlItem.Actioner.ActionerType = (ActionerType)Enum.Parse(typeof(ActionerType), retArchX.GetString());
				wlItem.ActionName = retArchX.GetString();
				wlItem.ActivityName = retArchX.GetString();
				wlItem.Destination = retArchX.GetString();
				wlItem.EventID = retArchX.GetInt32();

				wlItems.Add(wlItem);
			}

			// The total record count comes after all items. Every item field has to be read first
			// or this value is read from the wrong place.
			recordCount = retArchX.GetInt32();

			return wlItems;
		}

		/// <summary>
		/// Gets the worklist users.
		/// </summary>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <param name="actInstID">The act inst ID.</param>
		/// <param name="roleName">Name of the role.</param>
		/// <returns></returns>
		public WorklistUsers GetWorklistUsers(int procInstID, int actInstID, string roleName)
		{
			object[] args = new Object[3];
			args[0] = procInstID;
			args[1] = actInstID;
			args[2] = roleName;

			return (WorklistUsers)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetWorklistUsers", args);
		}

		/// <summary>
		/// Redirects the worklist item.
		/// </summary>
		/// <param name="fromUserName">Name of from user.</param>
		/// <param name="toUserName">Name of to user.</param>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <param name="actInstDestID">The act inst dest ID.</param>
		/// <param name="worklistItemID">The worklist item ID.</param>
		/// <returns></returns>
		public bool RedirectWorklistItem(string fromUserName, string toUserName, int procInstID, int actInstDestID, int worklistItemID)
		{
			object[] args = new object[5];
			args[0] = fromUserName;
			args[1] = toUserName;
			args[2] = procInstID;
			args[3] = actInstDestID;
			args[4] = worklistItemID;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "RedirectWorklistItem", args);
		}

		/// <summary>
		/// Releases the worklist item.
		/// </summary>
		/// <param name="worklistItemID">The worklist item ID.</param>
		/// <returns></returns>
		public bool ReleaseWorklistItem(int worklistItemID)
		{
			object[] args = new object[1];
			args[0] = worklistItemID;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ReleaseWorklistItem", args);
		}

		/// <summary>
		/// Determines whether [is current user admin].
		/// </summary>
		/// <returns></returns>
		public bool IsCurrentUserAdmin()
		{
			// A null argument list is passed because the server takes no parameters for this
			// check.
			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "IsCurrentUserAdmin", null);
		}

		/// <summary>
		/// Gets the server permissions.
		/// </summary>
		/// <param name="fqn">The FQN.</param>
		/// <returns></returns>
		public AdminPermission GetServerPermissions(string fqn)
		{
			object[] args = new Object[1];
			args[0] = fqn;

			return (AdminPermission)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServerPermissions", args);
		}

		/// <summary>
		/// Gets the admin permissions.
		/// </summary>
		/// <returns></returns>
		public AdminPermissions GetAdminPermissions()
		{
			Object[] args = null;

			return (AdminPermissions)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetAdminPermissions", args);
		}

		/// <summary>
		/// Gets the admin permissions.
		/// </summary>
		/// <param name="filter">The filter.</param>
		/// <returns></returns>
		public AdminPermissions GetAdminPermissions(AdminPermissionCriteriaFilter filter)
		{
			Object[] args = new Object[1];
			args[0] = filter;

			return (AdminPermissions)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetAdminPermissions", args);
		}

		/// <summary>
		/// Updates the admin users.
		/// </summary>
		/// <param name="adminPermissions">The admin permissions.</param>
		/// <returns></returns>
		public bool UpdateAdminUsers(AdminPermissions adminPermissions)
		{
			Object[] args = new Object[1];
			args[0] = adminPermissions;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateAdminUsers", args);
		}

		/// <summary>
		/// Gets the role permissions.
		/// </summary>
		/// <param name="roleName">Name of the role.</param>
		/// <returns></returns>
		public Permissions GetRolePermissions(string roleName)
		{
			Object[] args = new Object[1];
			args[0] = roleName;

			return (Permissions)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetRolePermissions", args);
		}

		/// <summary>
		/// Gets the user permissions.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <returns></returns>
		public Permissions GetUserPermissions(string userName)
		{
			Object[] args = new Object[1];
			args[0] = userName;

			return (Permissions)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetUserPermissions", args);
		}

		/// <summary>
		/// Gets the user permissions.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="resolveGroups">if set to <c>true</c> [resolve groups].</param>
		/// <returns></returns>
		public Permissions GetUserPermissions(string userName, bool resolveGroups)
		{
			Object[] args = new Object[2];
			args[0] = userName;
			args[1] = resolveGroups;

			return (Permissions)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetUserPermissions", args);
		}

		/// <summary>
		/// Gets the process user permissions.
		/// </summary>
		/// <param name="procSetID">The proc set ID.</param>
		/// <returns></returns>
		public Permissions GetProcessUserPermissions(int procSetID)
		{
			object[] args = new Object[1];
			args[0] = procSetID;

			return (Permissions)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessUserPermissions", args);
		}

		/// <summary>
		/// Get the users and groups of a WorkflowProcess.
		/// </summary>
		/// <param name="procSetID">The ProcSetID of the WorkflowProcess for which to retrieve users and groups.</param>
		/// <param name="filter">The filter.</param>
		/// <returns></returns>
		public Permissions GetProcessUserandGroupPermissions(int procSetID, ProcSetPermissionsCriteriaFilter filter)
		{
			object[] args = new Object[2];
			args[0] = procSetID;
			args[1] = filter;

			return (Permissions)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessUserandGroupPermissions", args);
		}

		/// <summary>
		/// Get the users and groups of all WorkflowProcesses.
		/// </summary>
		/// <param name="filter">The filter.</param>
		/// <returns></returns>
		public Permissions GetAllProcessUserandGroupPermissions(ProcSetPermissionsCriteriaFilter filter)
		{
			object[] args = new Object[1];
			args[0] = filter;

			return (Permissions)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetAllProcessUserandGroupPermissions", args);
		}

		/// <summary>
		/// Slot order is fixed: the SQL text, the clause dictionary, the start index, the maximum
		/// pages and the procSet id.
		/// </summary>
		private Permissions GetProcessGroupPermissions(string SQLText, Dictionary<string, object> DicClause, int StartIndex, int MaxPages, int procSetID)
		{
			object[] args = new Object[5];
			args[0] = SQLText;
			args[1] = DicClause;
			args[2] = StartIndex;
			args[3] = MaxPages;
			args[4] = procSetID;

			return (Permissions)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessGroupPermissions", args);
		}

		/// <summary>
		/// Gets the process group permissions.
		/// </summary>
		/// <param name="procSetID">The proc set ID.</param>
		/// <returns></returns>
		public Permissions GetProcessGroupPermissions(int procSetID)
		{
			object[] args = new Object[1];
			args[0] = procSetID;

			return (Permissions)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessGroupPermissions", args);
		}

		/// <summary>
		/// Gets the group permissions.
		/// </summary>
		/// <param name="groupName">Name of the group.</param>
		/// <returns></returns>
		public Permissions GetGroupPermissions(string groupName)
		{
			object[] args = new Object[1];
			args[0] = groupName;

			return (Permissions)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetGroupPermissions", args);
		}

		/// <summary>
		/// Get the security token for all groups related to ProcSets.
		/// </summary>
		/// <returns></returns>
		public ProcSetPermissions GetProcSetGroupPermissions()
		{
			object[] args = null;

			return (ProcSetPermissions)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcSetGroupPermissions", args);
		}

		/// <summary>
		/// Updates the user permissions.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="permissions">The permissions.</param>
		/// <returns></returns>
		public bool UpdateUserPermissions(string userName, Permissions permissions)
		{
			object[] args = new Object[2];
			args[0] = userName;
			args[1] = permissions;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateUserPermissions", args);
		}

		/// <summary>
		/// Updates the proc user permissions.
		/// </summary>
		/// <param name="procSetID">The proc set ID.</param>
		/// <param name="permissions">The permissions.</param>
		/// <returns></returns>
		public bool UpdateProcUserPermissions(int procSetID, Permissions permissions)
		{
			object[] args = new Object[2];
			args[0] = procSetID;
			args[1] = permissions;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateProcUserPermissions", args);
		}

		/// <summary>
		/// Updates or add proc user permissions.
		/// </summary>
		/// <param name="procSetID">The proc set ID.</param>
		/// <param name="permissions">The permissions.</param>
		/// <returns></returns>
		public bool UpdateOrAddProcUserPermissions(int procSetID, Permissions permissions)
		{
			object[] args = new Object[2];
			args[0] = procSetID;
			args[1] = permissions;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateOrAddProcUserPermissions", args);
		}

		/// <summary>
		/// Updates the group permissions.
		/// </summary>
		/// <param name="groupName">Name of the group.</param>
		/// <param name="permissions">The permissions.</param>
		/// <returns></returns>
		public bool UpdateGroupPermissions(string groupName, Permissions permissions)
		{
			object[] args = new Object[2];
			args[0] = groupName;
			args[1] = permissions;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateGroupPermissions", args);
		}

		/// <summary>
		/// Updates the proc group permissions.
		/// </summary>
		/// <param name="procSetID">The proc set ID.</param>
		/// <param name="permissions">The permissions.</param>
		/// <returns></returns>
		public bool UpdateProcGroupPermissions(int procSetID, Permissions permissions)
		{
			object[] args = new Object[2];
			args[0] = procSetID;
			args[1] = permissions;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateProcGroupPermissions", args);
		}

        /// <summary>
        /// Updates the proc permissions.
        /// </summary>
        /// <param name="procSetID">The proc set ID.</param>
        /// <param name="permissions">The permissions.</param>
        /// <returns></returns>
        public bool UpdateProcPermissions(int procSetID, Permissions permissions)
        {
            // Defaults remove to true. Per the parameter doc, true removes permissions and false
            // overwrites them.
            return UpdateProcPermissions(procSetID, permissions, true);
        }

		/// <summary>
		/// Updates the proc permissions.
		/// </summary>
		/// <param name="procSetID">The proc set ID.</param>
		/// <param name="permissions">The permissions.</param>
        /// <param name="remove">True to remove permissions, false to overwrite</param>
		/// <returns></returns>
        public bool UpdateProcPermissions(int procSetID, Permissions permissions, bool remove)
		{
			object[] args = new Object[3];
			args[0] = procSetID;
			args[1] = permissions;
            args[2] = remove;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateProcPermissions", args);
        }

		/// <summary>
		/// Gets the type of the user manager.
		/// </summary>
		/// <returns>The type.</returns>
		public UserManagerType GetUserManagerType()
		{
			Object[] args = null;
			// The server returns the manager type as its enum name. A name the enum lacks makes
			// Enum.Parse throw.
			return (UserManagerType)Enum.Parse(typeof(UserManagerType), (string)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetUserManagerType", args));
		}

		/// <summary>
		/// Gets the users.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <returns>List of User Objects</returns>
		public Users GetUsers(string userName)
		{
			// The shorter overloads fill the missing filters with empty strings, so they send the
			// same four-argument request.
			return GetUsers(userName, "", "","");
		}

		/// <summary>
		/// Gets the users.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="securityLabel">Name of security Label.</param>
		/// <returns>List of User Objects</returns>
		public Users GetUsers(string userName, string securityLabel)
		{
			return GetUsers(userName, securityLabel, "","");
		}

		/// <summary>
		/// Gets the users.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="securityLabel">Name of the security Label.</param>
		/// <param name="email">The email.</param>
		/// <returns>List of User Objects</returns>
		public Users GetUsers(string userName, string securityLabel, string email)
		{
			return GetUsers(userName, securityLabel, email,"");
		}

		/// <summary>
		/// Gets the users.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="securityLabel">Name of the security Label.</param>
		/// <param name="email">The email.</param>
		/// <param name="description">The description</param>
		/// <returns>List of User Objects</returns>
		public Users GetUsers(string userName, string securityLabel, string email, string description)
		{
			Object[] args = new Object[4];
			// Null filters become empty strings, so the server never receives null in these slots.
			args[0] = (null != userName ? userName : "");
			args[1] = (null != securityLabel ? securityLabel : "");
			args[2] = (null != email ? email : "");
			args[3] = (null != description ? description : "");

			return (Users)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetUsers", args);
		}

		/// <summary>
		/// Gets the groups.
		/// </summary>
		/// <param name="groupName">Name of the group.</param>
		/// <returns>List of Groups Objects</returns>
		public Groups GetGroups(string groupName)
		{
			return GetGroups(groupName, "", "");
		}

		/// <summary>
		/// Gets the groups.
		/// </summary>
		/// <param name="groupName">Name of the group.</param>
		/// <param name="securityLabel">Name of the security label.</param>
		/// <returns>List of Groups Objects</returns>
		public Groups GetGroups(string groupName, string securityLabel)
		{
			return GetGroups(groupName, securityLabel, "");
		}

		/// <summary>
		/// Gets the groups.
		/// </summary>
		/// <param name="groupName">Name of the group.</param>
		/// <param name="securityLabel">Name of the security label.</param>
		/// <param name="description">The description.</param>
		/// <returns>List of Groups Objects</returns>
		public Groups GetGroups(string groupName, string securityLabel, string description)
		{
			Object[] args = new Object[3];
			// Null and empty names both become String.Empty.
			args[0] = (!String.IsNullOrEmpty(groupName) ? groupName : String.Empty);
			args[1] = (!String.IsNullOrEmpty(securityLabel) ? securityLabel : String.Empty);
			args[2] = (!String.IsNullOrEmpty(description) ? description : String.Empty);


			return (Groups)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetGroups", args);
		}

		/// <summary>
		/// Gets the IPC error details.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		public IPCErrorDetails GetIPCErrorDetails(int id)
		{
			object[] args = new Object[1];
			args[0] = id;

			return (IPCErrorDetails)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetIPCErrorDetails", args);
		}

		/// <summary>
		/// Gets the IPC return error details.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <returns></returns>
		public IPCReturnErrorDetails GetIPCReturnErrorDetails(int id)
		{
			object[] args = new Object[1];
			args[0] = id;

			return (IPCReturnErrorDetails)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetIPCReturnErrorDetails", args);
		}

		/// <summary>
		/// Repairs the Process.
		/// </summary>
		/// <param name="errorID">The error ID.</param>
		/// <param name="codeText">The code text.</param>
		/// <returns></returns>
		public bool RepairError(int errorID, string codeText)
		{
			object[] args = new Object[2];
			args[0] = errorID;
			args[1] = codeText;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "RepairError", args);
		}

		/// <summary>
		/// Repairs the error.
		/// </summary>
		/// <param name="errorID">The error ID.</param>
		/// <param name="codeText">The code text.</param>
		/// <param name="procInstID">The proc instance ID.</param>
		/// <returns></returns>
		public bool RepairError(int errorID, string codeText, int procInstID)
		{
			object[] args = new Object[3];
			args[0] = errorID;
			args[1] = codeText;
			args[2] = procInstID;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "RepairError", args);
		}

		/// <summary>
		/// Repairs the IPC error.
		/// </summary>
		/// <param name="errorID">The error ID.</param>
		/// <param name="k2Server">The K2 server.</param>
		/// <param name="port">The port.</param>
		/// <param name="connString">The conn string.</param>
		/// <param name="process">The process.</param>
		/// <returns></returns>
		public bool RepairIPCError(int errorID, string k2Server, int port, string connString, string process)
		{
			object[] args = new Object[5];
			args[0] = errorID;
			args[1] = k2Server;
			args[2] = port;
			args[3] = connString;
			args[4] = process;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "RepairIPCError", args);
		}

		/// <summary>
		/// Repairs the IPC return error.
		/// </summary>
		/// <param name="errorID">The error ID.</param>
		/// <param name="k2Server">The K2 server.</param>
		/// <param name="port">The port.</param>
		/// <returns></returns>
		public bool RepairIPCReturnError(int errorID, string k2Server, int port)
		{
			object[] args = new Object[3];
			args[0] = errorID;
			args[1] = k2Server;
			args[2] = port;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "RepairIPCReturnError", args);
		}

		/// <summary>
		/// Retries the error.
		/// </summary>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <param name="errorID">The error ID.</param>
		/// <param name="userName">Name of the user.</param>
		/// <returns></returns>
		public bool RetryError(int procInstID, int errorID, string userName)
		{
			object[] args = new Object[3];
			args[0] = procInstID;
			args[1] = errorID;
			// A null or empty user name is sent as String.Empty.
			args[2] = (String.IsNullOrEmpty(userName) ? String.Empty : userName);

			// The server's return value is not read. The method returns true whenever the call
			// does not throw, so failures show only as exceptions.
			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "RetryError", args);

			return true;
		}

		/// <summary>
		/// Retries the error.
		/// </summary>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <param name="errorID">The error ID.</param>
		/// <param name="newProcId">The new proc id.</param>
		/// <param name="userName">Name of the user.</param>
		/// <returns></returns>
		public bool RetryError(int procInstID, int errorID, int newProcId, string userName)
		{
			object[] args = new Object[4];
			args[0] = procInstID;
			args[1] = errorID;
			args[2] = newProcId;
			args[3] = (String.IsNullOrEmpty(userName) ? String.Empty : userName);

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "RetryError", args);

			return true;
		}

		/// <summary>
		/// Deletes the error.
		/// </summary>
		/// <param name="procinstid">The procinstid.</param>
		/// <param name="errorid">The errorid.</param>
		/// <returns></returns>
		public bool DeleteError(int procinstid, int errorid)
		{
			object[] args = new Object[2];
			args[0] = procinstid;
			args[1] = errorid;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteError", args);
		}

		/// <summary>
		/// Gets the roles.
		/// </summary>
		/// <param name="root">The root.</param>
		/// <returns>List of Role</returns>
		public Roles GetRoles(string root)
		{
			object[] args = new Object[1];
			args[0] = root;

			return (Roles)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetRoles", args);
		}

		/// <summary>
		/// Creates a new role based off the parameter passed.
		/// </summary>
		/// <param name="role">The role.</param>
		/// <returns>True upon success</returns>
		public bool CreateRole(Role role)
		{
			object[] args = new Object[1];
			args[0] = role;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "CreateRole", args);
		}

		/// <summary>
		/// Create list of roles at once.
		/// </summary>
		/// <param name="roles">The roles.</param>
		/// <returns>true if successfull</returns>
		public bool CreateRoles(Roles roles)
		{
			object[] args = new object[1];
			args[0] = roles;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "CreateRoles", args);
		}

		/// <summary>
		/// Create list of roles, and assign them to the specified ProcessSet
		/// </summary>
		/// <param name="roles">The roles.</param>
		/// <param name="procSetId">The proc set id.</param>
		/// <returns></returns>
		public bool CreateRolesForProcess(Roles roles, int procSetId)
		{
			// Empty and null role lists are rejected before the network call.
			if (roles == null || roles.Count == 0)
				throw new ArgumentException("Argument cannot be null or have zero items", "roles");

			// procSet ids below 1 are rejected.
			if (procSetId < 1)
				throw new ArgumentException("Argument cannot be zero or less", "procSetId");

			object[] args = new object[2];
			args[0] = roles;
			args[1] = procSetId;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "CreateRolesForProcess", args);
		}

		/// <summary>
		/// Refreshes the role interval.
		/// </summary>
		/// <param name="roleID">The role ID.</param>
		/// <returns></returns>
		public bool RefreshRoleInterval(int roleID)
		{
			object[] args = new Object[1];
			args[0] = roleID;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "RefreshRoleInterval", args);
		}

		/// <summary>
		/// Updates the role.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="interval">The interval.</param>
		/// <param name="dynamic">if set to <c>true</c> [dynamic].</param>
		/// <returns></returns>
		public bool UpdateRole(string name, int interval, bool dynamic)
		{
			object[] args = new Object[3];
			args[0] = name;
			args[1] = interval;
			args[2] = dynamic;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateRole", args);
		}

		/// <summary>
		/// Updates the role.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="procsetName">Name of the procset.</param>
		/// <param name="interval">The interval.</param>
		/// <param name="dynamic">if set to <c>true</c> [dynamic].</param>
		/// <returns></returns>
		public bool UpdateRole(string name, string procsetName, int interval, bool dynamic)
		{
			object[] args = new Object[4];
			args[0] = name;
			args[1] = procsetName;
			args[2] = interval;
			args[3] = dynamic;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateRole", args);
		}

		/// <summary>
		/// Gets the server collection.
		/// </summary>
		/// <returns>Collection of servers</returns>
		public ServerCollection GetServerCollection()
		{
			Object[] args = null;

			return (ServerCollection)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServerCollection", args);
		}

		/// <summary>
		/// Updates the server settings.
		/// </summary>
		/// <returns></returns>
		public bool UpdateServerSettings()
		{
			Object[] args = null;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UpdateServerSettings", args);
		}

		/// <summary>
		/// Gets the domains.
		/// </summary>
		/// <returns></returns>
		public Domains GetDomains()
		{
			Object[] args = null;

			return (Domains)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetDomains", args);
		}

		/// <summary>
		/// Moves the process instance to the activity.
		/// </summary>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <param name="activityName">Name of the activity.</param>
		/// <returns></returns>
		public bool GotoActivity(int procInstID, string activityName)
		{
			object[] args = new Object[2];
			args[0] = procInstID;
			args[1] = activityName;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GotoActivity", args);
		}

		/// <summary>
		/// Gets the code item.
		/// </summary>
		/// <param name="codeID">The code ID.</param>
		/// <returns></returns>
		public CodeItem GetCodeItem(int codeID)
		{
			object[] args = new Object[1];
			args[0] = codeID;

			return (CodeItem)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetCodeItem", args);
		}

		/// <summary>
		/// Gets the code item.
		/// </summary>
		/// <param name="codeID">The code ID.</param>
		/// <returns></returns>
		public CodeItem GetCodeItem(Guid codeID)
		{
			object[] args = new Object[1];
			args[0] = codeID;

			return (CodeItem)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetCodeItem", args);
		}

		/// <summary>
		/// Exports the specified export.
		/// </summary>
		/// <param name="export">The export.</param>
		/// <returns></returns>
		public bool Export(Export export)
		{
			Object[] args = new Object[1];
			args[0] = export;

			// The server's result is read but not returned. The method gives true once the call
			// completes without throwing.
			bool ret = (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "Export", args);

			return true;
		}

		/// <summary>
		/// Please use the SourceCode.Workflow.Authoring to export the process
		/// </summary>
		/// <param name="procFullName"></param>
		/// <returns>true if success.  will throw exception if exports fail</returns>
		[Obsolete("Please use the SourceCode.Workflow.Authoring to export the process", true)]
		public Export ExportPackageGet(string procFullName)
		{
			throw new NotSupportedException("Please use the SourceCode.Workflow.Authoring to export the process");
		}

		/// <summary>
		/// Please use the SourceCode.Workflow.Authoring to export the process
		/// </summary>
		/// <param name="procGuid">procGuid of the process to export</param>
		/// <returns>true if success.  will throw exception if exports fail</returns>
		[Obsolete("Please use the SourceCode.Workflow.Authoring to export the process", true)]
		public Export ExportPackageGet(Guid procGuid)
		{
			throw new NotSupportedException("Please use the SourceCode.Workflow.Authoring to export the process");
		}

		/// <summary>
		/// Gets the server data.
		/// </summary>
		/// <returns></returns>
		public Server GetServerData()
		{
			Object[] args = null;

			return (Server)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServerData", args);
		}

		/// <summary>
		/// Saves the server data.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <returns></returns>
		public bool SaveServerData(Server server)
		{
			Object[] args = new Object[1];
			args[0] = server;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "SaveServerData", args);
		}

		// *************************************************************
		// action rights

		/// <summary>
		/// Gets the action rights.
		/// </summary>
		/// <param name="eventID">The event ID.</param>
		/// <returns></returns>
		public ActionRights GetActionRights(int eventID)
		{
			object[] args = new Object[1];
			args[0] = eventID;

			return (ActionRights)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetActionRights", args);
		}

		/// <summary>
		/// Gets the action rights.
		/// </summary>
		/// <param name="eventID">The event ID.</param>
		/// <param name="actionName">Name of the action.</param>
		/// <returns></returns>
		public ActionRights GetActionRights(int eventID, string actionName)
		{
			object[] args = new Object[2];
			args[0] = eventID;
			args[1] = actionName;

			return (ActionRights)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetActionRights", args);
		}

		/// <summary>
		/// Gets the action rights.
		/// </summary>
		/// <param name="eventID">The event ID.</param>
		/// <param name="actionerName">Name of the actioner.</param>
		/// <param name="actionerType">Type of the actioner.</param>
		/// <returns></returns>
		public ActionRights GetActionRights(int eventID, string actionerName, ActionerType actionerType)
		{
			object[] args = new Object[3];
			args[0] = eventID;
			args[1] = actionerName;
			// Action rights identify the actioner type by number: 1 for User, 2 for every other
			// type. This differs from DeleteActionInstanceRight, which sends the enum itself.
			if (actionerType == ActionerType.User)
				args[2] = 1;
			else
				args[2] = 2;

			return (ActionRights)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetActionRights", args);
		}

		/// <summary>
		/// Gets the activity action rights.
		/// </summary>
		/// <param name="activityName">Name of the activity.</param>
		/// <returns></returns>
		public ActionRights GetActivityActionRights(string activityName)
		{
			throw new Exception("Not implemented yet...");
		}

		/// <summary>
		/// Gets all allowed.
		/// </summary>
		/// <returns></returns>
		public ActionRights GetAllAllowed()
		{
			throw new Exception("Not implemented yet...");
		}

		/// <summary>
		/// Gets all denied.
		/// </summary>
		/// <returns></returns>
		public ActionRights GetAllDenied()
		{
			throw new Exception("Not implemented yet...");
		}

		/// <summary>
		/// Saves the action rights.
		/// </summary>
		/// <param name="actionRights">The action rights.</param>
		/// <returns></returns>
		public bool SaveActionRights(ActionRights actionRights)
		{
			object[] args = new Object[1];
			args[0] = actionRights;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "SaveActionRights", args);
		}

		/// <summary>
		/// Deletes the action rights.
		/// </summary>
		/// <param name="procSetID">The proc set ID.</param>
		/// <param name="activityName">Name of the activity.</param>
		/// <param name="eventName">Name of the event.</param>
		/// <param name="actionerName">Name of the actioner.</param>
		/// <param name="actionerType">Type of the actioner.</param>
		/// <returns></returns>
		public bool DeleteActionRights(int procSetID, string activityName, string eventName, string actionerName, ActionerType actionerType)
		{
			object[] args = new Object[5];
			args[0] = procSetID;
			args[1] = activityName;
			args[2] = eventName;
			args[3] = actionerName;
			// Same 1/2 mapping as GetActionRights.
			if (actionerType == ActionerType.User)
				args[4] = 1;
			else
				args[4] = 2;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteActionRights", args);
		}

		// Action Instance Rights *************************************

		/// <summary>
		/// Gets the action instance rights.
		/// </summary>
		/// <returns></returns>
		public ActionInstanceRights GetActionInstanceRights()
		{
			Object[] args = null;

			return (ActionInstanceRights)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetActionInstanceRights", args);
		}

		/// <summary>
		/// Retrieves Action Instance rights.
		/// </summary>
		/// <param name="procInstId">The id of the process instance the rights apply to.</param>
		/// <param name="actId">The id of the process activity the rights apply to.</param>
		/// <param name="actInstId">The id of the activity instance the rights apply to.</param>
		/// <param name="actInstDestId">The id of the activity destination the rights apply to.</param>
		/// <param name="eventId">The id of the process instance's event the rights apply to.</param>
		/// <param name="actionName">The name of the action that is to be performed.</param>
		/// <returns></returns>
		public ActionInstanceRights GetActionInstanceRights(int procInstId, int actId, int actInstId, int actInstDestId, int eventId, string actionName)
		{
			// This overload passes null as the original destination, while the five-argument
			// overload passes empty strings for both the action name and the original destination.
			// The server receives different values from the two.
			return GetActionInstanceRights(procInstId, actId, actInstId, actInstDestId, eventId, actionName, null);
		}

		/// <summary>
		/// Retrieves Action Instance rights.
		/// </summary>
		/// <param name="procInstId">The of the process instance to action.</param>
		/// <param name="actId">The id of the activity to action.</param>
		/// <param name="actInstId">The id of the activity instance to action.</param>
		/// <param name="actInstDestId">The id of the activity destination to action.</param>
		/// <param name="eventId">The id of the process instance's event to action.</param>
		/// <returns></returns>
		public ActionInstanceRights GetActionInstanceRights(int procInstId, int actId, int actInstId, int actInstDestId, int eventId)
		{
			return GetActionInstanceRights(procInstId, actId, actInstId, actInstDestId, eventId, string.Empty, string.Empty);
		}

		/// <summary>
		/// Retrieves Action Instance rights.
		/// </summary>
		/// <param name="procInstId">The id of the process instance the rights apply to.</param>
		/// <param name="actId">The id of the process activity the rights apply to.</param>
		/// <param name="actInstId">The id of the activity instance the rights apply to.</param>
		/// <param name="actInstDestId">The id of the activity destination the rights apply to.</param>
		/// <param name="eventId">The id of the process instance's event the rights apply to.</param>
		/// <param name="actionName">The name of the action that is to be performed.</param>
        /// <param name="originalDestination">The original destination.</param>
		/// <returns></returns>
		public ActionInstanceRights GetActionInstanceRights(int procInstId, int actId, int actInstId, int actInstDestId, int eventId, string actionName, string originalDestination)
		{
			Object[] args = new Object[7];
			args[0] = procInstId;
			args[1] = actId;
			args[2] = actInstId;
			args[3] = actInstDestId;
			args[4] = eventId;
			args[5] = actionName;
            args[6] = originalDestination;

			return (ActionInstanceRights)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetActionInstanceRights", args);
		}

		/// <summary>
		/// Creates an action instance right.
		/// </summary>
		/// <param name="actInstRight">The act inst right.</param>
		/// <returns></returns>
		public bool CreateActionInstanceRight(ActionInstanceRight actInstRight)
		{
			Object[] args = new Object[1];
			args[0] = actInstRight;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "CreateActionInstanceRight", args);
		}

		/// <summary>
		/// Creates a list of Action Instance rights.
		/// </summary>
		/// <param name="actInstRights">The act inst rights.</param>
		/// <returns></returns>
		public bool CreateActionInstanceRights(ActionInstanceRights actInstRights)
		{
			Object[] args = new Object[1];
			args[0] = actInstRights;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "CreateActionInstanceRights", args);
		}

		/// <summary>
		/// Saves an Action Instance right.
		/// </summary>
		/// <param name="actInstRight">The act inst right.</param>
		/// <returns></returns>
		public bool SaveActionInstanceRight(ActionInstanceRight actInstRight)
		{
			Object[] args = new Object[1];
			args[0] = actInstRight;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "SaveActionInstanceRight", args);
		}

		/// <summary>
		/// Saves the Action Instance rights.
		/// </summary>
		/// <param name="actInstRights">The act inst rights.</param>
		/// <returns></returns>
		public bool SaveActionInstanceRights(ActionInstanceRights actInstRights)
		{
			Object[] args = new Object[1];
			args[0] = actInstRights;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "SaveActionInstanceRights", args);
		}

		/// <summary>
		/// Deletes the action instance right.
		/// </summary>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <param name="actID">The act ID.</param>
		/// <param name="actInstID">The act inst ID.</param>
		/// <param name="actInstDestID">The act inst dest ID.</param>
		/// <param name="actionerName">Name of the actioner.</param>
		/// <param name="actionerType">Type of the actioner.</param>
		/// <returns></returns>
		public bool DeleteActionInstanceRight(int procInstID, int actID, int actInstID, int actInstDestID, string actionerName, ActionerType actionerType)
		{
			Object[] args = new Object[6];
			args[0] = procInstID;
			args[1] = actID;
			args[2] = actInstID;
			args[3] = actInstDestID;
			args[4] = actionerName;
			// The enum value is sent as it is, not mapped to 1/2 as GetActionRights does.
			args[5] = actionerType;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteActionInstanceRight", args);
		}

		/// <summary>
		/// Deletes the action instance rights.
		/// </summary>
		/// <param name="actInstRights">The act inst rights.</param>
		/// <returns></returns>
		public bool DeleteActionInstanceRights(ActionInstanceRights actInstRights)
		{
			Object[] args = new Object[1];
			args[0] = actInstRights;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteActionInstanceRights", args);
		}

		/// <summary>
		/// Deletes all action instance rights.
		/// </summary>
		/// <param name="procInstID">The proc inst ID.</param>
		/// <param name="actInstID">The act inst ID.</param>
		/// <param name="actInstDestID">The act inst dest ID.</param>
		/// <returns></returns>
		public bool DeleteAllActionInstanceRights(int procInstID, int actInstID, int actInstDestID)
		{
			object[] args = new Object[3];
			args[0] = procInstID;
			args[1] = actInstID;
			args[2] = actInstDestID;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "DeleteAllActionInstanceRights", args);
		}

		/// <summary>
		/// Gets the admin permission.
		/// </summary>
		/// <returns></returns>
		public AdminPermission GetAdminPermission()
		{
			Object[] args = null;

			return (AdminPermission)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetAdminPermission", args);
		}

		/// <summary>
		/// Gives other types in this assembly access to the protected remote call, always aimed at
		/// the same server type.
		/// </summary>
		internal object DoRemoteSessionCall(string methodToCall, object[] parameters)
		{
			return base.RemoteSessionCall(SERVERQUALIFIEDNAME, methodToCall, parameters);
		}

		/// <summary>
		/// Gets the archive sets.
		/// </summary>
		/// <param name="logDB">The log DB.</param>
		/// <returns></returns>
		public ArchiveSets GetArchiveSets(string logDB)
		{
			Object[] args = new Object[1];
			args[0] = logDB;

			return (ArchiveSets)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetArchiveSets", args);
		}

		/// <summary>
		/// Gets the archive set.
		/// </summary>
		/// <param name="logDB">The log DB.</param>
		/// <param name="archiveGuid">The archive GUID.</param>
		/// <returns></returns>
		public ArchiveSet GetArchiveSet(string logDB, Guid archiveGuid)
		{
			Object[] args = new Object[2];
			args[0] = logDB;
			args[1] = archiveGuid;

			return (ArchiveSet)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetArchiveSet", args);
		}

		/// <summary>
		/// Gets the restore sets.
		/// </summary>
		/// <param name="archiveDB">The archive DB.</param>
		/// <returns></returns>
		public RestoreSets GetRestoreSets(string archiveDB)
		{
			Object[] args = new Object[1];
			args[0] = archiveDB;

			return (RestoreSets)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetRestoreSets", args);
		}

		/// <summary>
		/// Gets the restore sets.
		/// </summary>
		/// <param name="archiveDB">The archive DB.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <returns></returns>
		public RestoreSets GetRestoreSets(string archiveDB, string connectionString)
		{
			Object[] args = new Object[2];
			args[0] = archiveDB;
			args[1] = connectionString;

			return (RestoreSets)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetRestoreSets", args);
		}

		/// <summary>
		/// Gets the restore set.
		/// </summary>
		/// <param name="archiveDB">The archive DB.</param>
		/// <param name="restoreGuid">The restore GUID.</param>
		/// <returns></returns>
		public RestoreSet GetRestoreSet(string archiveDB, Guid restoreGuid)
		{
			Object[] args = new Object[2];
			args[0] = archiveDB;
			args[1] = restoreGuid;

			return (RestoreSet)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetRestoreSet", args);
		}

		/// <summary>
		/// Gets the restore set.
		/// </summary>
		/// <param name="archiveDB">The archive DB.</param>
		/// <param name="restoreGuid">The restore GUID.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <returns></returns>
		public RestoreSet GetRestoreSet(string archiveDB, Guid restoreGuid, string connectionString)
		{
			Object[] args = new Object[3];
			args[0] = archiveDB;
			args[1] = restoreGuid;
			args[2] = connectionString;

			return (RestoreSet)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetRestoreSet", args);
		}

		/// <summary>
		/// Archives the specified connection string.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="logDatabase">The log database.</param>
		/// <param name="archiveDatabase">The archive database.</param>
		/// <param name="fromDate">From date.</param>
		/// <param name="toDate">To date.</param>
		[Obsolete("This method has been deprecated and will be removed in future versions. \nUse the \"Archive(string logDatabase, string archiveDatabase, DateTime fromDate, DateTime toDate, out string[] feedback)\" overload instead.")]
		public void Archive(string connectionString, string logDatabase, string archiveDatabase, DateTime fromDate, DateTime toDate)
		{
			Object[] args = new Object[5];
			args[0] = connectionString;
			args[1] = logDatabase;
			args[2] = archiveDatabase;
			args[3] = fromDate;
			args[4] = toDate;

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "Archive", args);
		}

		/// <summary>
		/// Archives the specified log database.
		/// </summary>
		/// <param name="logDatabase">The log database.</param>
		/// <param name="archiveDatabase">The archive database.</param>
		/// <param name="fromDate">From date.</param>
		/// <param name="toDate">To date.</param>
		/// <param name="feedback">The feedback.</param>
		/// <returns></returns>
		public bool Archive(string logDatabase, string archiveDatabase, DateTime fromDate, DateTime toDate, out String[] feedback)
		{
			Object[] args = new Object[5];
			// The slot layout matches the obsolete overload, so the server method is the same. An
			// empty string takes the place of the connection string.
			args[0] = string.Empty;
			args[1] = logDatabase;
			args[2] = archiveDatabase;
			args[3] = fromDate;
			args[4] = toDate;

			// The server's messages come back as a string array through feedback.
			feedback = (string[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "Archive", args);

			// Returns true whenever the call returns. Any problems reach the caller through
			// feedback or an exception.
			return true;
		}

		/// <summary>
		/// Restores the specified connection string.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="logDatabase">The log database.</param>
		/// <param name="archiveDatabase">The archive database.</param>
		/// <param name="archiveID">The archive ID.</param>
		[Obsolete("This method has been deprecated and will be removed in future versions. \nUse the \"Restore(string logDatabase, string archiveDatabase, Guid archiveID, out string[] feedback)\" overload instead.")]
		public void Restore(string connectionString, string logDatabase, string archiveDatabase, Guid archiveID)
		{
			Object[] args = new Object[4];
			args[0] = connectionString;
			args[1] = logDatabase;
			args[2] = archiveDatabase;
			args[3] = archiveID;

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "Restore", args);
		}

		/// <summary>
		/// Restores the specified log database.
		/// </summary>
		/// <param name="logDatabase">The log database.</param>
		/// <param name="archiveDatabase">The archive database.</param>
		/// <param name="archiveID">The archive ID.</param>
		/// <param name="feedback">The feedback.</param>
		/// <returns></returns>
		public bool Restore(string logDatabase, string archiveDatabase, Guid archiveID, out String[] feedback)
		{
			Object[] args = new Object[4];
			// Same slot layout as the obsolete Restore, with the connection string slot left
			// empty.
			args[0] = string.Empty;
			args[1] = logDatabase;
			args[2] = archiveDatabase;
			args[3] = archiveID;

			// Feedback lines from the server are passed to the caller unchanged.
			feedback = (string[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "Restore", args);

			return true;
		}

		/// <summary>
		/// Gets the databases available from server.
		/// </summary>
		/// <returns>List of strings</returns>
		public List<string> GetListOfDatabases()
		{
			Object[] args = new Object[0];

			return (List<string>)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetListOfDatabases", args);
		}

		/// <summary>
		/// Get list of availability zones
		/// </summary>
		/// <returns>List of string</returns>
		public List<string> ZoneListAll()
		{
			Object[] args = null;

			return (List<string>)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ZoneListAll", args);
		}

		/// <summary>
		/// Creates a new availability zone, sets up groups in the server folder, sets server admin rights
		/// </summary>
		/// <param name="zone">The zone.</param>
		public void ZoneCreateNew(AvailabilityZone zone)
		{
			Object[] args = new object[1];
			args[0] = zone;

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ZoneCreateNew", args);
		}

		/// <summary>
		/// Gets a availability zone
		/// </summary>
		/// <param name="zoneName">Name of the zone.</param>
		/// <returns></returns>
		public AvailabilityZone ZoneLoad(string zoneName)
		{
			Object[] args = new object[1];
			args[0] = zoneName;

			return (AvailabilityZone)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ZoneLoad", args);
		}

		/// <summary>
		/// Saves a zone
		/// </summary>
		/// <param name="zone">The zone.</param>
		public void ZoneSave(AvailabilityZone zone)
		{
			Object[] args = new object[1];
			args[0] = zone;

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ZoneSave", args);
		}

		/// <summary>
		/// Saves the zone, by changing the name of the zone.
		/// </summary>
		/// <param name="originalZoneName">Name of the original zone.</param>
		/// <param name="zone">The zone.</param>
		public void ZoneSave(string originalZoneName, AvailabilityZone zone)
		{
			Object[] args = new object[2];
			args[0] = originalZoneName;
			args[1] = zone;

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ZoneSave", args);
		}

		/// <summary>
		/// Determines whether the zone name exists on the server
		/// </summary>
		/// <param name="zoneName">Name of the zone.</param>
		/// <returns>
		/// 	<c>true</c> if [zone exists] [the specified zone name]; otherwise, <c>false</c>.
		/// </returns>
		public bool ZoneExists(string zoneName)
		{
			Object[] args = new object[1];
			args[0] = zoneName;

			return (bool)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ZoneExists", args);
		}

		/// <summary>
		/// Removes the zone from the server
		/// </summary>
		/// <param name="zoneName">Name of the zone.</param>
		public void ZoneDelete(string zoneName)
		{
			Object[] args = new object[1];
			args[0] = zoneName;

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ZoneDelete", args);
		}

		/// <summary>
		/// Sets this zone as default
		/// </summary>
		/// <param name="zoneName">Name of the zone.</param>
		public void ZoneSetDefault(string zoneName)
		{
			Object[] args = new object[1];
			args[0] = zoneName;

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ZoneSetDefault", args);
		}

		/// <summary>
		/// Gets the default zone name
		/// </summary>
		/// <returns></returns>
		public string ZoneGetDefault()
		{
			Object[] args = null;

			return (string)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ZoneGetDefault", args);
		}

		/// <summary>
		/// Lists all users assigned to the zone
		/// </summary>
		/// <param name="zoneName">Name of the zone.</param>
		/// <returns></returns>
		public List<string> ZoneListUsers(string zoneName)
		{
			Object[] args = new object[1];
			args[0] = zoneName;

			return (List<string>)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ZoneListUsers", args);
		}

		/// <summary>
		/// calculates the event destination date
		/// </summary>
		/// <param name="StartDateTime">The start date time.</param>
		/// <param name="DurationRequested">The duration requested.</param>
		/// <returns></returns>
		public DateTime ZoneCalculateEvent(DateTime StartDateTime, TimeSpan DurationRequested)
		{
			object[] args = new object[2];
			args[0] = StartDateTime;
			args[1] = DurationRequested;

			return (DateTime)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ZoneCalculateEvent", args);
		}

		/// <summary>
		/// calculates the event destination date
		/// </summary>
		/// <param name="zonename">The zonename.</param>
		/// <param name="StartDateTime">The start date time.</param>
		/// <param name="DurationRequested">The duration requested.</param>
		/// <returns></returns>
		public DateTime ZoneCalculateEvent(string zonename, DateTime StartDateTime, TimeSpan DurationRequested)
		{
			object[] args = new object[3];
			args[0] = zonename;
			args[1] = StartDateTime;
			args[2] = DurationRequested;

			return (DateTime)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ZoneCalculateEvent", args);
		}


		/// <summary>
		/// Sets the availability zone of the user to the one specified in zonename
		/// </summary>
		/// <param name="username">The username of the user</param>
		/// <param name="zonename">The name of the zone to assign</param>
		public void UserSetZone(string username, string zonename)
		{
			object[] args = new object[2];
			args[0] = username;
			args[1] = zonename;

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UserSetZone", args);
		}

		/// <summary>
		/// Gets the availability zone name for the specified user
		/// </summary>
		/// <param name="username">The username.</param>
		/// <returns></returns>
		public string UserGetZone(string username)
		{
			object[] args = new object[1];
			args[0] = username;

			return (string)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UserGetZone", args);
		}

		/// <summary>
		/// Removes the zone settings from the user
		/// </summary>
		/// <param name="username">The username.</param>
		public void UserDeleteZone(string username)
		{
			object[] args = new object[1];
			args[0] = username;

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UserDeleteZone", args);
		}

		/// <summary>
		/// Calculates the destination event date, as if it is assigned to the user's zone
		/// </summary>
		/// <param name="username">The username</param>
		/// <param name="StartDateTime">When the event should occur</param>
		/// <param name="DurationRequested">How long the event will take</param>
		/// <returns></returns>
		public DateTime UserCalculateEvent(string username, DateTime StartDateTime, TimeSpan DurationRequested)
		{
			object[] args = new object[3];
			args[0] = username;
			args[1] = StartDateTime;
			args[2] = DurationRequested;

			return (DateTime)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "UserCalculateEvent", args);
		}

		/// <summary>
		/// Gets the workflow server Port. This can be useful in the event of no Hostserver hostnames being available
		/// </summary>
		/// <returns>The Port of the WorkflowServer</returns>
		public int GetWorkflowServerPort()
		{
			Object[] args = null;

			return (int)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetWorkflowServerPort", args);
		}

		/// <summary>
		/// Gets the build references.
		/// </summary>
		/// <param name="procID">The ProcID.</param>
		/// <returns>List of references</returns>
		public References GetProjectReferences(int procID)
		{
			ArchiveX archX = new ArchiveX();
			// Request version 16, followed only by the process id.
			archX.AddVersion((sbyte)16);
			archX.AddInt32(procID);
			archX.Update();

			byte[] buffer = archX.Buffer;

			// The reply bytes are read straight away with References.Load, and there is no success
			// flag before them.
			archX = new ArchiveX((byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProjectReferences", new object[] { buffer }));

			References refs = new References();
			refs.Load(archX);

			return refs;
		}

		/// <summary>
		/// Gets the assembly.
		/// </summary>
		/// <param name="procID">The proc ID.</param>
		/// <param name="assemblyName">Name of the assembly.</param>
		/// <returns></returns>
		public byte[] GetAssembly(int procID, string assemblyName)
		{
			ArchiveX archX = new ArchiveX();
			// Version 16 followed by the process id and the assembly name, in that order.
			archX.AddVersion((sbyte)16);
			archX.AddInt32(procID);
			archX.AddString(assemblyName);
			archX.Update();

			byte[] buffer = archX.Buffer;

			ArchiveX ret_archX = new ArchiveX((byte[])base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetAssembly", new object[] { buffer }));

			// The reply holds just the assembly bytes as one byte array.
			return ret_archX.GetByteArray();
		}

		/// <summary>
		/// Sets the proc set threshold
		/// </summary>
		/// <param name="procSetId">The proc set id.</param>
		/// <param name="config">The config.</param>
		public void SetProcSetThreshold(int procSetId, IProcessSetConfig config)
		{
			// procSet ids of zero or below are rejected, and a null config is rejected below, all
			// before any remote call.
			if (procSetId <= 0)
				throw new ArgumentOutOfRangeException("procSetId");

			if (config == null)
				throw new ArgumentNullException("config");

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "SetProcSetThreshold", new object[] { procSetId, config });
		}

		/// <summary>
		/// Gets the proc set threshold.
		/// </summary>
		/// <param name="procSetId">The proc set id.</param>
		/// <returns></returns>
		public IProcessSetConfig GetProcSetThreshold(int procSetId)
		{
			// The same id range is enforced on reads, so zero never reaches the server.
			if (procSetId <= 0)
				throw new ArgumentOutOfRangeException("procSetId");

			return (IProcessSetConfig)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcSetThreshold", new object[] { procSetId });
		}

		/// <summary>
		/// Clears the proc set threshold.
		/// </summary>
		/// <param name="procSetId">The proc set id.</param>
		public void ClearProcSetThreshold(int procSetId)
		{
			// A positive procSet id is required to clear its threshold.
			if (procSetId <= 0)
				throw new ArgumentOutOfRangeException("procSetId");

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "ClearProcSetThreshold", new object[] { procSetId });
		}

		/// <summary>
		/// Gets the server threshold.
		/// </summary>
		/// <returns></returns>
		public IProcessSetConfig GetServerThreshold()
		{
			// An empty array is sent because this call takes no arguments.
			return (IProcessSetConfig)base.RemoteSessionCall(SERVERQUALIFIEDNAME, "GetServerThreshold", new object[0]);
		}

		/// <summary>
		/// Sets the server threshold.
		/// </summary>
		/// <param name="config">The config.</param>
		public void SetServerThreshold(IProcessSetConfig config)
		{
			// A null config is rejected locally.
			if (config == null)
				throw new ArgumentNullException("config");

			base.RemoteSessionCall(SERVERQUALIFIEDNAME, "SetServerThreshold", new object[] { config });
		}

		/// <summary>
		/// Provides our known view names
		/// </summary>
		public static class ViewNames
		{
			/// <summary>
			/// Shapes
			/// </summary>
			public const string Shapes = "ShapesView";
			/// <summary>
			/// Process
			/// </summary>
			public const string Process = "ProcessView";
			/// <summary>
			/// Doc view
			/// </summary>
			public const string Document = "DocumentView";
		}
	}
}
