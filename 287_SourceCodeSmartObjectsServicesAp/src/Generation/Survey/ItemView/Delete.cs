/*
 * Builds the participant survey-instance view for the survey owner: a drop-down bound to a cloned
 * Participant source, placed at grid position (1, 0) of a three-column grid in the body section. A
 * load rule fills the drop-down with Participant records filtered by the InstanceID parameter, but
 * only when that parameter is given. A separate unbound rule loops over every list item and calls
 * the Participant Save method, writing that item's ID and the current date into
 * SurveyInstanceCompletedOn. The view is stored as a read-only item view of the ItemDelete subtype
 * and filed under the Administration and Views categories.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView
{
    class Delete : ItemViewBase
    {
        internal Delete(AppCreator appCreator)
            : base(appCreator)
        {
        }

        public override void Create()
        {
            #region Create the list controls

            string viewName = "ParticipantSurveyInstanceDelete";
            string viewFriendlyName = "Participant Survey Instance Delete";
            IntermediateSmartObject IParticipant = _iApp.GetSmartObjectByObjectName("Participant");
            // The app display name is prefixed only when it differs from the friendly name; e.g.
            // DisplayName "Survey" gives "Survey  Participant Survey Instance Delete View", while
            // a matching name gives " Participant Survey Instance Delete View".
            string viewDisplayName = (_iApp.DisplayName != viewFriendlyName ? _iApp.DisplayName + " " : "") + " " + viewFriendlyName + " View";
            // Namespace, system name, the ItemView segment and viewName are joined by dots; the
            // result names both the view and its view control.
            string resourceName = _iApp.NameSpace + "." + _iApp.SystemName + ".ItemView." + viewName;

            ViewDefinition = new View(resourceName, viewFriendlyName);
            ViewDefinition.DisplayName = viewDisplayName;

            Control viewControl = ControlCreator.CreateViewControl(resourceName, viewDisplayName);
            // The view control takes the view definition's GUID, so both identify the same view.
            viewControl.SetGuid(ViewDefinition.Guid);
            ViewDefinition.Controls.Add(viewControl);

            // Generate the Source

            // New GUID for the Source
            Guid IdSource = Guid.NewGuid();

            // Create new Source
            Source source = ControlCreator.CloneSource(IParticipant.SystemName, IdSource);
            // The source must be in ViewDefinition.Sources before RuleHelper.GetField below, which
            // looks the field up there by source ID.
            ViewDefinition.Sources.Add(source);

            Field idSourceField = source.Fields.GetItemByFieldName(IParticipant.IDColumn);

            // Generate the Drop Down List
            Control IDList = ControlCreator.CreateListControl(viewName, "DropDown", "AutoGUID", IParticipant.Guid, "GetList", IParticipant.IDColumn);
            IDList.Properties.Add("DataSourceType", "SmartObject");
            // The drop-down takes the source's GUID, so IDList.Guid, which the load and bulk rules
            // use, equals IdSource.
            IDList.SetGuid(IdSource);

            // Binds the drop-down to the ID column field of the source identified by IdSource.
            IDList.Field = RuleHelper.GetField(IParticipant.IDColumn, IdSource, ViewDefinition.Sources);
            ViewDefinition.Controls.Add(IDList);

            #endregion

            #region Create the Sections and Grid layout and set their column sizes

            ViewDefinition.Canvas.Layout = new SectionLayout();
            Section bodySection = ((SectionLayout)ViewDefinition.Canvas.Layout).Sections.Add(SectionType.Body);
            bodySection.Layout = new FlowLayout();

            Control bodySectionControl = new Control("Body Section", "Section");
            bodySectionControl.Properties.Add("Type", "Body");
            bodySectionControl.Properties.Add("ControlName", bodySectionControl.Name);
            bodySectionControl.SetGuid(bodySection.Guid);
            ViewDefinition.Controls.Add(bodySectionControl);

            GridLayout gridNameandDescription = ControlCreator.CreateGridControl(viewName, 3, 1, ViewDefinition.Controls, ((SectionLayout)(ViewDefinition.Canvas.Layout)).Body.Items);
            ControlCreator.AddControlToGrid(1, 0, IDList, gridNameandDescription);

            FlowLayout allFieldView = (FlowLayout)bodySection.Layout;
            // Assumes the first body flow item is the three-column grid created above; its columns
            // are sized 25%, 50% and 25%.
            allFieldView.Items[0].Columns[0].Size = "25%";
            allFieldView.Items[0].Columns[1].Size = "50%";
            allFieldView.Items[0].Columns[2].Size = "25%";

            #endregion

            AppComponentType appComponent = AppComponentType.AppSurveyOwner;
            IntermediateView _view = CreateIntermediateView(ViewDefinition, appComponent);
            _view.ISmartObject = IParticipant;
            // Records the view with an empty list; the Participant SmartObject is attached through
            // _view.ISmartObject instead.
            StoreDetailsNoSmartObject(ViewDefinition, _view, appComponent, ViewType.ItemReadonly, ViewSubType.ItemDelete, viewDisplayName,
                resourceName, viewName, new List<string>());

            #region Rules to load the participant and mark the survey instances completed with the current date.

            Event eventOnlyLoad = ViewBase.AddViewruleLoad(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);

            Handler parentHandler = RuleHelper.NewIfHandler(RuleType.View);

            eventOnlyLoad.Handlers.Add(parentHandler);

            // Handler condition
            parentHandler.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));

            // Calls Participant GetList with its ID column input taken from the InstanceID view
            // parameter, and maps the returned records into the drop-down.
            parentHandler.Actions.Add(RuleHelper.PopulateListControl(RuleType.View, IDList.Guid, "GetList", IParticipant.Guid, ViewDefinition.Guid,
                new List<Mapping> { RuleHelper.CreateBasicMapping(MappingTargetType.SmartObject, IParticipant.IDColumn, MappingSourceType.View, "InstanceID") },
                new List<Mapping> { RuleHelper.CreateBasicMapping(MappingTargetType.List, IDList.Guid.ToString(), MappingSourceType.SmartObject, IParticipant.Guid.ToString()) }));

            Event eventBulk = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Bulk Complete Survey Instances", ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(eventBulk);

            // The bulk rule is keyed on the intermediate view by its RuleName property.
            _view.EventDefinitionIds.Add(eventBulk.Properties["RuleName"], eventBulk.DefinitionGuid);

            // The ForEach handler runs its actions once for each item ("All") in the drop-down.
            Handler parentHandlerBulk = RuleHelper.NewForEachHandler(RuleType.View, ViewDefinition.Guid, IDList.Guid, "All");

            // Each iteration of the loop runs Participant Save, taking the ID from the current
            // item's source field and setting SurveyInstanceCompletedOn to the current date;
            // nothing is mapped back.
            eventBulk.Handlers.Add(parentHandlerBulk);

            // Handler actions
            parentHandlerBulk.Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Save", IParticipant.Guid, new List<Mapping> {
                RuleHelper.CreateBasicMapping(MappingTargetType.SmartObject, IParticipant.IDColumn, MappingSourceType.Event, source.Fields.GetItemByFieldName(IParticipant.IDColumn).Guid.ToString()),
                RuleHelper.CreateBasicMapping(MappingTargetType.SmartObject, "SurveyInstanceCompletedOn", MappingSourceType.SystemVariable, SystemVariable.CurrentDate.ToString())
            }, new List<Mapping>()));

            #endregion

            // Runs after all controls and rules exist, so every control in ViewDefinition.Controls
            // is checked for a missing system on-change event.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

            _iView.Category = _iApp.FormatCategory(new CategoryType[] { CategoryType.Administration, CategoryType.Views });
        }
    }
}
