/*
 * Defines a workflow toolbox favorite item that can be built empty or filled from a JSON object.
 * The JSON constructor passes its arguments to the base class, keeps the parent, then copies each
 * listed property from the JSON. Any property that is absent or null in the JSON gets its type's
 * default value from GetDefaultValue.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    /// <summary>
    /// Represents a ToolboxFavoriteItem object
    /// </summary>
    [Component]
    public class ToolboxFavoriteItem : ToolboxItem<ToolboxFavoriteItem>
    {
        /// <summary>
        /// JsonIgnore keeps this reference out of JSON output; it holds the same parent handed to
        /// the base constructor.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public ToolboxFavoriteItem()
        {
            InitializeComponent();
        }

        public ToolboxFavoriteItem(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            // With a null jsonObject no property is read, so each stays at its type default (null
            // strings, false for isCustom).
            if (jsonObject != null)
            {
                /* BEGIN CONSTRUCTOR */

                this.uniqueIdentifier = ((dynamic)jsonObject).uniqueIdentifier != null ? ((dynamic)jsonObject).uniqueIdentifier : GetDefaultValue("uniqueIdentifier");
                // Each property follows the same pattern: use the JSON value if present, otherwise
                // the type default, so a missing isCustom becomes false rather than failing the
                // bool assignment.
                this.config = ((dynamic)jsonObject).config != null ? ((dynamic)jsonObject).config : GetDefaultValue("config");
                this.__dataProviderName = ((dynamic)jsonObject).__dataProviderName != null ? ((dynamic)jsonObject).__dataProviderName : GetDefaultValue("__dataProviderName");
                this.templateName = ((dynamic)jsonObject).templateName != null ? ((dynamic)jsonObject).templateName : GetDefaultValue("templateName");
                this.isCustom = ((dynamic)jsonObject).isCustom != null ? ((dynamic)jsonObject).isCustom : GetDefaultValue("isCustom");
                this.customStepUniqueId = ((dynamic)jsonObject).customStepUniqueId != null ? ((dynamic)jsonObject).customStepUniqueId : GetDefaultValue("customStepUniqueId");
                this.description = ((dynamic)jsonObject).description != null ? ((dynamic)jsonObject).description : GetDefaultValue("description");

                /* END CONSTRUCTOR */
            }
            else
            {
                InitializeComponent();
            }
        }

        /// <summary>
        /// Empty region called by both constructors when no JSON data is applied.
        /// </summary>
        private void InitializeComponent()
        {
            /* BEGIN INITIALIZECOMPONENT */
            /* END INITIALIZECOMPONENT */
        }

        private object GetDefaultValue(string propName)
        {
            // Reflection finds the public property whose name matches propName exactly, on the
            // runtime type.
            System.Type propertyType = this.GetType().GetProperty(propName).PropertyType;
            if (propertyType.IsValueType)
            {
                // Value types such as bool get their zero value from a new instance; reference
                // types such as string fall through to null.
                return System.Activator.CreateInstance(propertyType);
            }
            return null;
        }

        /* BEGIN PROPS */

        public string uniqueIdentifier { get; set; }
        public string config { get; set; }
        public string __dataProviderName { get; set; }
        public string templateName { get; set; }
        public bool isCustom { get; set; }
        public string customStepUniqueId { get; set; }
        public string description { get; set; }

        /* END PROPS */
    }
}
