/*
 * Stores availability zones, their weekly working hours, their dated entries and user-to-zone
 * assignments in SQL Server through stored procedures. Every public method runs under one static
 * lock and reuses a single shared connection and command, which ConnectionCheck opens or reopens
 * on demand. Init must run first to set the connection string and the lock object. Writes that
 * touch several tables start a transaction with TransPart, and the nested helpers join it because
 * the shared command carries the transaction until TransCommit or TransRollback clears it. Zone
 * names are turned into stored IDs by internalGetZoneID before most other work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SourceCode.KO.AvailabilityZones;

namespace SourceCode.KO.AvailabilityZones
{
	public partial class Persistance
	{
		#region Private Members

		/// <summary>
		/// Set by Init and assigned to each new connection that ConnectionOpen builds.
		/// </summary>
		private static string			m_ConnectionString	= null;
		/// <summary>
		/// The one connection every method shares; ConnectionCheck replaces it when it is null,
		/// closed or broken.
		/// </summary>
		private static SqlConnection	m_Connection			= null;
		/// <summary>
		/// The one command every call reuses; each call overwrites its text, type and parameters,
		/// so it is touched only while m_Sync is held.
		/// </summary>
		private static SqlCommand		m_Command				= null;
		/// <summary>
		/// Guards all static state. It stays null until Init runs, and locking a null object
		/// throws, so no other method works before Init. Monitor locks are reentrant, which lets
		/// locked methods call other locked helpers on the same thread.
		/// </summary>
		private static object			m_Sync				= null;
		/// <summary>
		/// The open transaction, if any. TransPart starts one only when this is null, so helpers
		/// called inside a transactional method join the outer transaction.
		/// </summary>
		private static SqlTransaction	m_trans				= null;

		#endregion

		#region Public Interface

		/// <summary>
		/// Must run before any other method; it opens no connection, which happens on first use
		/// through ConnectionCheck.
		/// </summary>
		internal static void Init(string ConnString)
		{
			m_ConnectionString = ConnString;
			m_Sync = new Object();
		}

		/// <summary>
		/// Closes the shared connection; the next call reopens it through ConnectionCheck.
		/// </summary>
		internal static void Unload()
		{
			ConnectionClose();
		}

		/// <summary>
		/// Returns every zone name in reader order, or an empty list when there are none.
		/// </summary>
		internal static List<string> ZoneListAll()
		{
			SqlDataReader	_Reader;
			List<string>	_Result = new List<string>();

			lock (m_Sync)
			{
				ConnectionCheck();
				m_Command.CommandText = "[Server].[kGetAllZones]";
				m_Command.Parameters.Clear();

				_Reader = m_Command.ExecuteReader();
				try
				{
					while (_Reader.Read())
					{
						_Result.Add(_Reader["ZoneName"].ToString());
					}
				}
				finally
				{
					// The reader is closed in finally because a SqlConnection allows one open
					// reader by default, and a reader left open would make the next command on the
					// shared connection fail.
					if (_Reader != null)
						_Reader.Close();
				}
			}
			return _Result;
		}

		/// <summary>
		/// Inserts the zone row, then one row per hours entry and per dated entry, all in one
		/// transaction, so a failed insert also undoes the zone row before the exception
		/// propagates.
		/// </summary>
		internal static void ZoneCreateNew(AvailabilityZone newzone)
		{
			string					_ZoneID;

			lock (m_Sync)
			{

				TransPart();
				try
				{
					// The ID made here links each hours and date row to the new zone.
					_ZoneID = internalAddZone(newzone);

					foreach (AvailabilityHours _Hours in newzone.AvailabilityHoursList)
					{
						internalAddWorkingHours(_ZoneID, _Hours);
					}

					foreach (AvailabilityDate _Date in newzone.AvailabilityDateList)
					{
						internalAddWorkingDate(_ZoneID, _Date);
					}
					TransCommit();
				}
				catch (Exception)
				{
					TransRollback();
					throw;
				}
			}
		}

		/// <summary>
		/// Rebuilds a zone from three result sets in order: the zone row, its weekly hours, then
		/// its dated entries. Returns null when the name resolves but no zone row comes back.
		/// </summary>
		internal static AvailabilityZone ZoneLoad(string zonename)
		{
			SqlDataReader					_Reader;
			AvailabilityZone				_Zone			= null;
			AvailabilityHours				_Hours		= null;
			AvailabilityDate				_Date			= null;
			DayOfWeek						_Day;
			string							_ZoneDesc	= null;
			TimeSpan?						_Duration	= null;
			DateTime?						_Time			= null;
			DateTime?						_Date1		= null;
			TimeSpan?						_Time1		= null;
			DateTime						_Parsed;
			int								_DateMonth	= 0;
			int								_DateDay		= 0;
			bool							_NonWork		= false;

			// Resolved before taking the lock; internalGetZoneID also ensures the connection and
			// command exist, so no ConnectionCheck is needed below.
			string	_ZoneID = internalGetZoneID(zonename);
			if (_ZoneID != null)
			{
				lock (m_Sync)
				{
					m_Command.CommandText = "[Server].[kLoadZone]";
					m_Command.CommandType = CommandType.StoredProcedure;
					m_Command.Parameters.Clear();
					m_Command.Parameters.AddWithValue("@ZoneID", _ZoneID);

					_Reader = m_Command.ExecuteReader();
					try
					{
						if (_Reader.Read())
						{
							_Zone = new AvailabilityZone();
							_Zone.ZoneName = _Reader.GetString(0);
							_Zone.ZoneDescription = _Reader.GetString(1);
							_Zone.ZoneGMTOffset = _Reader.GetInt16(2);

							_Reader.NextResult();
							while (_Reader.Read())
							{
								// Column 0 is cast to DayOfWeek, so 0 means Sunday and 6 Saturday,
								// matching the int written by internalAddWorkingHours.
								_Day = (DayOfWeek)_Reader.GetInt16(0);
								_Time = _Reader.GetDateTime(1);
								// Durations are stored as whole seconds; 28800 becomes 8 hours.
								_Duration = new System.TimeSpan(0, 0, _Reader.GetInt32(2));

								// Only hour, minute and second are kept, because the write side
								// places the time on a fixed calendar date.
								_Hours = new AvailabilityHours((DayOfWeek)_Day, new System.TimeSpan(_Time.Value.Hour, _Time.Value.Minute, _Time.Value.Second), (TimeSpan)_Duration);
								_Zone.AvailabilityHoursList.Add(_Hours);
							}

							_Reader.NextResult();
							while (_Reader.Read())
							{
								// The year comes from the stored time column, which
								// internalAddWorkingDate writes with the entry's full date; month
								// and day come from their own columns. Example: a time of
								// 2011-12-25 09:30 with month 12 and day 25 gives 2011-12-25.
								_Parsed = DateTime.Parse(_Reader["TimeOfDay"].ToString());
								_DateMonth = _Reader.GetInt16(0);
								_DateDay = _Reader.GetInt16(1);
								_Date1 = new DateTime(_Parsed.Year, _DateMonth, _DateDay);
								_ZoneDesc = _Reader.GetString(2);
								// Column 3's date part is dropped here; only its time of day is
								// kept.
								_Time1 = _Reader.GetDateTime(3).TimeOfDay;
								_Duration = new System.TimeSpan(0, 0, _Reader.GetInt32(4));
								_NonWork = _Reader.GetBoolean(5);

								_Date = new AvailabilityDate(_Date1.Value, _ZoneDesc, _Time1.Value, _Duration.Value, _NonWork);
								_Zone.AvailabilityDateList.Add(_Date);
							}
						}
					}
					finally
					{
						if (_Reader != null)
							_Reader.Close();
					}
				}
			}
			else
			{
				// Reached when no zone has this name; the zone name is passed to the server
				// logger.
				K2Server.GetLogger().ThrowLogMessage("SourceCode.KO.AvailabilityZones.Persistance.Persistance.ZoneLoad", 28002L, new string[] { zonename });
			}
			return _Zone;
		}

		/// <summary>
		/// Replaces a zone's stored content: deletes its hours and dates, updates description and
		/// offset, then re-inserts every hours and date entry from the object, all in one
		/// transaction. The zone ID stays the same and user assignments are not touched.
		/// </summary>
		internal static void ZoneSave(AvailabilityZone zone)
		{
			// The name serves only to find the ID; kZoneUpdate receives no name, so the stored
			// name never changes here.
			string _ZoneID = internalGetZoneID(zone.ZoneName);
			if (_ZoneID != null)
			{
				lock (m_Sync)
				{
					TransPart();
					try
					{
						internalDeleteHours(zone.ZoneName);
						internalDeleteDates(zone.ZoneName);
						internalUpdateZone(zone);

						foreach (AvailabilityHours _Hours in zone.AvailabilityHoursList)
						{
							internalAddWorkingHours(_ZoneID, _Hours);
						}

						foreach (AvailabilityDate _Date in zone.AvailabilityDateList)
						{
							internalAddWorkingDate(_ZoneID, _Date);
						}
						TransCommit();
					}
					catch (Exception)
					{
						TransRollback();
						throw;
					}
				}
			}
			else
				K2Server.GetLogger().ThrowLogMessage("SourceCode.KO.AvailabilityZones.Persistance.Persistance.ZoneSave", 28002L, new string[] { zone.ZoneName });
		}

		/// <summary>
		/// Deletes user assignments, hours and dates before the zone row itself, all in one
		/// transaction; each helper resolves the name again inside it.
		/// </summary>
		internal static void ZoneDelete(string zonename)
		{
			lock (m_Sync)
			{
				TransPart();
				try
				{
					internalDeleteZoneUsers(zonename);
					internalDeleteHours(zonename);
					internalDeleteDates(zonename);
					internalDeleteZone(zonename);
					TransCommit();
				}
				catch (Exception)
				{
					TransRollback();
					throw;
				}
			}
		}

		/// <summary>
		/// True when kGetZoneID yields a non-null, non-DBNull value.
		/// </summary>
		internal static bool ZoneExists(string zonename)
		{
			return internalGetZoneID(zonename) != null;
		}

		/// <summary>
		/// Marks the named zone as default inside a transaction; an unknown name goes to the logger
		/// before the commit.
		/// </summary>
		internal static void ZoneSetDefault(string zonename)
		{
			string _ZoneID = null;
			lock (m_Sync)
			{
				TransPart();
				try
				{
					ConnectionCheck();
					_ZoneID = internalGetZoneID(zonename);
					if (_ZoneID != null)
					{
						m_Command.CommandText = "[Server].[kSetDefaultZone]";
						m_Command.CommandType = CommandType.StoredProcedure;
						m_Command.Parameters.Clear();
						m_Command.Parameters.AddWithValue("@ZoneID", _ZoneID);
						m_Command.ExecuteNonQuery();
					}
					else
						K2Server.GetLogger().ThrowLogMessage("SourceCode.KO.AvailabilityZones.Persistance.Persistance.ZoneSetDefault", 28002L, new string[] { zonename });

					TransCommit();
				}
				catch (Exception)
				{
					TransRollback();
					throw;
				}
			}
		}

		/// <summary>
		/// ExecuteScalar gives the first column of the first row, or null when there are no rows,
		/// so null means no default zone is stored.
		/// </summary>
		internal static string ZoneGetDefault()
		{
			string _Result = null;
			lock (m_Sync)
			{
				ConnectionCheck();
				m_Command.CommandText = "[Server].[kGetDefaultZone]";
				m_Command.CommandType = CommandType.StoredProcedure;
				m_Command.Parameters.Clear();
				_Result = (String)m_Command.ExecuteScalar();
			}
			return _Result;
		}

		/// <summary>
		/// Lists the user names assigned to the zone; the list is empty when it has none.
		/// </summary>
		internal static List<string> ZoneListUsers(string zonename)
		{
			SqlDataReader	_Reader;
			List<string>	_Result = new List<string>();
			string			_ZoneID;
			if ((_ZoneID = internalGetZoneID(zonename)) != null)
			{
				lock (m_Sync)
				{
					ConnectionCheck();
					m_Command.CommandText = "[Server].[kGetUsersForZone]";
					m_Command.CommandType = CommandType.StoredProcedure;
					m_Command.Parameters.Clear();
					m_Command.Parameters.AddWithValue("@ZoneID", _ZoneID);

					_Reader = m_Command.ExecuteReader();
					try
					{
						while (_Reader.Read())
						{
							_Result.Add(_Reader["UserName"].ToString());
						}
					}
					finally
					{
						if (_Reader != null)
							_Reader.Close();
					}
				}
			}
			else
				K2Server.GetLogger().ThrowLogMessage("SourceCode.KO.AvailabilityZones.Persistance.Persistance.ZoneListUsers", 28002L, new string[] { zonename });

			return _Result;
		}

		/// <summary>
		/// The old assignment is deleted and the new one added in one transaction, so a failed add
		/// keeps the previous zone.
		/// </summary>
		internal static void UserSetZone(string username, string zonename)
		{
			lock (m_Sync)
			{
				TransPart();
				try
				{
					// UserGetZone and UserDeleteZone use the shared command, which carries the
					// open transaction, so their reads and deletes happen inside it.
					if (UserGetZone(username) != null)
						UserDeleteZone(username);

					internalAddUserZone(username, zonename);
					TransCommit();
				}
				catch (Exception)
				{
					TransRollback();
					throw;
				}
			}
		}

		/// <summary>
		/// Returns the user's zone name, or null when no row comes back.
		/// </summary>
		internal static string UserGetZone(string username)
		{
			object	_Res;
			string	_Result = null;

			lock (m_Sync)
			{
				ConnectionCheck();
				m_Command.CommandText = "[Server].[kGetUserZone]";
				m_Command.CommandType = CommandType.StoredProcedure;
				m_Command.Parameters.Clear();
				m_Command.Parameters.AddWithValue("@UserName", username);

				_Res = m_Command.ExecuteScalar();
				if (_Res != null)
					_Result = (String)_Res;
			}
			return _Result;
		}

		/// <summary>
		/// Removes the user's assignment without first checking that one exists.
		/// </summary>
		internal static void UserDeleteZone(string username)
		{
			lock (m_Sync)
			{
				ConnectionCheck();
				m_Command.CommandText = "[Server].[kZoneDeleteUser]";
				m_Command.CommandType = CommandType.StoredProcedure;
				m_Command.Parameters.Clear();
				m_Command.Parameters.AddWithValue("@UserName", username);
				m_Command.ExecuteNonQuery();
			}
		}
		#endregion

		#region SQL Support Methods

		/// <summary>
		/// Builds a new connection and tries to open it. After each of the first three SqlException
		/// failures it waits 10 seconds and retries, and the fourth failure is rethrown: at most
		/// four attempts and 30 seconds of waiting. Other exception types leave at once.
		/// </summary>
		private static void ConnectionOpen()
		{
			int _Attempts = 0;
			m_Connection = new SqlConnection();
			// The loop ends as soon as Open moves the state away from Closed.
			while (m_Connection.State == ConnectionState.Closed)
			{
				try
				{
					_Attempts++;

					m_Connection.ConnectionString = m_ConnectionString;
					m_Connection.Open();
				}
				catch (SqlException)
				{
					if (_Attempts <= 3)
						System.Threading.Thread.Sleep(10000);
					else
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds only when there is no usable connection; otherwise nothing changes, so the
		/// command and any transaction on it are kept.
		/// </summary>
		private static void ConnectionCheck()
		{
			try
			{
				if ((m_Connection == null) || (m_Connection.State == ConnectionState.Closed) || (m_Connection.State == ConnectionState.Broken))
				{
					ConnectionClose();

					m_Connection = new SqlConnection(m_ConnectionString);
					ConnectionOpen();

					// The new command starts as Text; methods that need StoredProcedure set it
					// themselves.
					m_Command = new SqlCommand();
					m_Command.CommandType = CommandType.Text;
					m_Command.Connection = m_Connection;
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Setting the field to null after closing makes the next ConnectionCheck build a new
		/// connection.
		/// </summary>
		private static void ConnectionClose()
		{
			try
			{
				if (m_Connection != null)
				{
					m_Connection.Close();
					m_Connection = null;
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Starts a ReadCommitted transaction only when none is open. The command must carry it,
		/// because SqlClient requires commands on a connection with a pending local transaction to
		/// be enlisted in it.
		/// </summary>
		private static void TransPart()
		{
			if (m_trans == null)
			{
				ConnectionCheck();
				m_trans = m_Connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
				m_Command.Transaction = m_trans;
			}
		}

		/// <summary>
		/// Clears both the field and the command's reference, so later commands run outside the
		/// finished transaction and the next TransPart starts a new one; does nothing when none is
		/// open.
		/// </summary>
		private static void TransCommit()
		{
			if (m_trans != null)
			{
				m_trans.Commit();
				m_trans = null;
				m_Command.Transaction = null;
			}
		}

		/// <summary>
		/// Same clearing as the commit, so a failed call leaves no transaction behind for the next
		/// caller.
		/// </summary>
		private static void TransRollback()
		{
			if (m_trans != null)
			{
				m_trans.Rollback();
				m_trans = null;
				m_Command.Transaction = null;
			}
		}
		#endregion

		#region Super internal methods

		/// <summary>
		/// Generates a new GUID string as the zone ID and inserts the zone as not default. The ID
		/// is returned so callers can link hours and dates to it; an existing name is reported to
		/// the logger instead of inserted.
		/// </summary>
		private static string internalAddZone(AvailabilityZone zone)
		{
			Guid _CustomAttributeID = new Guid();
			_CustomAttributeID = Guid.NewGuid();

			string _ZoneID = _CustomAttributeID.ToString();

			if (internalGetZoneID(zone.ZoneName) == null)
			{
				lock (m_Sync)
				{
					ConnectionCheck();

					m_Command.CommandText = "[Server].[kAddZone]";
					m_Command.CommandType = CommandType.StoredProcedure;
					m_Command.Parameters.Clear();
					m_Command.Parameters.AddWithValue("@ZoneID", _ZoneID);
					m_Command.Parameters.AddWithValue("@ZoneName", zone.ZoneName);
					m_Command.Parameters.AddWithValue("@ZoneDescription", zone.ZoneDescription);
					m_Command.Parameters.AddWithValue("@TimeZoneOffset", zone.ZoneGMTOffset);
					m_Command.Parameters.AddWithValue("@DefaultZone", false);
					m_Command.ExecuteNonQuery();
				}
			}
			else
				K2Server.GetLogger().ThrowLogMessage("SourceCode.KO.AvailabilityZones.Persistance.Persistance.internalAddZone", 28003L, null);

			return _ZoneID;
		}

		/// <summary>
		/// Inserts one weekly hours row under its own GUID. The time is placed on a fixed calendar
		/// date, so only its time of day carries meaning, and the duration goes as total seconds,
		/// e.g. 7.5 hours as 27000.
		/// </summary>
		private static void internalAddWorkingHours(string ZoneID, AvailabilityHours hours)
		{
			lock (m_Sync)
			{
				ConnectionCheck();

				m_Command.CommandText = "[Server].[kAddZoneHours]";
				m_Command.CommandType = CommandType.StoredProcedure;
				m_Command.Parameters.Clear();

				Guid _CustomAttributeID = new Guid();
				_CustomAttributeID = Guid.NewGuid();

				m_Command.Parameters.AddWithValue("@WorkingHoursID", _CustomAttributeID.ToString());
				m_Command.Parameters.AddWithValue("@ZoneID", ZoneID);
				m_Command.Parameters.AddWithValue("@DayOfWeek", (int)hours.WorkDay);
				DateTime _TimeOfDay = new DateTime(1975, 12, 20, hours.TimeOfDay.Hours, hours.TimeOfDay.Minutes, hours.TimeOfDay.Seconds);
				m_Command.Parameters.AddWithValue("@TimeOfDay", _TimeOfDay);
				m_Command.Parameters.AddWithValue("@Duration", hours.Duration.TotalSeconds);
				m_Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Inserts one dated entry under its own GUID. Month and day go in their own columns, while
		/// the time column carries the full date including the year, which ZoneLoad reads back to
		/// restore it.
		/// </summary>
		private static void internalAddWorkingDate(string ZoneID, AvailabilityDate date)
		{
			lock (m_Sync)
			{
				ConnectionCheck();

				m_Command.CommandText = "[Server].[kAddZoneDates]";
				m_Command.CommandType = CommandType.StoredProcedure;
				m_Command.Parameters.Clear();

				Guid _CustomAttributeID = new Guid();
				_CustomAttributeID = Guid.NewGuid();
				m_Command.Parameters.AddWithValue("@DateID", _CustomAttributeID.ToString());
				m_Command.Parameters.AddWithValue("@ZoneID", ZoneID);
				m_Command.Parameters.AddWithValue("@Month", date.WorkDate.Month);
				m_Command.Parameters.AddWithValue("@Day", date.WorkDate.Day);
				m_Command.Parameters.AddWithValue("@Description", date.Description);
				DateTime _TimeOfDay = new DateTime(date.WorkDate.Year, date.WorkDate.Month, date.WorkDate.Day, date.TimeOfDay.Hours, date.TimeOfDay.Minutes, date.TimeOfDay.Seconds);
				m_Command.Parameters.AddWithValue("@TimeOfDay", _TimeOfDay);
				m_Command.Parameters.AddWithValue("@Duration", date.Duration.TotalSeconds);
				m_Command.Parameters.AddWithValue("@IsNonWorkDate", date.IsNonWorkDate);
				m_Command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Resolves the ID again under the lock and sends an unknown name to the logger instead of
		/// running the procedure; the hours, dates and users delete helpers below work the same
		/// way.
		/// </summary>
		private static void internalDeleteZone(string zonename)
		{
			lock (m_Sync)
			{
				ConnectionCheck();

				string _ZoneID = internalGetZoneID(zonename);
				if (_ZoneID != null)
				{
					m_Command.CommandText = "[Server].[kZoneDelete]";
					m_Command.Parameters.Clear();
					m_Command.Parameters.AddWithValue("@ZoneID", _ZoneID);
					m_Command.ExecuteNonQuery();
				}
				else
					K2Server.GetLogger().ThrowLogMessage("SourceCode.KO.AvailabilityZones.Persistance.Persistance.internalDeleteZone", 28002L, new string[] { zonename });
			}
		}

		private static void internalDeleteHours(string zonename)
		{
			lock (m_Sync)
			{
				ConnectionCheck();

				string _ZoneID = internalGetZoneID(zonename);
				if (_ZoneID != null)
				{
					m_Command.CommandText = "[Server].[kZoneDeleteHours]";
					m_Command.Parameters.Clear();
					m_Command.Parameters.AddWithValue("@ZoneID", _ZoneID);
					m_Command.ExecuteNonQuery();
				}
				else
					K2Server.GetLogger().ThrowLogMessage("SourceCode.KO.AvailabilityZones.Persistance.Persistance.internalDeleteHours", 28002L, new string[] { zonename });
			}
		}
		private static void internalDeleteDates(string zonename)
		{
			lock (m_Sync)
			{
				ConnectionCheck();

				string _ZoneID = internalGetZoneID(zonename);
				if (_ZoneID != null)
				{
					m_Command.CommandText = "[Server].[kZoneDeleteDates]";
					m_Command.Parameters.Clear();
					m_Command.Parameters.AddWithValue("@ZoneID", _ZoneID);
					m_Command.ExecuteNonQuery();
				}
				else
					K2Server.GetLogger().ThrowLogMessage("SourceCode.KO.AvailabilityZones.Persistance.Persistance.internalDeleteDates", 28002L, new string[] { zonename });
			}
		}

		/// <summary>
		/// Changes only description and GMT offset, with the row found by the zone's ID.
		/// </summary>
		private static void internalUpdateZone(AvailabilityZone zone)
		{
			lock (m_Sync)
			{
				ConnectionCheck();

				string _ZoneID = internalGetZoneID(zone.ZoneName);
				if (_ZoneID != null)
				{
					m_Command.CommandText = "[Server].[kZoneUpdate]";
					m_Command.CommandType = CommandType.StoredProcedure;
					m_Command.Parameters.Clear();
					m_Command.Parameters.AddWithValue("@ZoneID", _ZoneID);
					m_Command.Parameters.AddWithValue("@ZoneDescription", zone.ZoneDescription);
					m_Command.Parameters.AddWithValue("@TimeZoneOffset", zone.ZoneGMTOffset);
					m_Command.ExecuteNonQuery();
				}
				else
					K2Server.GetLogger().ThrowLogMessage("SourceCode.KO.AvailabilityZones.Persistance.Persistance.internalUpdateZone", 28002L, new string[] { zone.ZoneName });
			}
		}

		/// <summary>
		/// Adds one assignment by zone ID; UserSetZone removes any earlier assignment first.
		/// </summary>
		private static void internalAddUserZone(string username, string zonename)
		{
			string _ZoneID = internalGetZoneID(zonename);
			lock (m_Sync)
			{
				if (_ZoneID != null)
				{
					ConnectionCheck();

					m_Command.CommandText = "[Server].[kZoneAddUser]";
					m_Command.CommandType = CommandType.StoredProcedure;
					m_Command.Parameters.Clear();
					m_Command.Parameters.AddWithValue("@UserName", username);
					m_Command.Parameters.AddWithValue("@ZoneID", _ZoneID);
					m_Command.ExecuteNonQuery();
				}
				else
					K2Server.GetLogger().ThrowLogMessage("SourceCode.KO.AvailabilityZones.Persistance.Persistance.internalAddUserZone", 28002L, new string[] { zonename });
			}
		}

		/// <summary>
		/// The ID of the zone with this name, or null when there is none.
		/// </summary>
		private static string internalGetZoneID(string zonename)
		{
			lock (m_Sync)
			{
				ConnectionCheck();

				m_Command.CommandText = "[Server].[kGetZoneID]";
				m_Command.CommandType = CommandType.StoredProcedure;
				m_Command.Parameters.Clear();
				m_Command.Parameters.AddWithValue("@ZoneName", zonename);
				object _Res = m_Command.ExecuteScalar();
				// Both a missing row (null) and a SQL NULL (DBNull) become null, which every
				// caller treats as no such zone.
				return (_Res == null || _Res is DBNull) ? null : _Res.ToString();
			}
		}

		/// <summary>
		/// Removes every user assignment of the zone; ZoneDelete calls it before deleting the zone
		/// row.
		/// </summary>
		private static void internalDeleteZoneUsers(string zonename)
		{
			lock (m_Sync)
			{
				ConnectionCheck();

				string _ZoneID = internalGetZoneID(zonename);
				if (_ZoneID != null)
				{
					m_Command.CommandText = "[Server].[kDeleteZoneUsers]";
					m_Command.CommandType = CommandType.StoredProcedure;
					m_Command.Parameters.Clear();
					m_Command.Parameters.AddWithValue("@ZoneID", _ZoneID);
					m_Command.ExecuteNonQuery();
				}
				else
					K2Server.GetLogger().ThrowLogMessage("SourceCode.KO.AvailabilityZones.Persistance.Persistance.internalDeleteZoneUsers", 28002L, new string[] { zonename });
			}
		}


		#endregion
	}
}
