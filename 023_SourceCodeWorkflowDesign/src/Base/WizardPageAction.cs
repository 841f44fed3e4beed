namespace SourceCode.Workflow.Design.Base
{
    using System;

    /// <summary>
    /// What a wizard page rule does with its pages when its conditions fail or pass: a rule with no
    /// action adds or removes its pages; AddPage and Enable are matched as flags.
    /// </summary>
    [Flags]
    public enum WizardPageAction
    {
        AddPage = 1,
        Enable = 2
    }
}
