/*
 * Node that lists the XML fields of one process and offers an Add menu for new ones. OnLoadItems
 * builds one child per existing XML field. The process's AnyItemAdded event then appends a child
 * for each XmlField added afterwards, with no check for an existing child of the same name. The
 * Add menu opens the XML field add form in a modal window without starting an undo transaction.
 * The event handler is removed when the context changes and on dispose.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
	/// <summary>
	/// Root item with which an ObjectBrowserItem can initiate
	/// </summary>
	public class ProcessXmlFieldsRootItem : ObjectBrowserItem
	{
		#region private variables

		/// <summary>
		/// The constructor reads process.Name before storing it, so a null process throws there.
		/// </summary>
		private Process _process;
		#endregion


		/// <summary>
		/// Initializes a new instance of this object
		/// </summary>
		public ProcessXmlFieldsRootItem(ObjectBrowserPlugin plugin, Process process)
			: base(plugin)
		{
			// set properties
			this.Text = process.Name;

			// set private variables
			_process = process;

			// register items
			_process.AnyItemAdded += new EventHandler<ItemChangeEventArgs>(OnProcessAnyItemAdded);

			// set menus
			_mnuAdd = new ObjectBrowserVerb(Resources.MenuItemText_Add, new EventHandler(this.Add_Click));

		}

		/// <summary>
		/// Accepts only XmlField items whose sender is a Process, and appends a new child on each
		/// such event.
		/// </summary>
		void OnProcessAnyItemAdded(object sender, ItemChangeEventArgs e)
		{
			if ((sender != null) && (sender is Process) && (e.Item is XmlField))
			{
				Items.Add(new XmlFieldItem(ObjectBrowserPlugin, e.Item as XmlField));
			}
		}

		#region Menu Handling

		/// <summary>
		/// Runs the same window steps as Add_Click.
		/// </summary>
		private void OnMenuAddClick(object sender, MenuItemClickEventArgs e)
		{
            XmlFieldAddEditForm3 page = new XmlFieldAddEditForm3(_process);
            var xfWindow = VisualDesigners.WizardHost.ModalWindow.ShowModalWindow(ObjectBrowserPlugin.WindowHandle, page, new System.Windows.Size(440, 380), false);
            page.ThisWindow = xfWindow;
            xfWindow.SetTitle(Resources.FormTitleAdd_XmlFieldAddEditForm);
            xfWindow.IsDefaultButtonBehaviourEnabled = true;
            xfWindow.CreateButtonArea(true);
            xfWindow.ShowButton(SourceCode.Framework.ModalWindowButtonTypes.OK);
            xfWindow.ShowButton(SourceCode.Framework.ModalWindowButtonTypes.Cancel);
            xfWindow.Show();
		}
		#endregion
		/// <summary>
		/// Adds one child per XML field currently on the process.
		/// </summary>
		protected override void OnLoadItems()
		{
			foreach (XmlField xf in _process.XmlFields)
			{
				Items.Add(new XmlFieldItem(ObjectBrowserPlugin, xf));
			}
		}

		/// <summary>
		/// Um the item has neen requeested supply a menu
		/// </summary>
		private ObjectBrowserVerb _mnuAdd;
		public override void QueryMenu(QueryMenuEventArgs e)
		{
			e.Verbs.Add(_mnuAdd);
		}
		#region Menu items

		/// <summary>
		/// Opens the form at 440 by 380 with OK and Cancel buttons; the page gets a reference to
		/// its window before Show.
		/// </summary>
		private void Add_Click(object sender, EventArgs e)
		{
            XmlFieldAddEditForm3 page = new XmlFieldAddEditForm3(_process);
            var xfWindow = VisualDesigners.WizardHost.ModalWindow.ShowModalWindow(ObjectBrowserPlugin.WindowHandle, page, new System.Windows.Size(440, 380), false);
            page.ThisWindow = xfWindow;
            xfWindow.SetTitle(Resources.FormTitleAdd_XmlFieldAddEditForm);
            xfWindow.IsDefaultButtonBehaviourEnabled = true;
            xfWindow.CreateButtonArea(true);
            xfWindow.ShowButton(SourceCode.Framework.ModalWindowButtonTypes.OK);
            xfWindow.ShowButton(SourceCode.Framework.ModalWindowButtonTypes.Cancel);
            xfWindow.Show();
		}
		#endregion

		#region Dispose

		/// <summary>
		/// Detaches the added-item handler only when the context actually changes.
		/// </summary>
		protected override void OnContextChanged(object oldContext, object newContext)
		{
			base.OnContextChanged(oldContext, newContext);

			if (oldContext != newContext)
			{
				if (_process != null)
				{
					_process.AnyItemAdded -= OnProcessAnyItemAdded;
				}
			}
		}

		/// <summary>
		/// The handler is removed only when disposing, but both fields are cleared in every case.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_process != null)
				{
					_process.AnyItemAdded -= OnProcessAnyItemAdded;
				}
			}
			_mnuAdd = null;
			_process = null;
			base.Dispose(disposing);
		}
		#endregion
	}
}
