/*
 * Builds a wizard control model from a JSON object, taking each property from the JSON key of the
 * same name, or from a type default when that key is missing. Position and size are either reused
 * from the controller, found by a component id, or built new from their JSON fragment. When no
 * JSON is given, or the parameterless constructor is used, InitializeComponent sets empty position
 * and size instead. All paths copy the class's Component attribute id into componentId when the
 * attribute is present.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Draw;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
	/// <summary>
	/// This attribute's id is what every construction path reads back into componentId.
	/// </summary>
	[Component(60003)]
	public class SmartWizardControl : ValidatedComponent
	{
        public SmartWizardControl()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// JsonIgnore leaves this parent reference, the same object handed to the base constructor,
        /// out of Newtonsoft serialization.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartWizardControl(ComponentController controller, object parent, JObject jsonObject)
			: base(controller, parent, jsonObject)
		{
            // Reading the JObject through dynamic makes a missing key come back as null, so each
            // lookup below can fall back to its default.
            dynamic json = jsonObject;
            this.parent = parent;
            if (jsonObject != null)
			{
				// Every scalar property follows this pattern: the JSON value if present, else
				// GetDefaultValue, which gives null for strings.
				string text = (string)(json.type != null ? json.type : this.GetDefaultValue("type"));
				this.type = text;
				string text2 = (string)(json.name != null ? json.name : this.GetDefaultValue("name"));
				this.name = text2;
				string text3 = (string)(json.text != null ? json.text : this.GetDefaultValue("text"));
				this.text = text3;
                // A positive id makes the controller's GetObject supply the Point; zero or less
                // builds a new Point from the fragment with this control as its parent.
                int objectId = (int)controller.GetComponentId(json.position, typeof(Point));
                if (objectId > 0)
                {
                    this.position = (Point)controller.GetObject<Point>(this, json.position, objectId);
                } 
                else
                {
                    this.position = new Point(controller, this, json.position);
                }

                // Size is resolved the same way as position, with its own id lookup.
                objectId = (int)controller.GetComponentId(json.size, typeof(Size));
				if (objectId > 0)
                {
                    this.size = (Size)controller.GetObject<Size>(this, json.size, objectId);
                } 
                else
                {
                    this.size = new Size(controller, this, json.size);
                }
                string text4 = (string)(json.validation != null ? json.validation : this.GetDefaultValue("validation"));
				this.validation = text4;
				string text5 = (string)(json.globalValidators != null ? json.globalValidators : this.GetDefaultValue("globalValidators"));
				this.globalValidators = text5;
				string text6 = (string)(json.load != null ? json.load : this.GetDefaultValue("load"));
				this.load = text6;
				string text7 = (string)(json.click != null ? json.click : this.GetDefaultValue("click"));
				this.click = text7;
				string text8 = (string)(json.lostFocus != null ? json.lostFocus : this.GetDefaultValue("lostFocus"));
				this.lostFocus = text8;
				string text9 = (string)(json.visible != null ? json.visible : this.GetDefaultValue("visible"));
				this.visible = text9;
				// For bool properties a missing key gives Activator.CreateInstance(typeof(bool)),
				// so visibleValue becomes false.
				bool flag = (bool)(json.visibleValue != null ? json.visibleValue : this.GetDefaultValue("visibleValue"));
				this.visibleValue = flag;
				string text10 = (string)(json.enabled != null ? json.enabled : this.GetDefaultValue("enabled"));
				this.enabled = text10;
				bool flag2 = (bool)(json.enabledValue != null ? json.enabledValue : this.GetDefaultValue("enabledValue"));
				this.enabledValue = flag2;
				bool flag3 = (bool)(json.autoHideIfNoItems != null ? json.autoHideIfNoItems : this.GetDefaultValue("autoHideIfNoItems"));
				this.autoHideIfNoItems = flag3;
				string text11 = (string)(json.linkControl != null ? json.linkControl : this.GetDefaultValue("linkControl"));
				this.linkControl = text11;
				string text12 = (string)(json.externalReferenceType != null ? json.externalReferenceType : this.GetDefaultValue("externalReferenceType"));
				this.externalReferenceType = text12;
				string text13 = (string)(json.externalReferencePropertyType != null ? json.externalReferencePropertyType : this.GetDefaultValue("externalReferencePropertyType"));
				this.externalReferencePropertyType = text13;
				string text14 = (string)(json.externalReferenceParent != null ? json.externalReferenceParent : this.GetDefaultValue("externalReferenceParent"));
				this.externalReferenceParent = text14;
				string text15 = (string)(json.externalReferenceLink != null ? json.externalReferenceLink : this.GetDefaultValue("externalReferenceLink"));
				this.externalReferenceLink = text15;
				string text16 = (string)(json.required != null ? json.required : this.GetDefaultValue("required"));
				this.required = text16;
				string text17 = (string)(json.requiredMessage != null ? json.requiredMessage : this.GetDefaultValue("requiredMessage"));
				this.requiredMessage = text17;
				// base.GetType() still returns the runtime type, so a derived class is looked up
				// by its own type; without the attribute, componentId is left unchanged.
				ComponentAttribute customAttribute = base.GetType().GetCustomAttribute<ComponentAttribute>();
				if (customAttribute != null)
				{
					this.componentId = customAttribute.ComponentId;
				}
			}
			else
			{
				// With null JSON only position, size and componentId are set; the string and bool
				// properties keep their defaults.
				this.InitializeComponent();
			}
		}

		private void InitializeComponent()
		{
            position = new Point();
            size = new Size();
			ComponentAttribute customAttribute = base.GetType().GetCustomAttribute<ComponentAttribute>();
			if (customAttribute != null)
			{
				this.componentId = customAttribute.ComponentId;
			}
		}

		/// <summary>
		/// Finds the default for a property by reflection on the runtime type; propName must name a
		/// public property there.
		/// </summary>
		private object GetDefaultValue(string propName)
		{
			Type propertyType = base.GetType().GetProperty(propName).PropertyType;
			bool isValueType = propertyType.IsValueType;
			object result;
			if (isValueType)
			{
				// Value types get their zero instance, such as false for bool.
				result = Activator.CreateInstance(propertyType);
			}
			else
			{
				// Strings and other reference types default to null.
				result = null;
			}
			return result;
		}

			public string type { get; set; }

			public string name { get; set; }

			public string text { get; set; }

			/// <summary>
			/// Assigned in every construction path, either from the controller, from JSON or as an
			/// empty Point.
			/// </summary>
			public Point position { get; set; }

			public Size size { get; set; }

			public string validation { get; set; }

			public string globalValidators { get; set; }

			public string load { get; set; }

			public string click { get; set; }

			public string lostFocus { get; set; }

			public string visible { get; set; }

			/// <summary>
			/// visibleValue, enabledValue and autoHideIfNoItems read as false when their JSON keys
			/// are missing.
			/// </summary>
			public bool visibleValue { get; set; }

			public string enabled { get; set; }

			public bool enabledValue { get; set; }

			public bool autoHideIfNoItems { get; set; }

			public string linkControl { get; set; }

			public string externalReferenceType { get; set; }

			public string externalReferencePropertyType { get; set; }

			public string externalReferenceParent { get; set; }

			public string externalReferenceLink { get; set; }

			/// <summary>
			/// Read as a string like the other text properties, so it is null when the key is
			/// missing.
			/// </summary>
			public string required { get; set; }

			public string requiredMessage { get; set; }
	}
}
