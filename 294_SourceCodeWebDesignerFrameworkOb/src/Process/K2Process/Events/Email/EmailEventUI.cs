/*
 * Email event designer UI settings holding two flags, showCC and showBCC, plus the owning parent.
 * The JSON constructor first lets EventUI consume the object. It then reads each flag by name,
 * using GetDefaultValue when a key is absent, and finally sets componentId, 30005 here, from the
 * ComponentAttribute on the runtime type. Without JSON, only componentId is set and both flags
 * keep the bool default false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email
{
    [Component(30005)]
    public class EmailEventUI:EventUI
    {
        [JsonIgnore]
        public Object parent { get; set; }

        #region properties

        #region public

        /// <summary>
        /// Show CC
        /// </summary>
        public bool showCC { get; set; }

        /// <summary>
        /// Show BCC
        /// </summary>
        public bool showBCC { get; set; }

        #endregion public

        #endregion properties

        #region constructors

        public EmailEventUI() : base()
		{
            InitializeComponent();
        }

        public EmailEventUI(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                #region Read Component Properties from JSON Object

                // Dynamic member access on a JObject yields null for a missing key. For example,
                // {"showCC": true} sets showCC to true, while an object lacking showBCC falls back
                // to a boxed false from GetDefaultValue. That value is converted back to bool.
                showCC = ((dynamic)jsonObject).showCC != null ? ((dynamic)jsonObject).showCC : GetDefaultValue("showCC");
                showBCC = ((dynamic)jsonObject).showBCC != null ? ((dynamic)jsonObject).showBCC : GetDefaultValue("showBCC");

                #endregion Read Component Properties from JSON Object

                // The same attribute lookup as InitializeComponent, and it runs after the flags
                // are read.
                var componentID = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentID != null) componentId = componentID.ComponentId;
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            var componentID = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentID != null) componentId = componentID.ComponentId;
        }

        private object GetDefaultValue(string propName)
        {
            // The property name must match a public property exactly. Both callers pass names of
            // bool properties, so the result here is false.
            var t = GetType().GetProperty(propName).PropertyType;
            
            if (t.IsValueType)
                return Activator.CreateInstance(t);

            return null;
        }

        #endregion constructors

    }
}
