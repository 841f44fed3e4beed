/*
 * Represents a method node that holds three lists of property fields: inputs, returns and
 * parameters. The parameterless constructor, or a null JSON source, leaves all three lists empty.
 * Otherwise the lists are filled from the matching JSON properties through the controller. Both
 * paths set componentId from the class's Component attribute.
 */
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
    [Component(70005)]
    public class SmartObjectMethodField : SmartObjectReferenceDefinition
    {
        /// <summary>
        /// The field parent.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        [Newtonsoft.Json.JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartObjectMethodField"/> class.
        /// </summary>
        public SmartObjectMethodField()
        {
            // Gives the same state as the JSON constructor receives with a null source: three
            // empty lists and a componentId from the attribute.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartObjectMethodField"/> class.
        /// </summary>
        /// <param name="controller">The component controller.</param>
        /// <param name="parent">The parent component instance.</param>
        /// <param name="jsonObject">The json serialisation source.</param>
        public SmartObjectMethodField(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            // Stores the parent on this object as well. The JsonIgnore attribute keeps it out of
            // serialised output, so serialising does not loop back up to the parent.
            this.parent = parent;

            // A null source falls back to InitializeComponent, so the lists are never left
            // unassigned.
            if (jsonObject != null)
            {
                // Each list is read through dynamic member access by its JSON property name. The
                // controller builds the items with this object as their parent.
                inputs = controller.CreateVariantList<SmartObjectPropertyField>(this, ((dynamic)jsonObject).inputs);

                returns = controller.CreateVariantList<SmartObjectPropertyField>(this, ((dynamic)jsonObject).returns);

                parameters = controller.CreateVariantList<SmartObjectPropertyField>(this, ((dynamic)jsonObject).parameters);

                // GetType() returns the runtime type, so a subclass's own Component attribute is
                // read here, not just 70005. If no attribute is found, componentId keeps whatever
                // value the base constructor gave it.
                var attribs = GetType().GetCustomAttribute<ComponentAttribute>();
                if (attribs != null)
                {
                    componentId = attribs.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }
        }

        /// <summary>
        /// Shared setup for the no-JSON paths. It assigns three new empty collections and then the
        /// componentId from the attribute.
        /// </summary>
        private void InitializeComponent()
        {
            inputs = new VariantListCollection<SmartObjectPropertyField>();
            returns = new VariantListCollection<SmartObjectPropertyField>();
            parameters = new VariantListCollection<SmartObjectPropertyField>();

            ComponentAttribute attribs = GetType().GetCustomAttribute<ComponentAttribute>();
            if (attribs != null)
            {
                componentId = attribs.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            Type propvert = GetType().GetProperty(propName).PropertyType;
            if (propvert.IsValueType)
            {
                return Activator.CreateInstance(propvert);
            }
            return null;
        }

        #region Properties
        /// <summary>
        /// Gets or sets the inputs.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "inputs")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public VariantListCollection<SmartObjectPropertyField> inputs { get; set; }

        /// <summary>
        /// Gets or sets the returns.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "returns")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public VariantListCollection<SmartObjectPropertyField> returns { get; set; }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parameters")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public VariantListCollection<SmartObjectPropertyField> parameters { get; set; }
        #endregion
    }
}
