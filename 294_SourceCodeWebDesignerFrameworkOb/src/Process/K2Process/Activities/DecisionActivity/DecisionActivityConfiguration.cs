/*
 * Holds a decision activity's configuration, namely whether an automatically configured rule is
 * used, and builds it either empty or from a JSON object. Both construction paths set componentId
 * from the class's Component attribute. The JSON path also reads useAutoConfiguredRule and falls
 * back to the property type's default when the key is absent.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.DecisionActivity
{
    [Component(40014)]
    public class DecisionActivityConfiguration : ActivityConfiguration
    {
        #region Properties
        [JsonIgnore]
        public object parent { get; set; }
        public bool useAutoConfiguredRule { get; set; }
        #endregion
        public DecisionActivityConfiguration() : base()
        {
            InitializeComponent();
        }

        public DecisionActivityConfiguration(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A missing key gives null from the dynamic JObject lookup, so GetDefaultValue
                // supplies false for this bool property.
                this.useAutoConfiguredRule = (((dynamic)jsonObject).useAutoConfiguredRule != null) ? ((dynamic)jsonObject).useAutoConfiguredRule : GetDefaultValue("useAutoConfiguredRule");
                // The lookup uses GetType(), so the id comes from the runtime type's attribute,
                // which is 40014 for this class.
                ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (attr != null)
                    this.componentId = attr.ComponentId;
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (attr != null)
                this.componentId = attr.ComponentId;
            
        }

        private object GetDefaultValue(string propName)
        {
            Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }
    }
}
