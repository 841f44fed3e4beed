/*
 * Generates a read-only form for one view, registered with the app component passed in rather than
 * always the primary one. Create builds the form around that view and the submit action bar, then
 * applies standard styling and hides the action bar. It adds parameters relative to the component
 * and view, a rule that closes the browser window, the form rules and the title detail.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Framework;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ViewSchema;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.AppForm
{
    internal class ReadOnly : FormBase
    {
        protected IntermediateAppComponent _iAppComponent;
        protected IntermediateView _iView;

        internal ReadOnly(AppCreator appCreator, IntermediateAppComponent iAppComponent, IntermediateView iView) : base(appCreator)
        {
            _iAppComponent = iAppComponent;
            _iView = iView;
            // Names derive from the view, so each view gets its own form, for example a system
            // name built from "ReadOnly" plus the view's object name.
            _iForm.ObjectName = _iView.ObjectName;
            _iForm.FormType = FormType.ReadOnly;
            _iForm.Category = hm.FormatCategory(CategoryType.Forms);
            _iForm.SystemName = IntermediateForm.FormatSystemName(hm, "ReadOnly" + _iForm.ObjectName);
            _iForm.FriendlyName = IntermediateForm.FormatDisplayName(hm, "Read Only", _iView.FriendlyName, true);
            _iForm.ClassType = GetType();

            _iAppComponent.IntermediateForms.Add(_iForm);
        }

        public override void Create()
        {
            IntermediateObject viewActionBar = hm.GetFrameworkObject(FrameworkType.ActionBarSubmit);

            FormDefinition = Generate(_iForm.SystemName, _iForm.FriendlyName, new[] { _iView.Guid, viewActionBar.Guid }, false);
            StyleFormStandards(FormDefinition, true);
            HideActionBar(FormDefinition.Panels[0].Areas);
            AddRelativeParameters(FormDefinition, _iAppComponent, _iView, false);
            AddFormruleClose(RuleHelper.CloseTheBrowserWindow(RuleType.Form), FormDefinition);
            AddFormRules(_iForm.FormType, FormDefinition);
            StoreFormTitleDetail(hm.DisplayName, _iForm.FriendlyObjectName, _iForm.ObjectName, FormDefinition.Name, RuleHelper.GetEventByRuleName("formrule Load", FormDefinition.Events));
        }
    }
}
