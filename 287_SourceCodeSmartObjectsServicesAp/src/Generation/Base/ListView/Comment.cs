/*
 * Builds a read-only list view over the "Comment" SmartObject that shows comments for a single
 * instance. A load rule runs GetList with two filters, IsDeleted false and the family-tree ID
 * column matched to the InstanceID variable, and sorts by CreatedOn with the newest first; the
 * init rule calls it. The status, created-by and created-on column labels are renamed, and a
 * refresh button and a view button open the read-only detail rule. As in the administrator list,
 * controls are registered by key before the rules that read them, and init chaining happens only
 * when init has a handler.
 */
#region Using...
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.AppWizard.IntermediateClasses;
using SourceCode.Workflow.Authoring;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
#endregion

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListView
{
    /// <summary>
    /// Creates the comment list view
    /// </summary>
    class Comment : ListViewBase
    {
        internal Comment(AppCreator appCreator) : base(appCreator) { }
        
        /// <summary>
        /// Create the comment list view
        /// </summary>
        public override void Create()
        {
            IntermediateSmartObject iCommentSO = _iApp.GetSmartObjectByObjectName("Comment");
            // If DisplayName is "Sales", this gives "Sales  Comment Detail List" with two spaces,
            // because the " " literal and the leading space of the next literal are both kept.
            string viewFriendlyName = _iApp.DisplayName + " " + " Comment Detail List";
            // If NameSpace is "Co" and SystemName is "Sales", this gives "Co.Sales." followed by
            // Constants.ListView, a dot and ViewName.CommentSpecific.
            string viewSystemName = _iApp.NameSpace + "." + _iApp.SystemName + "." + Constants.ListView + "." + ViewName.CommentSpecific;

            // viewGenerator
            ViewGenerator viewGenerator = new ViewGenerator(ViewType.List, ViewCreationOption.None);
            // Every entry in ListColumns becomes a column, which is why the status and created
            // labels looked up below exist.
            ViewBase.OptInProperties(viewGenerator, iCommentSO, iCommentSO.ListColumns.ToArray());

            ViewDefinition = GenerateView(viewGenerator, viewFriendlyName, viewSystemName, iCommentSO.SystemName);

            // create intermediateView
            AppComponentType appComponentType = AppComponentType.AppComment;
            IntermediateView iView = CreateIntermediateView(ViewDefinition, appComponentType);
            // iView gets a fixed title and the runtime type of this generator, which the
            // administrator list does not set.
            iView.AreaItemControlTitle = "All Comments";
            iView.ClassType = this.GetType();
            StoreDetails(ViewDefinition, iView, appComponentType, iCommentSO, ViewType.ListReadonly, ViewSubType.Comment, viewSystemName);
            // The default GetList is removed so that only the filtered load rule chained into init
            // fetches comments.
            RemoveDefaultGetListFromInit(this.ViewDefinition);
            SetStandardListViewProperties(this.ViewDefinition);

            // rename labels
            Control statusLabel = RuleHelper.GetControl(Constants.StatusLabel, ViewDefinition.Controls);
            RuleHelper.OverwriteProperty(Constants.Text, "Added During (Status)", statusLabel.Properties);
            Control createdByLabel = RuleHelper.GetControl(Constants.CreatedByDisplayNameLabel, ViewDefinition.Controls);
            RuleHelper.OverwriteProperty(Constants.Text, "Added By", createdByLabel.Properties);
            Control createdOnDateLabel = RuleHelper.GetControl(Constants.CreatedOnLabel, ViewDefinition.Controls);
            RuleHelper.OverwriteProperty(Constants.Text, "Added On", createdOnDateLabel.Properties);


            // Create control to track the ID per item
            Control iDDataLabel = ControlCreator.CreateDataLabel("hidden " + iCommentSO.IDColumn + "Data Label", false);
            // The refresh rule reads this Guid back through the "ID Data Label" key.
            iView.ControlDefinitionIds.Add("ID Data Label", iDDataLabel.Guid);

            // Create control to track the row count
            Control rowCountDataLabel = ControlCreator.CreateRowCount(RuleHelper.GetFieldID(ViewDefinition.Sources, iCommentSO.ListColumns[0]), ViewDefinition.Expressions);
            iView.ControlDefinitionIds.Add("hidden RowCount Data Label", rowCountDataLabel.Guid);

            // Create toolbar buttons
            Control refreshImageControl = ControlCreator.CreateToolbarButton(iView, Constants.Refresh, Constants.refresh, true);
            // The view button is created with false and uses the Constants.load image, while
            // refresh is created with true.
            Control viewImageControl = ControlCreator.CreateToolbarButton(iView, Constants.View, Constants.load, false);
            List<Control> toolbarControls = new List<Control> { refreshImageControl, viewImageControl, iDDataLabel, rowCountDataLabel };

            AddToolbarControls(ViewDefinition, toolbarControls);

            // get the family tree smartobject
            IntermediateSmartObject iFamilyTree = _iApp.GetSmartObjectByObjectName(_iApp.FamilyTree.Name);

            // ViewRule Load
            Event loadViewEvent = RuleHelper.NewUnboundRule(RuleType.View, Constants.viewruleLoad, iView.SystemName, iView.Guid);
            ViewDefinition.Events.Add(loadViewEvent);
            iView.EventDefinitionIds.Add(Constants.viewruleLoad, loadViewEvent.DefinitionGuid);
            int loadViewHandlerIndex = loadViewEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

            List<Mapping> mappings = new List<Mapping>();
            mappings.Add(RuleHelper.CreateIsDeletedMapping(false));
            // Maps the family-tree ID column on the comment from the InstanceID variable, so the
            // list holds only comments linked to the current instance.
            mappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Property, iFamilyTree.IDColumn, MappingSourceType.Variable, Constants.InstanceID, Guid.Empty));
            Action internalMethodAction = RuleHelper.ExecuteInternalMethod(RuleType.View, Constants.GetList, ViewDefinition.Guid, mappings, new List<Mapping>());

            // sort descended by created on
            RuleHelper.SortBy(internalMethodAction.Properties, PropertyExpressionSourceType.System, Constants.CreatedOn, SortDirection.Descending);
            // The action is attached only after its sort is set, at the index returned when the
            // handler was added.
            loadViewEvent.Handlers[loadViewHandlerIndex].Actions.Add(internalMethodAction);

            // Create init if it does not exist
            Event initEvent = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
            // Without an init event that has a handler, the load rule is never called on init.
            if (initEvent != null && initEvent.Handlers.Count > 0)
            {
                RuleHelper.ExecuteAnotherRule(RuleType.View, loadViewEvent.DefinitionGuid, initEvent.Handlers[0]);
            }

            ViewDefinition.Events.Add(AddEnableItems(iView, ListViewType.ReadOnly));
            ViewDefinition.Events.Add(AddDisableItems(iView, ListViewType.ReadOnly));
            Event sameViewRuleEvent = AddViewruleRefresh(ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events,
                new List<Guid> { iView.ControlDefinitionIds["ID Data Label"] });
            iView.EventDefinitionIds.Add(sameViewRuleEvent.Properties[Constants.RuleName], sameViewRuleEvent.DefinitionGuid);
            // Detail opens read-only, using the comment app component that is looked up again here
            // by its type.
            ViewDefinition.Events.Add(AddViewRuleOpenReadOnlyDetail(iView, _iApp.GetAppComponent(appComponentType)));
            ViewDefinition.Events.Add(AddWhenIDDataLabelChanges(iView));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(iView, Constants.RefreshtoolBarButton, Constants.viewruleRefresh));
            ViewDefinition.Events.Add(AddUnboundRuleToButtonClick(iView, Constants.ViewToolbarButton, Constants.viewruleOpenReadOnlyDetail));

            Event onViewClickEvent = AddWhenViewIsClicked(iView, RuleHelper.GetFieldID(ViewDefinition.Sources, iView.IDColumnName));
            ViewDefinition.Events.Add(onViewClickEvent);
            // This double-click overload takes a rule name and the view, unlike the administrator
            // list's version, which takes the click and edit rule Guids.
            ViewDefinition.Events.Add(AddStandardWhenViewIsDoubleClicked("When View ToolBar Button is Clicked", iView));
            ViewDefinition.Events.Add(AddListViewruleCheckState(this.ViewDefinition.Name, this.ViewDefinition.Guid, this.ViewDefinition.Canvas, loadViewEvent));

            // The second flag here is true, whereas the administrator list passes false for both.
            ApplyStandards(false, true, this.ViewDefinition, iView);
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, this.ViewDefinition.Guid, this.ViewDefinition.Controls, this.ViewDefinition.Events);
            // The category comes from FormatCategory with CategoryType.Views instead of a
            // hand-built path.
            this._iView.Category = _iApp.FormatCategory(CategoryType.Views);
        }
    }
}
