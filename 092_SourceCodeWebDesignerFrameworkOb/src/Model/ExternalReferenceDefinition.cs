using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Model
{
    /// <summary>
    /// A definition of the external reference for the object for deployment purposes.
    /// </summary>
    [Component(-2)]
    public class ExternalReferenceDefinition : ValidatedComponent
    {
        /// <summary>
        /// Gets or sets the parent object.
        /// </summary>
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public object parent { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalReferenceDefinition"/> class.
        /// </summary>
        public ExternalReferenceDefinition()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalReferenceDefinition"/> class.
        /// </summary>
        /// <param name="controller">The component controller.</param>
        /// <param name="parent">The parent object.</param>
        /// <param name="jsonObject">The JSON object.</param>
        public ExternalReferenceDefinition(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A key that is absent from the JSON object yields null through the dynamic access
                // and falls back to the type default, which is false for a bool. A key that is
                // present but holds a JSON null is a non-null JValue, so the cast is attempted
                // anyway.
                this.hasReference = ((dynamic)jsonObject).hasReference != null ? (bool)((dynamic)jsonObject).hasReference : (bool)this.GetDefaultValue("hasReference");
                // The enum is cast straight from the JSON token, so the value must be an integer
                // or a member name; if the key is missing, the enum's zero value is used.
                this.state = ((dynamic)jsonObject).state != null ? (ExternalReferenceState)((dynamic)jsonObject).state : (ExternalReferenceState)this.GetDefaultValue("state");
            }
            else
            {
                // Without a JSON object, both properties keep their CLR defaults.
                this.InitializeComponent();
            }
        }

        /// <summary>
        /// Initializes all the defaults.
        /// </summary>
        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Gets the default value for the property.
        /// </summary>
        /// <param name="propName">The name of the property.</param>
        /// <returns>Default value.</returns>
        private object GetDefaultValue(string propName)
        {
            // This uses the runtime type, so the property name must exist on that type or
            // GetProperty returns null and this line throws.
            var prop_type = this.GetType().GetProperty(propName).PropertyType;
            if (prop_type.IsValueType)
            {
                // Value types get their zero value, such as false or the enum member numbered 0;
                // reference types get null.
                return System.Activator.CreateInstance(prop_type);
            }

            return null;
        }

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether has reference.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "has")]
        public bool hasReference { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "state")]
        public ExternalReferenceState state { get; set; }

        #endregion Properties
    }
}
