using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;
using Newtonsoft.Json;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.MergeActivity
{
    [ComponentAttribute(40011)]
    public class MergeActivityConfiguration : ActivityConfiguration
    {
        /// <summary>
        /// Excluded from serialization so the back-reference to the owner is not written into the
        /// saved JSON.
        /// </summary>
        [JsonIgnore]        
        public object parent { get; set; }

        /// <summary>
        /// Initalizes a new instance of the <see cref="MergeActivityConfiguration"/> class.
        /// </summary>
        public MergeActivityConfiguration()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Initalizes a new instance of the <see cref="MergeActivityConfiguration"/> class.
        /// </summary>
        public MergeActivityConfiguration(ComponentController controller, object parent, JObject jsonObject)
            :
            base(controller, parent, jsonObject)
        {
            this.parent = parent;

            // A null payload takes the same defaults as the parameterless constructor, including a
            // non-null empty selectedSplitStep.
            if (jsonObject != null)
            {
                dynamic json = jsonObject;

                // A missing or JSON-null flag becomes default(bool), false, from GetDefaultValue;
                // a present JToken is converted to bool by the dynamic assignment, so a
                // non-boolean value throws at runtime.
                this.checkWaitForAll = json.checkWaitForAll != null ? json.checkWaitForAll : GetDefaultValue("checkWaitForAll");
                this.checkWaitForFirst = json.checkWaitForFirst != null ? json.checkWaitForFirst : GetDefaultValue("checkWaitForFirst");
                this.checkNoLogic = json.checkNoLogic != null ? json.checkNoLogic : GetDefaultValue("checkNoLogic");
                this.checkCustom = json.checkCustom != null ? json.checkCustom : GetDefaultValue("checkCustom");

                // For this string property GetDefaultValue returns null, so a missing reference
                // stays null rather than empty.
                this.selectedSplitStepReference = json.selectedSplitStepReference != null ? json.selectedSplitStepReference : GetDefaultValue("selectedSplitStepReference");

                // An id of zero or less means the split step is not yet registered with the
                // controller, so a new Expression is built from the JSON instead of reusing a
                // shared one.
                int id = controller.GetComponentId(json.selectedSplitStep, typeof(Expression));

                if (id > 0)
                {
                    // Reusing the controller's instance keeps every reference to the same split
                    // step pointing at one object.
                    this.selectedSplitStep = controller.GetObject<Expression>(this, json.selectedSplitStep, id);
                }
                else
                {
                    this.selectedSplitStep = new Expression(controller, this, json.selectedSplitStep);
                }

                this.expireActivePath = json.expireActivePath != null ? json.expireActivePath : GetDefaultValue("expireActivePath");


                // The id comes from the class attribute, so a subclass without its own attribute
                // inherits 40011 through the inherited lookup.
                ComponentAttribute attribute = (ComponentAttribute)this.GetType().GetCustomAttribute(typeof(ComponentAttribute));
                if (attribute != null)
                    this.componentId = attribute.ComponentId;
            }
            else
                InitializeComponent();
        }

        #region Helpers

        /// <summary>
        /// Initialize the default values here
        /// </summary>
        private void InitializeComponent()
        {
            this.selectedSplitStep = new Expression();

            ComponentAttribute attribute = (ComponentAttribute)this.GetType().GetCustomAttribute(typeof(ComponentAttribute));
            if (attribute != null)
                this.componentId = attribute.ComponentId;

        }
        /// <summary>
        /// Use this function to get default values of a property.
        /// </summary>
        /// <param name="propName"></param>
        /// <returns></returns>
        private object GetDefaultValue(string propName)
        {
            // GetProperty returns null for an unknown name, which throws here, so every name
            // passed in must match a public property exactly.
            Type propertyType = this.GetType().GetProperty(propName).PropertyType;
            if (propertyType.IsValueType)
            {
                // Value types get their zero value (false for the bool flags); reference types
                // fall through to null.
                return Activator.CreateInstance(propertyType);
            }
            return null;
        }
        #endregion

        #region Properties


        /// <summary>
        /// Gets or sets the check wait for all.
        /// </summary>
        /// <value>The check wait for all.</value>
        public bool checkWaitForAll { get; set; }

        /// <summary>
        /// Gets or sets the check wait for first.
        /// </summary>
        /// <value>The check wait for first.</value>
        public bool checkWaitForFirst { get; set; }

        /// <summary>
        /// Gets or sets the check no logic.
        /// </summary>
        /// <value>The check no Logic.</value>
        public bool checkNoLogic { get; set; }

        /// <summary>
        /// Gets or sets the check custom.
        /// </summary>
        /// <value>The check custom.</value>
        public bool checkCustom { get; set; }

        /// <summary>
        /// Gets or sets the selected split step reference.
        /// </summary>
        /// <value>The selected split step reference.</value>
        public string selectedSplitStepReference { get; set; }

        /// <summary>
        /// Gets or sets the selected split step.
        /// </summary>
        /// <value>The selected split step.</value>
        public Expression selectedSplitStep { get; set; }

        /// <summary>
        /// Gets or sets the expire active path.
        /// </summary>
        /// <value>The expire active path.</value>
        public bool expireActivePath { get; set; }

        #endregion
    }
}
