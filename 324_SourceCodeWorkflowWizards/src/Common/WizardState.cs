/*
 * Wraps a state enum; Is compares by ToString, so same-named members of different enum types count
 * as equal.
 */
namespace SourceCode.Workflow.Wizards.Common
{
    using System;

    public class WizardState
    {
        public WizardState(Enum currentState)
        {
            CurrentState = currentState;
        }

        protected Enum CurrentState { get; set; }

        public bool Is(Enum state)
        {
            return CurrentState.ToString() == state.ToString();
        }
    }
}
