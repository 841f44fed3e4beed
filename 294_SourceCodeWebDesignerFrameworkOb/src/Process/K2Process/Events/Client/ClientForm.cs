/*
 * Defines a validated component that keeps its parent object, which is left out of JSON
 * serialization. Built from JSON through a controller, it leaves loading to the base constructor
 * and only runs its default setup when no JSON object is given.
 */
using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client
{
    [Component(-2)]
    public class ClientForm : ValidatedComponent
    {
        [JsonIgnore]
        public object parent { get; set; }

        public ClientForm()
        {
            InitializeComponent();
        }

        public ClientForm(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            // A null JSON object means the component is being created fresh, so defaults are
            // applied instead.
            if (jsonObject == null)
                InitializeComponent();
        }

        void InitializeComponent()
        {
        }

        private object GetDefaultValue(string propName)
        {
            // Value-typed properties get their zero value (an int gives 0) and reference types get
            // null. A name with no public property makes GetProperty return null, so this line
            // throws.
            var propType = GetType().GetProperty(propName).PropertyType;
            if (propType.IsValueType) return Activator.CreateInstance(propType);
            else return null;
        }
    }
}
