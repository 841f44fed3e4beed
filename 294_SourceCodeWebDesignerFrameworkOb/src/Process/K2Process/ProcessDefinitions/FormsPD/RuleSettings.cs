/*
 * Holds one rule's settings: a handler id, a previous action id, and lists of disabled and enabled
 * event ids. The JSON constructor reads each key by dynamic member access on the JObject. A
 * missing string key falls back to null, and a missing array key becomes a new empty list. The
 * controller and parent arguments are not used.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.ProcessDefinitions.FormsPD
{
    [Component(0)]
    public class RuleSettings
    {
        public string handlerGuid { get; set; }
        public string previousActionGuid { get; set; }
        public List<string> disabledEventIDs { get; set; }
        public List<string> enabledEventIDs { get; set; }
        public RuleSettings()
        {
            InitializeComponent();
        }

        public RuleSettings(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                // A missing key makes the dynamic lookup yield null. GetDefaultValue then returns
                // null, since string is a reference type. For example,
                // {"enabledEventIDs":["a","b"]} gives handlerGuid null, enabledEventIDs [a, b] and
                // disabledEventIDs empty.
                this.handlerGuid = (string)(((dynamic)jsonObject).handlerGuid != null ? ((dynamic)jsonObject).handlerGuid : GetDefaultValue("handlerGuid"));
                this.previousActionGuid = (string)(((dynamic)jsonObject).previousActionGuid != null ? ((dynamic)jsonObject).previousActionGuid : GetDefaultValue("previousActionGuid"));
                // A present value must be a JSON array. Any other token makes the JArray cast
                // throw.
                this.disabledEventIDs = (((dynamic)jsonObject).disabledEventIDs != null ? ((JArray)((dynamic)jsonObject).disabledEventIDs).ToObject<List<string>>() : new List<string>());
                this.enabledEventIDs = (((dynamic)jsonObject).enabledEventIDs != null ? ((JArray)((dynamic)jsonObject).enabledEventIDs).ToObject<List<string>>() : new List<string>());
            }
            else
            {
                InitializeComponent();
            }
        }

        /// <summary>
        /// Used by the parameterless constructor and the null-JSON case. It gives both lists empty
        /// instances and leaves both ids null.
        /// </summary>
        private void InitializeComponent()
        {
            this.disabledEventIDs = new List<string>();
            this.enabledEventIDs = new List<string>();
        }

        private object GetDefaultValue(string propName)
        {
            var pt = this.GetType().GetProperty(propName).PropertyType;
            if (pt.IsValueType)
                return Activator.CreateInstance(pt);
            else
                return null;
        }
    }
}
