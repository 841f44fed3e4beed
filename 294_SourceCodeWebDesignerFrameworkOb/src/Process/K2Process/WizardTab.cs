/*
 * Models one wizard tab as a validated component that is either created empty or loaded from a
 * JSON object. Loading copies each string property from the JSON, falling back to a default, then
 * builds the third-panel list, page list and tab object model through the controller. Both paths
 * end by storing the class's Component attribute id in componentId.
 */
using System;
using System.Linq;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    /// <summary>
    /// Both construction paths read this number back by reflection and store it in componentId.
    /// </summary>
    [SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.Component(50006)]
    public class WizardTab : ValidatedComponent
    {
        #region Constructors

        public WizardTab()
        {
            InitializeComponent();
        }

        public WizardTab(ComponentController controller, object parent, Newtonsoft.Json.Linq.JObject jsonObject)
        : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null) //< if we were given a jsonObject, then we are loading an existing wizard tab from it
            {
                dynamic json = jsonObject;
                // A key missing from the JSON reads as null through the dynamic lookup, so
                // GetDefaultValue supplies the property's default instead.
                this.spriteClass = json.spriteClass != null ? (json.spriteClass) : GetDefaultValue("spriteClass");
                this.name = json.name != null ? (json.name) : GetDefaultValue("name");
                this.descriptionToken = json.descriptionToken != null ? (json.descriptionToken) : GetDefaultValue("descriptionToken");
                this.tooltipTitleToken = json.tooltipTitleToken != null ? (json.tooltipTitleToken) : GetDefaultValue("tooltipTitleToken");
                this.tooltipDescriptionToken = json.tooltipDescriptionToken != null ? (json.tooltipDescriptionToken) : GetDefaultValue("tooltipDescriptionToken");
                this.type = json.type != null ? (json.type) : GetDefaultValue("type");
                this.associatedThirdPanels = controller.CreateVariantList<WizardTabThirdPanel>(this, json.associatedThirdPanels);
                this.pages = controller.CreateVariantList<WizardPage>(this, json.pages);
                // A positive id makes the controller resolve the object model through GetObject;
                // otherwise a new WizardTabObjectModel is built directly from the JSON fragment.
                int numId = controller.GetComponentId(json.objectModel, typeof(WizardTabObjectModel));
                if (numId > 0)
                {
                    this.objectModel = controller.GetObject<WizardTabObjectModel>(this, json.objectModel, numId);
                }
                else
                {
                    this.objectModel = new WizardTabObjectModel(controller, this, json.objectModel);
                }

                //should be the last thing we do
                var compAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (compAttribute != null)
                {
                    this.componentId = compAttribute.ComponentId;
                }
            }
            else
            {
                // A null jsonObject gives the same state as the parameterless constructor, except
                // that parent is kept.
                InitializeComponent();
            }
        }
        
        /// <summary>
        /// Replaces both collections and the object model with new empty instances.
        /// </summary>
        void InitializeComponent()
        {
            //Initialise complex objects & arrays
            this.associatedThirdPanels = new SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<WizardTabThirdPanel>();
            this.pages = new SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<WizardPage>();
            this.objectModel = new WizardTabObjectModel();

            var compAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (compAttribute != null)
            {
                this.componentId = compAttribute.ComponentId;
            }
        }

        /// <summary>
        /// Looks up the public property with this exact name by reflection. Value types get a zero
        /// instance and reference types get null, so for the string properties here the result is
        /// always null.
        /// </summary>
        object GetDefaultValue(string propName)
        {
            Type type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region Properties

        public string spriteClass { get; set; }
        public string name { get; set; }
        public string descriptionToken { get; set; }
        public string tooltipTitleToken { get; set; }
        public string tooltipDescriptionToken { get; set; }
        public string type { get; set; }
        public SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<WizardTabThirdPanel> associatedThirdPanels { get; set; }
        public SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<WizardPage> pages { get; set; }
        public WizardTabObjectModel objectModel { get; set; }

        /// <summary>
        /// Left out of JSON serialization, so the reference to the owning object is not written
        /// out.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public object parent { get; set; }

        #endregion
    }
}
