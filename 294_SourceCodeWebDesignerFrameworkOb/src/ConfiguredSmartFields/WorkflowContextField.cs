/*
 * Represents a configured smart field that names a workflow context field and its parent, built
 * either empty or from a JSON object. The JSON constructor reads fieldName and parentName
 * independently. Each falls back to its property's default when its key is missing or null. Both
 * constructors set componentId from the ComponentAttribute on the runtime type.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    [Component(10009)]
    public class WorkflowContextField : ConfiguredSmartField
    {
        #region Fields

        // none

        #endregion

        #region Constructors

        public WorkflowContextField()
        {
            InitializeComponent();
        }

        public WorkflowContextField(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // Both properties are strings, which are reference types, so the fallback is null.
                // For example, JSON that holds only parentName leaves fieldName null.
                fieldName = ((dynamic)jsonObject).fieldName != null ? ((dynamic)jsonObject).fieldName : GetDefaultValue("fieldName");
                parentName = ((dynamic)jsonObject).parentName != null ? ((dynamic)jsonObject).parentName : GetDefaultValue("parentName");

                // This repeats the lookup in InitializeComponent. GetType() reads the attribute of
                // the actual runtime type, and componentId is left as it was if none is found.
                var attribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (attribute != null)
                    componentId = attribute.ComponentId;
            }
            else
            {
                InitializeComponent();
            }
        }

        #endregion

        #region Properties

        public string fieldName { get; set; }
        public string parentName { get; set; }

        [JsonIgnore]
        public object parent { get; set; }

        #endregion

        #region Methods

        private void InitializeComponent()
        {
            var attribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (attribute != null)
                componentId = attribute.ComponentId;
        }

        private object GetDefaultValue(string propName)
        {
            // The property is found by name at runtime, so propName must exactly match a public
            // property name.
            var type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return System.Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
