/*
 * A wizard control that holds a list of permission strings, starting empty or read from a JSON
 * object's "permissions" array. Every construction path sets componentId from the
 * ComponentAttribute found on the runtime type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    [Component(60012)]
    public class SmartWizardSecurityControl : SmartWizardControl
    {
        [JsonIgnore]
        public dynamic parent { get; set; }

        public SmartWizardSecurityControl()
        {
            InitializeComponent();
        }

        public SmartWizardSecurityControl(ComponentController controller, dynamic parent, JObject jsonObject) : base(controller, (object)parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // If the JSON has no permissions entry, the list is empty rather than null.
                this.permissions = ((dynamic)jsonObject).permissions != null ? ((JArray)((dynamic)jsonObject).permissions).ToObject<List<string>>() : new List<string>();

                var attr = (GetType()).GetCustomAttribute<ComponentAttribute>();
                if (attr != null)
                {
                    this.componentId = attr.ComponentId;
                }
            }
            else
            {
                // With no JSON, this gives the same defaults as the parameterless constructor.
                InitializeComponent();
            }
        }

        #region properties

        public List<string> permissions { get; set; }

        #endregion properties

        private void InitializeComponent()
        {
            this.permissions = new List<string>();

            var attr = (GetType()).GetCustomAttribute<ComponentAttribute>();
            if (attr != null)
            {
                this.componentId = attr.ComponentId;
            }
        }

        /// <summary>
        /// Gives the CLR default for the named property's type: an int property yields 0, and any
        /// reference type yields null.
        /// </summary>
        private dynamic GetDefaultValue(string propName)
        {
            var t = GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            return null;
        }
    }
}
