using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
	/// <summary>
	/// The number given here becomes componentId in both constructors, which read it back from this
	/// attribute through reflection.
	/// </summary>
	[ComponentAttribute(60036)]
	public class SmartWizardCommonSelectionControl : SmartWizardControl
	{
		/// <summary>
		/// Excluded from JSON serialization, so the owning object is not written out together with
		/// this control.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
        public object parent { get; set; }

        #region Public Members

        /// <summary>
        /// Gets or sets a value indicating whether [show multi select].
        /// </summary>
        /// <value><c>true</c> if [show multi select]; otherwise, <c>false</c>.</value>
        public string showMultiSelect { get; set; }

        /// <summary>
        /// Gets or sets the single radio button text.
        /// </summary>
        /// <value>The single radio button text.</value>
        public string singleRadioButtonText { get; set; }

        /// <summary>
        /// Gets or sets the multi radio button text.
        /// </summary>
        /// <value>The multi radio button text.</value>
        public string multiRadioButtonText { get; set; }

        /// <summary>
        /// Gets or sets the single select recents context.
        /// </summary>
        /// <value>The single select recents context.</value>
        public string singleSelectRecentsContext { get; set; }

        /// <summary>
        /// Gets or sets the multi select recents context.
        /// </summary>
        /// <value>The multi select recents context.</value>
        public string multiSelectRecentsContext { get; set; }

        /// <summary>
        /// Gets or sets the type of the service.
        /// </summary>
        /// <value>The type of the service.</value>
        public string serviceType { get; set; }

        /// <summary>
        /// Gets or sets the type of the single select service object.
        /// </summary>
        /// <value>The type of the single select service object.</value>
        public string singleSelectServiceObjectType { get; set; }

        /// <summary>
        /// Gets or sets the multi select service object.
        /// </summary>
        /// <value>The multi select service object.</value>
        public string multiSelectServiceObjectType { get; set; }

        #endregion Public Members
        /// <summary>
        /// Initializes a new instance of the <see cref="SmartWizardCommonSelectionControl"/> class.
        /// </summary>
        public SmartWizardCommonSelectionControl()
        {
            // The parameterless path has no JSON to read, so only the component id is set and
            // every setting stays null.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartWizardCommonSelectionControl"/> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="jsonObject">The json object.</param>
        public SmartWizardCommonSelectionControl(SourceCode.WebDesigner.Framework.ObjectModel.Core.ComponentController controller, object parent, Newtonsoft.Json.Linq.JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
			
			// Stored before any settings are read, so parent is set even when jsonObject is null.
			this.parent = parent;
            if (jsonObject != null)
            {

				
				// A key that is absent or JSON null falls back to GetDefaultValue, which returns
				// null for these string properties, so a missing setting leaves the property null
				// rather than empty. The (string) cast relies on the token's explicit string
				// conversion, so a non-string value such as a JSON boolean is turned into its
				// text.
				showMultiSelect = (string)((((dynamic)jsonObject).showMultiSelect != null) ? ((dynamic)jsonObject).showMultiSelect : GetDefaultValue("showMultiSelect"));

				singleRadioButtonText = (string)((((dynamic)jsonObject).singleRadioButtonText != null) ? ((dynamic)jsonObject).singleRadioButtonText : GetDefaultValue("singleRadioButtonText"));

				multiRadioButtonText = (string)((((dynamic)jsonObject).multiRadioButtonText != null) ? ((dynamic)jsonObject).multiRadioButtonText : GetDefaultValue("multiRadioButtonText"));

				singleSelectRecentsContext = (string)((((dynamic)jsonObject).singleSelectRecentsContext != null) ? ((dynamic)jsonObject).singleSelectRecentsContext : GetDefaultValue("singleSelectRecentsContext"));

				multiSelectRecentsContext = (string)((((dynamic)jsonObject).multiSelectRecentsContext != null) ? ((dynamic)jsonObject).multiSelectRecentsContext : GetDefaultValue("multiSelectRecentsContext"));

				serviceType = (string)((((dynamic)jsonObject).serviceType != null) ? ((dynamic)jsonObject).serviceType : GetDefaultValue("serviceType"));

				singleSelectServiceObjectType = (string)((((dynamic)jsonObject).singleSelectServiceObjectType != null) ? ((dynamic)jsonObject).singleSelectServiceObjectType : GetDefaultValue("singleSelectServiceObjectType"));

				multiSelectServiceObjectType = (string)((((dynamic)jsonObject).multiSelectServiceObjectType != null) ? ((dynamic)jsonObject).multiSelectServiceObjectType : GetDefaultValue("multiSelectServiceObjectType"));

                // Get the attribute assigned to the control, load the components id.
                ComponentAttribute ca = this.GetType().GetCustomAttribute<ComponentAttribute>();
                // The component id is read here only when a JSON definition is supplied; the null
                // branch below reads it through InitializeComponent, so both paths end with the
                // same id.
                if (ca != null)
                {
                    this.componentId = ca.ComponentId;
                }
            }
            else
            {
                // With no definition to read, the settings are left null and only the component id
                // is loaded.
                InitializeComponent();

            }
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            // Get the attribute assigned to the control, load the components id.
            ComponentAttribute ca = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (ca != null)
            {
                this.componentId = ca.ComponentId;
            }
        }

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <param name="propName">Name of the prop.</param>
        /// <returns>System.Object.</returns>
        private object GetDefaultValue(string propName)
        {
            // propName must match a public property name exactly; a misspelled name makes
            // GetProperty return null and the PropertyType access throws.
            var type = this.GetType().GetProperty(propName).PropertyType;
            // Value-type properties get their zero value from Activator.CreateInstance; every
            // other type gets null.
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }
    }
}
