/*
 * Lists the kinds of change a settings plugin can record, and declares IChanges for objects that
 * expose their recorded changes.
 */
using System.Collections.Generic;

namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SettingsPlugins
{
    public enum ChangeType
    {
        CreateState,
        MakeStateDefault,
        StartRuleChanged,
        ActionBindingsChanged,
        StartActionPositionChanged,
        StartActionDisabled,
        StartActionRuleDisabled,
        LoadProcessActionPositionChanged,
        LoadProcessActionDisabled,
        LoadProcessActionRuleDisabled,
        ActionsEnabledDisabled,
        ActivitySystemName,
        ActivityDisplayName,
        ActionWorklistBindingsChanged,
    }

    public interface IChanges
    {
        /// <summary>
        /// Getter only: the list can't be replaced, but items can still be added to it or removed
        /// from it.
        /// </summary>
        List<Change> Changes { get; }
    }
}
