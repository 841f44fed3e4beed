/*
 * Three behaviours after submitting: show a message, call a rule, or navigate.
 */
namespace SourceCode.Workflow.Design.Forms.Enums
{
    /// <summary>
    /// 
    /// </summary>
    public enum AfterSubmitBehaviourTypes
    {
        ShowMessage,
        CallRule,
        Navigate
    }

}
