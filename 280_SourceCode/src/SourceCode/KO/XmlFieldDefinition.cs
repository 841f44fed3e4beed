/*
 * Holds the definition of an XML field: its name, value, metadata, schema, XSL, category and
 * flags. It is a remoting object filled through its internal fields and read through get-only
 * properties. Disposing it only disconnects it from remoting.
 */
using System;
using SourceCode.Logging;

namespace SourceCode.KO
{
	public class XmlFieldDefinition : MarshalByRefObject, IDisposable
	{
		internal string m_Name;
		internal string m_Value;
		internal string m_MetaData;
		internal string m_Schema;
		internal string m_Xsl;
		internal bool m_Audit;
		internal bool m_OnDemand;
		internal string m_Category;
		internal bool m_Hidden;

		public string Name
		{
			[System.Diagnostics.DebuggerStepThrough()]
			get { return m_Name; }
		}

		public string Value
		{
			[System.Diagnostics.DebuggerStepThrough()]
			get { return m_Value; }
		}

		public string MetaData
		{
			[System.Diagnostics.DebuggerStepThrough()]
			get { return m_MetaData; }
		}

		public string Schema
		{
			[System.Diagnostics.DebuggerStepThrough()]
			get { return m_Schema; }
		}

		public string Xsl
		{
			[System.Diagnostics.DebuggerStepThrough()]
			get { return m_Xsl; }
		}

		public string Category
		{
			[System.Diagnostics.DebuggerStepThrough()]
			get { return m_Category; }
		}

		public bool Hidden
		{
			[System.Diagnostics.DebuggerStepThrough()]
			get { return m_Hidden; }
		}

		/// <summary>
		/// Returning null while leases are off keeps the remoted definition alive indefinitely;
		/// otherwise the default lease applies.
		/// </summary>
		public override object InitializeLifetimeService() 
		{ 
			if (K2Server.m_MakeUseOfLeases)
				return base.InitializeLifetimeService();
			else
				return null;
		}

		/// <summary>
		/// Sets nothing, so every field stays null or false until code inside the assembly assigns
		/// it.
		/// </summary>
		internal XmlFieldDefinition()
		{
		}

#region "Dispose logic for XmlFieldDefinition and its members"
		private void DisposeManaged()
		{
			ReleaseMembers();

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// No fields are released. Disconnecting only stops remote access, so existing proxies stop
		/// working.
		/// </summary>
		private void ReleaseMembers()
		{
			System.Runtime.Remoting.RemotingServices.Disconnect(this);
		}
#endregion

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeManaged();				
			}
			else
				ReleaseMembers();
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}//eoc
}//eon
