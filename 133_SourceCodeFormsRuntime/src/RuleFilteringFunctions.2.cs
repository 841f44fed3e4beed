/*
 * Holds predicates, each a delegate field, that decide whether a rule action or one of its
 * parameter mappings is left untranslated. Each returns true to skip translation. Mapping
 * predicates check target type, target ID and target names. Action predicates check action type
 * and properties. The control container for a mapping comes from the state of the event that owns
 * its action, and the view is preferred over the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Runtime.Eventing;
using Action = SourceCode.Forms.Runtime.Eventing.Action;

namespace SourceCode.Forms.Runtime
{
    internal class RuleFilteringFunctions
    {
        /// <summary>
        /// Returns true for form or view targets unless the target control is found and its
        /// translatable property IDs contain the lowercased TargetID. The supplied function returns
        /// those IDs in lower case. Other target types return false.
        /// </summary>
        internal System.Func<Mapping, System.Func<Control, IEnumerable<string>>, bool> IsNonTranslatableControlPropertyMapping = delegate (Mapping actionParam, System.Func<Control, IEnumerable<string>> GetTranslatableProperties)
        {
            if (actionParam.TargetType == MappingTargetType.Form || actionParam.TargetType == MappingTargetType.View)
            {
                var _targetControlGuid = Guid.Empty;

                if (actionParam.TargetType == MappingTargetType.Form)
                {
                    // For a form target, the control is looked up by the action's view GUID.
                    _targetControlGuid = actionParam.Action.ViewGuid;
                }
                else
                {
                    // If TargetPath does not parse as a GUID, the lookup ID is Guid.Empty.
                    Guid.TryParse(actionParam.TargetPath, out _targetControlGuid);
                }

                var dynamicContainer = GetControlContainer(actionParam);

                if (dynamicContainer.Controls.Contains(_targetControlGuid))
                {
                    var targetControl = dynamicContainer.Controls[_targetControlGuid];

                    return (!GetTranslatableProperties(targetControl).Contains(actionParam.TargetID.ToLowerInvariant()));
                }

                // A target control not in the container counts as non-translatable.
                return true;
            }

            return false;
        };

        internal System.Func<Mapping, bool> IsNonTranslatableControlMethodTarget = delegate (Mapping actionParam)
        {
            return (actionParam.TargetType == MappingTargetType.Control);
        };

        internal System.Func<Mapping, bool> IsNonTranslatableTarget = delegate (Mapping actionParam)
        {
            return actionParam.TargetName == "IncludeServerEvents" || actionParam.TargetPathName == "Step4ConfigValue" || actionParam.TargetPathName == "Step5ConfigValue";
        };

        internal System.Func<Action, bool> IsNonTranslatableSmartObject = delegate (Action a)
        {
            if (a.ActionType == ActionType.ExecuteSmartObjectMethod)
            {
                // Only SmartObject method calls whose ObjectID equals one of three fixed values
                // are skipped. A missing property compares as null and matches none.
                return (a.Properties.Get("ObjectID")?.Value == "9b44fced-4d51-4b7a-962a-2c95c415d5a0"
                    || a.Properties.Get("ObjectID")?.Value == "9b15a26b-40f4-4e8c-af4c-f3d4118a2506"
                    || a.Properties.Get("ObjectID")?.Value == "382ebd5f-6787-489c-9dc4-5e01d0775b4e");
            }

            return false;
        };

        internal System.Func<Mapping, bool> IsNonTranslatableShowMessageTarget = delegate (Mapping actionParam)
        {
            // A null TargetID is never skipped here. Otherwise the message's size and type
            // settings are matched case-insensitively.
            if ((actionParam.Action.ActionType == ActionType.ShowMessage) && (actionParam.TargetID != null))
            {
                if (actionParam.TargetID.Equals("size", System.StringComparison.InvariantCultureIgnoreCase) || actionParam.TargetID.Equals("type", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        };

        internal System.Func<Mapping, bool> IsNonTranslatablePanelPropertyTarget = delegate (Mapping actionParam)
        {
            // Skips the display property when it is set on a control property.
            if ((actionParam.Action.ActionType == ActionType.SetPropertyValue && actionParam.TargetType == MappingTargetType.ControlProperty) && actionParam.TargetID.Equals("display", System.StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        };

        internal System.Func<Action, bool> IsNavigateAction = delegate (Action action)
        {
            if (action.ActionType == ActionType.Navigate)
            {
                return true;
            }

            return false;
        };

        /// <summary>
        /// Always returns false, so it never excludes a mapping.
        /// </summary>
        internal System.Func<Mapping, bool> IsNonTranslatableSmartObjectTarget = delegate (Mapping actionParam)
        {
            return false;
        };

        /// <summary>
        /// The parent state's view is used when it is a control container. Otherwise the state's
        /// form is used.
        /// </summary>
        private static IControlContainer GetControlContainer(Mapping actionParam)
        {
            Eventing.State state = actionParam.Action.GetParentEvent().State;
            var dynamicContainer = state.View as IControlContainer;

            return dynamicContainer ?? state.Form;
        }
    }
}
