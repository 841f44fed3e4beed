/*
 * Represents a configured smart field that holds a voting outcome. It is built either empty or
 * from a JSON object. Both constructors copy the component id from the ComponentAttribute on the
 * runtime type. The JSON constructor also reads the value key, and falls back to the property
 * type's default through reflection when that key is missing or null.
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
    /// <summary>
    /// InitializeComponent and the JSON constructor copy this number into componentId.
    /// </summary>
    [Component(10021)]
    public class VotingOutcomeField : ConfiguredSmartField
    {
        #region Fields

        // none

        #endregion

        #region Constructors

        public VotingOutcomeField()
        {
            InitializeComponent();
        }

        public VotingOutcomeField(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A missing or null value key gives GetDefaultValue("value"): a new default
                // instance if the property type is a value type, otherwise null.
                value = ((dynamic)jsonObject).value != null ? ((dynamic)jsonObject).value : GetDefaultValue("value");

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

        public VotingOutcomeValues value { get; set; }

        /// <summary>
        /// JsonIgnore keeps the owning object out of the output when this field is serialized.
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
            // For value types, Activator.CreateInstance returns the zero-initialized default,
            // which matches default(T).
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
