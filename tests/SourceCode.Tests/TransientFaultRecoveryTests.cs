/*
 * Drives the retry policies. A decision says whether an exception is transient, a strategy says
 * how often to retry and how long to wait, and ExecuteAction calls the delegate again until it
 * succeeds, the decision refuses or the strategy runs out. The exception then reaches the caller.
 * Named policies are also loaded from the configuration section, with unknown names reported as
 * configuration errors.
 */
using System;
using System.Configuration;
using SourceCode.Net.TransientFaultRecovery;
using SourceCode.Net.TransientFaultRecovery.Configuration;
using Xunit;

namespace SourceCode.Tests
{
    public class TransientFaultRecoveryTests
    {
        /// <summary>
        /// A zero interval keeps the retry tests from sleeping.
        /// </summary>
        private static SingleRetryPolicy Policy(bool transient, int retryCount)
        {
            return new SingleRetryPolicy("test")
            {
                Decision = new CatchAllDecision("all") { Transient = transient },
                Strategy = new FixedIntervalStrategy("fixed") { RetryCount = retryCount, Interval = TimeSpan.Zero }
            };
        }

        [Fact]
        public void TransientFailuresAreRetriedUntilTheActionSucceeds()
        {
            var policy = Policy(true, 3);
            int calls = 0, retryEvents = 0;
            // Keeps the CurrentRetryCount of the last Retrying event.
            policy.Retrying += (s, e) => retryEvents = e.CurrentRetryCount;

            var result = policy.ExecuteAction(() =>
            {
                if (++calls < 3) throw new TimeoutException();
                return "done";
            });

            Assert.Equal("done", result);
            Assert.Equal(3, calls);
            // Calls 1 and 2 throw and call 3 succeeds: two retries, so the last event reports 2.
            Assert.Equal(2, retryEvents);
        }

        [Fact]
        public void RetriesStopWhenTheStrategyRunsOut()
        {
            var policy = Policy(true, 2);
            int calls = 0;

            Assert.Throws<TimeoutException>(() => policy.ExecuteAction(() => { calls++; throw new TimeoutException(); }));
            // RetryCount 2 means one first call plus two retries, 3 calls in all.
            Assert.Equal(3, calls);
        }

        [Fact]
        public void NonTransientFailuresAreNotRetried()
        {
            var policy = Policy(false, 5);
            int calls = 0;

            Assert.Throws<InvalidOperationException>(() => policy.ExecuteAction(() => { calls++; throw new InvalidOperationException(); }));
            // A non-transient decision stops after the first call regardless of the strategy's
            // five retries.
            Assert.Equal(1, calls);
        }

        [Fact]
        public void MultiplePolicyUsesTheFirstPolicyThatAcceptsTheFault()
        {
            var policy = new MultipleRetryPolicy("multi");
            // The first policy refuses the fault; the second accepts it with one retry, giving 2
            // calls.
            policy.Add("never", new CatchAllDecision("no") { Transient = false }, new FixedIntervalStrategy("f1") { RetryCount = 5, Interval = TimeSpan.Zero });
            policy.Add("once", new CatchAllDecision("yes") { Transient = true }, new FixedIntervalStrategy("f2") { RetryCount = 1, Interval = TimeSpan.Zero });
            int calls = 0;

            Assert.Throws<TimeoutException>(() => policy.ExecuteAction(() => { calls++; throw new TimeoutException(); }));
            Assert.Equal(2, calls);
        }

        [Fact]
        public void ConfiguredPolicyResolvesItsDecisionAndStrategyByName()
        {
            var section = TransientFaultRecoveryConfigurationSection.Instance;
            var policy = section.RetryPolicies.GetPolicy("Standard", section.ElementInformation);
            int calls = 0;

            Assert.Throws<TimeoutException>(() => policy.ExecuteAction(() => { calls++; throw new TimeoutException(); }));
            // 4 calls: the first one plus three retries from the configured strategy.
            Assert.Equal(4, calls);
        }

        [Fact]
        public void UnknownNamesInConfigurationAreReported()
        {
            var section = TransientFaultRecoveryConfigurationSection.Instance;
            var broken = (SingleRetryPolicy)section.RetryPolicies.GetPolicy("Broken", section.ElementInformation);

            // The missing strategy is only reported when Strategy is read, whereas an unknown
            // policy name throws as soon as it is resolved.
            var ex = Assert.Throws<ConfigurationErrorsException>(() => broken.Strategy);
            Assert.Contains("The retry strategy 'Missing' was not found.", ex.Message);
            Assert.Throws<ConfigurationErrorsException>(() => section.RetryPolicies.GetPolicy("Nowhere", section.ElementInformation));
        }

        [Fact]
        public void IncrementalStrategyAddsTheDeltaOnEachRetry()
        {
            // The waits are 0 + 30 ms and then 0 + 60 ms, about 90 ms in total; the 85 ms lower
            // bound allows for timer granularity.
            var shouldRetry = new IncrementalIntervalStrategy("inc") { RetryCount = 2, Minimum = TimeSpan.Zero, Delta = TimeSpan.FromMilliseconds(30) }.GetShouldRetry();
            var watch = System.Diagnostics.Stopwatch.StartNew();

            Assert.True(shouldRetry(new TimeoutException()));
            Assert.True(shouldRetry(new TimeoutException()));
            // The third call finds both retries used up and returns false.
            Assert.False(shouldRetry(new TimeoutException()));
            Assert.InRange(watch.ElapsedMilliseconds, 85, 5000);
        }

        [Fact]
        public void StrategiesRejectNegativeIntervals()
        {
            // The setter validates, so a negative Delta throws at once.
            var ex = Assert.Throws<ArgumentOutOfRangeException>(() => new IncrementalIntervalStrategy("x") { Delta = TimeSpan.FromSeconds(-1) });
            Assert.StartsWith("The value of 'Delta' cannot be negative.", ex.Message);
        }
    }
}
