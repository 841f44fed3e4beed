using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Permissions;
using SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Client;

namespace SourceCode.KO
{
	// Collection of Items keyed by GUID
	[DefaultMember("Item")]
	internal class Layer : Dictionary<Guid, LayerEntry>, IDisposable
	{
		//copy of LayerElement.References & LayerElement.Imports, as aPlugin can change
		//LayerElement.Imports/References. In a Remove call, layer entries can be removed based on these changes, which is wrong.
		public List<String> m_References;
		/// <summary>
		/// Kept apart from the parent element's lists so that later changes to those lists do not
		/// change which entries a Remove call takes out.
		/// </summary>
		public List<String> m_Imports;

		public String m_Parent;

		public Layer()
			: base()
		{
			this.m_References = new List<string>();
			this.m_Imports = new List<string>();
		}

		/// <summary>
		/// Clears and drops both lists. Each list is checked for null, so a second call does
		/// nothing.
		/// </summary>
		private void DisposeCore()
		{
			if (this.m_References != null)
			{
				this.m_References.Clear();
				IDisposable id = this.m_References as IDisposable;
				if (id != null) id.Dispose();
				this.m_References = null;
			}
			if (this.m_Imports != null)
			{
				this.m_Imports.Clear();
				IDisposable id = this.m_Imports as IDisposable;
				if (id != null) id.Dispose();
				this.m_Imports = null;
			}
		}

		#region "IDisposable Members"

		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			this.DisposeCore();
		}
		/// <summary>
		/// Only managed lists are released. SuppressFinalize stops a finalizer from running after
		/// an explicit Dispose.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
