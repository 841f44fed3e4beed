/*
 * Models one list-control item's metadata as a validated component with a type string and an
 * external-reference state, built either empty or from a JSON object. Both construction paths set
 * componentId from the class's Component attribute. The JSON path also reads type and state, using
 * a default based on the property's type when a field is absent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;


namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    [Component(60041)]
    public class ListControlItemMetadata : ValidatedComponent
    {
        /// <summary>
        /// JsonIgnore keeps this back-reference to the owning object out of serialized JSON.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        #region Constructors
        public ListControlItemMetadata()
        {
            InitializeComponent();
        }

        public ListControlItemMetadata(ComponentController controller, object parent, JObject jsonObject)
                                : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // An absent field falls back to GetDefaultValue, so type becomes null, while state
                // gets its type's default value.
                type = ((dynamic)jsonObject).type != null ? ((dynamic)jsonObject).type : GetDefaultValue("type");
                state = ((dynamic)jsonObject).state != null ? ((dynamic)jsonObject).state : GetDefaultValue("state");

                var attr = GetType().GetCustomAttribute<ComponentAttribute>();
                if(attr != null)
                    componentId = attr.ComponentId;
            }
            else
            {
                // A null JSON object ends up like the parameterless constructor: only componentId
                // is set.
                InitializeComponent();
            }
        }

        #endregion

        private void InitializeComponent()
        {
            var attr = GetType().GetCustomAttribute<ComponentAttribute>();
            if (attr != null)
                componentId = attr.ComponentId;
        }

        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of this type, otherwise GetProperty returns
            // null and this line throws.
            var propType = GetType().GetProperty(propName).PropertyType;
            // Value types get their zero-initialized default; reference types such as string get
            // null.
            return propType.IsValueType ? Activator.CreateInstance(propType) : null;
        }

        #region List control item metadata properties

        public string type { get; set; }
        public ExternalReferenceState state { get; set; }

        #endregion
    }
}
