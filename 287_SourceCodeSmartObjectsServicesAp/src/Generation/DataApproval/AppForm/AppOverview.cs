/*
 * Builds the read-only overview form for the primary app component. The constructor fills in the
 * intermediate form's type, names and category and registers it with the primary component. Create
 * then generates the form with an optional workflow status bar and the submit action bar. It adds
 * the read-only primary and secondary views, hides the action bar, and adds a comments tab when
 * comments are enabled. Last, it attaches a close rule that closes the browser window, along with
 * the standard form rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.AppForm;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.AppForm
{
    class AppOverview : FormBase
    {
        /// <summary>
        /// Area-item Guid of the comment list on the comments tab; it stays Guid.Empty when
        /// comments are disabled.
        /// </summary>
        private Guid _areaItemIdCommentList = Guid.Empty;

        internal AppOverview(AppCreator appCreator) : base(appCreator)
        {
            _iForm.FormType = FormType.AppOverview;
            _iForm.ObjectName = "AppOverview";
            _iForm.SystemName = IntermediateForm.FormatSystemName(SmartObject, _iForm.ObjectName);
            _iForm.FriendlyName = IntermediateForm.FormatDisplayName(SmartObject, _iForm.FriendlyObjectName);
            _iForm.Category = SmartObject.FormatCategory(CategoryType.Forms);
            _iForm.ClassType = this.GetType();
            // Registering the form here, at construction, puts it in the primary component's form
            // list before Create runs.
            SmartObject.GetAppComponent(AppComponentType.AppPrimary).IntermediateForms.Add(_iForm);
        }

        public override void Create()
        {
            IntermediateObject statusbar = null;
            var frameworkObjs = new List<Guid>();
            // A status bar exists only for SmartObjects with a workflow, and statusbar stays null
            // otherwise, which the check below relies on.
            if (SmartObject.Workflow != null)
            {
                statusbar = SmartObject.GetFrameworkObject(FrameworkType.StatusBar);
                frameworkObjs.Add(statusbar.Guid);
            }
            frameworkObjs.Add(SmartObject.GetFrameworkObject(FrameworkType.ActionBarSubmit).Guid);

#pragma warning disable S3457
            FormDefinition = Generate(_iForm.SystemName, _iForm.FriendlyName, frameworkObjs.ToArray());
#pragma warning restore S3457
            RuleHelper.OverwriteProperty("Title", "Main Detail", FormDefinition.Panels[0].Properties);
            StyleFormStandards(FormDefinition, true);

            int iTab = 1;
            int iTabPanel = 0;

            // If the status bar landed in the first panel it takes position 1, so the views start
            // at 2.
            if (statusbar != null && GetAreaItem(FormDefinition.Panels[0].Areas, statusbar.Guid) != null)
            {
                iTab++;
            }

            List<IntermediateView> primaryAndSecondaryViews = AddPrimaryAndSecondaryViews(ViewSubType.ItemStandardReadOnly, ViewSubType.ListStandardReadOnly, iTab, FormDefinition);

            // Advances past the added views; for example, a status bar plus three views gives 2 +
            // 3 = 5.
            iTab += primaryAndSecondaryViews.Count;

            HideActionBar(FormDefinition.Panels[iTabPanel].Areas);

            if (SmartObject.IsCommentEnabled)
            {
                iTab = 1;
                // The pre-increment gives the comments tab panel index 1, while the main panel
                // stays at 0.
                Panel tabComments = CreateCommentsTab(true, ++iTabPanel, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
                FormDefinition.Panels.Add(tabComments);

                IntermediateView listView = SmartObject.GetView(typeof(Base.ListView.Comment));
                _areaItemIdCommentList = GetAreaItem(tabComments.Areas, listView.Guid).Guid;
            }

            // Tab layout is switched on only when a second panel such as the comments tab was
            // added.
            if (iTabPanel > 0)
            {
                FormDefinition.Layout = FormLayout.Tab;
            }

            AddFormruleClose(RuleHelper.CloseTheBrowserWindow(RuleType.Form), FormDefinition);
            AddFormRules(_iForm.FormType, FormDefinition);
            StoreFormTitleDetail(SmartObject.DisplayName, _iForm.FriendlyObjectName, _iForm.ObjectName, FormDefinition.Name, RuleHelper.GetEventByRuleName("formrule Load", FormDefinition.Events));
        }
    }
}
