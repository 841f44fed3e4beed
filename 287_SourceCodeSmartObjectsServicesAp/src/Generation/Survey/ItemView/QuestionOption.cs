/*
 * Builds the capture view for adding or editing one question option in the survey app, and records
 * it as an app administrator view. Create reads the option SmartObject and generates a view from
 * its Title, SortBy and IsDeleted properties. It then adds ID and QuestionID parameters, reorders
 * and sizes the layout, and wires the load and save rules. The order of steps matters: controls
 * are looked up by name only after generation, and the intermediate view must exist before
 * parameters and the save rule's event ID are registered on it.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.Constants;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.Layout;
using static SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.Rules.RuleGeneration;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView
{
	internal class QuestionOption : ItemViewBase
	{
		internal QuestionOption(AppCreator appCreator)
			: base(appCreator)
		{

		}

		public override void Create()
		{
			var so = _iApp.GetSmartObjectByObjectName(Constants.SmartObjects.QuestionOption);
			// The app display name is prefixed only when it differs from the SmartObject friendly
			// name, e.g. app "Survey" with object "Question Option" gives "Survey Question Option
			// View", while an app also named "Question Option" gives "Question Option View".
			var viewName = ((_iApp.DisplayName != so.FriendlyName) ? _iApp.DisplayName + " " : string.Empty) + so.FriendlyName + " View";
			// Joins namespace, app system name, "ItemView" and the friendly name with the
			// RegexWhiteSpace matches removed, using Constants.StringPeriod between the parts.
			var viewSysName = _iApp.NameSpace + Constants.StringPeriod + _iApp.SystemName + ".ItemView" + Constants.StringPeriod + Constants.RegexWhiteSpace.Replace(so.FriendlyName, string.Empty);

			var vg = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.Capture, ViewCreationOption.UseItemViewLayout);
			// Only these three properties are opted in, and the controls looked up by name below
			// (SortBy, Title, IsDeleted) rely on this list.
			OptInProperties(vg, so, new string[] { Constants.SmartObjects.Property.Title, Constants.SmartObjects.Property.SortBy, Constants.SmartObjects.Property.IsDeleted });

			ViewDefinition = GenerateView(vg, viewName, viewSysName, so.SystemName);

			var viewType = AppComponentType.AppAdministrator;
			var intermediateView = CreateIntermediateView(ViewDefinition, viewType);
			// Both parameters are text with an empty default, and their GUIDs are recorded on the
			// intermediate view. The load and save rules below branch on whether the ID parameter
			// is filled: filled means an existing option, empty means a new one.
			intermediateView.ParameterDefinitionIds.Add(so.IDColumn, ViewDefinition.Parameters.Add(so.IDColumn, ParameterDataType.Text, string.Empty).Guid);
			intermediateView.ParameterDefinitionIds.Add(Constants.ViewDataFields.QuestionID, ViewDefinition.Parameters.Add(Constants.ViewDataFields.QuestionID, ParameterDataType.Text, string.Empty).Guid);
			StoreDetails(ViewDefinition, intermediateView, viewType, so, ViewType.Item, ViewSubType.ItemStandard, viewSysName);
			// Built after StoreDetails, from the generated view's controls and the required
			// control IDs held on the intermediate view.
			intermediateView.ValidationGroup = RuleHelper.NewValidationGroup(RuleHelper.GetValidationControls(ViewDefinition.Controls), intermediateView.RequiredControlIds);

			//Move the second row up to the top
			var gridLayout = GetBodyGridLayout(ViewDefinition.Canvas);
			// Assumes the body grid has at least two rows; row 1 moves to index 0 and the former
			// first row shifts down to index 1.
			var gridrow = gridLayout.Rows[1];
			gridLayout.Rows.RemoveAt(1);
			gridLayout.Rows.Insert(0, gridrow);

			//Add a hidden data label for IsSystemOther
			var isSystemOtherLabel = ControlCreator.CreateDataLabel("hidden IsSystemOther Data Label", false);
			_ = ViewDefinition.Controls.Add(isSystemOtherLabel);

			//Edit the friendly SortBy text
			var sortByLabel = RuleHelper.GetControl("SortBy Label", ViewDefinition.Controls);
			_ = RuleHelper.OverwriteProperty(Constants.Properties.Text, "Sort By", sortByLabel.Properties);

			//Hide the "Hidden" checkbox and edit the text
			var isDeletedLabel = RuleHelper.GetControl("IsDeleted Label", ViewDefinition.Controls);
			// The IsDeleted label and checkbox start hidden, and the load rule shows them only
			// when an existing option is opened.
			_ = RuleHelper.OverwriteProperty(Constants.Properties.IsVisible, "false", isDeletedLabel.Properties);
			_ = RuleHelper.OverwriteProperty(Constants.Properties.Text, Constants.Display.Hidden, isDeletedLabel.Properties);
			var isDeletedCheckBox = RuleHelper.GetControl("IsDeleted Check Box", ViewDefinition.Controls);
			_ = RuleHelper.OverwriteProperty(Constants.Properties.IsVisible, "false", isDeletedCheckBox.Properties);
			_ = RuleHelper.OverwriteProperty(Constants.Properties.Text, "To hide this option from the question and make it unavailable for selection, check this box.", isDeletedCheckBox.Properties);


			//Add an OnInit event
			_ = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);

			// The first handler of the new load rule serves as the if-branch, so this code relies
			// on Handlers having at least one entry.
			var onLoad = AddViewruleLoad(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
			var ifLoadHandler = onLoad.Handlers[0];
			ifLoadHandler.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, so.IDColumn));
			// Runs only when the ID parameter is specified, passing that ID into the view's Load
			// method.
			var action = RuleHelper.ExecuteInternalMethod(RuleType.View, Constants.Methods.Load, ViewDefinition.Guid);
			ifLoadHandler.Actions.Add(action);
			action.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Method, so.IDColumn, MappingSourceType.Parameter, so.IDColumn));
			ifLoadHandler.Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, true, isDeletedLabel.Guid));
			ifLoadHandler.Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, true, isDeletedCheckBox.Guid));

			// The second branch covers a missing ID, keeping both Hidden controls hidden.
			var elseLoadHandler = RuleHelper.NewIfHandler(RuleType.View);
			onLoad.Handlers.Add(elseLoadHandler);
			elseLoadHandler.Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.View, so.IDColumn));
			elseLoadHandler.Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, false, isDeletedLabel.Guid));
			elseLoadHandler.Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, false, isDeletedCheckBox.Guid));

			//Bind Save
			var onSave = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Save", ViewDefinition.Name, ViewDefinition.Guid);
			// The save rule is unbound and is recorded on the intermediate view under its friendly
			// name.
			intermediateView.EventDefinitionIds.Add(onSave.Properties[Constants.Properties.RuleFriendlyName], onSave.DefinitionGuid);
			ViewDefinition.Events.Add(onSave);

			var ifSaveHandler = RuleHelper.NewIfHandler(RuleType.View);
			onSave.Handlers.Add(ifSaveHandler);
			// When an ID is present, Save updates that record with the current SortBy, Title and
			// IsDeleted control values.
			ifSaveHandler.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, so.IDColumn));
			var update = RuleHelper.ExecuteInternalMethod(RuleType.View, Constants.Methods.Save, ViewDefinition.Guid);
			ifSaveHandler.Actions.Add(update);
			update.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Method, so.IDColumn, MappingSourceType.Parameter, so.IDColumn));
			update.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Method, Constants.ViewDataFields.SortBy, MappingSourceType.Control, RuleHelper.GetControl("SortBy Text Box", ViewDefinition.Controls).Guid.ToString()));
			update.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Method, Constants.ViewDataFields.Title, MappingSourceType.Control, RuleHelper.GetControl("Title Text Area", ViewDefinition.Controls).Guid.ToString()));
			update.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Method, Constants.ViewDataFields.IsDeleted, MappingSourceType.Control, RuleHelper.GetControl("IsDeleted Check Box", ViewDefinition.Controls).Guid.ToString()));


			//Bind Create
			var elseSaveHandler = RuleHelper.NewIfHandler(RuleType.View);
			onSave.Handlers.Add(elseSaveHandler);
			// The create branch carries two conditions: QuestionID specified and ID not specified.
			elseSaveHandler.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, Constants.ViewDataFields.QuestionID));
			elseSaveHandler.Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.View, so.IDColumn));
			var create = RuleHelper.ExecuteInternalMethod(RuleType.View, Constants.Methods.Create, ViewDefinition.Guid);
			elseSaveHandler.Actions.Add(create);
			create.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Method, Constants.ViewDataFields.QuestionID, MappingSourceType.Parameter, Constants.ViewDataFields.QuestionID));
			create.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Method, Constants.ViewDataFields.SortBy, MappingSourceType.Control, RuleHelper.GetControl("SortBy Text Box", ViewDefinition.Controls).Guid.ToString()));
			create.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Method, Constants.ViewDataFields.Title, MappingSourceType.Control, RuleHelper.GetControl("Title Text Area", ViewDefinition.Controls).Guid.ToString()));
			create.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Method, Constants.ViewDataFields.IsDeleted, MappingSourceType.Control, RuleHelper.GetControl("IsDeleted Check Box", ViewDefinition.Controls).Guid.ToString()));
			// IsSystemOther is always sent as the fixed value "No" for options created through
			// this view rather than read from a control.
			create.Parameters.Add(RuleHelper.CreateValueMapping(MappingTargetType.Method, Constants.ViewDataFields.IsSystemOther, "No"));

			//Set Create to return the ID
			_ = create.Results.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, so.IDColumn, MappingSourceType.Method, so.IDColumn));

			//Set the column widths
			gridLayout.Columns[0].Size = "25%";
			// Assumes the grid has two columns; the first gets a quarter of the width and the
			// second the rest.
			gridLayout.Columns[1].Size = "75%";

			//Wrap up
			ApplyStandards(true, false, ViewDefinition, intermediateView);
			// Runs after every control and rule has been added, so it can cover all the controls.
			RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
			// Files the view under the app's administration views category.
			_iView.Category = _iApp.FormatCategory(CategoryType.Administration, CategoryType.Views);
		}

	}
}
