/*
 * Builds an object for one SmartObject method from a JSON object, copying its name and
 * description. A missing value falls back to the property type's default, which GetDefaultValue
 * finds by reflection.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartObjects
{
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using ObjectModel.Core.Deployment;
    using Newtonsoft.Json.Linq;
    using System;

    [Component]
    public class SmartObjectMethodItem
    {
        public SmartObjectMethodItem()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="SmartObjectMethodItem"/> class.
        /// </summary> 
        /// <param name="controller">Parent controller for component</param>
        /// <param name="parent">Parent project component object for component</param>
        /// <param name="jsonObject">Json representation of the entity.</param>
        public SmartObjectMethodItem(ComponentController controller, Object parent, JObject jsonObject)
        {
            // With no JSON object both properties stay at their default of null.
            if (jsonObject != null)
            {
                // Reading through dynamic gives null when the lookup finds no value, and only then
                // is the reflected default used.
                this.methodName = ((dynamic)jsonObject).methodName == null ? this.GetDefaultValue("methodName") : ((dynamic)jsonObject).methodName;
                this.methodDescription = ((dynamic)jsonObject).methodDescription == null ? this.GetDefaultValue("methodDescription") : ((dynamic)jsonObject).methodDescription;
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// propName must name a public property of this type. A string property gives null here,
        /// and an int property would give 0.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var propDataType = this.GetType().GetProperty(propName).PropertyType;

            if (propDataType.IsValueType)
            {
                return Activator.CreateInstance(propDataType);
            }
            else
            {
                return null;
            }
        }

        public string methodName { get; set; }

        public string methodDescription { get; set; }
    }
}
