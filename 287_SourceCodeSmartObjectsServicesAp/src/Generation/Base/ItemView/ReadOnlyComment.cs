/*
 * Builds a read-only capture view for the solution's Comment SmartObject. It generates the view
 * from four Comment properties and relabels some of the generated controls. It records an
 * intermediate view holding the view's ID and Status parameters, and adds a load rule that reads
 * the comment when an ID parameter is supplied. Control lookups use the generated names such as
 * "Description Label", so they only work after GenerateView has filled ViewDefinition, and renamed
 * controls must be found by their new names afterwards.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Utilities;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView
{
    internal class ReadOnlyComment : ItemViewBase
    {
        internal ReadOnlyComment(AppCreator appCreator) : base(appCreator) { }

        public override void Create()
        {
            var commentSmo = _appCreator.SourceSolution.GetSmartObjectByObjectName("Comment");
            // The solution display name is used as a prefix only when it differs from the Comment
            // SmartObject's friendly name; otherwise the name begins with the fixed " Comment Read
            // Only View" text.
            string viewDisplayName = (_appCreator.SourceSolution.DisplayName != commentSmo.FriendlyName ? _appCreator.SourceSolution.DisplayName + " " : "") + " Comment Read Only View";
            string viewObjectName = "CommentReadOnly";
            // For example, namespace "NS" and system name "App" give
            // "NS.App.ItemView.CommentReadOnly".
            string viewSystemName = _appCreator.SourceSolution.NameSpace + "." + _appCreator.SourceSolution.SystemName + ".ItemView." + viewObjectName;

            ViewGenerator viewGenerator = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.Capture, ViewCreationOption.Form, null);
            // Only these four properties get generated controls, so the label lookups below depend
            // on exactly these property names.
            OptInProperties(viewGenerator, commentSmo, "Description", "Status", "CreatedByDisplayName", "CreatedOn");

            // Generate the View using the ViewGeneratorUtility to generate the layout and assign controls using
            // the SmartObjects
            ViewDefinition = GenerateView(viewGenerator, viewDisplayName, viewSystemName, commentSmo.SystemName);

            AppComponentType aca = AppComponentType.AppComment;
            IntermediateView iv = CreateIntermediateView(ViewDefinition, aca);

            // Each parameter is added to the view definition and its Guid is recorded under the
            // same name, so the intermediate view can find the parameter later by the ID column
            // name or "Status".
            iv.ParameterDefinitionIds.Add(commentSmo.IDColumn, ViewDefinition.Parameters.Add(commentSmo.IDColumn, ParameterDataType.Number).Guid);
            iv.ParameterDefinitionIds.Add("Status", ViewDefinition.Parameters.Add("Status", ParameterDataType.Number).Guid);

            Control c;

            c = RuleHelper.GetControl("Description Label", ViewDefinition.Controls);
            // After this rename, any later lookup of this label must use "Comment Description
            // Label".
            c.Name = c.DisplayName = "Comment Description Label";
            RuleHelper.OverwriteProperty("Text", "Comment", c.Properties);

            c = RuleHelper.GetControl("Description Text Area", ViewDefinition.Controls);

            c = RuleHelper.GetControl("Status Label", ViewDefinition.Controls);
            RuleHelper.OverwriteProperty("Text", "Added During (Status)", c.Properties);

            c = RuleHelper.GetControl("CreatedByDisplayName Label", ViewDefinition.Controls);
            RuleHelper.OverwriteProperty("Text", "Added By", c.Properties);
            c = RuleHelper.GetControl("CreatedOn Label", ViewDefinition.Controls);
            RuleHelper.OverwriteProperty("Text", "Added On", c.Properties);        
            
            StoreDetails(ViewDefinition, iv, aca, commentSmo, ViewType.ItemReadonly, ViewSubType.Comment, viewSystemName);
            iv.ObjectName = viewObjectName;
            iv.ClassType = GetType();

            // Must run after StoreDetails, which is where iv.RequiredControlIds would be filled
            // before the validation group is built from them.
            iv.ValidationGroup = RuleHelper.NewValidationGroup(RuleHelper.GetValidationControls(ViewDefinition.Controls), iv.RequiredControlIds);

            // Create a new view rule wrapper for our native calls to execute
            Event viewRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(viewRule);

            // The If handler's index is kept so that both its condition and its action go on the
            // same handler.
            int confirmHandlerIndex = viewRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            
            viewRule.Handlers[confirmHandlerIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, commentSmo.IDColumn));
            // The Read method takes the comment ID from the view parameter of the same name, and
            // its output list is empty, so no results are mapped by this rule.
            viewRule.Handlers[confirmHandlerIndex].Actions.Add(RuleHelper.ExecuteInternalMethod(RuleType.View,
                commentSmo.Methods[CRUDL.Read],
                ViewDefinition.Guid,
                new System.Collections.Generic.List<Mapping> {
                            RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, commentSmo.IDColumn, MappingSourceType.ViewParameter, commentSmo.IDColumn)
                        },
                new System.Collections.Generic.List<Mapping>()));

            // The load rule is unbound and so does not fire by itself; the view's init event calls
            // it, which means the Read runs on init only when an ID parameter was passed.
            var initRule = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
            var initHandler = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, initRule);
            initHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, viewRule.DefinitionGuid));

            GridLayout gl = GetBodyGridLayout(ViewDefinition.Canvas);
            // The body grid's first two columns are set to 25% for labels and 75% for values.
            gl.Columns[0].Size = "25%";
            gl.Columns[1].Size = "75%";

            ApplyStandards(isReadOnlyView: true, isAddRecordView: true, viewDefinition: ViewDefinition, intermediateView: iv);

            // Runs after all rules and controls are in place, so it can cover every control that
            // is missing an on-change event.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

            _iView.Category = _appCreator.SourceSolution.FormatCategory(CategoryType.Views);
        }
    }
}
