/*
 * Represents a user entry that is read from a JSON object. The JSON constructor copies five string
 * fields from matching JSON properties. When a property is missing, it falls back to
 * GetDefaultValue instead. Because every field is a string, that fallback always yields null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component]
    public class UserItem : ItemBase<FormsItem, WorkflowContextBrowserItemTypes>
    {
        /// <summary>
        /// Hides the base member of the same name, and JsonIgnore keeps it out of serialized
        /// output.
        /// </summary>
        [JsonIgnore()]
        public new object parent { get; set; }

        public UserItem()
        {
            InitializeComponent();
        }

        public UserItem(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A missing JSON property reads as null through dynamic, so the field takes the
                // type's default value.
                email = ((dynamic)jsonObject).email != null ? ((dynamic)jsonObject).email : GetDefaultValue("email");

                systemName = ((dynamic)jsonObject).systemName != null ? ((dynamic)jsonObject).systemName : GetDefaultValue("systemName");

                label = ((dynamic)jsonObject).label != null ? ((dynamic)jsonObject).label : GetDefaultValue("label");

                displayName = ((dynamic)jsonObject).displayName != null ? ((dynamic)jsonObject).displayName : GetDefaultValue("displayName");

                description = ((dynamic)jsonObject).description != null ? ((dynamic)jsonObject).description : GetDefaultValue("description");
            }
            else
            {
                // With no JSON, the fields keep their null initial values.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {

        }

        /// <summary>
        /// Finds the property by name through reflection and returns a zero-initialized instance
        /// for value types or null for reference types. An unknown name makes GetProperty return
        /// null, so reading PropertyType throws.
        /// </summary>
        private dynamic GetDefaultValue(string propName)
        {
            var type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }

        public string email { get; set; }

        public string systemName { get; set; }

        public string label { get; set; }

        public string displayName { get; set; }

        public string description { get; set; }
    }
}
