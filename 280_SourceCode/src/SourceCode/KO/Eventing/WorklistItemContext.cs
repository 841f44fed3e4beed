/*
 * Exposes read-only details of a worklist item's process, activity and event instance. The backing
 * fields are internal, so code in the same assembly fills them after construction, and each
 * property returns whatever was stored. Construction creates the event actions. Disposal adds
 * nothing of its own before passing to the base class.
 */
using System;
using System.Runtime.ExceptionServices;
using Destinations = SourceCode.KO.Destinations;

namespace SourceCode.KO.Eventing
{
	/// <summary>
	/// Implementa the worklist item context
	/// </summary>
	/// <remarks></remarks>
	public class WorklistItemContext : WorklistItemContextBase
	{
		internal Destinations m_dests;
		public Destinations EventDestinations
		{
			get
			{
				return m_dests;
			}
		}

		internal string m_platform;
		internal int m_procinstid;
		public int ProcInstID
		{
			get
			{
				return m_procinstid;
			}
		}

		internal string m_processname;
		public string ProcessName
		{
			get
			{
				return m_processname;
			}
		}

		internal string m_processfolder;
		public string ProcessFolder
		{
			get
			{
				return m_processfolder;
			}
		}

		internal string m_processfullname;
		public string ProcessFullName
		{
			get
			{
				return m_processfullname;
			}
		}

		internal int m_actinstid;
		public int ActInstID
		{
			get
			{
				return m_actinstid;
			}
		}

		internal string m_actname;
		public string ActName
		{
			get
			{
				return m_actname;
			}
		}

		internal int m_eventinstid;
		public int EventInstID
		{
			get
			{
				return m_eventinstid;
			}
		}

		internal string m_eventname;
		public string EventName
		{
			get
			{
				return m_eventname;
			}
		}

		public string Platform
		{
			get
			{
				return m_platform;
			}
		}

		internal string m_folio;
		public string Folio
		{
			get
			{
				return m_folio;
			}
		}

		internal int m_actinstdestid;
		public int ActInstDestID
		{
			get
			{
				return m_actinstdestid;
			}
		}

		internal int m_procid;
		public int ProcID
		{
			get
			{
				return m_procid;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <remarks></remarks>
		public WorklistItemContext()
		{
			// If creating EventActions throws, the finally block disposes the base part before the
			// exception leaves the constructor. The caller never receives an instance it could
			// dispose.
			bool success = false;
			try
			{
				m_eventActions = new EventActions();
				success = true;
			}
			finally
			{
				if (! success)
				{
					base.Dispose(true);
				}
			}
		}

		#region IDisposable Support

		void DestroyObject()
		{
		}

		/// <summary>Releases unmanaged and - optionally - managed resources.</summary>
		/// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			// Both branches run the base Dispose in a finally block, so the base cleanup happens
			// even if DestroyObject throws.
			if (disposing)
			{
				try
				{
					DestroyObject();
					System.GC.SuppressFinalize(this);
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					DestroyObject();
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		#endregion
	}
}
