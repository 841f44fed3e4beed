/*
 * A workflow action item. When its extender belongs to a process and has no code files yet, it
 * fills that list from files on disk. It hands code generation to an ActionItemCodeGenerator built
 * on itself.
 */
using System.ComponentModel.Design;
using System.Windows.Forms;

using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Workflow.Authoring.Design.Serialization;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Authoring
{
  public class ActionItem : ExecutableItem
  {
    public ActionItem()
      : base()
    {
      PropertyName = "ActionItem";
    }

    protected override void PrepareCodeFiles()
    {
      // This runs only while the list is empty. Any code file already present skips the load, so
      // files are never read in again or duplicated.
      if (Extender != null && Extender.Process != null && Extender.CodeFiles.Count == 0)
      {
        CodeFileResolver resolver = new CodeFileResolver(Extender, "Design.ActionItem\\Default");
        foreach (CodeFile codeFile in resolver.GetCodeFilesFromDisk())
          Extender.CodeFiles.Add(codeFile);
      }
    }

    internal override ExecutableItemCodeGenerator CreateGenerator()
    {
      return new ActionItemCodeGenerator(this);
    }
  }
}
