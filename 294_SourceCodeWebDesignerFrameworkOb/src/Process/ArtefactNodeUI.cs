/*
 * Holds a designer node's layout state (position, icon, label placement and ports on four sides),
 * either empty or filled from a JSON object. The JSON constructor copies each scalar field, using
 * the property type's default when the key is missing, and has the controller build each port
 * list; without JSON, all four port lists start empty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process
{
    [Component(-2)]
    public class ArtefactNodeUI : ArtefactUI
    {

        /// <summary>
        /// Excluded from JSON output, so the owner reference passed to the constructor is not
        /// serialized with the node.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public ArtefactNodeUI() : base()
        {
            InitializeComponent();
        }

        public ArtefactNodeUI(ComponentController controller, object parent, JObject jsonObject): base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;

                // On a JObject, a missing key reads as null, so absent x falls back to
                // GetDefaultValue, giving 0.
                x = json.x != null ? json.x : GetDefaultValue("x");
                y = json.y != null ? json.y : GetDefaultValue("y");
                icon = json.icon != null ? json.icon : GetDefaultValue("icon");
                
                labelX = json.labelX != null ? json.labelX : GetDefaultValue("labelX");
                labelY = json.labelY != null ? json.labelY : GetDefaultValue("labelY");
                showLabel = json.showLabel != null ? json.showLabel : GetDefaultValue("showLabel");

                // Each port list is built by the controller with this node as its owner.
                topPorts = controller.CreateVariantList<ArtefactNodePort>(this, json.topPorts);
                leftPorts = controller.CreateVariantList<ArtefactNodePort>(this, json.leftPorts);
                bottomPorts = controller.CreateVariantList<ArtefactNodePort>(this, json.bottomPorts);
                rightPorts = controller.CreateVariantList<ArtefactNodePort>(this, json.rightPorts);

                // Returning here keeps the controller-built port lists from being replaced by the
                // empty ones InitializeComponent creates.
                return;
            }

            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            topPorts = new VariantListCollection<ArtefactNodePort>();
            leftPorts = new VariantListCollection<ArtefactNodePort>();
            bottomPorts = new VariantListCollection<ArtefactNodePort>();
            rightPorts = new VariantListCollection<ArtefactNodePort>();
        }

        /// <summary>
        /// Looks up the public property by name; value types get their zero value (0 for int, false
        /// for bool), while reference types such as string get null.
        /// </summary>
        private  object GetDefaultValue(string propName)
        {
                        
            var type = this.GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            return null;
        }

        public int x { get; set; }
        public int y { get; set; }
        public string icon { get; set; }
        public int labelX { get; set; }
        public int labelY { get; set; }
        public Boolean showLabel { get; set; }
        public VariantListCollection<ArtefactNodePort> topPorts { get; set; }
        public VariantListCollection<ArtefactNodePort> leftPorts { get; set; }
        public VariantListCollection<ArtefactNodePort> bottomPorts { get; set; }
        public VariantListCollection<ArtefactNodePort> rightPorts { get; set; }
    }
}
