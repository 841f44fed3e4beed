/*
 * Holds a collection of configured smart fields plus formatting flags, built either empty or from
 * a JSON object. The JSON constructor reads each property through dynamic access and falls back to
 * the property type's default when the key is absent or null. Both construction paths set
 * componentId from the ComponentAttribute on the runtime type. The parent reference is stored but
 * skipped by JSON serialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields
{
    [Component(10008)]
    public class Expression : ValidatedComponent
    {
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public object parent { get; set; }

        public Expression()
        {
            InitializeComponent();
        }

        public Expression(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            // With no JSON, InitializeComponent still runs, so smartFields is an empty collection
            // rather than null.
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // The controller builds the list with this instance as the parent of each entry.
                smartFields = controller.CreateVariantList<ConfiguredSmartField>(this, json.smartFields);
                // Dynamic member access on a JObject yields null for a missing key, which triggers
                // the fallback. For example, a missing richText becomes a boxed false and is
                // converted to bool at runtime.
                richText = json.richText != null ? json.richText : GetDefaultValue("richText");
                html = json.html != null ? json.html : GetDefaultValue("html");
                multiLine = json.multiLine != null ? json.multiLine : GetDefaultValue("multiLine");
                type = json.type != null ? json.type : GetDefaultValue("type");
                isDynamic = json.isDynamic != null ? json.isDynamic : GetDefaultValue("isDynamic");
                isDecoratedPart = json.isDecoratedPart != null ? json.isDecoratedPart : GetDefaultValue("isDecoratedPart");
                requiresVirtualization = json.requiresVirtualization != null ? json.requiresVirtualization : GetDefaultValue("requiresVirtualization");

                // GetType() is used, so a subclass carrying its own ComponentAttribute gets its
                // own id. Without the attribute, componentId keeps whatever the base constructor
                // left.
                var att = GetType().GetCustomAttribute<ComponentAttribute>();
                if (att != null)
                    componentId = att.ComponentId;
            }
            else
                InitializeComponent();
        }

        private void InitializeComponent()
        {
            smartFields = new VariantListCollection<ConfiguredSmartField>();
            var att = GetType().GetCustomAttribute<ComponentAttribute>();
            if (att != null)
                componentId = att.ComponentId;
        }

        /// <summary>
        /// Returns the CLR default for the named property: a zero-initialised boxed value for value
        /// types, null for reference types. propName must match a public property, or PropertyType
        /// is read from a null result.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            // This variable holds the property's Type, not a value.
            var defaultValue = GetType().GetProperty(propName).PropertyType;
            return defaultValue.IsValueType ? System.Activator.CreateInstance(defaultValue) : null;
        }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "smart")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public VariantListCollection<ConfiguredSmartField> smartFields { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "rich")]
        public bool richText { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "html")]
        public bool html { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "multi")]
        public bool multiLine { get; set; }
        /// <summary>
        /// The only non-bool scalar, so a missing "type" key leaves it null.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "type")]
        public string type { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "is")]
        public bool isDynamic { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "is")]
        public bool isDecoratedPart { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "requires")]
        public bool requiresVirtualization { get; set; }
    }
}
