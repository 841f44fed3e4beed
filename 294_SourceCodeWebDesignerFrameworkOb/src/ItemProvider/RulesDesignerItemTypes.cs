/*
 * Two rules designer item kinds: expression is 1 and statement is 2.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    public enum RulesDesignerItemTypes { expression = 1, statement = 2 }
}
