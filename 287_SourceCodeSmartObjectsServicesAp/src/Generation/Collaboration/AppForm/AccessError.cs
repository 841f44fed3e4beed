/*
 * Builds a read-only access-denied form for the Collaboration app and registers it against the
 * app's primary component. Create generates an empty form definition and gives it one panel. It
 * then places the Form Info framework view on that panel and adds a Load rule whose handler pushes
 * fixed heading and detail text into that view's properties. The view must be placed before its
 * Guid can serve as a mapping target, and the rule must exist before ReorderInitRules and
 * StoreDetails run.
 */
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.AppForm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Base;
    using Forms;
    using Forms.Authoring;
    using Forms.Authoring.Eventing;
    using Forms.Utilities;
    using SourceCode.Forms.Authoring.UI;
    using SourceCode.SmartObjects.Authoring;
    using SourceCode.SmartObjects.Client;
    using Management = SourceCode.SmartObjects.Management;
    using SmartObjects.Services.Management;

    /// <summary>
    ///     A Collaboration app specific access error form
    /// </summary>
    internal class AccessError : FormBase
    {
        internal AccessError(AppCreator appCreator)
            : base(appCreator) { }

        public override void Create()
        {
            string name = hm.DisplayName + " Access Error Form";
            string type = "AccessError";
            // FirstOrDefault yields null when no component has the AppPrimary type, and that null
            // is what StoreDetails receives at the end.
            IntermediateAppComponent appPrimaryComponent =
                _appCreator.IApp.AppComponents.FirstOrDefault(ac =>
                    ac.AppComponentType == AppComponentType.AppPrimary);
            var formGenerator = new FormGenerator(FormGenerationOption.ControlTransferring,
                FormBehaviorOption.FavorDesignTime, hm.AppStyle.FormTheme);
            var autoGenerator = new AutoGenerator(ConnectionSettings.CategoryServer.Connection);
            // No view names are passed, so the dotted system name is what identifies the form; for
            // example a NameSpace of "Ns" and a SystemName of "Crm" produce
            // "Ns.Crm.Form.AccessError".
            FormDefinition = autoGenerator.Generate(formGenerator, new string[0],
                hm.NameSpace + "." + hm.SystemName + ".Form." + type);
            FormDefinition.DisplayName = name;
            // Add Panel
            Panel panel = new Panel("Panel");
            FormDefinition.Panels.Add(panel);
            Control panelControl = new Control("Panel", "Panel");
            // The control takes the panel's Guid so the control and the panel added above describe
            // the same element.
            panelControl.SetGuid(panel.Guid);
            FormDefinition.Controls.Add(panelControl);
            StyleFormStandards(FormDefinition, false);
            // The returned Guid identifies the placed Form Info view and is the target of every
            // mapping in the Load rule below.
            Guid infoGuid = AddViewToFormTab("Form Info", false, true, 0, hm.GetFrameworkObject(FrameworkType.FormInfo).Guid,
                FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            Event showForm = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Load", FormDefinition.Name, FormDefinition.Guid);
            FormDefinition.Events.Add(showForm);
            // No conditions are added to this If handler, so its data transfer applies on every
            // load of the form.
            int ifRule = showForm.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            showForm.Handlers[ifRule].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, new List<Mapping>
            {
                RuleHelper.CreateValueMapping(MappingTargetType.Property, nameof(ISourceCodeHeaderFormControl.SN), infoGuid, ""),
                RuleHelper.CreateValueMapping(MappingTargetType.Property, nameof(ISourceCodeHeaderFormControl.ContentHeading), infoGuid, "Access Denied"),
                RuleHelper.CreateValueMapping(MappingTargetType.Property, nameof(ISourceCodeHeaderFormControl.ContentDetail), infoGuid, "You are not allowed to Access the given form"),
                RuleHelper.CreateValueMapping(MappingTargetType.Property, nameof(ISourceCodeHeaderFormControl.HeadingCallout), infoGuid, bool.TrueString),
            }));
            // The Load rule is complete before it is handed over here, so the reordering sees its
            // final handlers and actions.
            ReorderInitRules(FormDefinition, showForm);
            RuleHelper.AddMissingFormDetail(_appCreator.DebugOutput, FormDefinition);
            StoreDetails(FormType.ReadOnly, type, hm.Category + "\\Forms", appPrimaryComponent);
        }
    }
}
