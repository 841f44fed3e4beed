using System;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.AppForm
{
  /// <summary>
  /// Edit form for one generated view, placed on the form together with the action bar submit
  /// button.
  /// </summary>
  internal class Update : FormBase
  {
    protected IntermediateAppComponent _iAppComponent;
    protected IntermediateView _iView;

    #region Construction

    internal Update(AppCreator appCreator, IntermediateAppComponent iAppComponent, IntermediateView iView) : base(appCreator)
    {
      _iAppComponent = iAppComponent;
      _iView = iView;
      
      _iForm.ObjectName = _iView.ObjectName;
      _iForm.FormType = FormType.Update;
      _iForm.Category = hm.FormatCategory(CategoryType.Forms);
      _iForm.SystemName = IntermediateForm.FormatSystemName(hm, "Update" + _iForm.ObjectName);
      _iForm.FriendlyName = IntermediateForm.FormatDisplayName(hm, "Update", _iView.FriendlyName, true);
      _iForm.ClassType = this.GetType();

      // Registered with the component as soon as it is constructed, before Create has built a
      // definition.
      _iAppComponent.IntermediateForms.Add(_iForm);
    }
    #endregion
    #region Methods
    public override void Create()
    {
      var submitButtom = hm.GetFrameworkObject(FrameworkType.ActionBarSubmit);
      // Form contents are exactly the view and the submit button, in that order.
      FormDefinition = Generate(_iForm.SystemName, _iForm.FriendlyName, new Guid[] { _iView.Guid, submitButtom.Guid }, false);

      // Apply generic formatting and add in the close event.
      StyleFormStandards(FormDefinition, setFormStyles: true);
      AddRelativeParameters(FormDefinition, _iAppComponent, _iView, true);
      // Only defines the close rule; nothing runs it until the save handler below calls it.
      var close = AddFormruleClose(RuleHelper.CloseTheBrowserWindow(RuleType.Form), FormDefinition);

      // Add the rules to the form...done with the action bar events.
      AddFormRules(_iForm.FormType, FormDefinition);
      // Add the close action to the submit rule,
      // we add this here because if we add it sooner the action bar submit button evsubmit rule gets renamed and we can't find it.
      RuleHelper.GetEventByRuleName("formrule Save", FormDefinition.Events).Handlers[1].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, close.DefinitionGuid));

      // Titlebar
      StoreFormTitleDetail(hm.DisplayName, _iForm.ObjectName, _iForm.ObjectName, FormDefinition.Name, RuleHelper.GetEventByRuleName("formrule Load", FormDefinition.Events));
    }
    #endregion
  }
}
