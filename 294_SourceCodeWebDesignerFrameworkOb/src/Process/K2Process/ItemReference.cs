/*
 * Defines a workflow item-reference component that is filled either from a JSON object or with
 * empty defaults. The JSON constructor copies each known key onto a property. A missing key gives
 * strings null, the bool false and the type enum its zero value, while a missing list gives an
 * empty list. Both construction paths set componentId from the class's Component attribute.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.Component(50008)]
    public class ItemReference : SourceCode.WebDesigner.Framework.ObjectModel.Core.Model.ValidatedComponent
    {
        /// <summary>
        /// JsonIgnore keeps this back-reference out of serialized output, so writing a child never
        /// walks back into its parent.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

#pragma warning disable

        /// <summary>
        /// Builds an empty component whose list and collection properties are non-null, so callers
        /// can add to them at once.
        /// </summary>
        public ItemReference()
        {
            this.InitializeComponent();
        }

#pragma warning restore

        /// <summary>
        /// The parent is stored again on the parent property here after the base constructor
        /// receives it. A null jsonObject falls through to the same setup the parameterless
        /// constructor uses.
        /// </summary>
        public ItemReference(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // Going through dynamic lets each JToken be converted to the target property's
                // type on assignment. For example, {"title":"A"} gives title "A", systemName null,
                // primary false and an empty objectTypes.
                dynamic json = jsonObject;

                systemName = json.systemName != null ? json.systemName : GetDefaultValue("systemName");
                
                title = json.title != null ? json.title : GetDefaultValue("title");
                
                description = json.description != null ? json.description : GetDefaultValue("description");
                
                type = json.type != null ? json.type : GetDefaultValue("type");
                
                // Absent arrays become empty lists, not null, which matches InitializeComponent so
                // list properties are non-null on either path.
                objectTypes = json.objectTypes != null ? ((JArray)json.objectTypes).ToObject<List<string>>() : new List<string>();
                
                objectNames = json.objectNames != null ? ((JArray)json.objectNames).ToObject<List<string>>() : new List<string>();
                
                serviceTypes = json.serviceTypes != null ? ((JArray)json.serviceTypes).ToObject<List<string>>() : new List<string>();
                
                // The raw token is passed as is, even when absent, and the controller builds the
                // collection with this component as owner.
                propertyReferences = controller.CreateVariantList<ExternalReferencePropertyReference>(this, json.propertyReferences);
                
                methodReference = json.methodReference != null ? json.methodReference : GetDefaultValue("methodReference");
                
                smartObjectReference = json.smartObjectReference != null ? json.smartObjectReference : GetDefaultValue("smartObjectReference");
                
                referenceControl = json.referenceControl != null ? json.referenceControl : GetDefaultValue("referenceControl");
                
                properties = controller.CreateVariantList<ItemReferenceProperty>(this, json.properties);
                
                definition = json.definition != null ? json.definition : GetDefaultValue("definition");
                
                primary = json.primary != null ? json.primary : GetDefaultValue("primary");
                
                startMode = json.startMode != null ? json.startMode : GetDefaultValue("startMode");
                
                primaryReference = json.primaryReference != null ? json.primaryReference : GetDefaultValue("primaryReference");
                
                // The id comes from the Component attribute on the runtime type, so it is set only
                // when that attribute is present.
                ComponentAttribute componentTypeAttribute = (ComponentAttribute)this.GetType().GetCustomAttribute(typeof(ComponentAttribute));
                if (componentTypeAttribute != null)
                {
                    this.componentId = componentTypeAttribute.ComponentId;
                }
            }
            else
            {
    			this.InitializeComponent();
	    	}
        }

        private void InitializeComponent()
        {
            this.objectTypes = new List<string>();
            this.objectNames = new List<string>();
            this.serviceTypes = new List<string>();
            this.propertyReferences = new VariantListCollection<ExternalReferencePropertyReference>();
            this.properties = new VariantListCollection<ItemReferenceProperty>();

            ComponentAttribute componentTypeAttribute = (ComponentAttribute)this.GetType().GetCustomAttribute(typeof(ComponentAttribute));
            if (componentTypeAttribute != null)
            {
                this.componentId = componentTypeAttribute.ComponentId;
            }
        }

        /// <summary>
        /// Uses reflection to return default(T) for the named property's type. Value types such as
        /// bool and the enum get a fresh zero instance, and reference types get null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var p = GetType().GetProperty(propName);
            if (p.PropertyType.IsValueType)
            {
                return Activator.CreateInstance(p.PropertyType);
            }
            return null;
        }

        public string systemName { get; set; }

        public string title { get; set; }

        public string description { get; set; }

        public SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.ItemReferenceItemTypes type { get; set; }

        public List<string> objectTypes { get; set; }

        public List<string> objectNames { get; set; }

        public List<string> serviceTypes { get; set; }

        public SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.ExternalReferencePropertyReference> propertyReferences { get; set; }

        public string methodReference { get; set; }

        public string smartObjectReference { get; set; }

        public string referenceControl { get; set; }

        public SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.ItemReferenceProperty> properties { get; set; }

        public string definition { get; set; }

        public bool primary { get; set; }

        public string startMode { get; set; }

        public string primaryReference { get; set; }
    }
}
