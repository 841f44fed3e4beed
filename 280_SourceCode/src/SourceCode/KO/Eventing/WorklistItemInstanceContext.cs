/*
 * Adds a client event context to a worklist item context and can be built from an existing one.
 * The copy constructor first runs the base constructor, which creates a new EventActions. It then
 * overwrites every field with the value from ctxt, m_eventActions included, so both contexts share
 * whatever objects those fields refer to.
 */
using System;
using System.Xml.XPath;
using System.Runtime.ExceptionServices;

namespace SourceCode.KO.Eventing
{
	/// <summary>
	/// This class extends the WorklistItemContext
	/// by offering the .InstanceContext object.
	/// </summary>
	/// <remarks></remarks>
	public class WorklistItemInstanceContext : WorklistItemContext
	{

		internal ClientEventContext m_clienteventcontext;
		public ClientEventContext ClientEventContext
		{
			get
			{
				return m_clienteventcontext;
			}
		}

		public WorklistItemInstanceContext()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <remarks></remarks>
		public WorklistItemInstanceContext(WorklistItemContext ctxt)
		{

			// m_clienteventcontext is not taken from ctxt. A copied context starts with a null
			// ClientEventContext until code in the assembly sets it.
			bool success = false;
			try
			{
				// Process copying
				m_dests = ctxt.m_dests;
				m_platform = ctxt.m_platform;
				m_data = ctxt.m_data;
				m_serialnumber = ctxt.m_serialnumber;
				m_procinstid = ctxt.m_procinstid;
				m_processname = ctxt.m_processname;
				m_processfolder = ctxt.m_processfolder;
				m_processfullname = ctxt.m_processfullname;
				m_actinstid = ctxt.m_actinstid;
				m_actname = ctxt.m_actname;
				m_eventinstid = ctxt.m_eventinstid;
				m_eventname = ctxt.m_eventname;
				m_folio = ctxt.m_folio;
				m_actinstdestid = ctxt.m_actinstdestid;
				m_procid = ctxt.m_procid;
				m_eventActions = ctxt.m_eventActions;
				m_instructionField = ctxt.m_instructionField;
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

		/// <summary>
		/// Only drops the reference to the client event context; that object is not disposed here.
		/// </summary>
		void DestroyObject()
		{
			if (m_clienteventcontext != null)
			{
				m_clienteventcontext = null;
			}


		}

		/// <summary>Releases unmanaged and - optionally - managed resources.</summary>
		/// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			// Base disposal runs in a finally block, so it happens even if DestroyObject throws.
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
