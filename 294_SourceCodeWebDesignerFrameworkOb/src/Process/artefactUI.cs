/*
 * Models a process artefact UI element as a validated component whose one serialized value is a
 * template string. Controller, parent and JSON go to the base constructor, and the parent is also
 * kept locally but marked JsonIgnore so it is never serialized.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process
{
    [ComponentAttribute(-2)]
    public class ArtefactUI : ValidatedComponent
    {

        #region Constructors

        public ArtefactUI()
        {
            InitializeComponent();
        }

        public ArtefactUI(ComponentController controller, object parent, JObject jsonObject)
           : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            //Only initialize if JSON object sent down
            if (jsonObject != null)
            {
                // If the JSON has no template key, the dynamic lookup gives null and the fallback
                // runs; because template is a string, GetDefaultValue returns null, so template
                // ends up null either way.
                this.template = ((dynamic)jsonObject).template != null ? ((dynamic)jsonObject).template : GetDefaultValue("template");
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
        }

        #endregion

        #region Private Methods

        private object GetDefaultValue(string propName)
        {
            // Reflection looks up the named public property; a name with no such property makes
            // GetProperty return null and this line throw.
            var type = this.GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                // Value types get their zero value, e.g. an int property would give 0.
                return Activator.CreateInstance(type);
            }

            return null;
        }

        #endregion

        #region Serialized Properties
        
        public string template { get; set; }

        #endregion

        #region Parents

        [JsonIgnore]
        public object parent { get; set; }

        #endregion

    }
}
