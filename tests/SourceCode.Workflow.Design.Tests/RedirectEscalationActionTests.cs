/*
 * Saves a redirect action with FirstTrue off, loads it back with Kprx and checks that the false
 * value survives the round trip.
 */
using SourceCode.Workflow.Design.Escalations.Action;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class RedirectEscalationActionTests
    {
        [Fact]
        public void AnActionThatRedirectsToEverySetKeepsThatChoiceWhenSavedAndLoaded()
        {
            var loaded = Kprx.Load<RedirectEscalationAction>(Kprx.Save(new RedirectEscalationAction { FirstTrue = false }));

            Assert.False(loaded.FirstTrue);
        }
    }
}
