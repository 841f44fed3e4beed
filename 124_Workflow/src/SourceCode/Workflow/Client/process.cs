/*
 * Holds a process's two IDs and three naming strings, readable but not settable from outside,
 * filled directly, with defaults, or from an ArchiveX stream. Load and Save use the same fixed
 * sequence, two Int32 values then three strings, so a saved record reloads into the same fields.
 */
using System;

namespace SourceCode.Workflow.Client
{
	public class Process
	{
		/// <summary>
		/// Both IDs hold boxed ints, and Save unboxes them with an int cast, which only succeeds
		/// while they still hold int values.
		/// </summary>
		internal System.ValueType m_ProcID;
		internal System.ValueType m_ProcSetID;
		internal string m_Folder;
		internal string m_Name;
		internal string m_FullName;

		public System.ValueType ProcID
		{
			get {return m_ProcID;}
		}

		public System.ValueType ProcSetID
		{
			get {return m_ProcSetID;}
		}

		public string Folder
		{
			get {return m_Folder;}
		}

		public string Name
		{
			get {return m_Name;}
		}

		public string FullName
		{
			get {return m_FullName;}
		}

		internal Process(Runtime.ArchiveX ar)
		{
			Load(ar);
		}


		internal Process(int ProcID, int ProcSetID, string Folder, string Name, string FullName)
		{
			m_ProcID = ProcID;
			m_ProcSetID = ProcSetID;
			m_Folder = Folder;
			m_Name = Name;
			m_FullName = FullName;
		}

		internal Process()
		{
			m_ProcID = 0;
			m_ProcSetID = 0;
			m_Folder = m_Name = m_FullName = "";
		}

		internal void Load(Runtime.ArchiveX ar)
		{
			m_ProcID = ar.GetInt32();
			m_ProcSetID = ar.GetInt32();
			m_Folder = ar.GetString();
			m_Name = ar.GetString();
			m_FullName = ar.GetString();
		}

		internal void Save(Runtime.ArchiveX ar)
		{
			ar.AddInt32((int)m_ProcID);
			ar.AddInt32((int)m_ProcSetID);
			ar.AddString(m_Folder);
			ar.AddString(m_Name);
			ar.AddString(m_FullName);
		}
	}
}
