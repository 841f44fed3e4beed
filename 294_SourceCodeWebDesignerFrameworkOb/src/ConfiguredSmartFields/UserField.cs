/*
 * Holds a user's identity details (email, system name, label, display name, identity type) as a
 * configured smart field, filled from a JSON object or left empty. Both constructors set
 * componentId from the Component attribute on the runtime type. The JSON constructor reads each
 * value through dynamic access and, when a key is missing or null, falls back to GetDefaultValue.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    [Component(10012)]
    public class UserField : Core.ConfiguredSmartFields.ConfiguredSmartField
    {
        #region Public Variables

        /// <summary>
        /// Newtonsoft's JsonIgnore keeps this back-reference out of serialized output.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        #endregion

        #region Constructors

        public UserField()
        {
            InitializeComponent();
        }

        public UserField(Core.ComponentController controller, object parent, JObject jsonObject = null)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // All five properties are strings, so GetDefaultValue returns null for each: JSON
                // without "email" leaves email null.
                email = ((dynamic)jsonObject).email != null ? ((dynamic)jsonObject).email : GetDefaultValue("email");
                systemName = ((dynamic)jsonObject).systemName != null ? ((dynamic)jsonObject).systemName : GetDefaultValue("systemName");
                label = ((dynamic)jsonObject).label != null ? ((dynamic)jsonObject).label : GetDefaultValue("label");
                displayName = ((dynamic)jsonObject).displayName != null ? ((dynamic)jsonObject).displayName : GetDefaultValue("displayName");
                identityType = ((dynamic)jsonObject).identityType != null ? ((dynamic)jsonObject).identityType : GetDefaultValue("identityType");
                // GetType gives the runtime type, so a subclass's own Component attribute supplies
                // the id.
                ComponentAttribute attribute = (ComponentAttribute)GetType().GetCustomAttribute(typeof(ComponentAttribute));
                if (attribute != null)
                    this.componentId = attribute.ComponentId;
            }
            else
            {
                this.InitializeComponent();
            }
        }

        #region InititalizeComponent()

        private void InitializeComponent()
        {
            ComponentAttribute attribute = (ComponentAttribute)GetType().GetCustomAttribute(typeof(ComponentAttribute));
            if (attribute != null)
                this.componentId = attribute.ComponentId;
        }

        #endregion


        /// <summary>
        /// Checks if the specified property has a default value and returns it if found
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of this type; otherwise GetProperty returns
            // null and reading PropertyType throws.
            var type = GetType().GetProperty(propName).PropertyType;

            // Value types get their zero default, for example 0 for int; reference types get null.
            if (type.IsValueType)
                return Activator.CreateInstance(type);

            return null;
        }

        #endregion

		#region Public Properties
        
        public string email { get; set; }

        public string systemName { get; set; }

        public string label { get; set; }

        public string displayName { get; set; }

        public string identityType { get; set; }
        #endregion
    }
}
