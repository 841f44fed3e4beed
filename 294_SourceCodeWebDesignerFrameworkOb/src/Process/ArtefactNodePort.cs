/*
 * Represents a port on a workflow process node, holding label placement, an outcome reference and
 * the ids of incoming and outgoing links. The JSON constructor copies each value from the incoming
 * object and falls back to the property type's default when a key is absent or null. The
 * parameterless path only creates empty link lists. Both paths set componentId from the class's
 * ComponentAttribute.
 */
using System;
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process
{
    [ComponentAttribute(40012)]
    public class ArtefactNodePort : ValidatedComponent
    {
        /// <summary>
        /// Excluded from JSON serialization, so writing a port out does not include its owner.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public ArtefactNodePort()
        {
            this.InitializeComponent();
        }

        public ArtefactNodePort(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // A missing key gives null from the dynamic lookup, so GetDefaultValue supplies
                // the fallback; for example, an absent labelX becomes 0 and an absent label stays
                // null.
                this.portId = json.portId != null ? json.portId : GetDefaultValue("portId");
                this.label = json.label != null ? json.label : GetDefaultValue("label");
                this.showLabel = json.showLabel != null ? json.showLabel : GetDefaultValue("showLabel");
                this.labelX = json.labelX != null ? json.labelX : GetDefaultValue("labelX");
                this.labelY = json.labelY != null ? json.labelY : GetDefaultValue("labelY");
                this.hideLabel = json.hideLabel != null ? json.hideLabel : GetDefaultValue("hideLabel");
                this.labelRightAligned = json.labelRightAligned != null ? json.labelRightAligned : GetDefaultValue("labelRightAligned");
                this.outcomeReference = json.outcomeReference != null ? json.outcomeReference : GetDefaultValue("outcomeReference");
                // Link lists are never left null: a missing array becomes an empty list.
                this.incomingLinkReferences = json.incomingLinkReferences != null ? ((JArray)json.incomingLinkReferences).ToObject<System.Collections.Generic.List<string>>() : new System.Collections.Generic.List<string>();
                this.outgoingLinkReferences = json.outgoingLinkReferences != null ? ((JArray)json.outgoingLinkReferences).ToObject<System.Collections.Generic.List<string>>() : new System.Collections.Generic.List<string>();

                ComponentAttribute componentAttribute = (ComponentAttribute)this.GetType().GetCustomAttribute(typeof(ComponentAttribute));
                if (componentAttribute != null)
                {
                    this.componentId = componentAttribute.ComponentId;
                }
                // Returning here skips InitializeComponent, which would otherwise replace the
                // lists just read with empty ones.
                return;
            }
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.incomingLinkReferences = new System.Collections.Generic.List<string>();
            this.outgoingLinkReferences = new System.Collections.Generic.List<string>();

            ComponentAttribute componentAttribute = (ComponentAttribute)this.GetType().GetCustomAttribute(typeof(ComponentAttribute));
            if (componentAttribute != null)
            {
                this.componentId = componentAttribute.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // Reads the declared type of the named property, so the name must match a property on
            // this class.
            Type t = this.GetType().GetProperty(propName).PropertyType;

            if (t.IsValueType)
            {
                // Value types get their zero value, such as false for bool or 0 for int.
                return Activator.CreateInstance(t);
            }
            else
            {
                return null;
            }
        }

        public string portId { get; set; }
        public string label { get; set; }
        public bool showLabel { get; set; }
        public int labelX { get; set; }
        public int labelY { get; set; }
        public bool hideLabel { get; set; }
        public bool labelRightAligned { get; set; }
        public string outcomeReference { get; set; }
        public System.Collections.Generic.List<string> incomingLinkReferences { get; set; }
        public System.Collections.Generic.List<string> outgoingLinkReferences { get; set; }

    }
}
