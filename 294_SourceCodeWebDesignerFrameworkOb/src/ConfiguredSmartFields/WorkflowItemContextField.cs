/*
 * Represents a configured smart field that records only a parent name for workflow item context.
 * It is built either empty or from a JSON object. The JSON constructor stores the parent
 * reference, reads parentName with a null fallback, and copies the component id from the
 * ComponentAttribute on the runtime type. The parameterless constructor only copies the id.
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
    [Component(10003)]
    public class WorkflowItemContextField : ConfiguredSmartField
    {
        #region Fields

        // none

        #endregion

        #region Constructors

        public WorkflowItemContextField()
        {
            InitializeComponent();
        }

        public WorkflowItemContextField(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            // This is assigned before the null check, so the parent reference is kept even when no
            // JSON is supplied.
            this.parent = parent;
            if (jsonObject != null)
            {
                parentName = ((dynamic)jsonObject).parentName != null ? ((dynamic)jsonObject).parentName : GetDefaultValue("parentName");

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

        public string parentName { get; set; }

        /// <summary>
        /// JsonIgnore means the parent object is not written out when this field is serialized.
        /// </summary>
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
