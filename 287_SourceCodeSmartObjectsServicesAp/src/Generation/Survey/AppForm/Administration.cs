/*
 * Adds a "Question Options" tab to the survey app's administration form and wires rules so the
 * option list follows the selected question. AddAppSpecificContent gets the editable Question and
 * QuestionOption list views, creates the tab, and places the question list, the option list and
 * the framework form-info view on it. It stores the area item id of each of these three areas in
 * fields. Update uses those ids as rule targets, so it depends on AddAppSpecificContent having run
 * earlier on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Framework.Design.Business;
using SourceCode.Framework.Design.Rules;
using SourceCode.Framework.Serialization;
using SourceCode.Logging;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.AppWizard.Management;
using SourceCode.WebDesigner.Framework.ObjectModel;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm {
  internal class Administration : SourceCode.SmartObjects.Services.AppWizard.Generation.Base.AppForm.Administration {
    protected IntermediateView _viewQuestion;
    protected IntermediateView _viewOption;
    /// <summary>
    /// Area item ids set only by AddAppSpecificContent; until it runs they hold Guid.Empty, and
    /// rules built from them in Update would point at no area.
    /// </summary>
    protected Guid _questionAreaItemId;
    protected Guid _optionAreaItemId;
    protected Guid _formInfoAreaItemId;

    internal Administration(AppCreator appCreator) : base(appCreator) {
    }

    /// <summary>
    /// Returns the next free tab index: the new tab takes the incoming value and the post-increment
    /// hands back one more, so passing 2 puts the tab at 2 and returns 3.
    /// </summary>
    protected override int AddAppSpecificContent(int tabIndex) {
      _viewQuestion = hm.GetView(ViewType.ListEditable, "Question");
      _viewOption = hm.GetView(ViewType.ListEditable, "QuestionOption");

      var tab = CreateNewTab("Question Options", tabIndex++, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
      FormDefinition.Panels.Add(tab);
      int areaIndex = 1; // 0 is the view

      // The three areas take indexes 1, 2 and 3 in this order, and the returned ids are what the
      // show/hide and data-transfer rules in Update address.
      _questionAreaItemId = AddViewToFormTab("Questions", true, true, areaIndex++, _viewQuestion.Guid, tab, FormDefinition.Guid, FormDefinition.Name,
        FormDefinition.Controls, FormDefinition.Events);
      _optionAreaItemId = AddViewToFormTab("Question Options", true, false, areaIndex++, _viewOption.Guid, tab, FormDefinition.Guid, FormDefinition.Name,
        FormDefinition.Controls, FormDefinition.Events);
      _formInfoAreaItemId = AddViewToFormTab("Form Info", false, false, areaIndex++, hm.GetFrameworkObject(FrameworkType.FormInfo).Guid, tab, FormDefinition.Guid, FormDefinition.Name,
        FormDefinition.Controls, FormDefinition.Events);
      return tabIndex;
    }

    public override void Create() {
      base.Create();
    }

    /// <summary>
    /// It will switch from showing Info and blank depending on whether there's a hasOptions flag on the Question.
    /// </summary>
    public override void Update() {
      // Rebuilds FormDefinition from the definition fetched through the forms manager by its Guid,
      // so the rules below are appended to the stored form's events, where the question view's
      // events are looked up.
      FormDefinition = new Form(ConnectionSettings.FormsManager.GetFormDefinition(FormDefinition.Guid));
      var iFormInfo = (IntermediateView)hm.GetFrameworkObject(FrameworkType.FormInfo);
      // Reset rule: writes a heading and a prompt into the form-info labels, shows the info view
      // and hides the option list. It is called from the form's init event and from the question
      // view's refresh, so no options show before a question is picked.
      var showHideEvent = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Reset Question Options", FormDefinition.Name, FormDefinition.Guid);
      FormDefinition.Events.Add(showHideEvent);
      var ifIdx = showHideEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
      showHideEvent.Handlers[ifIdx].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, new List<Mapping> {
        RuleHelper.CreateValueMapping(MappingTargetType.View, iFormInfo.ControlDefinitionIds["Content Heading Data Label"].ToString(), _formInfoAreaItemId, "Question Options"),
        RuleHelper.CreateValueMapping(MappingTargetType.View, iFormInfo.ControlDefinitionIds["Content Detail Data Label"].ToString(), _formInfoAreaItemId, "Select a question to reveal its options.")
      }));
      showHideEvent.Handlers[ifIdx].Actions.Add(RuleHelper.ShowOrHideView(true, iFormInfo.Guid, _formInfoAreaItemId));
      showHideEvent.Handlers[ifIdx].Actions.Add(RuleHelper.ShowOrHideView(false, _viewOption.Guid, _optionAreaItemId));
      // The call is added to the init event's second handler (Handlers[1]), so the init event is
      // expected to have at least two handlers.
      RuleHelper.GetOrCreateInitEvent(RuleType.Form, FormDefinition.Name, FormDefinition.Guid, FormDefinition.Events).Handlers[1].Actions.Add(
        RuleHelper.ExecuteAnotherRule(RuleType.Form, showHideEvent.DefinitionGuid));

      // FirstOrDefault yields null if no event carries the refresh definition id, so the question
      // view's refresh rule must already be on the reloaded form.
      var refresh = FormDefinition.Events.Cast<SourceCode.Forms.Authoring.Eventing.Event>()
        .FirstOrDefault(ev => ev.DefinitionGuid == _viewQuestion.EventDefinitionIds["viewrule Refresh"]);
      RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, refresh).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, showHideEvent.DefinitionGuid));

      var rlcl = FormDefinition.Events.Cast<SourceCode.Forms.Authoring.Eventing.Event>()
        .FirstOrDefault(ev => ev.DefinitionGuid == _viewQuestion.EventDefinitionIds["When the View executed List item click"]);
      // Two opposite branches on the list item click. When the hidden HasOptions label equals
      // "true", the info labels are cleared, the info view is hidden and the option list is shown.
      // Any other value, empty included, takes the second branch: a no-options message is shown
      // and the option list is hidden.
      ifIdx = rlcl.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
      rlcl.Handlers[ifIdx].Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.Form, RuleType.View,
        _viewQuestion.ControlDefinitionIds["hidden HasOptions Data Label"], "true", _questionAreaItemId));
      rlcl.Handlers[ifIdx].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, new List<Mapping> {
        RuleHelper.CreateValueMapping(MappingTargetType.View, iFormInfo.ControlDefinitionIds["Content Heading Data Label"].ToString(), _formInfoAreaItemId, ""),
        RuleHelper.CreateValueMapping(MappingTargetType.View, iFormInfo.ControlDefinitionIds["Content Detail Data Label"].ToString(), _formInfoAreaItemId, "")
      }));
      rlcl.Handlers[ifIdx].Actions.Add(RuleHelper.ShowOrHideView(false, iFormInfo.Guid, _formInfoAreaItemId));
      rlcl.Handlers[ifIdx].Actions.Add(RuleHelper.ShowOrHideView(true, _viewOption.Guid, _optionAreaItemId));

      ifIdx = rlcl.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
      rlcl.Handlers[ifIdx].Conditions.Add(RuleHelper.IfControlNotSpecificValue(RuleType.Form, RuleType.View,
        _viewQuestion.ControlDefinitionIds["hidden HasOptions Data Label"], "true", _questionAreaItemId));
      rlcl.Handlers[ifIdx].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, new List<Mapping> {
        RuleHelper.CreateValueMapping(MappingTargetType.View, iFormInfo.ControlDefinitionIds["Content Heading Data Label"].ToString(), _formInfoAreaItemId, "No Question Options"),
        RuleHelper.CreateValueMapping(MappingTargetType.View, iFormInfo.ControlDefinitionIds["Content Detail Data Label"].ToString(), _formInfoAreaItemId, "The selected Question has no options.")
      }));
      rlcl.Handlers[ifIdx].Actions.Add(RuleHelper.ShowOrHideView(true, iFormInfo.Guid, _formInfoAreaItemId));
      rlcl.Handlers[ifIdx].Actions.Add(RuleHelper.ShowOrHideView(false, _viewOption.Guid, _optionAreaItemId));
      // both of these events are not sufficient to transfer data to the form when paging through a list like in Questions.
      // by clicking the next button, you know you're not ever going to go via Form.WhenListItemClick.
      // you'd need to rather turn to the View's WhenPrimaryChanged
      var whenPrimaryChanged = FormDefinition.Events.Cast<SourceCode.Forms.Authoring.Eventing.Event>()
        .FirstOrDefault(ev => ev.DefinitionGuid == _viewQuestion.EventDefinitionIds["WhenPrimaryChanged"]);
      // The new handler gets no condition, so on every primary change the selected question's ID
      // label value is mapped into the option view's QuestionID property.
      ifIdx = whenPrimaryChanged.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
      whenPrimaryChanged.Handlers[ifIdx].Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, RuleHelper.CreateBasicMapping(MappingTargetType.ViewProperty, "QuestionID", _optionAreaItemId, MappingSourceType.Field, _viewQuestion.ControlDefinitionIds["ID Data Label"].ToString(), _questionAreaItemId)));
    }
  }
}
