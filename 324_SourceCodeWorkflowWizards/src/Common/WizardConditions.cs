/*
 * An all-of list of predicates: RunAll stops at the first condition that returns false, and an
 * empty list returns true.
 */
namespace SourceCode.Workflow.Wizards.Common
{
    using System;
    using System.Collections.Generic;

    public class WizardConditions : List<Func<WizardState, WizardMode, bool>>
    {
        public bool RunAll(WizardState state, WizardMode mode)
        {
            foreach (var condition in this)
            {
                if (!condition(state, mode))
                    return false;
            }
            return true;
        }
    }
}
