/*
 * Builds a wizard control that reads five string settings from a JSON object and records a
 * component id taken from its Component attribute. When JSON is given, each setting takes the
 * value under its matching key, or a default when the key is absent. With no JSON, or through the
 * parameterless constructor, only the component id is set and the settings stay null.
 */
using System;
using System.Reflection;

using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    [Component(60039)]
    public class SmartWizardSaveSmartfieldControl : SmartWizardControl
    {
        /// <summary>
        /// Json.NET skips this, so serializing the control writes its settings but not its owner.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
        #region Constructors

        public SmartWizardSaveSmartfieldControl()
        {
            InitializeComponent();
        }

        public SmartWizardSaveSmartfieldControl(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if(jsonObject != null)
            {
                // For these string properties the fallback is always null, because string is not a
                // value type.
                serviceType = jsonObject["serviceType"]!=null? (string) jsonObject["serviceType"] : (string)GetDefaultValue("serviceType");
                serviceObjectType = jsonObject["serviceObjectType"]!=null? (string) jsonObject["serviceObjectType"] : (string)GetDefaultValue("serviceObjectType");
                serviceObjectName = jsonObject["serviceObjectName"]!=null? (string) jsonObject["serviceObjectName"] : (string)GetDefaultValue("serviceObjectName");
				onChanged = jsonObject["onChanged"]!=null? (string) jsonObject["onChanged"] : (string)GetDefaultValue("onChanged");
                autoCreate = jsonObject["autoCreate"]!=null? (string) jsonObject["autoCreate"] : (string)GetDefaultValue("autoCreate");
				// Resolves the id the same way as InitializeComponent.
				ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if(componentAttribute != null) componentId = componentAttribute.ComponentId;
            }
            else
            {
                InitializeComponent();
            }
        }

        #endregion
        private void InitializeComponent()
        {
            ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if(componentAttribute != null) componentId = componentAttribute.ComponentId;
        }
        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of the runtime type; otherwise GetProperty
            // returns null and this line throws NullReferenceException.
            Type type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                // Value types get their zero value, for example int gives 0.
                return Activator.CreateInstance(type);
            }
            return null;
        }
        #region Public Properties

                public String serviceType { get; set; }
                public String serviceObjectType { get; set; }
                public String serviceObjectName { get; set; }
                public String onChanged { get; set; }
                public String autoCreate { get; set; }

        #endregion
    }
}
