namespace SourceCode.Workflow.Wizards.SharePoint.Common
{
    using System;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Framework;

    public partial class Shared
    {
        #region InputTextboxes methods
        /// <summary>
        /// This very generic function add the fundemental items to the K2TextBox that must be added to every K2TextBox on 
        /// property wizards. In Particlar these items are. ParentWindow, PluginContext, DefaultTypeToSelect, FieldPartFilter
        /// </summary>
        /// <param name="k2TextBox">Marker and implicit output</param>
        /// <param name="wizardHost">This is the IWizardHostService object</param>
        public static void AddContextService(K2TextBox k2TextBox, IWizardHostService wizardHost)
        {
            if (wizardHost != null)
            {

                Wizard wizard = wizardHost.CurrentWizard as Wizard;

                if (wizard != null)
                {

                    if (wizard.Definition.Parent != null)
                    {
                        // Assumes the parent is an Authoring.Event. Any other parent type makes
                        // the cast null, and reading .Activity throws.
                        k2TextBox.PluginContext = (wizard.Definition.Parent as SourceCode.Workflow.Authoring.Event).Activity;
                    }
                    else if (wizard.Definition.Parent == null)
                    {
                        k2TextBox.PluginContext = wizardHost.ServiceProvider;
                    }

                    // The window handle is used only when no WPF parent window is set already.
                    if (k2TextBox.ParentWindow == null)
                    {
                        k2TextBox.ParentWindowHandle = wizardHost.WindowHandle;
                    }

                }
                else
                {
                    k2TextBox.PluginContext = wizardHost.ServiceProvider;
                }
            }
        }

        /// <summary>
        /// Prefers the host's WPF window as the parent and falls back to the raw window handle only
        /// if that cast yields null. Does nothing when the wizard or its host is null.
        /// </summary>
        public static void AddContextService(K2TextBox k2TextBox, PropertyWizard baseWizard)
        {
            if ((baseWizard != null) && (baseWizard.Host != null))
            {
                Wizard wizard = baseWizard.Host.CurrentWizard as Wizard;

                if (wizard != null)
                {
                    if (wizard.Definition.Parent != null)
                    {
                        k2TextBox.PluginContext = (wizard.Definition.Parent as SourceCode.Workflow.Authoring.Event).Activity;
                    }
                    else if (wizard.Definition.Parent == null)
                    {
                        k2TextBox.PluginContext = baseWizard.Host.ServiceProvider;
                    }
                }
                else
                {
                    k2TextBox.PluginContext = baseWizard.Host.ServiceProvider;
                }

                if (k2TextBox.ParentWindow == null)
                {
                    // AvalonWindowObject may be something other than a Window. The as-cast then
                    // gives null, and the handle fallback below takes over.
                    k2TextBox.ParentWindow = baseWizard.Host.AvalonWindowObject as System.Windows.Window;
                };

                if (k2TextBox.ParentWindow == null)
                {
                    k2TextBox.ParentWindowHandle = baseWizard.Host.WindowHandle;
                }

            }
        }

        /// <summary>
        /// DefaultTypeToSelect is set only when the wizard and host exist, which keeps it in step
        /// with the context setup.
        /// </summary>
        public static void AddContextService(K2TextBox k2TextBox, PropertyWizard baseWizard, Type environmentField)
        {
            if ((baseWizard != null) && (baseWizard.Host != null))
            {
                k2TextBox.DefaultTypeToSelect = environmentField;
                AddContextService(k2TextBox, baseWizard);
            }
        }

        /// <summary>
        /// Used to set the specific propterties of a K2TextBox for most wizard situations
        /// </summary>
        /// <param name="k2TextBox">Implicit and marked as output parameters</param>
        /// <param name="isRequired">If this K2TextBox is required or not</param>
        public static void SetK2TextboxProperties(K2TextBox k2TextBox, bool isRequired, Type[] filter)
        {
            // The filter is applied after the shared properties, so it is the last value assigned.
            SetK2TextboxProperties(k2TextBox, isRequired);
            k2TextBox.FieldPartFilter = filter;
        }
        /// <summary>
        /// Used to set the specific propterties of a K2TextBox for most wizard situations
        /// </summary>
        /// <param name="k2TextBox">Implicit and marked as output parameters</param>
        /// <param name="isRequired">If this K2TextBox is required or not</param>
        public static void SetK2TextboxProperties(K2TextBox k2TextBox, bool isRequired)
        {
            //Setting the required property if we are using this K2Textbox for SP fields that are required or options.
            k2TextBox.IsRequired = isRequired;
        }

        public static void SetK2TextboxProperties(K2TextBox k2TextBox, bool isRequired, bool allowDrop, bool allowUserInput, Type[] filter)
        {
            SetK2TextboxProperties(k2TextBox, isRequired, allowDrop, allowUserInput);
            k2TextBox.FieldPartFilter = filter;
        }

        public static void SetK2TextboxProperties(K2TextBox k2TextBox, bool isRequired, bool allowDrop, bool allowUserInput)
        {
            //Setting the required property if we are using this K2Textbox for SP fields that are required or options.
            k2TextBox.IsRequired = isRequired;

            //K2FieldBox.AllowDrop = false, prevents users from dragging a field into the textbox; but will still allow the text field to be populated by user input.
            k2TextBox.AllowDrop = allowDrop;

            //K2FieldBox.AllowUserInput = false, prevents users from editing the text in the textbox; but will still allow the text filed to be populated by dropping a field inside the box.
            k2TextBox.AllowUserInput = allowUserInput;
        }

        public static void SetK2TextboxProperties(K2TextBox k2TextBox, bool isRequired, bool allowDrop, bool allowUserInput, bool singleField, Type[] filter)
        {
            SetK2TextboxProperties(k2TextBox, isRequired, allowDrop, allowUserInput, singleField);
            k2TextBox.FieldPartFilter = filter;
        }

        public static void SetK2TextboxProperties(K2TextBox k2TextBox, bool isRequired, bool allowDrop, bool allowUserInput, bool singleField)
        {
            //Setting the required property if we are using this K2Textbox for SP fields that are required or options.
            k2TextBox.IsRequired = isRequired;

            //K2FieldBox.AllowDrop = false, prevents users from dragging a field into the textbox; but will still allow the text field to be populated by user input.
            k2TextBox.AllowDrop = allowDrop;

            //K2FieldBox.AllowUserInput = false, prevents users from editing the text in the textbox; but will still allow the text filed to be populated by dropping a field inside the box.
            k2TextBox.AllowUserInput = allowUserInput;

            //K2FieldBox.SingleField = true, prevents users from adding more than one field into the textbox; but will still allow the text field to be populated by user input.
            k2TextBox.SingleField = singleField;
        }

        /// <summary>
        /// Builds a field whose only part is the given string value.
        /// </summary>
        public static K2Field GetNewK2Field(string value)
        {
            SourceCode.Workflow.Authoring.K2Field k2Field = new K2Field();
            k2Field.Parts.Add(value);
            return k2Field;
        }

        /// <summary>
        /// Converts a drawing bitmap to a WPF Image by going through PNG encoding.
        /// </summary>
        public static System.Windows.Controls.Image GetIcon(System.Drawing.Bitmap image)
        {
            System.Windows.Controls.Image image1 = new System.Windows.Controls.Image();
            image1.Source =
                SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(
                    image,
                    System.Drawing.Imaging.ImageFormat.Png);


            return image1;
        }
        #endregion
    }
}
