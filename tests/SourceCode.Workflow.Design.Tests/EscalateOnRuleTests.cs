/*
 * Sets day 31 of month 1, then moves the rule to month 2 and checks that the day is clamped to 28,
 * the last day of month 2 in the year set.
 */
using SourceCode.Workflow.Design.Escalations.Rule;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class EscalateOnRuleTests
    {
        [Fact]
        public void MovingTheMonthOfTheThirtyFirstToAShorterMonthKeepsTheDayInThatMonth()
        {
            var rule = new EscalateOnRule();
            rule.EscalateDateYear = 2021;
            rule.EscalateDateMonth = 1;
            rule.EscalateDateDay = 31;

            rule.EscalateDateMonth = 2;

            Assert.Equal(2, rule.EscalateDateMonth);
            Assert.Equal(28, rule.EscalateDateDay);
        }
    }
}
