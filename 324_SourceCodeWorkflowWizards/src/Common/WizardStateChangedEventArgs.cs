/*
 * Carries the states before and after a CurrentState change in WizardPageManager.
 */
using System;

namespace SourceCode.Workflow.Wizards.Common
{
    public class WizardStateChangedEventArgs : EventArgs
    {
        public Enum PreviousState { get; set; }

        public Enum NewState { get; set; }
    }
}
