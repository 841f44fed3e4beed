using System;
using System.CodeDom;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Xml.Serialization;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions
{
    /// <summary>
    /// Defines an identifiable object within a SourceCode.SmartObject component.
    /// </summary>
    [Component(70002)]
    public class SmartObjectField : SmartObjectReferenceDefinition
    {
        /// <summary>
        /// The field parent.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        [Newtonsoft.Json.JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartObjectField"/> class.
        /// </summary>
        public SmartObjectField()
        {
            // The parameterless path always starts with an empty methods list and the component id
            // from the attribute.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartObjectField"/> class.
        /// </summary>
        /// <param name="controller">The component controller.</param>
        /// <param name="parent">The parent component instance.</param>
        /// <param name="jsonObject">The json serialisation source.</param>
        public SmartObjectField(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // A missing isDynamic member falls back to the property type's default, so a
                // definition without it loads as false.
                isDynamic = (((dynamic)jsonObject).isDynamic != null) ? ((dynamic)jsonObject).isDynamic : GetDefaultValue("isDynamic");

                // Method entries are built by the controller with this field as their parent, so
                // each method can reach its owning field.
                methods = controller.CreateVariantList<SmartObjectMethodField>(this, ((dynamic)jsonObject).methods);

                // The component id comes from this type's Component attribute rather than the
                // JSON, so a saved id never overrides it.
                var attribs = GetType().GetCustomAttribute<ComponentAttribute>();
                if (attribs != null)
                {
                    componentId = attribs.ComponentId;
                }
            }
            else
            {
                // With no JSON source, the field starts like a new empty one instead of leaving
                // methods null.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            methods = new VariantListCollection<SmartObjectMethodField>();

            ComponentAttribute attribs = GetType().GetCustomAttribute<ComponentAttribute>();
            if (attribs != null)
            {
                componentId = attribs.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // GetProperty returns null for an unknown name, so a misspelt property name throws
            // here.
            Type propvert = GetType().GetProperty(propName).PropertyType;
            if (propvert.IsValueType)
            {
                // Value types get their zero value, for example false for a bool; reference types
                // get null.
                return Activator.CreateInstance(propvert);
            }
            return null;
        }

        #region Properties
        /// <summary>
        /// Determines whether this field is dynamic or not..
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "is")]
        public bool isDynamic { get; set; }

        /// <summary>
        /// Gets or sets the methods.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "methods")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public VariantListCollection<SmartObjectMethodField> methods { get; set; }
        #endregion
    }
}
