/*
 * A wizard control component that holds three service-related strings and can be built empty or
 * from a JSON object. Both constructor paths set componentId from the class's Component attribute,
 * which is read by reflection.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Reflection;

    [Component(60011)]
    public class SmartWizardReferenceList : SmartWizardControl
    {
        #region Member Variables
        /// <summary>
        /// Kept out of JSON serialization. Only the JSON-based constructor assigns it.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; } = null;
        #endregion

        #region Constructors

        public SmartWizardReferenceList() : base()
        {
            InitializeComponent();
        }

        public SmartWizardReferenceList(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // With dynamic access on a JObject, a missing key gives null, so the fallback is
                // used. For these string properties the fallback is null too.
                this.serviceType = (string)(((dynamic)jsonObject).serviceType != null ? ((dynamic)jsonObject).serviceType : GetDefaultValue("serviceType"));

                this.serviceObjectType = (string)(((dynamic)jsonObject).serviceObjectType != null ? ((dynamic)jsonObject).serviceObjectType : GetDefaultValue("serviceObjectType"));

                this.serviceObjectName = (string)(((dynamic)jsonObject).serviceObjectName != null ? ((dynamic)jsonObject).serviceObjectName : GetDefaultValue("serviceObjectName"));

                // This path repeats what InitializeComponent does, because the non-null branch
                // does not call it.
                ComponentAttribute customAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (customAttribute != null)
                {
                    this.componentId = customAttribute.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }
        }
        #endregion

        #region Component Designer generated code
        private void InitializeComponent()
        {
            ComponentAttribute customAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (customAttribute != null)
            {
                this.componentId = customAttribute.ComponentId;
            }
        }

        /// <summary>
        /// propName must match a public property of this type. A value type gets its default, such
        /// as 0 for int. Reference types, string included, give null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type propType = this.GetType().GetProperty(propName).PropertyType;
            if (propType.IsValueType)
            {
                return Activator.CreateInstance(propType);
            }
            return null;
        }

        #endregion

        #region Properties
        public string serviceType { get; set; }

        public string serviceObjectType { get; set; }

        public string serviceObjectName { get; set; }
        #endregion
    }
}
