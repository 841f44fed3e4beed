/*
 * Holds the predicates, stored as delegate fields, that decide which rule actions and mappings the
 * translation pass must leave untouched. A true result always means "do not translate".
 * TranslationService checks the two action-level predicates once per action and skips all of that
 * action's parameters when either is true. For each remaining parameter it combines the
 * mapping-level predicates with &&, so any single true result excludes that mapping. The
 * control-property check finds the target control through the action's parent event state and
 * compares against a caller-supplied list of lowercased translatable property IDs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Runtime.Eventing;
using Action = SourceCode.Forms.Runtime.Eventing.Action;

namespace SourceCode.Forms.Runtime
{
    internal class RuleFilteringFunctions
    {
        /// <summary>
        /// True only for Execute actions whose ObjectID property exactly matches one of the three
        /// fixed IDs, using a case-sensitive comparison. A missing ObjectID property gives null,
        /// which matches none of them.
        /// </summary>
        internal Func<Action, bool> IsNonTranslatableSmartObject = (Action a) =>
        {
            var forceSkipTranslationWithTheseObjectIDs = new[] { "9b44fced-4d51-4b7a-962a-2c95c415d5a0", "9b15a26b-40f4-4e8c-af4c-f3d4118a2506", "382ebd5f-6787-489c-9dc4-5e01d0775b4e" };
            if (a.ActionType == ActionType.Execute)
            {
                var objectId = a.Properties.Get("ObjectID")?.Value;
                if (objectId == forceSkipTranslationWithTheseObjectIDs[0] || objectId == forceSkipTranslationWithTheseObjectIDs[1] || objectId == forceSkipTranslationWithTheseObjectIDs[2])
                {
                    return true;
                }
            }
            return false;
        };
        /// <summary>
        /// The view of the parent event's state takes precedence, and the form is used only when
        /// the state has no view.
        /// </summary>
        private static IControlContainer GetControlContainer(Mapping actionParam)
        {
            var state = actionParam.Action.GetParentEvent().State;
            return state.View ?? (IControlContainer)state.Form;
        }

        /// <summary>
        /// Mappings that do not target a control property return false so the other filters can
        /// decide on them. A control that is not in the container is treated as non-translatable.
        /// </summary>
        internal Func<Mapping, Func<Control, IEnumerable<string>>, bool> IsNonTranslatableControlPropertyMapping = (Mapping actionParam, Func<Control, IEnumerable<string>> GetTranslatableProperties) =>
        {
            if (actionParam.TargetType == MappingTargetType.ControlProperty)
            {
                Guid targetControlGuid = Guid.Empty;

                // The control's GUID is parsed from TargetPath, and a path that fails to parse
                // leaves Guid.Empty.
                Guid.TryParse(actionParam.TargetPath, out targetControlGuid);

                var container = GetControlContainer(actionParam);

                // A TargetPath that is not a GUID leaves Guid.Empty, which normally finds no
                // control, so the mapping is skipped.
                if (container.Controls.Contains(targetControlGuid))
                {
                    Control control = container.Controls[targetControlGuid];

                    var propMap = GetTranslatableProperties(control);

                    // The caller supplies lowercased property IDs, so the target is lowercased
                    // before the lookup. For example, a TargetID of "Text" becomes "text" and is
                    // kept only if "text" is in the list.
                    string targetId = actionParam.TargetID.ToLowerInvariant();

                    // if we find the target property in the translatableProperties, then it is translatable
                    if (propMap.Contains(targetId))
                        return false;
                    else
                        return true;
                }
                else
                    return true;
            }
            return false;
        };

        /// <summary>
        /// Parameters of control methods are never translated, whatever their value.
        /// </summary>
        internal Func<Mapping, bool> IsNonTranslatableControlMethodTarget = (Mapping actionParam) =>
        {
            if (actionParam.TargetType == MappingTargetType.ControlMethodParameter)
                return true;

            return false;
        };

        internal Func<Mapping, bool> IsNonTranslatableTarget = (Mapping actionParam) =>
        {
            // Exact, case-sensitive matches on the target name or the target path name.
            return (actionParam.TargetName == "IncludeServerEvents"
                || actionParam.TargetPathName == "Step4ConfigValue"
                || actionParam.TargetPathName == "Step5ConfigValue");
        };

        /// <summary>
        /// The size and type settings of a ShowMessage action are matched case-insensitively. A
        /// null TargetID never matches.
        /// </summary>
        internal Func<Mapping, bool> IsNonTranslatableShowMessageTarget = (Mapping actionParam) =>
        {
            if (actionParam.Action.ActionType == ActionType.ShowMessage && actionParam.TargetID != null
                && (actionParam.TargetID.Equals("size", StringComparison.InvariantCultureIgnoreCase)
                    || actionParam.TargetID.Equals("type", StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }
            return false;
        };

        /// <summary>
        /// Keeps Transfer mappings that set a panel's display property out of translation.
        /// </summary>
        internal Func<Mapping, bool> IsNonTranslatablePanelPropertyTarget = (Mapping actionParam) =>
        {
            if (actionParam.Action.ActionType == ActionType.Transfer && actionParam.TargetType == MappingTargetType.PanelProperty && actionParam.TargetID.Equals("display", StringComparison.InvariantCultureIgnoreCase))
                return true;

            return false;
        };
        /// <summary>
        /// The caller skips navigate actions entirely, including all their parameters.
        /// </summary>
        internal Func<Action, bool> IsNavigateAction = (action) =>
        {
            if (action.ActionType == ActionType.Navigate)
                return true;

            return false;
        };
        internal Func<Mapping, bool> IsNonTranslatableSmartObjectTarget = (Mapping actionParam) =>
        {
            return false;
        };
    }
}
