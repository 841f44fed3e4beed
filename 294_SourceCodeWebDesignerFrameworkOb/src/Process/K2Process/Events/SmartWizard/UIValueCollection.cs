/*
 * Holds one named set of UI values for a wizard event: a dictionary from string keys to Expression
 * objects, the value type of SmartWizardUI's savedUIValues. Construction mirrors that class. With
 * JSON, the controller builds the dictionary from the values member, owned by this object. Without
 * JSON, an empty one is made. In both cases componentId comes from ComponentAttribute, here 30029.
 */
using System;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard
{
    [ComponentAttribute(30029)]
    public class UIValueCollection : ValidatedComponent
    {
        [JsonIgnore]
        public object parent { get; set; }
        
        public UIValueCollection()
        {
            InitializeComponent();
        }
        public UIValueCollection(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // The dictionary is created with this instance as its owner, so entries built from
                // JSON hang under this collection.
                values = controller.CreateVariantDictionary<string, Expression>(this, ((dynamic)jsonObject).values);
                var at = GetType().GetCustomAttribute<ComponentAttribute>();
                if (at != null)
                {
                    componentId = at.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            values = new VariantDictionaryCollection<string, Expression>();

            var at = GetType().GetCustomAttribute<ComponentAttribute>();
            if (at != null)
            {
                componentId = at.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // Activator.CreateInstance on a value type yields its default, for example false for
            // bool. A name with no matching public property throws here, because GetProperty
            // returns null.
            var type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
                return Activator.CreateInstance(type);

            return null;
        }

        public VariantDictionaryCollection<string, Expression> values { get; set; }
    }
}
