/*
 * A modal property-grid editor that opens a SmartObject search dialog for the server and port
 * found in the grid's connection group, and returns the object names picked there. The dialog is
 * created once, loaded with the current selection and reused on later edits. It is discarded when
 * server or port are missing or its load failed, so the next edit builds a new one. Dispose
 * releases the dialog, and afterwards both editor overrides throw.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Security.Permissions;
using System.ComponentModel;

using SourceCode.Common;
using SourceCode.Data.Design;
using SourceCode.Data.Properties;

namespace SourceCode.Data.Design
{
	internal sealed class SmartObjectsSelector : UITypeEditor, IDisposable
	{
		private Boolean _disposed;
		private SmartObjectsSearchForm _selectorUI;
		private readonly Object _lock = new Object();

		internal SmartObjectsSelector() : base()
		{
		}

		~SmartObjectsSelector()
		{
			Dispose(false);
		}

		/// <summary>
		/// Treats the provider as the grid item being edited, climbs two levels to the root item,
		/// then reads the named group and item. A null provider yields null.
		/// </summary>
		private static Object GetConnectionItem(IServiceProvider provider, String groupName, String itemName)
		{
			if (provider == null)
				return null;

			if (String.IsNullOrEmpty(itemName))
				throw new ArgumentNullException("itemName");

			// get the parent GridItem (the item that contains the current subobject)
			var grid = (GridItem)provider;

			// get the root GridItem
			var content = grid.Parent.Parent;

			return content.GridItems[groupName].GridItems[itemName].Value;
		}

		private SmartObjectsSearchForm GetSelectorUI(String server, Int32 port, String selectedObjects)
		{
			lock (this._lock)
			{
				if (this._selectorUI == null)
				{
					this._selectorUI = new SmartObjectsSearchForm();
					// Without a server or with a port of zero or less, the new form is discarded
					// and null is returned, so EditValue leaves the value unchanged.
					if (!(String.IsNullOrEmpty(server) || 0 >= port))
					{
						this._selectorUI.SelectedSmartObjects = selectedObjects;
						this._selectorUI.LoadSmartObjects(server, port);
					}
					else
					{
						this._selectorUI = null;
					}
				}
				else
					this._selectorUI.SelectSmartObjects(selectedObjects);

				return this._selectorUI;
			}
		}

		#region UITypeEditor Overrides

		[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
		public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
		{
			if (this._disposed)
				throw new ObjectDisposedException(this.ToString());

			if (provider != null)
			{
				var editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if (editorService == null)
					return value;

				// A missing or non-integer port becomes 0 below, which GetSelectorUI rejects.
				Int32? port = GetConnectionItem(provider, Resources.ADP_LBL_Connection, Resources.ADP_LBL_Port) as Int32?;
				var server = GetConnectionItem(provider, Resources.ADP_LBL_Connection, Resources.ADP_LBL_Server) as String;
				var selectedSmartObjects = GetConnectionItem(provider, Resources.ADP_LBL_Connection, Resources.ADP_LBL_SmartObjects) as String;
				var selector = GetSelectorUI(server, !port.HasValue ? 0 : port.Value, selectedSmartObjects);

				if (selector == null)
					return value;

				// The value changes only when the dialog closes with OK.
				if (editorService.ShowDialog(selector) == DialogResult.OK)
					value = selector.SelectedSmartObjects;

				// Reading ErrorMessage waits for the load to finish; after a failure the cached
				// dialog is dropped so the next edit retries.
				if (!String.IsNullOrEmpty(this._selectorUI.SearchTree.ErrorMessage))
					this._selectorUI = null;
			}
			return value;
		}

		[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if (this._disposed)
				throw new ObjectDisposedException(this.ToString());

			return UITypeEditorEditStyle.Modal;
		}

		#endregion UITypeEditor Overrides

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The finalizer passes false, so it only clears the reference without disposing the
		/// dialog.
		/// </summary>
		private void Dispose(Boolean disposing)
		{
			if (this._disposed)
				return;
			if (disposing)
			{
				if (this._selectorUI != null)
					this._selectorUI.Dispose();
			}
			this._selectorUI = null;
			this._disposed = true;
		}

		#endregion IDisposable implementation
	}
}
