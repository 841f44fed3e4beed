using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Framework;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Utilities
{
    public partial class RuleHelper : IDisposable, Design.SmartFormsAnalyzerResolver.IRuleNamer
    {
        /// <summary>
        /// What BuildContext resolves for one event, handler, condition or action: the objects it
        /// refers to, their names, and the friendly names built from them. Parts that could not be
        /// resolved are collected by part name in InvalidPartsDictionary.
        /// </summary>
        public class Context
        {
            // The rule item the context describes.
            public Event Event;
            public Guid EventGuid;
            public Guid TargetEventGuid;
            public Handler handler;
            public HandlerType handlerType;
            public Condition Condition;
            public LogicalExpression LogicalExpression;
            public Action Action;
            public Action SubItemAction;
            public ActionItemState itemState;

            // Rule names and the friendly names built for them.
            public string RuleEventName;
            public string RuleHandlerName;
            public string RuleConditionName;
            public string RuleActionName;
            public string RuleFriendlyName;
            public string EventName;
            public string EventFriendlyName;
            public string HandlerFriendlyName;
            public string ConditionFriendlyName;
            public string ActionFriendlyName;
            public string Location;
            public string Operator;
            public string OperatorValue;
            public string renderMode;

            // Form, view, control and panel the item refers to.
            public Form Form;
            public Guid formGuid;
            public string formName;
            public string formSystemName;
            public View View;
            public Guid viewGuid;
            public string viewName;
            public string viewSystemName;
            public string viewMviName;
            public Guid InstanceGuid;
            public Guid SubformGuid;
            public Guid SubformInstanceGuid;
            public Control Control;
            public Guid controlGuid;
            public string controlName;
            public string controlSystemName;
            public Panel Panel;
            public Guid panelGuid;
            public string panelName;
            public string panelSystemName;

            // Parameters.
            public FormParameter formParameter;
            public ViewParameter viewParameter;
            public Guid parameterGuid;
            public string parameterName;
            public string parameterDisplayName;
            public string parameterDataType;

            // SmartObject method and workflow the item calls.
            public Guid ObjectGuid;
            public string ObjectName;
            public string ObjectSystemName;
            public string methodDisplayName;
            public string processFullName;
            public string processDisplayName;
            public string activityFullName;
            public string activityName;
            public string activityDisplayName;

            // Where the handlers of a handler action are written.
            public string context;
            public XmlDocument ruleDefinition;
            public XmlDocument ruleInstance;

            public Dictionary<string, InvalidPart> InvalidPartsDictionary = new Dictionary<string, InvalidPart>();
        }

        /// <summary>
        /// A rule part that does not resolve: the name it is shown under and the validation error.
        /// </summary>
        public class InvalidPart
        {
            public InvalidPart(string name, ValidationError error)
            {
                Name = name;
                Error = error;
            }

            public string Name { get; private set; }

            public ValidationError Error { get; private set; }
        }
    }
}
