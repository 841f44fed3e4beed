/*
 * Builds an accordion wizard control either empty or from a JSON object, reading its rows and open
 * flags and falling back to type defaults for missing flags. Both paths set componentId from the
 * ComponentAttribute on the runtime type.
 */
#pragma warning disable 1591

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    #region Using Directives

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

    #endregion Using Directives

    [Component(60044)]
    public class SmartWizardAccordion : SmartWizardControl
	{
		#region Public Properties

		/// <summary>
		/// Excluded from JSON serialization, so the back-reference to the owner is not written out.
		/// </summary>
		[JsonIgnore]
		public object parent { set; get; }

        public VariantListCollection<SmartWizardRow> rows { set; get; }

        public bool isOpen { set; get; }

        public bool isOpenOnLoad { set; get; }

        #endregion Public Properties

        #region Constructors

        public SmartWizardAccordion() { InitializeComponent(); }

		public SmartWizardAccordion(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
		{
			this.parent = parent;
			if (jsonObject != null)
			{
				this.rows = controller.CreateVariantList<SmartWizardRow>(this, ((dynamic)jsonObject).rows);
				// A missing or null isOpen resolves through GetDefaultValue to false, since bool
				// is a value type.
				this.isOpen = ((dynamic)jsonObject).isOpen == null ? (bool)GetDefaultValue("isOpen") : ((dynamic)jsonObject).isOpen;
				this.isOpenOnLoad = ((dynamic)jsonObject).isOpenOnLoad == null ? (bool)GetDefaultValue("isOpenOnLoad") : ((dynamic)jsonObject).isOpenOnLoad;
				ComponentAttribute componentAttribute = Attribute.GetCustomAttribute(this.GetType(), typeof(ComponentAttribute)) as ComponentAttribute;
				if (componentAttribute != null)
					this.componentId = componentAttribute.ComponentId;
			}
			else
			{
				// With no JSON the control starts with an empty rows collection instead of null.
				InitializeComponent();
			}
		}
		#endregion Constructors

		#region Private Methods

		private void InitializeComponent()
		{
			this.rows = new VariantListCollection<SmartWizardRow>();
            ComponentAttribute componentAttribute = Attribute.GetCustomAttribute(this.GetType(), typeof(ComponentAttribute)) as ComponentAttribute;
            if (componentAttribute != null)
                this.componentId = componentAttribute.ComponentId;
        }

		private Object GetDefaultValue(string propName)
		{
			var type = this.GetType().GetProperty(propName).PropertyType;
			// Reference-typed properties default to null; value types get their zero value, e.g.
			// false for bool.
			return type.IsValueType ? Activator.CreateInstance(type) : (object)null;
		}

        #endregion Private Methods
	}
}
#pragma warning restore 1591
