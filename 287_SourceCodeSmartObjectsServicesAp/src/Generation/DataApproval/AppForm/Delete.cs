/*
 * Builds the delete form of a data-approval app. The constructor registers an intermediate form
 * under the app's delete component, and Create turns it into a form definition. Create adds a
 * status tab and one tab per item-delete view, and stores the form's system name as an app
 * setting. It then wires rules so that, on load, the form shows a progress message and runs a bulk
 * delete for the passed InstanceID. That delete covers the matching item rows and the primary
 * record, then shows a completion message and closes the browser window. hm.IsDeletePhysical
 * decides whether rows are deleted or saved with a deleted flag.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.AppForm.Diagram;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.AppForm
{
  /// <summary>
  /// Generates the form that deletes an app record together with its item records, without user
  /// interaction once opened.
  /// </summary>
  class Delete : FormBase
  {
    /// <summary>
    /// Fills in the intermediate form's names, category, type and class so that Create can later
    /// build the definition from _iForm.
    /// </summary>
    internal Delete(AppCreator appCreator)
      : base(appCreator)
    {
      _iForm.ObjectName = "Delete";
      _iForm.FormType = FormType.Delete;
      _iForm.Category = hm.FormatCategory(CategoryType.Forms);
      _iForm.SystemName = IntermediateForm.FormatSystemName(hm, _iForm.ObjectName);
      _iForm.FriendlyName = IntermediateForm.FormatDisplayName(hm, _iForm.FriendlyObjectName);
      _iForm.ClassType = this.GetType();

      // Registering here adds the form to the AppDelete component's list, so the form is part of
      // that component before Create runs.
      hm.GetAppComponent(AppComponentType.AppDelete).IntermediateForms.Add(_iForm);
    }

    public override void Create()
    {
      var sih5 = (IntermediateObject)this.hm.GetFrameworkObject(FrameworkType.ActionBarSubmit);
      // The form is generated with the submit action bar framework object as its only extra view.
      this.FormDefinition = this.Generate(this._iForm.SystemName, this._iForm.FriendlyName, new System.Guid[] { sih5.Guid });

      IntermediateAppSetting setting = new IntermediateAppSetting();
      setting.Guid = Guid.NewGuid();
      setting.Title = "Delete Form";
      setting.Value = FormDefinition.Name;
      setting.Detail = "System name for the primary Delete form.";
      // Appends the setting after the existing ones; with four settings already present it gets
      // SortBy 5.
      setting.SortBy = hm.AppSettings.Count + 1;
      setting.AppSettingType = AppSettingType.AppSettingSpecific;
      setting.AppSettingGroup = AppSettingGroup.General;
      hm.AppSettings.Add(setting);

      // The action bar is hidden because the form runs its delete automatically rather than on a
      // user action.
      HideActionBar(this.FormDefinition.Panels[0].Areas);

      // Form tabs
      int sortOrder = 1;
      // The StatusInfo shared view 
      var shiF = (IntermediateView)hm.GetFrameworkObject(FrameworkType.FormInfo);
      // The status view takes sort order 1, and each item view takes the next number, so two item
      // views get 2 and 3.
      AddViewToFormTab("Delete Progress", false, true, sortOrder++, shiF.Guid, this.FormDefinition.Panels[0], this.FormDefinition.Guid, this.FormDefinition.Name, this.FormDefinition.Controls, this.FormDefinition.Events);
      // The area item of the status view is looked up after the tab is added. Its Guid is the
      // target for the progress and completion text.
      var AreaItemGuid = FormBase.GetAreaItem(this.FormDefinition.Panels[0].Areas, shiF.Guid).Guid;
      // ItemDelete views
      var v = hm.GetViewsByType(ViewSubType.ItemDelete);
      foreach (IntermediateView view in v)
      {
        // Each item view adds a numeric form parameter named after its SmartObject's ID column.
        // The bulk delete rule tests that parameter to choose which rows to remove.
        AddParameter(this.FormDefinition, view.ISmartObject.IDColumn, ParameterDataType.Number);
        AddViewToFormTab(view.FriendlyName, false, false, sortOrder++, view.Guid, this.FormDefinition.Panels[0], this.FormDefinition.Guid, this.FormDefinition.Name, this.FormDefinition.Controls, this.FormDefinition.Events);
      }

      // First, add the rule to close the browser window...
      var closeNewItemFormEvent = AddFormruleClose(RuleHelper.CloseTheBrowserWindow(RuleType.Form), this.FormDefinition);
      // The generic rules for the Delete form type are added after the close rule, whose event is
      // referenced at the end of the bulk delete.
      AddFormRules(_iForm.FormType, this.FormDefinition);

      // INIT
      var forminit = RuleHelper.GetEventByRuleName("formrule Load", this.FormDefinition.Events);
      // The progress text is inserted at position 0 of the load rule's first conditionless
      // handler, so it runs before that handler's other actions.
      var forminitconditionless = RuleHelper.GetOrAddFirstConditionlessHandler(RuleType.Form, forminit);

      forminitconditionless.Actions.Insert(0, RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, new List<Mapping>() { 
        RuleHelper.CreateValueMapping(MappingTargetType.Data, "ContentHeading", AreaItemGuid, "Delete Progress"),
        RuleHelper.CreateValueMapping(MappingTargetType.Data, "ContentDetail", AreaItemGuid, "Deleting all relevant items."),
      }));

      // An unbound rule holds the delete logic, and the init event calls it explicitly.
      var bulkDeleteRulesEvent = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Bulk Delete Records", this.FormDefinition.Name, this.FormDefinition.Guid);
      this.FormDefinition.Events.Add(bulkDeleteRulesEvent);

      // Next, add the required rules to delete the items.
      foreach (var view in v)
      {
        // One handler per item view runs only when both InstanceID and that view's ID parameter
        // are passed, and removes just that single item row.
        var h1 = RuleHelper.NewIfHandler(RuleType.Form);
        bulkDeleteRulesEvent.Handlers.Add(h1);
        h1.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.Form, "InstanceID"));
        h1.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.Form, view.ISmartObject.IDColumn));

        var h1ItemGuid = FormBase.GetAreaItem(this.FormDefinition.Panels[0].Areas, view.Guid).Guid;

        // A physical delete calls the SmartObject Delete method. Otherwise Save records the
        // current user and date as modifier and sets the deleted flag.
        if (hm.IsDeletePhysical == true)
        {
          h1.Actions.Add(RuleHelper.ExecuteSmartObjectMethod(
            RuleType.Form,
            "Delete",
            view.ISmartObject.Guid,
            new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Property, view.ISmartObject.IDColumn, MappingSourceType.Parameter, view.ISmartObject.IDColumn), },
            new List<Mapping>()));
        }
        else
        {
          h1.Actions.Add(RuleHelper.ExecuteSmartObjectMethod(
            RuleType.Form,
            "Save",
            view.ISmartObject.Guid,
            new List<Mapping>()
            {
              RuleHelper.CreateBasicMapping(MappingTargetType.Property, view.ISmartObject.IDColumn, MappingSourceType.Parameter, view.ISmartObject.IDColumn),
              RuleHelper.CreateBasicMapping(MappingTargetType.Property, SqlDataModificationInfo.ModifiedByUniqueName.ToString(), MappingSourceType.SystemData, SystemVariable.CurrentUserFQN.ToString()),
              RuleHelper.CreateBasicMapping(MappingTargetType.Property, SqlDataModificationInfo.ModifiedByDisplayName.ToString(), MappingSourceType.SystemData, SystemVariable.CurrentUserDisplayName.ToString()),
              RuleHelper.CreateBasicMapping(MappingTargetType.Property, SqlDataModificationInfo.ModifiedOn.ToString(), MappingSourceType.SystemData, SystemVariable.CurrentDate.ToString()),
              (hm.IsDeletePhysical == false) ? RuleHelper.CreateIsDeletedMapping(true) : null,
            },
            new List<Mapping>()));
        }
      }

      var h2Main = hm.GetSmartObjectByType(AppComponentType.AppPrimary);
      var h2 = RuleHelper.NewIfHandler(RuleType.Form);
      bulkDeleteRulesEvent.Handlers.Add(h2);
      // This handler deletes the whole record: it needs InstanceID and requires every item ID
      // parameter to be absent, one condition per view.
      h2.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.Form, "InstanceID"));

      foreach (var view in v)
      {
        var h2Guid = FormBase.GetAreaItem(this.FormDefinition.Panels[0].Areas, view.Guid).Guid;
        h2.Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.Form, view.ISmartObject.IDColumn));
        // Each view's own "viewrule Bulk Delete Items" rule is run, targeting that view's area
        // item, before the primary record is removed below.
        h2.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, view.EventDefinitionIds[@"viewrule Bulk Delete Items"], h2Guid));
      }

      if (hm.IsDeletePhysical == true)
      {
        // The primary SmartObject row is keyed by its ID column mapped from InstanceID.
        h2.Actions.Add(RuleHelper.ExecuteSmartObjectMethod(
          RuleType.Form,
          "Delete",
          h2Main.Guid,
          new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Property, h2Main.IDColumn, MappingSourceType.Parameter, "InstanceID"), },
          new List<Mapping>()));
      }
      else
      {
        h2.Actions.Add(RuleHelper.ExecuteSmartObjectMethod(
          RuleType.Form,
          "Save",
          h2Main.Guid,
          new List<Mapping>()
          {
            RuleHelper.CreateBasicMapping(MappingTargetType.Property, h2Main.IDColumn, MappingSourceType.Parameter, "InstanceID"),
            RuleHelper.CreateBasicMapping(MappingTargetType.Property, SqlDataModificationInfo.ModifiedByUniqueName.ToString(), MappingSourceType.SystemData, SystemVariable.CurrentUserFQN.ToString()),
            RuleHelper.CreateBasicMapping(MappingTargetType.Property, SqlDataModificationInfo.ModifiedByDisplayName.ToString(), MappingSourceType.SystemData, SystemVariable.CurrentUserDisplayName.ToString()),
            RuleHelper.CreateBasicMapping(MappingTargetType.Property, SqlDataModificationInfo.ModifiedOn.ToString(), MappingSourceType.SystemData, SystemVariable.CurrentDate.ToString()),
            (hm.IsDeletePhysical == false) ? RuleHelper.CreateIsDeletedMapping(true) : null,
          },
          new List<Mapping>()));
      }

      // Handlers.Add returns the index of the new handler, which is used to reach it. No
      // conditions are added, so its actions follow the handlers above.
      var h3index = bulkDeleteRulesEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
      bulkDeleteRulesEvent.Handlers[h3index].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, new List<Mapping>()
      {
        RuleHelper.CreateValueMapping(
          MappingTargetType.Data,
          "ContentHeading",
          AreaItemGuid,
          "Delete Complete"
        ),
        RuleHelper.CreateValueMapping(
          MappingTargetType.Data,
          "ContentDetail",
          AreaItemGuid,
          "All records deleted successfully."
        ),
      }));
      
      // Closing the browser window reuses the close rule created earlier, run after the completion
      // message is shown.
      bulkDeleteRulesEvent.Handlers[h3index].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, closeNewItemFormEvent.DefinitionGuid));

      var formloadreadonly = RuleHelper.GetOrCreateInitEvent(RuleType.Form, this.FormDefinition.Name, this.FormDefinition.Guid, this.FormDefinition.Events);
      // The bulk delete is appended to the last conditionless handler of the init event, so it
      // runs after that handler's existing actions.
      var formloadreadonlyconditionless = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, formloadreadonly);
      formloadreadonlyconditionless.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, bulkDeleteRulesEvent.DefinitionGuid));

      // The form's title details are stored against the load event found above.
      StoreFormTitleDetail(hm.DisplayName, this._iForm.FriendlyObjectName, this._iForm.ObjectName, this.FormDefinition.Name, forminit);
    }
  }
}
