/*
 * Top-level data browser node that follows the plugin's context and builds its children from the
 * process or processes it finds there. The constructor subscribes to the plugin's ContextChanged
 * event, and the handler rebuilds the _process array. When exactly one process is held,
 * OnLoadItems adds five category children directly. When several are held, it adds one nested
 * DataRootItem per process, pins each to its process with OverrideContext and loads it straight
 * away. The context menu offers a toggle for the "System" field category whose check mark is read
 * from the plugin each time the menu opens.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.ItemReferences;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
	/// <summary>
	/// Root item with which an ObjectBrowserItem can initiate
	/// </summary>
	public class DataRootItem : ObjectBrowserItem, IDisposable
	{
		#region private variables
		/// <summary>
		/// Used both as the dictionary key and as the verb's Description, which the click handler
		/// hands back to the plugin.
		/// </summary>
		private const string SYSTEM_CATEGORY = "System";
		/// <summary>
		/// One verb per category, built once and reused on every menu query; only its Checked state
		/// is updated.
		/// </summary>
		Dictionary<string, ObjectBrowserVerb> _categoryMenuItems = new Dictionary<string, ObjectBrowserVerb>();
		/// <summary>
		/// Stays null until the first context change, in which case OnLoadItems adds no children of
		/// its own.
		/// </summary>
		private Process[] _process;
		#endregion


		/// <summary>
		/// Initializes a new instance of this object
		/// </summary>
		public DataRootItem(ObjectBrowserPlugin plugin, string name)
			: base(plugin)
		{

			// set properties
			this.Text = name;
			// Removed again in Dispose so the plugin's event does not keep this item alive.
			ObjectBrowserPlugin.ContextChanged += new EventHandler<ContextChangedEventArgs>(OnPluginContextChanged);

			// set states
			this.ContainedTypes = new Type[] { typeof(DataFieldPart), typeof(XmlFieldPart), typeof(ComplexTypeReferenceFieldPart) };

			LoadFieldCategoryMenus();
		}

		/// <summary>
		/// The as cast gives null when the plugin is some other ObjectBrowserPlugin type.
		/// </summary>
		private DataBrowserPlugin DataBrowserPlugin
		{
			get { return this.ObjectBrowserPlugin as DataBrowserPlugin; }
		}

		private void LoadFieldCategoryMenus()
		{
			// The Description carries the category key so one shared click handler can serve every
			// category verb.
			_categoryMenuItems.Add(SYSTEM_CATEGORY, new ObjectBrowserVerb(Resources.MenuItemText_ShowCategoryFields, new EventHandler(this.ShowCategory_Click))
			                                        	{
			                                        		Description = SYSTEM_CATEGORY
			                                        	});
		}

		/// <summary>
		/// Um the item has neen requeested supply a menu
		/// </summary>
		public override void QueryMenu(QueryMenuEventArgs e)
		{
            foreach (string categoryKey in _categoryMenuItems.Keys)
            {
                // Re-read on every menu query because the visibility can be toggled elsewhere
                // between menus.
                _categoryMenuItems[categoryKey].Checked = this.DataBrowserPlugin.IsFieldCategoryVisible(categoryKey);
                e.Verbs.Add(_categoryMenuItems[categoryKey]);
            }
		}

		private void ShowCategory_Click(object o, EventArgs e)
		{
            // The sender is the clicked verb, and its Description is the category key to toggle.
            this.DataBrowserPlugin.ToggleFieldCategoryVisibility((o as ObjectBrowserVerb).Description);
		}

		private void OnPluginContextChanged(object sender, ContextChangedEventArgs e)
		{
			// GetType is compared exactly, so a string[] or any other array type takes the else
			// branch instead.
			if (e.Context != null && e.Context.GetType() == typeof(object[]))
			{
				_process = new Process[(e.Context as object[]).Length];
				int loop = 0;
				foreach (object p in (e.Context as object[]))
				{
					// Elements that are not Process become null entries, keeping positions aligned
					// with the context array.
					_process[loop] = p as Process;
					loop++;
				}
			}
			else
			{
				// Falls back to a single-element array from the Process containing the plugin's
				// top-most parent; that element can be null if none is found.
				_process = new Process[] { DataBrowserPlugin.FindContainer<Process>((ObjectBrowserPlugin as DataBrowserPlugin).TopMostParent) };
			}
		}

		#region public properties

		/// <summary>
		/// Pins a nested item to one process; its constructor also subscribed to ContextChanged, so
		/// a later context change replaces this value.
		/// </summary>
		private void OverrideContext(Process context)
		{
			_process = new Process[1];
			_process[0] = context;
		}
        protected override void OnLoadItems()
        {
            
            // Example: a context of three processes skips this branch and produces three nested
            // DataRootItems named after each process, each holding these five category children.
            if (_process != null && _process.Length == 1)
            {
                this.Items.Add(new DataFieldRootItem(this.ObjectBrowserPlugin, _process[0]));
                this.Items.Add(new XmlFieldsRootItem(this.ObjectBrowserPlugin, _process[0]));
                this.Items.Add(new AssociationsRootItem(this.ObjectBrowserPlugin, _process[0]));
                this.Items.Add(new ReferencesRootItem(this.ObjectBrowserPlugin, _process[0]));
                this.Items.Add(new ItemReferencesRootItem(this.ObjectBrowserPlugin, _process[0]));
            }
            else if (_process != null)
            {
                for (int loop = 0; loop < _process.Length; loop++)
                {
                    DataBrowserPlugin plugin = DataBrowserPlugin;

                    if (plugin != null)
                    {
                        DataRootItem dri = new DataRootItem(plugin, _process[loop].Name);
                        dri.OverrideContext(_process[loop]);
                        // Loaded at once so each nested item already has its five children when it
                        // is added here.
                        dri.OnLoadItems();

                        this.Items.Add(dri);
                    }
                }
            }
            // The base load runs after the children have been added.
            base.OnLoadItems();
        }

		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			// The unsubscribe happens only on an explicit dispose, and only while the plugin
			// reference is still set.
			if (disposing && ObjectBrowserPlugin != null)
			{
				ObjectBrowserPlugin.ContextChanged -= OnPluginContextChanged;
			}

			_categoryMenuItems = null;
			_process = null;
			base.Dispose(disposing);
		}
		#endregion
	}
}
