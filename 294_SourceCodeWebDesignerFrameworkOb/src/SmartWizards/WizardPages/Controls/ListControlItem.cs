/*
 * Models one item of a list control as a component that is built either empty or from a saved JSON
 * object. The JSON constructor copies each user property from the matching JSON member and falls
 * back to the property type's default when that member is missing. It then reuses or creates the
 * item's metadata through the controller. Both construction paths set componentId from the
 * ComponentAttribute on the runtime type.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    [Component(60028)]
    public class ListControlItem : ValidatedComponent
    {
        /// <summary>
        /// JsonIgnore keeps the parent reference out of the serialized JSON, so only the item's own
        /// properties are written.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// Without a controller or JSON, the item gets empty metadata and its component id, and
        /// every user property keeps its type default.
        /// </summary>
        public ListControlItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null jsonObject takes the same path as the parameterless constructor, so the
        /// properties keep their defaults.
        /// </summary>
        public ListControlItem(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // A missing JSON member reads as null through dynamic access, so GetDefaultValue
                // fills it in: null for the strings, false for the bools. For example, JSON
                // without isSelected leaves isSelected false. Present values are converted to
                // string or bool at runtime.
                key = ((dynamic)jsonObject).key != null ? ((dynamic)jsonObject).key : GetDefaultValue(nameof(key));
                title = ((dynamic)jsonObject).title != null ? ((dynamic)jsonObject).title : GetDefaultValue(nameof(title));
                resourceFile = ((dynamic)jsonObject).resourceFile != null ? ((dynamic)jsonObject).resourceFile : GetDefaultValue(nameof(resourceFile));
                description = ((dynamic)jsonObject).description != null ? ((dynamic)jsonObject).description : GetDefaultValue(nameof(description));
                icon = ((dynamic)jsonObject).icon != null ? ((dynamic)jsonObject).icon : GetDefaultValue(nameof(icon));
                ignoreUpdateSelection = ((dynamic)jsonObject).ignoreUpdateSelection != null ? ((dynamic)jsonObject).ignoreUpdateSelection : GetDefaultValue(nameof(ignoreUpdateSelection));
                isCrumbItem = ((dynamic)jsonObject).isCrumbItem != null ? ((dynamic)jsonObject).isCrumbItem : GetDefaultValue(nameof(isCrumbItem));
                allowDrillDown = ((dynamic)jsonObject).allowDrillDown != null ? ((dynamic)jsonObject).allowDrillDown : GetDefaultValue(nameof(allowDrillDown));
                isSelected = ((dynamic)jsonObject).isSelected != null ? ((dynamic)jsonObject).isSelected : GetDefaultValue(nameof(isSelected));
                isDisabled = ((dynamic)jsonObject).isDisabled != null ? ((dynamic)jsonObject).isDisabled : GetDefaultValue(nameof(isDisabled));

                // create the meta data with any saved values
                int metaDataId = controller.GetComponentId(((dynamic)jsonObject).metaData, typeof(ListControlItemMetadata));
                // A positive id makes the controller supply the metadata through GetObject. Zero
                // or less builds new ListControlItemMetadata from the saved metaData fragment,
                // with this item as its parent.
                if (metaDataId > 0)
                    metaData = controller.GetObject<ListControlItemMetadata>(this, ((dynamic)jsonObject).metaData, metaDataId);
                else
                    metaData = new ListControlItemMetadata(controller, this, ((dynamic)jsonObject).metaData);

                // GetType is virtual, so a subclass's own ComponentAttribute is read. Without one,
                // componentId is left unchanged.
                SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute attrib = base.GetType().GetCustomAttribute<SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute>();
                if (attrib != null)
                    componentId = attrib.ComponentId;
            }
            else
                InitializeComponent();
        }

        /// <summary>
        /// Sets the default values of the properties.
        /// </summary>
        private void InitializeComponent()
        {
            // Set Meta Data
            metaData = new ListControlItemMetadata();

            SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute attrib = base.GetType().GetCustomAttribute<SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute>();
            if (attrib != null)
                componentId = attrib.ComponentId;
        }

        /// <summary>
        /// The property is found by name through reflection, so callers pass nameof to keep the
        /// name valid. Value types get their zero value, for example false for bool, and reference
        /// types get null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type valueTemplate = GetType().GetProperty(propName).PropertyType;
            if (valueTemplate.IsValueType)
                return Activator.CreateInstance(valueTemplate);
            return null;
        }

        // user properties
        public string key { get; set; }
        public string title { get; set; }
        public string resourceFile { get; set; }
        public string description { get; set; }
        public string icon { get; set; }
        public bool ignoreUpdateSelection { get; set; }
        public bool isCrumbItem { get; set; }
        public bool allowDrillDown { get; set; }
        public bool isSelected { get; set; }
        public bool isDisabled { get; set; }

        public ListControlItemMetadata metaData { get; set; }
    }
}
