/*
 * Holds four yes/no exception-handling settings for a workflow process component and fills them
 * from a JSON object when one is supplied. The JSON constructor reads each flag and falls back to
 * the property's type default when the key is absent. Both construction paths copy the numeric id
 * from the class's Component attribute into componentId.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(50012)]
    public class ExceptionSettings : Component
    {
        #region Components

        /// <summary>
        /// Kept out of JSON serialization; only the JSON-taking constructor assigns it.
        /// </summary>
        [JsonIgnore] public object parent { get; set; }

        #endregion


        #region Constructors

        public ExceptionSettings() : base()
        {
            InitializeComponent();
        }

        public ExceptionSettings(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // A missing key reads as null on the dynamic JObject, so the default applies; for
                // example {"logException":true} gives logException true and the other three flags
                // false.
                this.continueOnException = (bool)((json.continueOnException != null) ? json.continueOnException : GetDefaultValue("continueOnException"));
                this.logException = (bool)((json.logException != null) ? json.logException : GetDefaultValue("logException"));
                this.sendEmail = (bool)((json.sendEmail != null) ? json.sendEmail : GetDefaultValue("sendEmail"));
                this.executeSmartObject = (bool)((json.executeSmartObject != null) ? json.executeSmartObject : GetDefaultValue("executeSmartObject"));
                // Only this branch sets componentId when JSON is given; the else branch gets it
                // through InitializeComponent.
                ComponentAttribute attribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (attribute != null)
                {
                    this.componentId = attribute.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }
        }

        #endregion


        #region Component Management

        private void InitializeComponent()
        {
            ComponentAttribute attribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (attribute != null)
            {
                this.componentId = attribute.ComponentId;
            }
        }

        /// <summary>
        /// Finds the property by name through reflection; a value type yields a zero-initialized
        /// instance (false for bool), any other type yields null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return System.Activator.CreateInstance(type);
            }

            return null;
        }


        #endregion


        #region Properties

        public bool continueOnException { get; set; }

        public bool logException { get; set; }

        public bool sendEmail { get; set; }

        public bool executeSmartObject { get; set; }

        #endregion
    }
}
