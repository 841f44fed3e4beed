using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Runtime.Services.Workflow.Extenders.Forms;

namespace SourceCode.Runtime.Services.Workflow.Extenders
{
  /// <summary>
  /// Writes changes back into the forms items of the first forms integration (its process wizard
  /// and client event), the way the SmartForms extenders write back their own.
  /// </summary>
  internal static class GlobalFormsShredding
  {
    public static void Alter(PoAlterInformation alterInfo)
    {
      FormsTools.AlterFormsItem(alterInfo);
      FormsTools.AlterGuidProperty(alterInfo, "_stateID");
      FormsTools.AlterGuidProperty(alterInfo, "StateID");
    }
  }
}
