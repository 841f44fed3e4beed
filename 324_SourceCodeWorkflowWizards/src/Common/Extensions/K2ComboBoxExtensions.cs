/*
 * Extension helpers that connect a K2ComboBox to the wizard host and check its input.
 * AddContextService sets the combo's plugin context from the host's current wizard and uses the
 * host window handle as a fallback. The filter methods add to the FieldPartFilter array and skip
 * types already in it. IsNotEmpty reports a failed check through the nearest wizard host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace SourceCode.Workflow.Wizards.Common.Extensions
{
    using System.Windows;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;

    public static class K2ComboBoxExtensions
    {
        public static void AddContextService(this K2ComboBox combo, PropertyWizard baseWizard)
        {
            // A null wizard leaves the combo untouched; a null Host is stopped by the host
            // overload.
            if (baseWizard == null)
                return;
        
            AddContextService(combo, baseWizard.Host);
        }

        public static void AddContextService(this K2ComboBox combo, IWizardHostService host)
        {
            if (host == null)
                return;

            var wizard = host.CurrentWizard as Wizard;
            if (wizard != null)
            {
                // An Event parent gives the event's Activity, and no parent gives the host's
                // service provider; any other parent leaves PluginContext as it was.
                if (wizard.Definition.Parent != null && wizard.Definition.Parent is Event)
                    combo.PluginContext = (wizard.Definition.Parent as Event).Activity;
                else if (wizard.Definition.Parent == null)
                    combo.PluginContext = host.ServiceProvider;
            }
            else
                combo.PluginContext = host.ServiceProvider;

            // The host's window handle is used only when the combo has no parent window.
            if (combo.ParentWindow == null)
                combo.ParentWindowHandle = host.WindowHandle;
        }

        public static void AddFieldPartFilter(this K2ComboBox combo, Type fieldPartFilter)
        {
            // Do not add same ones multiple times
            if (combo.FieldPartFilter != null && combo.FieldPartFilter.Contains(fieldPartFilter))
                return;

            // A new array is built each time, e.g. [A] plus B becomes [A, B], while adding A again
            // returns before this point.
            var filters = combo.FieldPartFilter != null
                              ? new List<Type>(combo.FieldPartFilter) { fieldPartFilter }.ToArray()
                              : new[]{fieldPartFilter};

            combo.FieldPartFilter = filters;
        }

        public static void AddFieldPartFilters(this K2ComboBox combo, params Type[] fieldPartFilters)
        {
            foreach (var fieldPartFilter in fieldPartFilters)
            {
                AddFieldPartFilter(combo, fieldPartFilter);
            }
        }

        /// <summary>
        /// This finds the browse button that belongs to the K2ComboBox.
        /// </summary>
        public static Button FindContextButton(this K2ComboBox combo, FrameworkElement on)
        {
            // A combo named comboCountry looks for btnCountryContextBrowser; every occurrence of
            // combo in the name is replaced.
            string buttonName = string.Format("{0}ContextBrowser", combo.Name.Replace("combo", "btn"));
            return WPFExtensions.FindChild<Button>(on, buttonName);
        }

        public static bool IsNotEmpty(this K2ComboBox combo, string message)
        {
            return ValidateControl<K2ComboBox>(cbo => !cbo.IsEmpty, combo, message);
        }

        private static bool ValidateControl<TControl>(Predicate<TControl> validation, TControl control, string message)
            where TControl : FrameworkElement
        {
            if (validation(control))
                return true;

            // A failed check shows the message through the first IWizardHostService that GetParent
            // finds; without one it still returns false, and no message is shown.
            var wizardHost = control.GetParent<IWizardHostService>();
            if (wizardHost != null)
                wizardHost.ShowK2Error(control, message);

            return false;
        }
    }
}
