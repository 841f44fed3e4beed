using System;
using System.Collections.Generic;
using System.Linq;

using SourceCode.Forms.Authoring;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Provides the ability to generate a view over a SmartObject: its source and fields, and a
    /// label and a control for each property, in the form the options ask for.
    /// </summary>
    public class ViewGenerator : GeneratorBase
    {
        private readonly FormsHelper _formsHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewGenerator"/> class.
        /// </summary>
        /// <param name="viewType">The type of view to generate.</param>
        /// <param name="options">The generation options.</param>
        /// <param name="enabledFeatures">The enabled features.</param>
        public ViewGenerator(ViewType viewType, ViewCreationOption options, HashSet<String> enabledFeatures = null)
        {
            this.ViewType = viewType;
            this.Options = options;
            _formsHelper = ConnectionClass.GetFormsHelper(enabledFeatures ?? new HashSet<String>());
        }

        /// <summary>
        /// Gets the control container for the generator instance.
        /// </summary>
        protected override IControlContainer ControlContainer
        {
            get { return this.View; }
        }

        protected View View { get; private set; }

        protected ViewType ViewType { get; private set; }

        protected ViewCreationOption Options { get; private set; }

        /// <summary>
        /// Generates the view.
        /// </summary>
        /// <param name="smartObject">The SmartObject the view is bound to.</param>
        /// <param name="viewName">The display name of the view; the system name is made unique.</param>
        /// <returns>Generated view instance.</returns>
        internal View Generate(SmartObject smartObject, string viewName)
        {
            this.View = new View();
            this.View.Name = _formsHelper.GetUniqueViewSystemName(viewName);
            this.View.DisplayName = viewName;
            this.View.Type = this.ViewType;
            this.View.IsGenerated = true;

            Source source = new Source(smartObject.Name, smartObject.Name, smartObject.Metadata.DisplayName, ViewSourceType.SmartObject, smartObject.Guid.ToString(), 0, ViewSourceContextType.Primary, null);
            this.View.Source = source;

            // The view itself needs a control entry, like the form the form generator makes.
            this.CreateControl(this.View.Guid, this.View.Name, "View");

            foreach (SmartProperty property in this.GetProperties(smartObject))
            {
                string displayName = property.Metadata.DisplayName;
                Field field = source.Fields.Add(FieldType.ObjectProperty, property.Name, displayName, ToDataType(property.Type));

                string labelText = this.Options.Contains(ViewCreationOption.AddColonSuffixToLabels) ? displayName + ":" : displayName;
                Control label = this.CreateControl(displayName + " Label", "Label", true);
                label.Properties.Add("Text", labelText);

                Control control = this.CreateControl(displayName, this.GetControlType(property.Type), true);
                control.Field = field;
            }

            if (this.Options.Contains(ViewCreationOption.CreateToolbar))
            {
                foreach (SmartMethodBase method in this.GetMethods(smartObject))
                {
                    Control button = this.CreateControl(method.Metadata.DisplayName, "Button", true);
                    button.Properties.Add("Text", method.Metadata.DisplayName);
                }
            }

            this.GenerationCompleted();
            return this.View;
        }

        /// <summary>
        /// All properties with UseAllProperties; otherwise those the default list method returns, or all
        /// when there is none.
        /// </summary>
        private IEnumerable<SmartProperty> GetProperties(SmartObject smartObject)
        {
            if (!this.Options.Contains(ViewCreationOption.UseAllProperties))
            {
                SmartListMethod listMethod = this.GetDefaultListMethod(smartObject);
                if (listMethod != null && listMethod.ReturnProperties.Count > 0)
                {
                    return listMethod.ReturnProperties.Cast<SmartProperty>();
                }
            }
            return smartObject.Properties.Cast<SmartProperty>();
        }

        /// <summary>
        /// All methods with UseAllInstanceMethods; otherwise the default methods.
        /// </summary>
        private IEnumerable<SmartMethodBase> GetMethods(SmartObject smartObject)
        {
            if (this.Options.Contains(ViewCreationOption.UseAllInstanceMethods))
            {
                return smartObject.AllMethods;
            }

            var methods = new List<SmartMethodBase>();
            foreach (DefaultMethod defaultMethod in smartObject.Default.DefaultMethods)
            {
                if (defaultMethod.Method != null)
                {
                    methods.Add(defaultMethod.Method);
                }
            }
            return methods;
        }

        private string GetControlType(PropertyType propertyType)
        {
            if (this.Options.Contains(ViewCreationOption.FormDisplayControls) || !this.Options.Contains(ViewCreationOption.IsEditable) && this.ViewType == ViewType.List)
            {
                return "DataLabel";
            }

            switch (propertyType)
            {
                case PropertyType.YesNo:
                    return "CheckBox";
                case PropertyType.Date:
                case PropertyType.DateTime:
                    return "Calendar";
                case PropertyType.Memo:
                    return "TextArea";
                default:
                    return "TextBox";
            }
        }

        /// <summary>
        /// The field data type of the same name as the property type, or Text where the view has none.
        /// </summary>
        internal static DataType ToDataType(PropertyType propertyType)
        {
            DataType dataType;
            return Enum.TryParse(propertyType.ToString(), true, out dataType) ? dataType : DataType.Text;
        }
    }
}
