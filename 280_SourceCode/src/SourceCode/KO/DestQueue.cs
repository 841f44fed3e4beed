/*
 * Represents one destination queue: its id, name, data and a map from user name to a marker byte,
 * where -1 marks a user missing from the latest resolution and kept until the next one. During a
 * refresh, m_UsersForQueue is built and Update swaps it in. Count, ContainsUser and the enumerator
 * read m_Users.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.KO
{
	public class DestQueue : IEnumerable
	{
		internal bool m_Dynamic = false;
		internal bool m_Modified = false;
		internal bool m_ManualRefresh = false;

		internal int m_ID = 0;
		internal int m_Interval = 5;
		internal DestinationType m_Type = DestinationType.Queue;
		internal string m_Root = string.Empty;
		internal string m_Name = string.Empty;
		internal string m_Data = string.Empty;
		internal DateTime m_Date = DateTime.MinValue;
		internal Dictionary<string, sbyte> m_Users = new Dictionary<string, sbyte>(StringComparer.CurrentCultureIgnoreCase);
		/// <summary>
		/// Working set filled during a refresh and emptied by Update.
		/// </summary>
		internal Dictionary<string, sbyte> m_UsersForQueue = new Dictionary<string, sbyte>(StringComparer.CurrentCultureIgnoreCase);

		internal DestQueue() { }

		internal DestQueue(int id, string root, string name, string data, int interval)
		{
			m_ID = id;
			m_Interval = interval;
			m_Root = root;
			m_Name = name;
			m_Data = data;
		}

		internal void AddUser(string user)
		{
			if (!m_Users.ContainsKey(user))
				m_Users.Add(user, (sbyte)0);
		}

		/// <summary>
		/// A user marked -1 counts as absent.
		/// </summary>
		internal bool ContainsUser(string user)
		{
			if (!m_Users.ContainsKey(user)) return false;
			return (m_Users[user] != -1) ? true : false;
		}

		/// <summary>
		/// Copies into a new dictionary instead of reusing m_UsersForQueue, so clearing the working
		/// set afterwards leaves m_Users intact.
		/// </summary>
		internal void Update()
		{
			m_Users = new Dictionary<string, sbyte>(StringComparer.CurrentCultureIgnoreCase);
			foreach (KeyValuePair<string, sbyte> De in m_UsersForQueue)
			{
				m_Users[De.Key] = De.Value;
			}

			m_UsersForQueue.Clear();
		}

		/// <summary>
		/// When modified, -1 entries are left out; for example, three users with one at -1 give 2.
		/// When unmodified, every entry counts.
		/// </summary>
		public int Count
		{
			get
			{
				if (!m_Modified) return m_Users.Count;
				if (m_Users.ContainsValue((sbyte)-1))
				{
					int Count = m_Users.Count;
					var E = m_Users.Values.GetEnumerator();
					if (E.MoveNext())
					{
						do
						{
							if (E.Current == -1)
								Count += -1;
						} while (E.MoveNext());
					}
					return Count;
				}

				return m_Users.Count;
			}
		}

		public int ID
		{
			get
			{
				return m_ID;
			}
		}

		public string Name
		{
			get
			{
				return m_Name;
			}
		}

		/// <summary>
		/// A Group queue with no cached users resolves the group's members. It keeps only
		/// identities of type User and caches their names through AddUser, so later calls use the
		/// cache.
		/// </summary>
		public virtual IEnumerator GetEnumerator()
		{
			if (m_Type == DestinationType.Group && m_Users.Count == 0)
			{
				// This cast relies on the numeric value of m_Type matching the IdentityType value
				// for a group.
				ICachedIdentity ID = K2Server.m_IdentityService.GetIdentityFromName(new FQName(m_Name), (Hosting.Server.Interfaces.IdentityType)m_Type, null,
				                                                                   Hosting.Server.Interfaces.IdentitySearchOptions.None);
				if (ID != null)
				{
					var ParentID = K2Server.m_IdentityService.GetIdentityMembers(ID, Hosting.Server.Interfaces.IdentitySearchOptions.Users);

					if (ParentID != null)
					{
						foreach (var id in ParentID.Where(id => id.Type == Hosting.Server.Interfaces.IdentityType.User))
						{
							string userName = id.FullyQualifiedName.FQN;
							if (string.IsNullOrEmpty(userName))
								continue;

							AddUser(userName);
						}
					}
				}
			}
            return new DestQueueEnumerator(m_Users.GetEnumerator());
		}
		/// <summary>
		/// Walks the enumerator Index+1 steps and returns null when it runs out. Index 0 gives the
		/// first item, and a negative Index also gives the first because the loop never runs.
		/// </summary>
		public User this[int Index]
		{
			get
			{
				IEnumerator E = GetEnumerator();
				try
				{
				    if (!E.MoveNext()) return null;
				    for (int i = 0; i < Index; i++)
				        if (!E.MoveNext())
				            return null;
				    return (User)E.Current;
				}
				finally
				{
					IDisposable D = E as IDisposable;
					if (D != null) D.Dispose();
				}
			}
		}
	}
}
