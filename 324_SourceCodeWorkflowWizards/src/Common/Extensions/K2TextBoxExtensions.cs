/*
 * Extension helpers for K2TextBox that match the combo box ones. They also let field-part filters
 * be named either by a short registered name or by the validFieldParts list in a SmartObject
 * property's metadata. Names resolve through a fixed name-to-type table and, like typed filters,
 * are appended to the box's FieldPartFilter array. AddContextService sets the plugin context and
 * parent window handle from the wizard host, and IsNotEmpty reports an empty box through the
 * nearest host.
 */
namespace SourceCode.Workflow.Wizards.Common.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using SourceCode.Framework;
    using SourceCode.SmartObjects.Client;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Design.Common.Extensions;
    using SourceCode.Workflow.Functions.Design;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;

    public static class K2TextBoxExtensions
    {
        /// <summary>
        /// Keys must match these class names exactly, since the dictionary uses the default
        /// case-sensitive string comparer.
        /// </summary>
        private static Dictionary<string, System.Type> _fieldPartFilters = new Dictionary<string, System.Type>
        {
            {"SmartObjectFieldPart", typeof(SmartObjectFieldPart)},
            {"UserFieldPart", typeof(UserFieldPart)},
            {"ValueTypePart", typeof(ValueTypePart)},
            {"DataFieldPart", typeof(DataFieldPart)},
            {"XmlFieldPart", typeof(XmlFieldPart)},
            {"FunctionFieldPart", typeof(FunctionFieldPart)},
            {"WorkflowContextFieldPart", typeof(WorkflowContextFieldPart)},
            {"ArtifactLibraryFieldPart", typeof(ArtifactLibraryFieldPart)}
        };

        public static void AddContextService(this K2TextBox k2TextBox, PropertyWizard baseWizard)
        {
            if (baseWizard == null || baseWizard.Host == null)
                return;

            AddContextService(k2TextBox, baseWizard.Host);
        }

        public static void AddContextService(this K2TextBox k2TextBox, IWizardHostService host)
        {
            if (host == null)
                return;

            var wizard = host.CurrentWizard as Wizard;
            if (wizard != null)
            {
                // An Event parent gives its Activity and no parent gives the host's service
                // provider; another parent leaves PluginContext unchanged, and a non-Wizard uses
                // the service provider.
                if (wizard.Definition.Parent != null && wizard.Definition.Parent is Event)
                    k2TextBox.PluginContext = (wizard.Definition.Parent as Event).Activity;
                else if (wizard.Definition.Parent == null)
                    k2TextBox.PluginContext = host.ServiceProvider;
            }
            else
                k2TextBox.PluginContext = host.ServiceProvider;

            if (k2TextBox.ParentWindow == null)
                k2TextBox.ParentWindowHandle = host.WindowHandle;
        }

        public static void AddFieldPartFilter(this K2TextBox k2textBox, Type fieldPartFilter)
        {
            // Unlike the combo box version there is no duplicate check, so adding A to [A] gives
            // [A, A].
            var filters = k2textBox.FieldPartFilter != null
                              ? new List<Type>(k2textBox.FieldPartFilter) { fieldPartFilter }.ToArray()
                              : new[] { fieldPartFilter };

            k2textBox.FieldPartFilter = filters;
        }

        public static void AddFieldPartFilters(this K2TextBox k2textBox, params Type[] fieldPartFilters)
        {
            foreach (var fieldPartFilter in fieldPartFilters)
            {
                AddFieldPartFilter(k2textBox, fieldPartFilter);
            }
        }

        public static void AddFieldPartFilter(this K2TextBox k2textBox, string fieldPartFilterName)
        {
            // An unknown name makes the dictionary indexer throw KeyNotFoundException before
            // anything is assigned, so the existing filters stay unchanged.
            var filters = k2textBox.FieldPartFilter != null
                    ? new List<Type>(k2textBox.FieldPartFilter) { _fieldPartFilters[fieldPartFilterName] }.ToArray()
                    : new[] { _fieldPartFilters[fieldPartFilterName] };

            k2textBox.FieldPartFilter = filters;
        }

        public static void AddFieldPartFilter(this K2TextBox k2TextBox, SmartProperty smoProperty)
        {
            // Without a validFieldParts entry the filters stay as they are.
            if (smoProperty.Metadata.ServiceElements.ContainsKey("validFieldParts"))
            {
                // A value such as DataFieldPart;;XmlFieldPart; splits into two names, with empty
                // entries dropped, and each name is then looked up in _fieldPartFilters.
                string[] fps = smoProperty.Metadata.ServiceElements["validFieldParts"].Value.Split(new[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string fp in fps)
                {
                    AddFieldPartFilter(k2TextBox, fp);
                }
            }
        }

        /// <summary>
        /// This finds the browse button that belongs to the K2TextBox.
        /// </summary>
        public static Button FindContextButton(this K2TextBox k2textBox, FrameworkElement on)
        {
            // txtCity becomes btnCityContextBrowser; every occurrence of txt in the name is
            // replaced.
            string buttonName = string.Format("{0}ContextBrowser", k2textBox.Name.Replace("txt", "btn"));
            return WPFExtensions.FindChild<Button>(on, buttonName);
        }

        public static bool IsNotEmpty(this K2TextBox k2TextBox, string message)
        {
            return ValidateControl<K2TextBox>(txt => !txt.IsEmpty, k2TextBox, message);
        }

        private static bool ValidateControl<TControl>(Predicate<TControl> validation, TControl control, string message)
            where TControl : FrameworkElement
        {
            if (validation(control))
                return true;

            // A failed check shows the message through the first IWizardHostService that GetParent
            // finds, if any; the result is false either way.
            var wizardHost = control.GetParent<IWizardHostService>();
            if (wizardHost != null)
                wizardHost.ShowK2Error(control, message);

            return false;
        }
    }
}
