/*
 * Wraps the wizard's WizardModes value; Is compares two modes by their ToString names rather than
 * by value.
 */
namespace SourceCode.Workflow.Wizards.Common
{
    using SourceCode.Framework;

    public class WizardMode
    {
        public WizardMode(WizardModes currentmode)
        {
            CurrentMode = currentmode;
        }

        protected WizardModes CurrentMode { get; set; }

        public bool Is(WizardModes state)
        {
            return CurrentMode.ToString() == state.ToString();
        }
    }
}
