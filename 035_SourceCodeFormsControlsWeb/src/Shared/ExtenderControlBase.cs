namespace SourceCode.Forms.Controls.Web.Shared
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Web.UI;

    /// <summary>
    /// Base of the client-side property extenders: property values are kept in view state, and
    /// each property marked <see cref="ExtenderControlPropertyAttribute"/> is sent to the client
    /// behavior under its <see cref="ClientPropertyNameAttribute"/> name.
    /// </summary>
    public class ExtenderControlBase : ExtenderControl
    {
        /// <summary>
        /// The ID of the form control whose properties this extender carries.
        /// </summary>
        public string ControlID
        {
            get { return GetPropertyValue("ControlID", string.Empty); }
            set { SetPropertyValue("ControlID", value); }
        }

        /// <summary>
        /// Whether the client behavior keeps its state in a hidden field posted back with the form.
        /// </summary>
        public bool EnableClientState
        {
            get { return GetPropertyValue("EnableClientState", false); }
            set { SetPropertyValue("EnableClientState", value); }
        }

        protected V GetPropertyValue<V>(string propertyName, V nullValue)
        {
            object value = ViewState[propertyName];
            return value == null ? nullValue : (V)value;
        }

        protected void SetPropertyValue<V>(string propertyName, V value)
        {
            ViewState[propertyName] = value;
        }

        protected override IEnumerable<ScriptDescriptor> GetScriptDescriptors(Control targetControl)
        {
            // The client type is the one the ClientScriptResource attribute names, else the
            // extender's own type name.
            ClientScriptResourceAttribute script = (ClientScriptResourceAttribute)System.Attribute.GetCustomAttribute(GetType(), typeof(ClientScriptResourceAttribute));
            ScriptBehaviorDescriptor descriptor = new ScriptBehaviorDescriptor(script != null ? script.ComponentType : GetType().FullName, targetControl.ClientID);
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.IsDefined(typeof(ExtenderControlPropertyAttribute), true))
                {
                    continue;
                }
                object value = property.GetValue(this, null);
                // A value equal to its declared default is left to the client behavior.
                DefaultValueAttribute defaultValue = (DefaultValueAttribute)System.Attribute.GetCustomAttribute(property, typeof(DefaultValueAttribute));
                if (defaultValue != null && Equals(defaultValue.Value, value))
                {
                    continue;
                }
                ClientPropertyNameAttribute clientName = (ClientPropertyNameAttribute)System.Attribute.GetCustomAttribute(property, typeof(ClientPropertyNameAttribute));
                descriptor.AddProperty(clientName == null || clientName.IsDefaultAttribute() ? property.Name : clientName.PropertyName, value);
            }
            return new ScriptDescriptor[] { descriptor };
        }

        protected override IEnumerable<ScriptReference> GetScriptReferences()
        {
            List<ScriptReference> references = new List<ScriptReference>();
            foreach (ClientScriptResourceAttribute script in GetType().GetCustomAttributes(typeof(ClientScriptResourceAttribute), true))
            {
                references.Add(new ScriptReference(script.ResourcePath, GetType().Assembly.FullName));
            }
            return references;
        }
    }
}
