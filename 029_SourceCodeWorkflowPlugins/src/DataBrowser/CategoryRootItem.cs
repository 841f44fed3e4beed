/*
 * Builds the Categories branch of the data browser for a process. The public constructor labels
 * the node, sets its image and immediately adds one child per field category in the configuration.
 * The category constructor makes each child queryable. When any of these nodes loads, it adds a
 * process root item and an activities root item, both over the process's data fields.
 */
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.Plugins;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
	internal class CategoryRootItem : ObjectBrowserItem
	{
		private Process _process;

		public Process Process
		{
			get { return _process; }
			set { _process = value; }
		}


		public CategoryRootItem(ObjectBrowserPlugin plugin, Process process) : base(plugin)
		{
            Text = Resources.DataBrowserCategories;
			Process = process;
			InitializeItem();
            
		}

	    /// <summary>
	    /// This constructor does not call InitializeItem, so category nodes never nest further
	    /// categories.
	    /// </summary>
	    public CategoryRootItem(ObjectBrowserPlugin plugin, Process process, string categoryName)
            : base(plugin)
        {
            Process = process;
		    Text = categoryName;
            Image = new ObjectBrowserImage(Resources.WorkflowProcessRootItem);
            AllowDrag = false;
            AllowQuery = true;
		}

		private void InitializeItem()
		{
            Image = new ObjectBrowserImage(Resources.WorkflowProcessRootItem);
		    // The category children are added eagerly here, before OnLoadItems runs. An empty
		    // category list leaves only the items that OnLoadItems adds.
		    foreach (FieldCategoryElement crItem in ConfigurationManager.FieldCategories)
		    {
                Items.Add(new CategoryRootItem(ObjectBrowserPlugin, _process, crItem.Name));
		    }
		}

		protected override void OnLoadItems()
		{
		    // Both the top node and every category node add these two children on load. The
		    // category name is not passed, so each category node gets the same pair.
		    Items.Add(new ProcessRootItem(ObjectBrowserPlugin, _process, CollectionType.DataFields));
		    Items.Add(new ActivitiesRootItem(ObjectBrowserPlugin, _process, CollectionType.DataFields));
		}
		
	}
}
