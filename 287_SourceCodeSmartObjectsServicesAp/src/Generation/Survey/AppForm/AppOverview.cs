/*
 * Builds the survey app's overview form. It generates a form holding the submit action bar and
 * hides that bar. It adds the read-only Header item view as the survey-detail area and a close
 * rule that navigates to the app's landing form. A load-with-framework rule receives the form's
 * title text and an action that switches the action bar's Cancel button to Close.
 */
using System;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Framework.Design.Business;
using SourceCode.Framework.Design.Rules;
using SourceCode.Framework.Serialization;
using SourceCode.SmartObjects.Services.AppWizard.Management;
using SourceCode.WebDesigner.Framework.ObjectModel;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm {
  class AppOverview : FormBase {
    internal AppOverview(AppCreator appCreator) : base(appCreator) {
    }

    public override void Create() {
      // owner is null when the app has no survey-owner component and is passed to StoreDetails as
      // is.
      var owner = _iApp.AppComponents.FirstOrDefault(ac => ac.AppComponentType == AppComponentType.AppSurveyOwner);
      var name = nameof(AppOverview);
      var friendlyName = Management.RuleHelper.ConvertToFriendlyName(name);
      var formName = $"{_iApp.DisplayName} {friendlyName} Form";
      FormType ft = FormType.AppOverview;
      var actionBarButtons = (IntermediateView)_iApp.GetFrameworkObject(FrameworkType.ActionBarSubmit);
      FormDefinition = Generate($".Form.{name}", $"{formName}", new Guid[] { actionBarButtons.Guid }, false);
      StyleFormStandards(FormDefinition, true);
      HideActionBar(FormDefinition.Panels[0].Areas);
      var headerDetail = _iApp.GetView(ViewSubType.ItemStandardReadOnly, "Header");
      AddViewToFormTab("Survey Detail", true, true, 1, headerDetail.Guid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
      AddFormruleClose(RuleHelper.NavigateToForm(RuleType.Form, _iApp.LandingFormId), FormDefinition);

      // whenFwLoaded is the rule that the title detail and the Cancel-to-Close action below are
      // attached to.
      var whenFwLoaded = FormruleLoadWithFramework(FormType.AppOverview, true, FormDefinition);

      // Details
      var setting = Constants.GetAppSettingText(ft, _iApp.DisplayName, friendlyName);
      StoreFormTitleDetail(setting.Item1, setting.Item2, name, FormDefinition.Name, whenFwLoaded);
      StoreDetails(FormType.AppOverview, name, _iApp.FormatCategory(CategoryType.Forms, CategoryType.Owner), owner);

      // Change action buttons that were previously Cancel and Close
      var inventoryId = FormBase.GetAreaItem(FormDefinition.Panels[0].Areas, actionBarButtons.Guid).Guid;
      RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, whenFwLoaded).Actions.Add(RuleHelper.ChangeCancelToClose(actionBarButtons, inventoryId));
    }
  }
}
