/*
 * Generates a read-only capture view for one SmartObject inside an app component. Create builds
 * the display name and system name, generates the view without internal properties, and adds
 * description controls. It then records the view as an ItemReadonly / ItemStandardReadOnly
 * intermediate view with a string parameter named after the ID column. It also adds relative
 * parameters and a load rule run from the view's init event, sets the two body columns to 25% and
 * 75%, applies the standard styling, and files the view under the SmartObject's Views category.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

#pragma warning disable S107 // overkill in this complex use case
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.ItemView
{
    internal class ReadOnlyPrimarySecondary : ItemViewBase
    {
        protected IntermediateSmartObject _iSmartObject;
        protected IntermediateAppComponent _iAppComponent;

        internal ReadOnlyPrimarySecondary(AppCreator appCreator, IntermediateAppComponent iAppComponent, IntermediateSmartObject iSmartObject) : base(appCreator)
        {
            _iAppComponent = iAppComponent;
            _iSmartObject = iSmartObject;
        }

        public override void Create()
        {
            // The parent display name is prefixed only when it differs; for example, "Expense"
            // with "Line Item" gives "Expense Line Item Read Only View", and "Expense" with
            // "Expense" gives "Expense Read Only View".
            string friendlyName = (SmartObject.DisplayName != _iSmartObject.FriendlyName ? SmartObject.DisplayName + " " : "") + _iSmartObject.FriendlyName + " Read Only View";

            // Whitespace is removed from the friendly name, so "Line Item" becomes
            // "…ItemView.LineItemReadOnly".
            string viewName = SmartObject.NameSpace + "." + SmartObject.SystemName + ".ItemView." + Constants.RegexWhiteSpace.Replace(_iSmartObject.FriendlyName, "") + "ReadOnly";

            var viewGen = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.Capture, ViewCreationOption.LoadOnCreate, null);
            ExcludeInternalProperties(viewGen, _iSmartObject);
            ViewDefinition = GenerateView(viewGen, friendlyName, viewName, _iSmartObject.SystemName);
            AddDescriptionControls(_iSmartObject, ViewDefinition.Controls, ViewDefinition.Canvas);

            IntermediateView iView = ViewBase.CreateIntermediateView(ViewDefinition, _iAppComponent);
            StoreDetails(ViewDefinition, iView, _iAppComponent.AppComponentType, _iSmartObject, ViewType.ItemReadonly, ViewSubType.ItemStandardReadOnly, viewName);
            // The ID parameter's Guid is recorded in ParameterDefinitionIds under the ID column
            // name.
            iView.ParameterDefinitionIds.Add(_iSmartObject.IDColumn, ViewDefinition.Parameters.Add(_iSmartObject.IDColumn, ParameterDataType.String, "").Guid);

            AddRelativeParameters(ViewDefinition, _iAppComponent.AppComponentType, iView, _iSmartObject);

            AddStandardItemViewReadOnlyViewRules(ViewDefinition, _iAppComponent.AppComponentType, iView);

            GridLayout bodyLayout = GetBodyGridLayout(ViewDefinition.Canvas);
            bodyLayout.Columns[0].Size = "25%"; //must be defined for IE9+ and IOS compatibility
            bodyLayout.Columns[1].Size = "75%";

            ApplyStandards(true, true, ViewDefinition, iView);
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
            // Places the view under the SmartObject's category with a "\Views" suffix.
            iView.Category = SmartObject.Category + @"\Views";
        }

        /// <summary>
        /// Adds the item-view load rule to the view, then has the first handler of the init event
        /// execute it. If the init event has no handlers, the load rule is added but never called
        /// from init.
        /// </summary>
        protected static void AddStandardItemViewReadOnlyViewRules(View generatedItemView, AppComponentType AppCompType, IntermediateView IntermediateView)
        {
            Event loadRule = ItemViewBase.AddItemViewLoadRule(IntermediateView, AppCompType);
            generatedItemView.Events.Add(loadRule);

            Event onLoad = RuleHelper.GetOrCreateInitEvent(RuleType.View, generatedItemView.Name, generatedItemView.Guid, generatedItemView.Events);
            if (onLoad != null && onLoad.Handlers.Count > 0)
            {
                RuleHelper.ExecuteAnotherRule(RuleType.View, loadRule.DefinitionGuid, onLoad.Handlers[0]);
            }
        }
    }
}
#pragma warning restore S107
