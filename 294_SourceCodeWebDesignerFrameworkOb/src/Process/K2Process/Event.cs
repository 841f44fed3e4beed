/*
 * Builds a workflow event artefact, either empty or from a JSON object holding its wizard id and
 * wizard definition. With JSON, the controller decides whether the definition names a known
 * component, which it then fetches, or must be built from the JSON. Without JSON, an empty
 * definition is created.
 */
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using Newtonsoft.Json;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(-2)]
  public class Event: Artefact<EventConfiguration, EventUI>
    {
        [JsonIgnore]
        public object parent { get; set; }

        public Event()
        {
            InitializeComponent();

        }

        public Event(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            // If we have any json parameters we deserialize the object using those
            if (jsonObject != null)
            {
                dynamic json = jsonObject;

                // A missing wizardId falls back to the default of the property's type, so the int
                // property gives 0.
                this.wizardId = (int)(json.wizardId != null ? json.wizardId : GetDefaultValue("wizardId"));
                int componentId = controller.GetComponentId(json.wizardDefinition, typeof(WizardDefinition));
                // A positive id means the controller already knows this definition, so it is
                // looked up rather than built again.
                if (componentId > 0)
                {
                    this.wizardDefinition = controller.GetObject<WizardDefinition>(this, json.wizardDefinition, componentId);
                }
                else
                {
                    this.wizardDefinition = new WizardDefinition(controller, this, json.wizardDefinition);
                }
            }
            else
            {
                InitializeComponent();
            }

        }
        

        private void InitializeComponent()
        {
            this.wizardDefinition = new WizardDefinition();
        }

        private object GetDefaultValue(string propName)
        {
            //http://stackoverflow.com/questions/325426/programmatic-equivalent-of-defaultt
            Type propType = GetType().GetProperty(propName).PropertyType;
            // Value types get a fresh default instance and reference types get null.
            return propType.IsValueType ? Activator.CreateInstance(propType) : null;
        }


        public int wizardId { get; set; }
        public WizardDefinition wizardDefinition { get; set; }
    }
}
