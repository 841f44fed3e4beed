/*
 * Builds a wizard definition component either empty or from a JSON object. From JSON, each scalar
 * property is copied when present and otherwise falls back to its type's default, while pages and
 * tabs are built by the controller with this wizard as their parent. Both construction paths
 * finish by copying the class's Component attribute value into componentId.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    /// <summary>
    /// This number is read back through reflection and assigned to componentId whenever a
    /// constructor runs its attribute lookup.
    /// </summary>
    [Component(50005)]
    public class WizardDefinition : ValidatedComponent
    {
        /// <summary>
        /// JsonIgnore keeps the parent reference out of serialized output.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public WizardDefinition()
        {
            // Starts with empty page and tab collections rather than null ones.
            this.InitializeComponent();
        }

        public WizardDefinition(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            // A null jsonObject takes the same path as the parameterless constructor.
            if (jsonObject != null)
            {
                // With dynamic access on a JObject, a missing key reads as null, so for example an
                // absent id takes the GetDefaultValue branch and becomes 0.
                dynamic json = jsonObject;
                id = json.id != null ? json.id : GetDefaultValue("id");
                icon = json.icon != null ? json.icon : GetDefaultValue("icon");
                name = json.name != null ? json.name : GetDefaultValue("name");
                template = json.template != null ? json.template : GetDefaultValue("template");
                type = json.type != null ? json.type : GetDefaultValue("type");
                eventComponentId = json.eventComponentId != null ? json.eventComponentId : GetDefaultValue("eventComponentId");
                eventConfigurationComponentId = json.eventConfigurationComponentId != null ? json.eventConfigurationComponentId : GetDefaultValue("eventConfigurationComponentId");
                nameToken = json.nameToken != null ? json.nameToken : GetDefaultValue("nameToken");
                descriptionToken = json.descriptionToken != null ? json.descriptionToken : GetDefaultValue("descriptionToken");
                scriptUrl = json.scriptUrl != null ? json.scriptUrl : GetDefaultValue("scriptUrl");
                // Pages and tabs have no default fallback; whatever json.pages or json.tabs holds
                // is passed straight to the controller.
                pages = controller.CreateVariantList<WizardPage>(this, json.pages);
                tabs = controller.CreateVariantList<WizardTab>(this, json.tabs);
                tooltipTitleToken = json.tooltipTitleToken != null ? json.tooltipTitleToken : GetDefaultValue("tooltipTitleToken");
                tooltipDescriptionToken = json.tooltipDescriptionToken != null ? json.tooltipDescriptionToken : GetDefaultValue("tooltipDescriptionToken");
                ComponentAttribute s = GetType().GetCustomAttribute<ComponentAttribute>();
                if (s != null)
                {
                    componentId = s.ComponentId;
                }
            }
            else
            {
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            pages = new SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<WizardPage>();
            tabs = new SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<WizardTab>();
            ComponentAttribute s = GetType().GetCustomAttribute<ComponentAttribute>();
            if (s != null)
            {
                componentId = s.ComponentId;
            }
        }

        /// <summary>
        /// Returns the zero value for value-type properties and null for reference types, so int id
        /// gives 0 and string name gives null. The name must match a public property, or
        /// GetProperty returns null and reading PropertyType throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var o = GetType().GetProperty(propName).PropertyType;
            if (o.IsValueType)
                return Activator.CreateInstance(o);
            return null;
        }

        public int id { get; set; }
        public string icon { get; set; }
        public string name { get; set; }
        public string template { get; set; }
        public string type { get; set; }
        /// <summary>
        /// These int identifiers end up as 0 when the JSON omits them.
        /// </summary>
        public int eventComponentId { get; set; }
        public int eventConfigurationComponentId { get; set; }
        public string nameToken { get; set; }
        public string descriptionToken { get; set; }
        public string scriptUrl { get; set; }
        public SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<WizardPage> pages { get; set; }
        public SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<WizardTab> tabs { get; set; }
        public string tooltipTitleToken { get; set; }
        public string tooltipDescriptionToken { get; set; }
    }
}
