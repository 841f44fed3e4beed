/*
 * Builds the tree node for one Forms server from its environment field. Each node gets a
 * FormsItemContext created from the field's connection string, and that context is then pointed at
 * the server context shared through the root item. A server whose connection string is null or
 * empty gets an error message appended to its field name, and no category is selected for it.
 */
using SourceCode.Categories.Client;
using SourceCode.Framework.Design;
using Properties = SourceCode.Workflow.Plugins.Forms.Properties;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.Forms
{
    public class FormsServerItem : FormsCategoryItemBase
    {

        public FormsServerItem(ObjectBrowserPlugin plugin, FormsServerField environmentfield, FormsServerContext FormsServerContext, int depth) : base(plugin, environmentfield, new FormsItemContext(environmentfield.ConnectionString), depth)
        {
            Text = EnvironmentFieldInstance.DisplayName;
            Image = ObjectBrowserPlugin.Images["Server"];
            AllowDrag = false; 
            FieldType = typeof(FormsServerField).ToString();
            ContainedTypes = new[] { typeof(FormsServerField) };

            Context.PluginContext = FormsServerContext;
            
            // With a DisplayName of "Dev", the field name becomes "Dev (" + message + ")". The
            // Contains check keeps the suffix from being added a second time when the name already
            // carries it.
            if (string.IsNullOrEmpty(environmentfield.ConnectionString))
            {
                if (EnvironmentFieldInstance.FieldName.Contains(Workflow.Plugins.Properties.Resources.ErrorMessage_EmptyEnvironmentVariable) == false)
                {
                    EnvironmentFieldInstance.FieldName = EnvironmentFieldInstance.DisplayName +
                                                 " (" + Workflow.Plugins.Properties.Resources.ErrorMessage_EmptyEnvironmentVariable + ")";
                }
            }
            else if (CategoryManager != null)
            {
                // Only reached with a non-empty connection string and an available category
                // manager, so the browsing starts at the root category.
                CurrentCategory = CategoryManager.RootCategory;
            }
            AllowQuery = HasItems;
        }

        public override string DragDataFormat
        {
            get { return ClipBoardFormats.CF_PersistableObjectFormat; }
        }

        /// <summary>
        /// The item's context is disposed only on an explicit dispose, and the base dispose always
        /// runs afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            //Call Context.Dispose if not already called.
            if ((disposing) && (Context != null))
            {
                Context.Dispose();
            }
            // Perform the rest of the dispose.
            base.Dispose(disposing);
        }

        public override string Description
        {
            get
            {
                return string.Empty;
            }
        }
    }
}
