/*
 * Builds a workflow item that records a form control's context (control type, source ID, source
 * type and view GUID) from a JSON object, using each property type's default for any field the
 * JSON lacks. The parent passed to the constructor is kept on the item but left out of JSON
 * output.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component(0)]
    public class SmartFormContextItem : ItemBase<SmartFormContextItem, SmartFormContextItemTypes>
    {
        /// <summary>
        /// Excluded from JSON serialization, so only the four context strings and base data are
        /// written.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartFormContextItem() { InitializeComponent(); }

        public SmartFormContextItem(ComponentController controller, object parent, JObject jsonObject)
                                    : base(controller, parent, jsonObject)
{ 
        this.parent = parent;
        if (jsonObject != null)
        {
            dynamic json = jsonObject;
            // A key missing from the JSON reads as null through dynamic access, so the fallback
            // applies.
            this.controlType = json.controlType != null ? json.controlType : GetDefaultValue("controlType");
            this.sourceID = json.sourceID != null ? json.sourceID : GetDefaultValue("sourceID");
            this.sourceType = json.sourceType != null ? json.sourceType : GetDefaultValue("sourceType");
            this.viewGuid = json.viewGuid != null ? json.viewGuid : GetDefaultValue("viewGuid");
            // The early return means InitializeComponent runs only when no JSON object was
            // supplied.
            return;
        }
        InitializeComponent();
        }

        private void InitializeComponent() { }

        private object GetDefaultValue(string propName)
{
    // All four looked-up properties are strings, a reference type, so this path returns null; for
    // example "sourceID" yields null.
    var t = this.GetType().GetProperty(propName).PropertyType;
    return t.IsValueType ? Activator.CreateInstance(t) : null;
}

        public string controlType { get; set; }

        public string sourceID { get; set; }

        public string sourceType { get; set; }

        public string viewGuid { get; set; }

    }
}
