/*
 * Builds an event's configuration either empty or from a JSON node, and the only child it fills in
 * is its exception settings. When JSON is given, the controller's component id for the
 * exceptionSettings node decides the source. A positive id means the instance is obtained through
 * GetObject. Otherwise a new ExceptionSettings is built from the nested JSON.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;


namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(-2)]
    public class EventConfiguration : Configuration
    {
        /// <summary>
        /// Marked JsonIgnore so serializing this configuration does not also write out the object
        /// that owns it.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public EventConfiguration() { InitializeComponent(); }

        public EventConfiguration(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A positive id makes the controller supply the instance through GetObject. Zero
                // or below falls through to constructing a fresh ExceptionSettings from the nested
                // object.
                int componentId = controller.GetComponentId(jsonObject["exceptionSettings"], typeof(ExceptionSettings));
                if (componentId > 0)
                    this.exceptionSettings = (ExceptionSettings)controller.GetObject<ExceptionSettings>(this, jsonObject["exceptionSettings"], componentId);
                else
                    this.exceptionSettings = new ExceptionSettings(controller, this, (JObject)jsonObject["exceptionSettings"]);
            }
            else
            {
                // Without JSON, this gives the same empty ExceptionSettings as the parameterless
                // constructor.
                InitializeComponent();
            }
        }

        #region InitializeComponent

        private void InitializeComponent()
        {
            this.exceptionSettings = new ExceptionSettings();
        }

        /// <summary>
        /// Looks up the named public property's type by reflection. Value types return their zero
        /// default, such as 0 for int or false for bool, and reference types return null. The name
        /// must match a public property, or GetProperty returns null and reading PropertyType
        /// throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var prop = this.GetType().GetProperty(propName).PropertyType;
            if (prop.IsValueType)
                return Activator.CreateInstance(prop);
            return null;
        }

        #endregion

        #region Properties

        public ExceptionSettings exceptionSettings { get; set; }



        #endregion
    }
}
