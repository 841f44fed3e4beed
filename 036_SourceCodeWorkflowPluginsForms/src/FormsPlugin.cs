/*
 * Registers the icons that the Forms object browser tree shows, then sets up the plugin's drop
 * rules and its single root node. Each image is stored under a string key together with the item
 * type it belongs to. Expanded and collapsed states go into the separate Images and
 * CollapsedImages collections. Item classes later fetch their icon by key: the root item reads the
 * "Servers" pair and each server item reads "Server", so those keys must match the strings added
 * here. Only server fields may be contained, and the server field type name also becomes the root
 * item's category. Image registration has to finish before the root item is built, because the
 * root item's constructor looks up its icons straight away.
 */
using SourceCode.Workflow.Plugins.Forms.Environment;
using Properties = SourceCode.Workflow.Plugins.Forms.Properties;


using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.Forms
{
    /// <summary>
    /// Plugin that interfaces to Forms.
    /// </summary>
    public class FormsPlugin : ObjectBrowserPlugin
    {

        /// <summary>
        /// FormsPlugin Constructor.
        /// </summary>
        public FormsPlugin()
        {
            //Add images for FxObjects and related classes.
            Images.Add("Server", new ObjectBrowserImage(SourceCode.Workflow.Plugins.Forms.Properties.Resources.Server, typeof(FormsServerItem)));
            // "Servers" and "ServersCollapsed" form the expanded and collapsed pair for the root
            // node. FormsRootItem looks up both by exactly these keys, so the strings here and
            // there must stay in step.
            Images.Add("Servers", new ObjectBrowserImage(Properties.Resources.Servers_open, typeof(FormsRootItem)));
            CollapsedImages.Add("ServersCollapsed", new ObjectBrowserImage(Properties.Resources.Servers_closed, typeof(FormsRootItem)));

            // Category nodes get an expanded and a collapsed icon, as the root does, and both are
            // tied to FormsCategoryItem.
            Images.Add("Category", new ObjectBrowserImage(Properties.Resources.Category, typeof(FormsCategoryItem)));
            CollapsedImages.Add("CategoryCollapsed", new ObjectBrowserImage(Properties.Resources.CategoryCollapsed, typeof(FormsCategoryItem)));

            // Form, view and field nodes each have their own item type, while smart objects share
            // FormsObjectItem with all the control icons below.
            Images.Add("Form", new ObjectBrowserImage(Properties.Resources.Form, typeof(FormsFormItem)));
            Images.Add("View", new ObjectBrowserImage(Properties.Resources.View, typeof(FormsViewItem)));
            Images.Add("Field", new ObjectBrowserImage(Properties.Resources.Field, typeof(FormsFieldItem)));
            Images.Add("SmartObject", new ObjectBrowserImage(Properties.Resources.SmartObject, typeof(FormsObjectItem)));

            // These two entries are tied to the item types that FormsRootItem creates for runtime
            // and designer URL fields.
            Images.Add("RuntimeURL", new ObjectBrowserImage(Properties.Resources.RuntimeURL16, typeof(FormsRuntimeUrlItem)));
            Images.Add("DesignerURL", new ObjectBrowserImage(Properties.Resources.DesignerURL16, typeof(FormsDesignerUrlItem)));

            // Controls
            Images.Add("Button", new ObjectBrowserImage(Properties.Resources.Button, typeof(FormsObjectItem)));
            // From here on, every control, smart control and enterprise control key maps to
            // FormsObjectItem, so the item type does not tell these icons apart and only the key
            // does. The resource name need not match the key, as with Calendar here.
            Images.Add("Calendar", new ObjectBrowserImage(Properties.Resources.Calender, typeof(FormsObjectItem)));
            Images.Add("CheckBox", new ObjectBrowserImage(Properties.Resources.CheckBox, typeof(FormsObjectItem)));
            Images.Add("DataLabel", new ObjectBrowserImage(Properties.Resources.DataLabel, typeof(FormsObjectItem)));
            Images.Add("DropDown", new ObjectBrowserImage(Properties.Resources.DropDown, typeof(FormsObjectItem)));
            Images.Add("File", new ObjectBrowserImage(Properties.Resources.File, typeof(FormsObjectItem)));
            Images.Add("FilePostBack", new ObjectBrowserImage(Properties.Resources.FilePostBack, typeof(FormsObjectItem)));
            Images.Add("Hyperlink", new ObjectBrowserImage(Properties.Resources.Hyperlink, typeof(FormsObjectItem)));
            Images.Add("Image", new ObjectBrowserImage(Properties.Resources.Image, typeof(FormsObjectItem)));
            Images.Add("ImagePostBack", new ObjectBrowserImage(Properties.Resources.ImagePostBack, typeof(FormsObjectItem)));
            Images.Add("ListDisplay", new ObjectBrowserImage(Properties.Resources.ListDisplay, typeof(FormsObjectItem)));
            Images.Add("Lookup", new ObjectBrowserImage(Properties.Resources.Lookup, typeof(FormsObjectItem)));
            Images.Add("MultiSelectCheckBox", new ObjectBrowserImage(Properties.Resources.MultiSelectCheckBox, typeof(FormsObjectItem)));
            Images.Add("RadioButtonList", new ObjectBrowserImage(Properties.Resources.RadioButtonList, typeof(FormsObjectItem)));
            Images.Add("Rating", new ObjectBrowserImage(Properties.Resources.Rating, typeof(FormsObjectItem)));
            Images.Add("Slider", new ObjectBrowserImage(Properties.Resources.Slider, typeof(FormsObjectItem)));
            Images.Add("TextArea", new ObjectBrowserImage(Properties.Resources.TextArea, typeof(FormsObjectItem)));
            Images.Add("TextBox", new ObjectBrowserImage(Properties.Resources.TextBox, typeof(FormsObjectItem)));
            Images.Add("ToolbarButton", new ObjectBrowserImage(Properties.Resources.ToolbarButton, typeof(FormsObjectItem)));

            // Smart Controls
            Images.Add("Attachments", new ObjectBrowserImage(Properties.Resources.Attachment, typeof(FormsObjectItem)));
            // Smart control keys follow the same pattern, and several differ from their resource
            // names, such as SerializationGrid using the Grid image and HTMLEditor using
            // RichTextArea16.
            Images.Add("AutoComplete", new ObjectBrowserImage(Properties.Resources.Autocomplete, typeof(FormsObjectItem)));
            Images.Add("Choice", new ObjectBrowserImage(Properties.Resources.Choice, typeof(FormsObjectItem)));
            Images.Add("Comments", new ObjectBrowserImage(Properties.Resources.Comments, typeof(FormsObjectItem)));
            Images.Add("Currency", new ObjectBrowserImage(Properties.Resources.Currency, typeof(FormsObjectItem)));
            Images.Add("ListBox", new ObjectBrowserImage(Properties.Resources.Listbox, typeof(FormsObjectItem)));
            Images.Add("MultiSelect", new ObjectBrowserImage(Properties.Resources.MultiSelect, typeof(FormsObjectItem)));
            Images.Add("Picker", new ObjectBrowserImage(Properties.Resources.Picker, typeof(FormsObjectItem)));
            Images.Add("SerializationGrid", new ObjectBrowserImage(Properties.Resources.Grid, typeof(FormsObjectItem)));
            Images.Add("SharePointHyperLink", new ObjectBrowserImage(Properties.Resources.SharePointHyperlink, typeof(FormsObjectItem)));
            Images.Add("Tree", new ObjectBrowserImage(Properties.Resources.Tree, typeof(FormsObjectItem)));
            Images.Add("HTMLEditor", new ObjectBrowserImage(Properties.Resources.RichTextArea16, typeof(FormsObjectItem)));

            // Enterprise Controls
            #region Enterprise Controls
            Images.Add("ActivityInstances", new ObjectBrowserImage(Properties.Resources.ActivityInstancesIcon, typeof(FormsObjectItem)));
            // Enterprise control icons are likewise all tied to FormsObjectItem and are told apart
            // only by their keys.
            Images.Add("ActivityInstancesGrid", new ObjectBrowserImage(Properties.Resources.ActivityInstancesGrid, typeof(FormsObjectItem)));
            Images.Add("ReportHeader", new ObjectBrowserImage(Properties.Resources.ReportHeader, typeof(FormsObjectItem)));
            Images.Add("UserPerformance", new ObjectBrowserImage(Properties.Resources.UserPerformanceIcon, typeof(FormsObjectItem)));
            Images.Add("UserPerformanceGrid", new ObjectBrowserImage(Properties.Resources.UserPerformanceGrid, typeof(FormsObjectItem)));
            Images.Add("WorkflowDataGrid", new ObjectBrowserImage(Properties.Resources.WorkflowDataGrid16, typeof(FormsObjectItem)));
            Images.Add("WorkflowInstances", new ObjectBrowserImage(Properties.Resources.WorkflowInstancesIcon, typeof(FormsObjectItem)));
            Images.Add("WorkflowInstancesGrid", new ObjectBrowserImage(Properties.Resources.WorkflowInstancesGridIcon, typeof(FormsObjectItem)));
            Images.Add("WorkflowReferences", new ObjectBrowserImage(Properties.Resources.WorkflowReferencesGrid16, typeof(FormsObjectItem)));
            Images.Add("WorkflowTime", new ObjectBrowserImage(Properties.Resources.WorkflowTime, typeof(FormsObjectItem)));
            Images.Add("Worklist", new ObjectBrowserImage(Properties.Resources.WorkListControl, typeof(FormsObjectItem)));
            #endregion
            // Setup the ObjectBrowserPlugin Context.

            //---The only thing that can be dropped into the forms plugin is a server.
            ContainedTypes = new[] { typeof(FormsServerField) };

            //---We have to tell the containing plugins that a server can be dropped on us.
            string category = typeof(FormsServerField).ToString();

            //Create the root item that will hold our Forms management data.
            RootItem = new FormsRootItem(this, category);
            // This is set after RootItem is created. Before that, ContainedTypes admits only
            // FormsServerField, and the category passed to the root is that type's full name from
            // Type.ToString. FormsServerItem sets its FieldType to the same string, so the two
            // agree.
            RequiresContext = true;
        }

        /// <summary>
        /// The override adds nothing of its own: it only hands the sender and event arguments to
        /// the base handler, so context changes behave exactly as in ObjectBrowserPlugin.
        /// </summary>
        protected override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            base.OnContextChanged(sender, e);
        }
    }
}
