using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Validation
{
    /// <summary>
    /// Defines the <see cref="SmartWizardValidation" />
    /// </summary>
    [Component(60026)]
    public class SmartWizardValidation : ValidatedComponent
    {
        /// <summary>
        /// Gets or sets the parent
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartWizardValidation"/> class.
        /// </summary>
        public SmartWizardValidation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartWizardValidation"/> class.
        /// </summary>
        /// <param name="controller">The controller<see cref="ComponentController"/></param>
        /// <param name="parent">The parent<see cref="object"/></param>
        /// <param name="jsonObject">The jsonObject<see cref="JObject"/></param>
        public SmartWizardValidation(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            // The parent is kept on this instance but marked JsonIgnore, so it is never written
            // back out to JSON.
            this.parent = parent;
            if (jsonObject != null)
            {
                // A key missing from the JSON makes the dynamic member null, so the property falls
                // back to its type default. All five properties are strings, so the fallback is
                // null.
                name = (((dynamic)jsonObject).name != null) ? ((dynamic)jsonObject).name : GetDefaultValue("name");
                regex = (((dynamic)jsonObject).regex != null) ? ((dynamic)jsonObject).regex : GetDefaultValue("regex");
                condition = (((dynamic)jsonObject).condition != null) ? ((dynamic)jsonObject).condition : GetDefaultValue("condition");
                control  = (((dynamic)jsonObject).control != null) ? ((dynamic)jsonObject).control : GetDefaultValue("control");
                message  = (((dynamic)jsonObject).message != null) ? ((dynamic)jsonObject).message : GetDefaultValue("message");

                // The component id is set on both constructor paths. It is read from the runtime
                // type, so a subclass without its own attribute inherits 60026.
                var attribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (attribute != null)
                {
                    this.componentId = attribute.ComponentId;
                }
            }
            else
            {
                // With no JSON, every property stays null and only the component id is set.
                this.InitializeComponent();
            }
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// The InitializeComponent
        /// </summary>
        private void InitializeComponent()
        {
            var attribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (attribute != null)
            {
                this.componentId = attribute.ComponentId;
            }
        }

        /// <summary>
        /// The GetDefaultValue
        /// </summary>
        /// <param name="propName">The propName<see cref="string"/></param>
        /// <returns>The <see cref="object"/></returns>
        private object GetDefaultValue(string propName)
        {
            // The property name must match exactly, including lowercase, or GetProperty returns
            // null and the next line throws.
            var property = GetType().GetProperty(propName);
            var type = property.PropertyType;
            // Value-type properties get their zero value (an int gives 0), and reference types
            // such as string get null.
            return type.IsValueType ? Activator.CreateInstance(type): null;
        }
        #endregion Methods

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string name { get; set; }
        
        /// <summary>
        /// Gets or sets the regex
        /// </summary>
        public string regex { get; set; }
        
        /// <summary>
        /// Gets or sets the condition
        /// </summary>
        public string condition { get; set; }
        
        /// <summary>
        /// Gets or sets the control
        /// </summary>
        public string control { get; set; }
        
        /// <summary>
        /// Gets or sets the message
        /// </summary>
        public string message { get; set; }
    }
}
