/*
 * Carries a set of named string fields and three string lists (object types, object names, service
 * types). It is built either empty or from a JObject through the three-argument constructor, which
 * also keeps the parent it is given. Each string missing from the JSON falls back to
 * GetDefaultValue. Each missing list becomes an empty list, so the lists are never null after
 * construction.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using Newtonsoft.Json.Serialization;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [ComponentAttribute(0)]
    public class ItemReferencePropertyItem :
        ItemBase<ItemReferencePropertyItem, SmartObjectItemTypes>
    {
        /// <summary>
        /// Excluded from JSON serialization; holds the parent passed to the constructor, typed
        /// dynamic so its members are resolved at run time.
        /// </summary>
        [JsonIgnore]
        public dynamic parent { get; set; }

        public ItemReferencePropertyItem() : base()
        {
            InitializeComponent();
        }

        public ItemReferencePropertyItem(ComponentController controller, object parent, JObject jsonObject) :
            base(controller, parent, jsonObject)
        {
            this.parent = parent;

            // With JSON present, every field is read from it and the constructor returns early,
            // skipping InitializeComponent; with null, only the lists are set and the strings stay
            // null.
            if (jsonObject != null)
            {
                dynamic json = jsonObject;

                // A key absent from the JSON falls back to GetDefaultValue, which gives null here
                // because every target property is a string.
                systemName = json.systemName != null ? json.systemName : GetDefaultValue(nameof(systemName));
                smartObjectSystemName = json.smartObjectSystemName != null ? json.smartObjectSystemName : GetDefaultValue(nameof(smartObjectSystemName));
                smartObjectDisplayName = json.smartObjectDisplayName != null ? json.smartObjectDisplayName : GetDefaultValue(nameof(smartObjectDisplayName));
                smartObjectMethod = json.smartObjectMethod != null ? json.smartObjectMethod : GetDefaultValue(nameof(smartObjectMethod));
                smartObjectMethodType = json.smartObjectMethodType != null ? json.smartObjectMethodType : GetDefaultValue(nameof(smartObjectMethodType));
                smartObjectPropertySystemName = json.smartObjectPropertySystemName != null ? json.smartObjectPropertySystemName : GetDefaultValue(nameof(smartObjectPropertySystemName));
                definition = json.definition != null ? json.definition : GetDefaultValue(nameof(definition));
                // A present array is converted into a new string list, and a missing key gives an
                // empty list.
                objectTypes = json.objectTypes != null ? ((JArray)json.objectTypes).ToObject<List<string>>() : new List<string>();
                objectNames = json.objectNames != null ? ((JArray)json.objectNames).ToObject<List<string>>() : new List<string>();
                serviceTypes = json.serviceTypes != null ? ((JArray)json.serviceTypes).ToObject<List<string>>() : new List<string>();
                return;
            }

            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.objectTypes = new List<string>();
            this.objectNames = new List<string>();
            this.serviceTypes = new List<string>();
        }

        private object GetDefaultValue(string propName)
        {
            // Finds the property's type by name through reflection; a value type gets its zero
            // value (an int property would give 0) and a reference type gets null.
            Type t = this.GetType().GetProperty(propName).PropertyType;

            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }

            return default(object);
        }

        public string systemName { get; set; }
        public string smartObjectSystemName { get; set; }
        public string smartObjectDisplayName { get; set; }
        public string smartObjectMethod { get; set; }
        public string smartObjectMethodType { get; set; }
        public string smartObjectPropertySystemName { get; set; }
        public string definition { get; set; }
        public List<string> objectTypes { get; set; }
        public List<string> objectNames { get; set; }
        public List<string> serviceTypes {get; set;}
    }
}
