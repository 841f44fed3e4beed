using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
	/// <summary>
	/// Root item with which an ObjectBrowserItem can initiate
	/// </summary>
	public class DataFieldRootItem : ObjectBrowserItem
	{
		#region private variables
		private Authoring.Process _process;
		#endregion


		/// <summary>
		/// Initializes a new instance of this object
		/// </summary>
		public DataFieldRootItem(ObjectBrowserPlugin plugin, Authoring.Process process)
			: base(plugin)
		{
			// set properties
			this.Text = Properties.Resources.DataBrowserDataFields;

			// set private variables
			_process = process;

			// set states
			this.ContainedTypes = new Type[] { typeof(DataFieldPart) };

		}

		/// <summary>
		/// The process reference is dropped before the base disposal runs, so the item never keeps
		/// the process alive.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			_process = null;
			base.Dispose(disposing);
		}

		#region public properties

		/// <summary>
		/// Gets the Process that this RootItem is presenting the data fields for
		/// </summary>
		public Authoring.Process Process
		{
			get
			{
				return _process;
			}
		}

		#endregion
		/// <summary>
		/// Children are added only when a process was supplied; with no process the node stays
		/// empty. The activities node comes before the process node, so it shows first.
		/// </summary>
		protected override void OnLoadItems()
		{
			if (_process != null)
			{
				//load process data fields
				AllowQuery = true;
				Items.Add(new ActivitiesRootItem(ObjectBrowserPlugin, _process, CollectionType.DataFields));

				Items.Add(new ProcessRootItem(ObjectBrowserPlugin, _process, CollectionType.DataFields));
			}
		}

		/// <summary>
		/// Um the item has neen requeested supply a menu
		/// </summary>
		public override void QueryMenu(QueryMenuEventArgs e)
		{
			e.Verbs.Add(new ObjectBrowserVerb(Resources.MenuItemText_Refresh, new EventHandler(Refresh_Click)));
		}



		private void Refresh_Click(object sender, EventArgs e)
		{
			this.Refresh();
		}
	}
}
