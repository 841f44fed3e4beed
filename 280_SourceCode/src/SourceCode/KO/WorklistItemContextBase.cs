using System;

namespace SourceCode.KO
{
	/// <summary>
	/// Remotable view of a worklist item; fields are set only by the internal constructors, so
	/// remote clients see read-only values.
	/// </summary>
	public class WorklistItemContextBase : MarshalByRefObject, IWorklistItemContextBase, IDisposable
	{
		#region Internal Variables
		internal string m_data;
		internal string m_serialnumber;
		internal string m_instructionField;
		internal EventActions m_eventActions;
		#endregion

		#region IWorklistItemContextBase Members
		public virtual string InstructionField { get { return m_instructionField; } }
		/// <summary>
		/// The serial number of the Worklist item
		/// </summary>
		public virtual string SerialNumber { get { return m_serialnumber; } }
		/// <summary>
		/// Data that was attached to the Worklist Item
		/// </summary>
		public virtual string Data { get { return m_data; } }
		/// <summary>
		/// These events will be automatically acted upon by the Hosting Server. It will remove the Worklist Item 
		/// when it detects the action on the data queue.
		/// </summary>
		public virtual EventActions EventActions { get { return m_eventActions; } }
		#endregion
		/// <summary>
		/// Constructor
		/// </summary>
		internal WorklistItemContextBase(string serialNumber, string data, string instructionField)
		{
			m_serialnumber = serialNumber;
			m_data = data;
			m_instructionField = instructionField;
			m_eventActions = new EventActions();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		internal WorklistItemContextBase()
		{
			m_eventActions = new EventActions();
		}

		#region MarshalByRefObject
		/// <summary>
		/// When leases are switched off, returning null gives the object an infinite remote
		/// lifetime, so it stays reachable until Dispose disconnects it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases)
				return base.InitializeLifetimeService();
			else
				return null;//make the remote lifetime infinite
		}
		#endregion

		#region IDisposable Members
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
		#region IK2BaseObject Members
		void internalDispose()
		{
			internalDispose(true);
			GC.SuppressFinalize(this);
		}

		void internalDispose(Boolean disposing)
		{

			// Disconnecting stops remoting from serving further calls on this object; it does not
			// release any field.
			System.Runtime.Remoting.RemotingServices.Disconnect(this);
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Both branches end in the same Disconnect, so disposing and finalizer-style calls behave
		/// alike apart from SuppressFinalize.
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				internalDispose();
			}
			else
			{
				internalDispose(false);
			}

		}

		#endregion
	}
}
