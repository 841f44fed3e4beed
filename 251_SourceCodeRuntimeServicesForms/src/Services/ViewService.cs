/*
 * Specializes the generic form/view service for views by supplying the imported view factory and
 * the View instance namespace, item type and base type. It handles View plus its Source, Field,
 * Control and Parameter types. Cache expiry is extended so that view-related entries in the forms
 * session cache are cleared after the base expiry runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Framework.Serialization;
using SourceCode.Logging;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.SmartObjects.Authoring;
using System.ComponentModel.Composition;
using SourceCode.Serialization;
using SourceCode.Runtime.Services.Forms.Properties;

namespace SourceCode.Runtime.Services.Forms.Services
{
	[RuntimeServiceExport]
	[HandlesType("View", "urn:SourceCode/SmartForms", HandlesTypeFlags.All)]
	[HandlesType("Source", "urn:SourceCode/SmartForms")]
	[HandlesType("Field", "urn:SourceCode/SmartForms")]
	[HandlesType("Control", "urn:SourceCode/SmartForms")]
	[HandlesType("Parameter", "urn:SourceCode/SmartForms")]
	[HandlesType("urn:SourceCode/SmartForms/View")]
	public class ViewService : BaseFormViewService<View, ViewInfo, IViewFactory>, System.IDisposable
	{
		#region Fields

		/// <summary>
		/// Filled by MEF through the Import attribute and exposed through Factory; null after
		/// dispose.
		/// </summary>
		[Import(typeof(IViewFactory))]
		IViewFactory _factory;

		bool disposed;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewService"/> class.
		/// </summary>
		public ViewService()
		{
		}
		#endregion

		#region Overrides

		internal override IViewFactory Factory
		{
			get { return _factory; }
		}

		internal override string InstanceNamespace
		{
			get { return "urn:SourceCode/SmartForms/View"; }
		}

		internal override string InstanceItemType
		{
			get { return "View"; }
		}

		internal override TypeRef InstanceBaseType
		{
			get { return Constants.BaseTypes.ViewBaseType; }
		}

		/// <summary>
		/// After the base expiry, all three view-related session caches are emptied completely.
		/// </summary>
		public override void ExpireAll()
		{
			base.ExpireAll();
			this._formsSessionCache.SmartObjectPropertiesRef.Clear();
			this._formsSessionCache.AuthoringView.Clear();
			this._formsSessionCache.ManagementViewInfo.Clear();
		}

		public override void ExpireItem(ITypedItem item)
		{
			base.ExpireItem(item);
			if(item != null)
			{
				// The SmartObject property cache is cleared in full whatever the item is, not only
				// entries for this view.
				this._formsSessionCache.SmartObjectPropertiesRef.Clear();
				// The cache is keyed by the view Guid as a string, so the Guid is looked up by
				// name first; with no match FirstOrDefault gives Guid.Empty and nothing is
				// removed. Only the first view with that name is removed.
				var vg = this._formsSessionCache.AuthoringView.Where(av => av.Value.Name == item.Name).Select(av=>av.Value.Guid).FirstOrDefault();
				if(vg != Guid.Empty){this._formsSessionCache.AuthoringView.Remove(vg.ToString());}
				// Same name-to-Guid lookup and removal for the management view info cache.
				var mg = this._formsSessionCache.ManagementViewInfo.Where(av => av.Value.Name == item.Name).Select(av => av.Value.Guid).FirstOrDefault();
				if(mg != Guid.Empty){this._formsSessionCache.ManagementViewInfo.Remove(mg.ToString());}
			}
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Releases all resources used by this <see cref="System.ComponentModel.Component"/>.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Guards the reset so repeated calls are harmless; base.Dispose still runs each time.
			if(!this.disposed)
			{
				this._factory = null;

				this.disposed = true;
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
