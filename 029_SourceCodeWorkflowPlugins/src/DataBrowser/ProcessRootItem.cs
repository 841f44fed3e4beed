/*
 * Node that shows either the data fields or the XML fields of one process, chosen by the
 * CollectionType given to the constructor. The constructor subscribes to the process's item-added,
 * item-removed and property-changed events, so the child list stays in step without a full reload.
 * Added fields of the matching kind become new children unless a child with the same text already
 * exists. Removed fields drop their child. A rename changes this node's text, and any other
 * property change triggers a full Refresh. The Add menu opens a modal add form for the node's
 * collection kind under an undo transaction on the process. The event handlers are detached on a
 * context change and on dispose.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
	/// <summary>
	/// Provides a link in the Data Browser to shortcut process data and xml fields
	/// </summary>
	public class ProcessRootItem : ObjectBrowserItem
	{
		#region private variables
		/// <summary>
		/// Must be non-null after construction; the constructor dereferences it right away.
		/// </summary>
		private Process _process;
		/// <summary>
		/// Selects the images, which children are loaded, which additions are accepted and which
		/// add form the menu opens.
		/// </summary>
		private CollectionType _type;
		#endregion

		#region ctor
		/// <summary>
		/// Initializes a new instance of this object
		/// </summary>
		public ProcessRootItem(ObjectBrowserPlugin plugin, Process process, CollectionType type)
			: base(plugin)
		{
			// A null process falls back to the Process containing the plugin's top-most parent;
			// this requires the plugin to be a DataBrowserPlugin.
			_process = process ?? DataBrowserPlugin.FindContainer<Process>((plugin as DataBrowserPlugin).TopMostParent);

			// set properties
			Text = _process.Name;
			_type = type;

            // process event
            _process.ItemAdded += new EventHandler<ItemChangeEventArgs>(OnProcessItemAdded);
            _process.ItemRemoved += new EventHandler<ItemChangeEventArgs>(OnProcessItemRemoved);
			_process.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(_process_PropertyChanged);

			// Collection types other than these two leave both images unset.
			switch (_type)
			{
				case CollectionType.DataFields:
					Image = new ObjectBrowserImage(Resources.ProcessDF_Open);
					this.CollapsedImage = new ObjectBrowserImage(Resources.ProcessDF);
					break;
				case CollectionType.XmlFields:
					Image = new ObjectBrowserImage(Resources.ProcessXML_Open);
					this.CollapsedImage = new ObjectBrowserImage(Resources.XmlDataCollection_closed);
					break;
			}

			// Built once here and returned unchanged by every QueryMenu call.
			_mnuAdd = new ObjectBrowserVerb(Resources.MenuItemText_Add, new EventHandler(this.Add_Click));
		}
		#endregion


		/// <summary>
		/// Gets the Process collection type this represents
		/// </summary>
		public CollectionType Type
		{
			get
			{
				return _type;
			}
		}

		/// <summary>
		/// Null when the plugin is not a DataBrowserPlugin.
		/// </summary>
		private DataBrowserPlugin DataBrowserPlugin
		{
			get
			{
				return this.ObjectBrowserPlugin as DataBrowserPlugin;
			}
		}

		/// <summary>
		/// Depth-first search with a case-sensitive Text match: it checks the item itself, then
		/// each child, then recurses into children that have their own children, and returns the
		/// first hit or null.
		/// </summary>
		private ObjectBrowserItem FindObjectBrowserItem(ObjectBrowserItem item, string name)
		{
			// test if this is the direct child already
			if (item.Text.Equals(name))
			{
				return item;
			}

			// test if there are some children
			if (item.Items.Count > 0)
			{

				foreach (ObjectBrowserItem dfi in item.Items)
				{
					if (dfi.Text.Equals(name))
					{
						return dfi;
					}
					if (dfi.Items.Count > 0)
					{
						ObjectBrowserItem found = FindObjectBrowserItem(dfi, name);
						if (found != null)
						{
							return found;
						}
					}
				}

			}

			return null;
		}

		#region object process events
        /// <summary>
        /// Handles both DataField and XmlField removals regardless of _type; it matches a child by
        /// comparing its wrapped field to the removed one with ==.
        /// </summary>
        private void OnProcessItemRemoved(object sender, ItemChangeEventArgs e)
        {
            if (e.Item != null)
            {
                //Check if it belongs to this process
                if (e.Item is DataField || e.Item is XmlField)
                {
                    IObjectBrowserItem obiRemove = null;
                    foreach (IObjectBrowserItem obi in Items)
                    {
                        if (e.Item is DataField)
                        {
                            DataFieldItem dfi = obi as DataFieldItem;
                            if (dfi != null && dfi.DataField == e.Item as DataField)
                            {
                                obiRemove = obi;
                                break;
                            }
                        }
                        else
                        {
                            XmlFieldItem xfi = obi as XmlFieldItem;
                            if (xfi != null && xfi.XmlField == e.Item as XmlField)
                            {
                                obiRemove = obi;
                                break;
                            }
                        }
                    }

                    Items.Remove(obiRemove as ObjectBrowserItem);

                }
            }
        }

		/// <summary>
		/// Duplicates are detected by a case-sensitive match of child Text against the field Name;
		/// for example, adding a field "Amount" while a child "Amount" exists is ignored.
		/// </summary>
		private void OnProcessItemAdded(object sender, ItemChangeEventArgs e)
		{

			// check if this data field was added to the process
			if (e.Item is DataField && _type == CollectionType.DataFields)
			{

				// test if this object already exists
				foreach (object o in Items)
				{
					// The cast assumes every child implements IObjectBrowserItem.
					if (((IObjectBrowserItem)o).Text.Equals((e.Item as DataField).Name))
					{
						return;
					}
				}

				DataFieldItem dfi = new DataFieldItem(ObjectBrowserPlugin, e.Item as DataField);
				Items.Add(dfi, true);

			}
			// check if this is an xml field
			else if (e.Item is XmlField && _type == CollectionType.XmlFields)
			{
				// test if this object already exists
				foreach (object o in Items)
				{
					if (((IObjectBrowserItem)o).Text.Equals((e.Item as XmlField).Name))
					{
						return;
					}
				}

				XmlFieldItem xfi = new XmlFieldItem(ObjectBrowserPlugin, e.Item as XmlField);
				Items.Add(xfi, true);

			}

		}

		/// <summary>
		/// The property name is lowercased before comparing, so "Name" and "NAME" both count as a
		/// rename.
		/// </summary>
		private void _process_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.ToLower().Equals("name"))
			{
				// The as cast gives null Text if NewValue is not a string.
				this.Text = e.NewValue as string;
			}
			else
			{
				// Any other process property change reloads all children.
				Refresh();
			}
		}
		#endregion 
		#region public properties

		/// <summary>
		/// Gets the Process that this RootItem is presenting the data fields for
		/// </summary>
		public Process Process
		{
			get
			{
				return _process;
			}
		}

		#endregion

		/// <summary>
		/// Collection types other than these two load no children.
		/// </summary>
		protected override void OnLoadItems()
		{
			switch (_type)
			{
				case CollectionType.DataFields:
					foreach (DataField df in _process.DataFields)
					{
                        DataFieldItem dfi = new DataFieldItem(ObjectBrowserPlugin, df);
                        Items.Add(dfi, true);
					}
					break;
				case CollectionType.XmlFields:
					foreach (XmlField dfi in _process.XmlFields)
					{
                        XmlFieldItem xfi = new XmlFieldItem(ObjectBrowserPlugin, dfi);
                        Items.Add(xfi, true);
					}
					break;
			}
		}
        #region Menu items

        private ObjectBrowserVerb _mnuAdd;
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            e.Verbs.Add(_mnuAdd);
        }
        private void Add_Click(object sender, EventArgs e)
        {
            switch (_type)
            {
                case CollectionType.DataFields:
                    // The page receives its host window so it can close it; the window is fully
                    // configured before Show is called.
                    DataFieldAddEditForm3 page1 = new DataFieldAddEditForm3(_process);
                    var dfWindow = VisualDesigners.WizardHost.ModalWindow.ShowModalWindow(ObjectBrowserPlugin.WindowHandle, page1, new System.Windows.Size(440, 380), false);
                    page1.thisWindows = dfWindow;
                    dfWindow.SetTitle(Resources.FormTitleAdd_DataFieldAddEditForm);
                    // Ties the form's edits to an undo transaction on this process.
                    dfWindow.EnabledUndoTransaction(_process);
                    dfWindow.IsDefaultButtonBehaviourEnabled = true;
                    dfWindow.CreateButtonArea(true);
                    dfWindow.ShowButton(SourceCode.Framework.ModalWindowButtonTypes.OK);
                    dfWindow.ShowButton(SourceCode.Framework.ModalWindowButtonTypes.Cancel);
                    dfWindow.Show();
                    break;
                case CollectionType.XmlFields:
                    XmlFieldAddEditForm3 page = new XmlFieldAddEditForm3(_process);
                    var xfWindow = VisualDesigners.WizardHost.ModalWindow.ShowModalWindow(ObjectBrowserPlugin.WindowHandle, page, new System.Windows.Size(440, 380), false);
                    page.ThisWindow = xfWindow;
                    xfWindow.SetTitle(Resources.FormTitleAdd_XmlFieldAddEditForm);
                    xfWindow.EnabledUndoTransaction(_process);
                    xfWindow.IsDefaultButtonBehaviourEnabled = true;
                    xfWindow.CreateButtonArea(true);
                    xfWindow.ShowButton(SourceCode.Framework.ModalWindowButtonTypes.OK);
                    xfWindow.ShowButton(SourceCode.Framework.ModalWindowButtonTypes.Cancel);
                    xfWindow.Show();
                    break;

            }

        }
        #endregion
        #region Dispose

        /// <summary>
        /// Detaches only when the context really changes; removing a new delegate instance works
        /// because delegate equality compares target and method.
        /// </summary>
        protected override void OnContextChanged(object oldContext, object newContext)
		{
			base.OnContextChanged(oldContext, newContext);

			if (oldContext != newContext)
			{

				if (_process != null)
				{
					// disconnect event handlers
					_process.ItemAdded -= new EventHandler<ItemChangeEventArgs>(OnProcessItemAdded);
                    _process.ItemRemoved -= new EventHandler<ItemChangeEventArgs>(OnProcessItemRemoved);
                    _process.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(_process_PropertyChanged);
				}
			}
		}

		/// <summary>
		/// Handlers are detached and fields cleared only on an explicit dispose.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// unsubscribe from application events
				if (_process != null)
				{
					// disconnect event handlers
					_process.ItemAdded -= new EventHandler<ItemChangeEventArgs>(OnProcessItemAdded);
                    _process.ItemRemoved -= new EventHandler<ItemChangeEventArgs>(OnProcessItemRemoved);
                    _process.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(_process_PropertyChanged);
				}
				_process = null;
				_mnuAdd = null;
			}
			base.Dispose(disposing);
		}
		#endregion
	}
}
