/*
 * Lists the tip kinds that IUserOptionsTip.tipType can hold, numbered 1 to 5. Each is paired with
 * a workflow_itemProviderUserOptionsTipType_ display key.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider {
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    
    
    /// <summary>
    /// Enum specifying what kind of tips are enabled or disabled.
    /// </summary>
    [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
    public enum UserOptionsTipTypes {

        /// <summary>
        /// Numbering starts at 1, so 0, the default for an unset enum field, names no tip kind.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderUserOptionsTipType_SmartFieldEditor")]
        SmartFieldEditorTips = 1,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderUserOptionsTipType_HelpDecision")]
        HelpDecisionTips = 2,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderUserOptionsTipType_IntroToDrag")]
        IntroToDragTips = 3,

        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderUserOptionsTipType_WelcomeWizard")]
        WelcomeWizardTips = 4,

        /// <summary>
        /// Member names end in Tips while their display keys drop that ending, as with
        /// HelpStartWorkflow here.
        /// </summary>
        [SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes.EnumDisplayValueAttribute("workflow_itemProviderUserOptionsTipType_HelpStartWorkflow")]
        HelpStartWorkflowTips = 5,
    }
}
