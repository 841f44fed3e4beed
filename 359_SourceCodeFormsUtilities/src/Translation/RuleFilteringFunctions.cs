/*
 * Predicates that decide whether a rule action, or one of its mappings, should be left out of
 * translation. Each check is an instance delegate field, so callers can pass them around or
 * combine them as filters. Mapping checks look at the target type, name, path and ID, and at the
 * owning action's type. Action checks look only at the action type and its properties. One check
 * also asks the smart object server about the method's input property types.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Utilities.Translation
{
    internal class RuleFilteringFunctions
    {
        /// <summary>
        /// Uses the view of the action's parent event state, and falls back to the form when there
        /// is no view.
        /// </summary>
        private static IControlContainer GetControlContainer(Mapping actionParam)
        {
            var state = actionParam.Action.GetParentEvent().State;
            return state.View ?? (IControlContainer)state.Form;
        }

        /// <summary>
        /// Returns false for targets that are not a control or grid. Returns true when the control
        /// is missing from the container, or when the lowercased TargetID is not among the
        /// callback's property names, so the callback should return lowercase names.
        /// </summary>
        internal Func<Mapping, Func<Control, IEnumerable<string>>, bool> IsNonTranslatableControlPropertyMapping =
            (actionParam, GetTranslatableProperties) =>
            {
                if (actionParam.TargetType == MappingTargetType.Control || actionParam.TargetType == MappingTargetType.Grid)
                {
                    Guid targetControlID = Guid.Empty;
                    if (actionParam.TargetType == MappingTargetType.Control)
                    {
                        // For control targets the control's ID is taken from the action's
                        // ViewGuid, not from the mapping.
                        targetControlID = actionParam.Action.ViewGuid;
                    }
                    else
                    {
                        // If TargetPath does not parse, TryParse leaves Guid.Empty, and that value
                        // is what gets looked up.
                        Guid.TryParse(actionParam.TargetPath, out targetControlID);
                    }
                    IControlContainer container = GetControlContainer(actionParam);

                    if (container.Controls.Contains(targetControlID))
                    {
                        var control = container.Controls[targetControlID];

                        return !GetTranslatableProperties(control).Contains(actionParam.TargetID.ToLowerInvariant());
                    }
                    return true;
                }
                return false;
            };

        /// <summary>
        /// Every mapping onto a method target is excluded, whatever its name or ID.
        /// </summary>
        internal Func<Mapping, bool> IsNonTranslatableControlMethodTarget = actionParam => actionParam.TargetType == MappingTargetType.Method;

        /// <summary>
        /// These are exact, case-sensitive matches on the target name or path name.
        /// </summary>
        internal Func<Mapping, bool> IsNonTranslatableTarget = (actionParam) => 
        actionParam.TargetName == "IncludeServerEvents" || actionParam.TargetPathName == "Step4ConfigValue" || actionParam.TargetPathName == "Step5ConfigValue";
            

        /// <summary>
        /// Matches ExecuteMethod actions whose ObjectID equals one of three fixed values. A missing
        /// property gives null, which matches none of them, and the string comparison is
        /// case-sensitive.
        /// </summary>
        internal Func<Action, bool> IsNonTranslatableSmartObject = a => (a.ActionType == ActionType.ExecuteMethod
            && (a.Properties.Get("ObjectID")?.Value == "9b44fced-4d51-4b7a-962a-2c95c415d5a0"
                || a.Properties.Get("ObjectID")?.Value == "9b15a26b-40f4-4e8c-af4c-f3d4118a2506"
                || a.Properties.Get("ObjectID")?.Value == "382ebd5f-6787-489c-9dc4-5e01d0775b4e"
            ));

        internal Func<Mapping, bool> IsNonTranslatableShowMessageTarget = (actionParam) =>
        {
            if (actionParam.Action.ActionType == ActionType.ShowMessage)
            {
                // TargetID is lowercased first, so "Size" or "TYPE" also match.
                if (actionParam.TargetID.ToLowerInvariant() == "size" || actionParam.TargetID.ToLowerInvariant() == "type")
                {
                    return true;
                }
            }
            return false;
        };

        internal Func<Mapping, bool> IsNonTranslatablePanelPropertyTarget = (actionParam) =>
        {
            // All three conditions must hold, and "display" is compared ignoring case.
            if (actionParam.Action.ActionType == ActionType.SetProperty 
                && actionParam.TargetType == MappingTargetType.Panel 
                && actionParam.TargetID.Equals("display", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        };

        /// <summary>
        /// True for Navigate actions only.
        /// </summary>
        internal Func<Action, bool> IsNavigateAction = (action) =>
        {
            if (action.ActionType == ActionType.Navigate)
            {
                return true;
            }
            return false;
        };

        /// <summary>
        /// Returns true when TargetID is an input of the named method and that input is neither
        /// Time nor DateTime. Date and time inputs therefore stay translatable.
        /// </summary>
        internal Func<Mapping, bool> IsNonTranslatableSmartObjectTarget = (actionParam) =>
        {
            var action = actionParam.Action;

            if (action.ActionType == ActionType.ExecuteMethod)
            {
                string input = action.Properties.Get("ObjectID")?.Value;
                string methodName = action.Properties.Get("Method")?.Value;
                // A missing or unparseable ObjectID becomes Guid.Empty, which skips the server
                // lookup.
                Guid guidSmartObject = Guid.TryParse(input, out Guid guid) ? guid : Guid.Empty;

                if (guidSmartObject != Guid.Empty)
                {
                    // Any exception from the client or the method lookup is swallowed, and the
                    // mapping is treated as translatable (false).
                    try
                    {
                        SmartObject so = ConnectionClass.GetSmartObjectClient().GetSmartObject(guidSmartObject);
                        if (so.GetMethod(methodName).InputProperties.Contains(actionParam.TargetID))
                        {
                            var targetProperty = so.GetMethod(methodName).InputProperties[actionParam.TargetID];

                            if (targetProperty.Type != PropertyType.Time && targetProperty.Type != PropertyType.DateTime)
                            {
                                return true;
                            }
                        }
                    }
                    catch { }
                }
            }
            return false;
        };


    }
}
