/*
 * Models a wizard event's UI state as a dictionary from string keys to UIValueCollection entries,
 * built either empty or from a saved JSON object. When JSON is given, the controller turns its
 * savedUIValues member into the dictionary with this object as owner; otherwise an empty
 * dictionary is created. Both paths read componentId from the class's ComponentAttribute.
 */
using System;
using System.Dynamic;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard
{
    [ComponentAttribute(30027)]
    public class SmartWizardUI : EventUI
    {
        [JsonIgnore]
        public object parent { get; set; }
        
        public SmartWizardUI()
        {
            InitializeComponent();
        }
        public SmartWizardUI(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                savedUIValues = controller.CreateVariantDictionary<string, UIValueCollection>(this, ((dynamic)jsonObject).savedUIValues);
                var at = GetType().GetCustomAttribute<ComponentAttribute>();
                if (at != null)
                {
                    componentId = at.ComponentId;
                }
            }
            else
            {
                // A null jsonObject means a fresh event, so the same empty-state setup as the
                // parameterless constructor runs.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            savedUIValues = new VariantDictionaryCollection<string, UIValueCollection>();

            var at = GetType().GetCustomAttribute<ComponentAttribute>();
            if (at != null)
            {
                componentId = at.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // GetProperty finds public properties only and returns null for an unknown name, which
            // makes this line throw; for a value type such as int the result is 0, for a reference
            // type null.
            var type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
                return Activator.CreateInstance(type);

            return null;
        }

        public VariantDictionaryCollection<string, UIValueCollection> savedUIValues { get; set; }
    }
}
