/*
 * Declares the kinds of change that can be recorded, and an interface that exposes a list of
 * Change entries.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins {
   using System.Collections.Generic;

   /// <summary>
   /// Members take implicit values counting up from zero in declaration order, so inserting or
   /// reordering members renumbers every later one.
   /// </summary>
   public enum ChangeType {
      CreateState ,
      MakeStateDefault ,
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
      ActionWorklistBindingsChanged
   }

   public interface IChanges {
      List<Change> Changes { get; }
   }
}
