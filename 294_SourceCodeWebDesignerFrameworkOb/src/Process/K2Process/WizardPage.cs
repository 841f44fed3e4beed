/*
 * Models a wizard page component that copies four string settings, a main and a footer tab
 * component name each paired with a script URL, out of a JSON object. Any missing member falls
 * back to GetDefaultValue; with no JSON at all, only the empty initializer runs.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.CSharp;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(-2)]
    public class WizardPage : ValidatedComponent
    {
        #region Member variables

        /// <summary>
        /// Excluded from JSON serialization; holds the owner object handed to the constructor.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        #endregion Member variables

        public WizardPage() { InitializeComponent(); }

        public WizardPage(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if(jsonObject != null) {
                dynamic json = jsonObject;

                // Members are read dynamically from the JObject, where an absent member reads as
                // null and so triggers the fallback.
                this.mainTabComponentName = (string)(json.mainTabComponentName != null ? json.mainTabComponentName : this.GetDefaultValue(nameof(this.mainTabComponentName)));

                this.scriptUrl = (string)(json.scriptUrl != null ? json.scriptUrl : this.GetDefaultValue(nameof(this.scriptUrl)));

                this.footerTabComponentName = (string)(json.footerTabComponentName != null ? json.footerTabComponentName : this.GetDefaultValue(nameof(this.footerTabComponentName)));

                this.footerScriptUrl = (string)(json.footerScriptUrl != null ? json.footerScriptUrl : this.GetDefaultValue(nameof(this.footerScriptUrl)));
            }
            
            else this.InitializeComponent();
        }

        void InitializeComponent() {}
        object GetDefaultValue(string propName) 
        {
            // Reflection finds the named property's type: value types yield their zero value,
            // reference types yield null, so for these four string properties the default is
            // always null.
            var type = this.GetType().GetProperty(propName).PropertyType;
            if(type.IsValueType) { return Activator.CreateInstance(type); }
            else { return null; }
        }

        public string mainTabComponentName { get; set; }

        public string scriptUrl { get; set; }

        public string footerTabComponentName { get; set; }

        public string footerScriptUrl { get; set; }
                   
    }
}
