/*
 * Builds an info-bar model either from a JSON object or with defaults. The JSON constructor reads
 * text and resourceFile, using GetDefaultValue when a key is absent. It builds size through the
 * ComponentController. Without JSON, only an empty Size is created.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Draw;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    [Component(0)]
    public class SmartWizardInfoBar
    {
        #region Constructor

        public SmartWizardInfoBar() {
            InitializeComponent();
        }

        public SmartWizardInfoBar(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // Both text and resourceFile are strings, a reference type, so the fallback from
                // GetDefaultValue is null.
                this.text = (string)(json.text != null ? json.text : GetDefaultValue("text"));
                this.resourceFile = (string)(json.resourceFile != null ? json.resourceFile : GetDefaultValue("resourceFile"));
                // A positive id makes the controller supply the Size through GetObject with that
                // id. Otherwise a new Size is built from the same JSON node.
                var sizeOpt = (int)controller.GetComponentId(json.size, typeof(Size));
                if (sizeOpt > 0)
                {
                    this.size = (Size)controller.GetObject<Size>(this, json.size, sizeOpt);
                }
                else
                {
                    this.size = new Size(controller, this, json.size);
                }  
            }
            else
            {
                // On a null JSON object, text and resourceFile stay null and only size gets a
                // value.
                InitializeComponent();
            }

        }

        private void InitializeComponent()
        {
            this.size = new Size();
        }

        #endregion


        #region main properties

        public string text { get; set; }

        public string resourceFile { get; set; }

        public Size size { get; set; }

        /// <summary>
        /// Looks up the property by name on the runtime type, so propName must name a public
        /// property. Value types get a zeroed instance, for example 0 for an int, and reference
        /// types get null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }
        
        #endregion
    }
}
