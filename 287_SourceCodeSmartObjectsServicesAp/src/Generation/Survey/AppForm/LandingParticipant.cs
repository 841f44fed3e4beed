/*
 * Builds the participant landing form: the constructor registers it with the participant app
 * component. Create then generates it without an ownership view, adds one list area for incomplete
 * surveys, and adds a framework load rule that carries the title detail.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm
{
	internal class LandingParticipant : FormBase
	{
		internal LandingParticipant (AppCreator appCreator) : base (appCreator)
		{
			_iForm.Category      = _iApp.FormatCategory (CategoryType.Forms, CategoryType.Participant);
			_iForm.FormType      = FormType.Landing;
			_iForm.ObjectName    = "LandingParticipant";
			_iForm.SystemName    = IntermediateForm.FormatSystemName (_iApp, _iForm.ObjectName);
			// Unlike the owner forms, the friendly name is the app display name plus a fixed
			// suffix, not FormatDisplayName.
			_iForm.FriendlyName  = _iApp.DisplayName + " Participant Landing Form";
			_iForm.ClassType = GetType();
			_iApp.GetAppComponent(AppComponentType.AppSurveyParticipant).IntermediateForms.Add (_iForm);
		}

		public override void Create ()
		{
			// Create Controls and Events
			FormDefinition = Generate (_iForm.SystemName, _iForm.FriendlyName, new Guid[0], false); // No Ownership view

			// Areas
			int areaId = 1;
			// This single area takes area id 1 and uses the ListLanding view registered under
			// "LandingParticipant".
			AddViewToFormTab("Current Incomplete Surveys", DisplayNote.True, true, areaId++, _iApp.GetView(ViewSubType.ListLanding, "LandingParticipant").Guid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

			// Form Rules
			Event formLoadWithFramework = FormruleLoadWithFramework(_iForm.FormType, true, FormDefinition);
			StoreFormTitleDetail(_iApp.DisplayName, "Landing Form for Survey Participants", _iForm.ObjectName, FormDefinition.Name, formLoadWithFramework);
		}
	}
}
