/*
 * Builds the unbound item view that generated item views start from, along with two view rules for
 * it. NewUnboundItemView creates a view with a view control and a single body section.
 * AddItemViewLoadRule creates a Load rule that calls the view's Load method only when the key
 * parameter is supplied. AddItemViewruleCheckState creates a rule that adjusts dropdown widths to
 * the screen width, and it appends a call to that rule into the load rule it is given. Both rule
 * methods return the rule they built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Categories.Client;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using SConfiguration = SourceCode.SmartObjects.Services.AppWizard.Configuration;
using Newtonsoft.Json;
using SourceCode.SmartObjects.Metadata;


namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base
{
    class ItemViewBase : ViewBase
    {
        internal ItemViewBase(AppCreator appCreator)
            : base(appCreator)
        {
        }

        protected static Event AddItemViewLoadRule(Forms.Authoring.IntermediateView iView, AppComponentType appCompType)
        {
            var pkColumnName = (appCompType == AppComponentType.SmartObject) ? "InstanceID" : iView.IDColumnName;

            var viewruleLoad = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", iView.SystemName, iView.Guid);

            var ifHandler = RuleHelper.NewIfHandler(RuleType.View);
            viewruleLoad.Handlers.Add(ifHandler);

            // Loading is skipped when no key parameter was passed, so opening the view without an
            // ID leaves it empty.
            ifHandler.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, pkColumnName));

            var actionLoad = RuleHelper.ExecuteInternalMethod(RuleType.View, "Load", iView.Guid);
            ifHandler.Actions.Add(actionLoad);

            // Maps the execution-context value ("InstanceID" or the ID column) onto the Load
            // method's parameter named after the ID column.
            var loadMappingItemId = RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, iView.IDColumnName, MappingSourceType.ExecutionContext, (appCompType == AppComponentType.SmartObject) ? "InstanceID" : iView.IDColumnName);
            loadMappingItemId.IsRequired = true;
            actionLoad.Parameters.Add(loadMappingItemId);

            return viewruleLoad;
        }

        /// <summary>
        /// The caller must pass an existing load rule, because the call to the check-state rule is
        /// added to that rule's last handler without conditions.
        /// </summary>
        protected static Event AddItemViewruleCheckState(string viewName, Guid viewId, ControlCollection controls, Event viewruleLoad)
        {
            //Add screen-size check rule
            var viewruleCheckState = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Check State", viewName, viewId);

            //add to Load
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, viewruleLoad).Actions.Add(
                 RuleHelper.ExecuteAnotherRule(RuleType.View, viewruleCheckState.DefinitionGuid));

            // The two width handlers are separate if handlers, not an if/else pair. At a width of
            // 500 both match, and the 100% action comes after the 50% one.
            int ruleIndex;

            //screens narrower than 801
            ruleIndex = viewruleCheckState.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            viewruleCheckState.Handlers[ruleIndex].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View,
                new LessThan(new PropertyExpression() { Context = PropertyExpressionSourceType.View, PropertyName = "ScreenWidth", ValueExpressionType = ExpressionType.Number },
                    RuleHelper.StringValueExpression("801"))));
            // Only controls whose type is "DropDown" are resized. If there are none, the handler
            // gets no actions here and is given an empty transfer at the end.
            foreach (var ctl in controls.Cast<Control>().Where(c => c.Type == "DropDown"))
                viewruleCheckState.Handlers[ruleIndex].Actions.Add(RuleHelper.SetControlProperties(RuleType.View, viewId, ctl.Guid, new List<Mapping>()
                    { RuleHelper.CreateValuePathMapping(MappingTargetType.Value, "Width", ctl.Type, ctl.Guid.ToString(), "50%")}));

            //screens narrower than 601
            ruleIndex = viewruleCheckState.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            viewruleCheckState.Handlers[ruleIndex].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View,
               new LessThan(new PropertyExpression() { Context = PropertyExpressionSourceType.View, PropertyName = "ScreenWidth", ValueExpressionType = ExpressionType.Number },
                   RuleHelper.StringValueExpression("601"))));
            foreach (var ctl in controls.Cast<Control>().Where(c => c.Type == "DropDown"))
                viewruleCheckState.Handlers[ruleIndex].Actions.Add(RuleHelper.SetControlProperties(RuleType.View, viewId, ctl.Guid, new List<Mapping>()
                    { RuleHelper.CreateValuePathMapping(MappingTargetType.Value, "Width", ctl.Type, ctl.Guid.ToString(), "100%")}));

            //handlers without actions get an empty transfer

            foreach (var handler in viewruleCheckState.Handlers)
                if (handler.Actions.Count == 0)
                    handler.Actions.Add(RuleHelper.TransferData(RuleType.View, viewId, new List<Mapping>() { }));
            return viewruleCheckState;
        }


        protected Forms.Authoring.View NewUnboundItemView(string objectName, string friendlyObjectName)
        {
            // The display name is prefixed with hn.DisplayName unless it equals the friendly name.
            // For example, "Sales" with "Order" gives "Sales Order View", and "Order" with "Order"
            // gives "Order View".
            var viewName = (hn.DisplayName == friendlyObjectName ? "" : (hn.DisplayName + " ")) + friendlyObjectName + " View";
            // For example, namespace "N", system name "S" and object "Item" give
            // "N.S.ItemView.Item".
            var fullName = hn.NameSpace + "." + hn.SystemName + ".ItemView." + objectName;
            var forms = new View(fullName, viewName);

            forms.DisplayName = viewName;

            var c = ControlCreator.CreateViewControl(fullName, viewName);
            // The view control takes the view's own Guid, which ties the control to the view it
            // represents.
            c.SetGuid(forms.Guid);
            forms.Controls.Add(c);

            // create section layout with a body section
            forms.Canvas.Layout = new SectionLayout();

            var section1 = ((SectionLayout)forms.Canvas.Layout).Sections.Add(SectionType.SectionBody);
            section1.Layout = new FlowLayout();

            var sectionCtrl1 = new Control("Body Section", "Section");
            sectionCtrl1.Properties.Add("Type", "Body");
            sectionCtrl1.Properties.Add("ControlName", sectionCtrl1.Name);
            // The section control takes the body section's Guid, which links the control to that
            // layout section.
            sectionCtrl1.SetGuid(section1.Guid);
            forms.Controls.Add(sectionCtrl1);

            return forms;
        }


    }
}
