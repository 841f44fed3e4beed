using SourceCode.Framework;
using SourceCode.Workflow.Wizards.Common;
using Xunit;

namespace SourceCode.Workflow.Wizards.Tests
{
    /// <summary>
    /// The conditions of the page rules a state-driven wizard (WizardPageManager) runs on its state and its wizard's mode.
    /// The manager itself hands out WPF pages, which do not load here.
    /// </summary>
    public class WizardPageRulesTests
    {
        public enum Step { Start, Details }

        [Fact]
        public void RuleConditions_HoldOnlyWhenStateAndModeMatch_AndStopAtTheFirstThatFails()
        {
            bool modeChecked = false;
            WizardConditions conditions = new WizardConditions
            {
                (state, mode) => state.Is(Step.Details),
                (state, mode) => { modeChecked = true; return mode.Is(WizardModes.Advanced); }
            };

            Assert.False(conditions.RunAll(new WizardState(Step.Start), new WizardMode(WizardModes.Advanced)));
            Assert.False(modeChecked);
            Assert.False(conditions.RunAll(new WizardState(Step.Details), new WizardMode(WizardModes.Normal)));
            Assert.True(modeChecked);
            Assert.True(conditions.RunAll(new WizardState(Step.Details), new WizardMode(WizardModes.Advanced)));
        }
    }
}
