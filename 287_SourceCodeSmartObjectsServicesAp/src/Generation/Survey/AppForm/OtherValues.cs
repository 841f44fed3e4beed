/*
 * Builds a read-only owner form that lists the values entered for a question's "other" option.
 * Create generates it with the submit action bar as ownership view and hides that bar. It adds
 * QuestionID and AppNamespace parameters and places a FormInfo view (area 1) above the Other
 * Values list (area 2). Rules close the browser window and, on load, turn Cancel into Close and
 * run the list's own load rule. A row-count rule shows the list when its count is not "0";
 * otherwise it shows FormInfo with a "No Other Values" message.
 */
using System;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
	
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm
{
	internal class OtherValues : FormBase
	{
		internal OtherValues (AppCreator appCreator) : base (appCreator)
		{
			_iForm.ObjectName    = "DisplayOtherValues";
			_iForm.FormType      = FormType.ReadOnly;
			_iForm.Category      = _iApp.FormatCategory (CategoryType.Forms, CategoryType.Owner);
			_iForm.SystemName    = IntermediateForm.FormatSystemName (_iApp, _iForm.ObjectName);
			_iForm.FriendlyName  = IntermediateForm.FormatDisplayName (_iApp, _iForm.FriendlyObjectName);
			_iForm.ClassType     = GetType ();
			_iApp.GetAppComponent(AppComponentType.AppSurveyOwner).IntermediateForms.Add (_iForm);

		}

		public override void Create ()
		{
			#region Prepare

			IntermediateAppComponent iComponent = _iApp.AppComponents.FirstOrDefault (ac => ac.AppComponentType == AppComponentType.AppSurveyOwner);
			// Cast to IntermediateView because the object is passed to ChangeCancelToClose later.
			IntermediateView         iView = (IntermediateView)_iApp.GetFrameworkObject (FrameworkType.ActionBarSubmit);
			FormDefinition                      = Generate (_iForm.SystemName, _iForm.FriendlyName, new Guid[] {iView.Guid}, false); // IView = [SubmitCancel]

			// Remove the Close Button so it's a blank ActionBar
			HideActionBar(FormDefinition.Panels[0].Areas);

			// Parameters
			AddParameter (FormDefinition, "QuestionID", ParameterDataType.String, "");
			AddParameter (FormDefinition, "AppNamespace", ParameterDataType.String, "");
			
			#endregion

			// Main Section
			int areaId = 1;
			Guid formInfoViewGuid = _iApp.GetFrameworkObject(FrameworkType.FormInfo).Guid;
			Guid formInfoAreaItemId = AddViewToFormTab("Form Info", DisplayNote.False, false, areaId++, formInfoViewGuid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
			
			IntermediateView sView = _iApp.GetView(ViewSubType.ListStandard, "OtherValues");
			Guid mainAreaItemId = AddViewToFormTab("Other Values List", DisplayNote.False, true, areaId++, sView.Guid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
			
			// Form Rules
			Guid cancelActionId = GetAreaItem (FormDefinition.Panels [0].Areas, iView.Guid).Guid;
			AddFormruleClose(RuleHelper.CloseTheBrowserWindow(RuleType.Form), FormDefinition);
			Event loadRule = FormruleLoadWithFramework(_iForm.FormType, true, FormDefinition);

			// Actions go into the load rule's last handler without conditions, obtained or added
			// by GetOrAddLastConditionlessHandler, and its index is used for the two adds below.
			int elseLoadHandler = loadRule.Handlers.IndexOf(RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, loadRule));
			loadRule.Handlers[elseLoadHandler].Actions.Add(RuleHelper.ChangeCancelToClose(iView, cancelActionId)); 
			// Runs the list view's own "viewrule Load" on the main area instance, after the
			// Cancel-to-Close change in the same handler.
			loadRule.Handlers[elseLoadHandler].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, sView.EventDefinitionIds["viewrule Load"], mainAreaItemId)); 
			StoreFormTitleDetail(_iApp.DisplayName, "View Other Values", _iForm.ObjectName, FormDefinition.Name, loadRule);
	
			// Rule to show/hide View based on number of rows
			Guid hidden_RowCount = sView.ControlDefinitionIds ["hidden RowCount Data Label"];
			// Fires when the list view's hidden row-count label changes; binding InstanceGuid to
			// mainAreaItemId ties it to this area's view instance.
			Event rcRule = RuleHelper.WhenXIsChanged(RuleType.Form, "When " + hidden_RowCount + " is Changed", RuleType.View, sView.SystemName, EventSourceType.Html, hidden_RowCount);
			rcRule.InstanceGuid	 = mainAreaItemId;
			FormDefinition.Events.Add(rcRule);

			int handlerId        = rcRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
			// Compares the label as text: any value other than "0" counts as having rows and shows
			// the list.
			rcRule.Handlers[handlerId].Conditions.Add(RuleHelper.IfControlNotSpecificValue(RuleType.Form, RuleType.View, hidden_RowCount, "0", mainAreaItemId));
			rcRule.Handlers[handlerId].Actions.Add(RuleHelper.ShowOrHideView(true, sView.Guid, mainAreaItemId));

			// Reached when the count equals "0": the FormInfo view is shown instead.
			handlerId            = rcRule.Handlers.Add(RuleHelper.NewElseHandler(RuleType.Form));
			rcRule.Handlers[handlerId].Actions.Add(RuleHelper.ShowOrHideView(true, formInfoViewGuid, formInfoAreaItemId));
			// Init on the FormInfo view fills its HTML ContentHeading and ContentDetail with the
			// fixed "No Other Values" explanation.
			Action another = RuleHelper.ExecuteInternalMethod (RuleType.Form, "Init", formInfoViewGuid, formInfoAreaItemId);
    		another.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.HTML, "ContentHeading", formInfoAreaItemId, "No Other Values"));
	    	another.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.HTML, "ContentDetail", formInfoAreaItemId, "Although the Other option has been selected, no Other Values have been provided."));
			rcRule.Handlers [handlerId].Actions.Add (another);			
		}
	}
}
