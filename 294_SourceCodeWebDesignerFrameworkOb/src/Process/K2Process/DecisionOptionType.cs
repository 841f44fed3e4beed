/*
 * Decision option types; Expression and Outcome follow custom implicitly as 3 and 4.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    public enum DecisionOptionType { none = 0, auto = 1, custom = 2, Expression, Outcome }
}
