/*
 * Builds an event's UI description either empty or from a JSON node, and the only value it reads
 * is the icon string. When the JSON has no icon key, the icon takes the property type's default
 * from a reflective lookup.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(-2)]
    public class EventUI : ArtefactUI
    {
        /// <summary>
        /// Marked JsonIgnore so the owning object is left out when this UI object is serialized.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public EventUI() { InitializeComponent(); }

        public EventUI(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if(jsonObject != null)
            {
                // Because icon is a string, GetDefaultValue returns null here, so a missing key
                // leaves icon null. A present key is converted to string.
                this.icon = jsonObject["icon"] != null ? (string)jsonObject["icon"] : (string)GetDefaultValue("icon");
            }
            else
            {
                // InitializeComponent has an empty body, so an object built without JSON keeps
                // icon null.
                InitializeComponent();
            }
        }

        #region InitializeComponent
        private void InitializeComponent()
        {

        }

        /// <summary>
        /// Value-type properties get a new zero instance and reference types get null. propName
        /// must name a public property on this type.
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
        public string icon { get; set; }

        #endregion

    }
}
