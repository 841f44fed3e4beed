/*
 * Represents a line between a start activity and a finish activity, with its outcome, as an object
 * reachable through remoting. Name, Description and MetaData return an empty string in place of
 * null. The constructor is internal, so only this assembly creates lines and fills their fields.
 * Disposal drops the held references and disconnects the object so remote callers can no longer
 * reach it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using SourceCode.Data;
using System.Runtime.ExceptionServices;

namespace SourceCode.KO
{
	public class Line : System.MarshalByRefObject, IDisposable
	{

		internal int m_ID = 0;
		internal string m_Name = null;
		public string Name
		{
			get
			{
				return m_Name ?? string.Empty;
			}
		}
		internal string m_Description = null;
		public string Description
		{
			get
			{
				return m_Description ?? string.Empty;
			}
		}
		internal string m_MetaData = null;
		public string MetaData
		{
			get
			{
				return m_MetaData ?? string.Empty;
			}
		}

		internal System.Guid m_LineRule = Guid.Empty;
		internal System.Guid m_Exception = Guid.Empty;

		internal Activity m_Start = null;
		public Activity StartActivity
		{
			get
			{
				return m_Start;
			}
		}

		internal Activity m_Finish = null;
		public Activity FinishActivity
		{
			get
			{
				return m_Finish;
			}
		}

		internal Outcome m_Outcome;
		public Outcome Outcome
		{
			get
			{
				return m_Outcome;
			}
		}

		internal Line()
		{
		}

		/// <summary>
		/// Returning null gives an infinite lease, so a marshaled Line stays alive until it is
		/// disconnected. When K2Server.m_MakeUseOfLeases is set, the default lease applies instead.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases)
			{
				return base.InitializeLifetimeService();
			}
			return null;
		}

		#region IDisposable Support

		void DestroyObject()
		{
			//
			// Dereference objects held by this object
			//
			if (m_Start != null)
			{
				m_Start = null;
			}
			if (m_Finish != null)
			{
				m_Finish = null;
			}
			if (m_Outcome != null)
			{
				m_Outcome = null;
			}
			// After Disconnect, remote proxies to this object fail on their next call.
			RemotingServices.Disconnect(this);
		}

		/// <summary>Releases unmanaged and - optionally - managed resources.</summary>
		/// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DestroyObject();
				System.GC.SuppressFinalize(this);
			}
			else
			{
				DestroyObject();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		#endregion
	}
}
