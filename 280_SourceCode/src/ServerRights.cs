/*
 * Keeps server rights under user or group names and answers whether a user holds admin, export or
 * impersonate rights. Names are matched without regard to case under the current culture. Each
 * Has...Rights check grants when the list is empty. Otherwise it grants when the user's FQN entry,
 * the Everyone entry or any managed group entry of the user has the flag set.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

internal class ServerRights
{
	public string m_User;
	public bool m_Admin;
	public bool m_Export;
	public bool m_Impersonate;

	public ServerRights(string user, [MarshalAs (UnmanagedType.U1)] bool admin, [MarshalAs (UnmanagedType.U1)] bool exp, [MarshalAs (UnmanagedType.U1)] bool imp)
	{
		m_User = user;
		m_Admin = admin;
		m_Export = exp;
		m_Impersonate = imp;
	}
}
internal class ServerRightsList : System.Collections.IEnumerable
{
	/// <summary>
	/// OrderedDictionary keeps insertion order for enumeration and returns null for a missing key,
	/// which the lookups below rely on.
	/// </summary>
	private System.Collections.Specialized.OrderedDictionary m_Items = new System.Collections.Specialized.OrderedDictionary(StringComparer.CurrentCultureIgnoreCase);

	public virtual System.Collections.IEnumerator GetEnumerator()
	{
		return m_Items.Values.GetEnumerator();
	}

	/// <summary>
	/// The first entry for a name wins. A later call with the same name, in any letter case, is
	/// ignored and does not update the entry.
	/// </summary>
	public void AddServerRights(string user, [MarshalAs (UnmanagedType.U1)] bool admin, [MarshalAs (UnmanagedType.U1)] bool exp, [MarshalAs (UnmanagedType.U1)] bool imp)
	{
		if (! m_Items.Contains(user))
		{
			m_Items.Add(user, new ServerRights(user, admin, exp, imp));
		}
	}

	/// <summary>
	/// Returns true only when an entry exists for user and all three flags equal the given ones. An
	/// unknown user gives false.
	/// </summary>
	[return:MarshalAs (UnmanagedType.U1)]
	public bool Compare(string user, [MarshalAs (UnmanagedType.U1)] bool admin, [MarshalAs (UnmanagedType.U1)] bool exp, [MarshalAs (UnmanagedType.U1)] bool imp)
	{
		ServerRights rights = (ServerRights) m_Items[user];
		if (rights == null)
		{
			return false;
		}
		else
		{
			return rights.m_Admin == admin && rights.m_Export == exp && rights.m_Impersonate == imp ? true : false;
		}
	}

	[return:MarshalAs (UnmanagedType.U1)]
	public bool Contains(object obj)
	{
		return m_Items.Contains(obj);
	}

	/// <summary>
	/// Rights only add up, and no entry can deny. For example, if the user's own entry has admin
	/// false but one of the user's groups has admin true, the result is true.
	/// </summary>
	[return:MarshalAs (UnmanagedType.U1)]
	public bool HasAdminRights(SourceCode.KO.User user)
	{
		// An empty list grants every right to everyone. Adding a single entry restricts everyone
		// that entry does not cover.
		if (m_Items.Count == 0)
		{
			return true;
		}
		else
		{
			ServerRights rights = (ServerRights) m_Items[user.FQN];
			if (rights != null)
			{
				if (rights.m_Admin == true)
				{
					return true;
				}
			}
			rights = (ServerRights) m_Items["Everyone"];
			if (rights != null)
			{
				if (rights.m_Admin == true)
				{
					return true;
				}
			}
			foreach (string group in user.ManagedGroups)
			{
				rights = (ServerRights) m_Items[group];
				if (rights != null)
				{
					if (rights.m_Admin == true)
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Uses the same order as HasAdminRights, checking m_Export.
	/// </summary>
	[return:MarshalAs (UnmanagedType.U1)]
	public bool HasExportRights(SourceCode.KO.User user)
	{
		if (m_Items.Count == 0)
		{
			return true;
		}
		else
		{
			ServerRights rights = (ServerRights) m_Items[user.FQN];
			if (rights != null)
			{
				if (rights.m_Export == true)
				{
					return true;
				}
			}
			rights = (ServerRights) m_Items["Everyone"];
			if (rights != null)
			{
				if (rights.m_Export == true)
				{
					return true;
				}
			}
			foreach (string group in user.ManagedGroups)
			{
				rights = (ServerRights) m_Items[group];
				if (rights != null)
				{
					if (rights.m_Export == true)
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Uses the same order as HasAdminRights, checking m_Impersonate.
	/// </summary>
	[return:MarshalAs (UnmanagedType.U1)]
	public bool HasImpersonateRights(SourceCode.KO.User user)
	{
		if (m_Items.Count == 0)
		{
			return true;
		}
		else
		{
			ServerRights rights = (ServerRights) m_Items[user.FQN];
			if (rights != null)
			{
				if (rights.m_Impersonate == true)
				{
					return true;
				}
			}
			rights = (ServerRights) m_Items["Everyone"];
			if (rights != null)
			{
				if (rights.m_Impersonate == true)
				{
					return true;
				}
			}
			foreach (string group in user.ManagedGroups)
			{
			        rights = (ServerRights) m_Items[group];
				if (rights != null)
				{
					if (rights.m_Impersonate == true)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
