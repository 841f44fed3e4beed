/*
 * Node for one dependency of a process, supporting dragging, a child list of its return
 * properties, and Refresh, Edit and Remove menu commands. For a smart-format dependency, the drag
 * data is a ComplexTypeReferenceFieldPart built from cloned properties and written to a stream.
 * Otherwise, or on any exception, the drag data is null. OnLoadItems lists the returns and
 * collapses structured ones that share a first dotted segment into one child. Remove runs inside a
 * designer transaction when a designer host is available, so the change can be undone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Framework.Design;
using SourceCode.Framework;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
	/// <summary>
	/// Provides a shortcut in the Data Browser to show properties for a process dependency as well as drag and menu operations
	/// </summary>
	public class ReferenceItem : ObjectBrowserItem
	{
		#region ctor
		/// <summary>
		/// All three verbs are created in InitializeItem and reused on every menu query.
		/// </summary>
		private ObjectBrowserVerb _menuRefresh, _menuEdit, _menuRemove;
		private ProcessDependency _processDependency;
		private Process _process;

		/// <summary>
		/// Initializes a new instance of this object
		/// </summary>
		public ReferenceItem(ObjectBrowserPlugin plugin, Process process, ProcessDependency dependency)
			: base(plugin)
		{
			Text = dependency.Name;
			_processDependency = dependency;
			_process = process;
			InitializeItem();
		}
		#endregion 
		#region interface

		#region IDragItem
		public object GetDragData()
		{
			return DragData;
		}

		#endregion

		/// <summary>
		/// Gets the dependancy that this item represents
		/// </summary>
		internal ProcessDependency Dependancy
		{
			get { return _processDependency; }
		}
		#endregion
		public override string DragDataFormat
		{
			get
			{
				return ClipBoardFormats.CF_PersistableObjectFormat;
			}
		}
		/// <summary>
		/// Scratch list of structured-return prefixes, used only during one OnLoadItems run and
		/// reset to null afterwards so the next load starts empty.
		/// </summary>
		private List<string> _canAddProperties;
		public override object DragData
		{
			get
			{
				try
				{
					// Works on a clone so the drag payload does not share objects with the live
					// dependency.
					K2FieldPart clonePart = _processDependency.Property.Clone<K2FieldPart>();
					if (_processDependency.Property is ISmartFormat)
					{

						SmartFormatProperties sfp = (clonePart as ISmartFormat).Properties.Clone<SmartFormatProperties>();
						return new ComplexTypeReferenceFieldPart(_processDependency.Name, sfp).CloneToStream();
					}
					// Dependencies that are not smart-format yield no drag data, and any exception
					// also yields null instead of propagating.
					return null;
				}
				catch (Exception)
				{
					return null;
				}
			}
		}


		#region menu handling
		/// <summary>
		/// Um the item has neen requeested supply a menu
		/// </summary>
		public override void QueryMenu(QueryMenuEventArgs e)
		{
			e.Verbs.Add(_menuRefresh);
			e.Verbs.Add(_menuEdit);
			e.Verbs.Add(_menuRemove);
		}

		protected override void OnLoadItems()
		{
			base.OnLoadItems();

			if (_processDependency.Property is ISmartFormat)
			{
				foreach (Return ret in (_processDependency.Property as ISmartFormat).Properties.Returns.Values)
				{
					if (CanAddProperty(ret))
					{
						Items.Add(new ReturnProperty(ObjectBrowserPlugin, _processDependency, ret));
					}
				}
			}
			_canAddProperties = null;
		}

		/// <summary>
		/// Structure, Table and Serializable returns are deduplicated by their name up to the first
		/// dot; for example, "Address.Street" is added and records "Address", so a later
		/// "Address.City" is skipped. All other types are always added, and Enum.Parse throws if
		/// the type string names no PropertyType.
		/// </summary>
		private bool CanAddProperty(Return returnProp)
		{
			bool add = true;

			PropertyType propType = (PropertyType)Enum.Parse(typeof(PropertyType), returnProp.Type);
			if (propType == PropertyType.Structure || propType == PropertyType.Table || propType == PropertyType.Serializable)
			{
				string[] propParts = returnProp.Name.Split('.');
				if (_canAddProperties == null)
				{
					_canAddProperties = new List<string>();
				}
				if (_canAddProperties.Contains(propParts[0]))
				{
					add = false;
				}
				else
				{
					_canAddProperties.Add(propParts[0]);
				}
			}
			return add;
		}

		private void Refresh_Click(object sender, EventArgs e)
		{
			this.Refresh();
		}

		/// <summary>
		/// The transaction is null when the process gives no designer host; a using block accepts
		/// null, and the null checks below guard Commit and Cancel.
		/// </summary>
		private void Remove_Click(object sender, EventArgs e)
		{
			// create the transaction
			using (DesignerTransaction transaction = DataPluginHelper.CreateDesignerTransaction(DataPluginHelper.GetDesignerHostFromObject(_process), String.Format("{0} Reference Item '{1}'", Resources.MenuItemText_Remove, _processDependency.Name)))
			{

				try
				{
					_process.Dependencies.Remove(_processDependency);
					if (Parent != null)
					{
						// Refreshing the parent rebuilds the sibling list so the removed reference
						// disappears.
						Parent.Refresh();
					}

					if (transaction != null)
					{
						// commit changes  
						transaction.Commit();
					}
				}
				catch (Exception ex)
				{
					if (transaction != null)
					{
						// abort changes
						transaction.Cancel();
                    }
                    // Rethrown after the transaction is cancelled.
                    throw ex;
				}
			}
		}

		private void Edit_Click(object sender, EventArgs e)
		{
			// attempt to show the wizard
			DataPluginHelper.ShowReferencesWizard(_process, ObjectBrowserPlugin.WindowHandle, _processDependency);

			if (Parent != null)
			{
				// The parent is refreshed after the wizard whatever its outcome.
				Parent.Refresh();
			}
		}

		#endregion
		#region Private helper functions

		/// <summary>
		/// Querying for children is allowed only for a smart-format dependency with at least one
		/// return.
		/// </summary>
		private void InitializeItem()
		{
			AllowDrag = true;
			if (Dependancy.Property is ISmartFormat)
			{
				if ((_processDependency.Property as ISmartFormat).Properties.Returns.Values.Count > 0)
				{
					AllowQuery = true;
				}
				else
				{
					AllowQuery = false;
				}
			}
			else
			{
				AllowQuery = false;
			}
			_menuRefresh = new ObjectBrowserVerb(Resources.MenuItemText_Refresh, new EventHandler(Refresh_Click));
			_menuEdit = new ObjectBrowserVerb(Resources.MenuItemText_Edit, new EventHandler(Edit_Click));
			_menuRemove = new ObjectBrowserVerb(Resources.MenuItemText_Remove, new EventHandler(Remove_Click));
		}
		#endregion
	}
}
