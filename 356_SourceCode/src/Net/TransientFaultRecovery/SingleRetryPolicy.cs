using System;
using SourceCode.Net.TransientFaultRecovery.Configuration;

using System.Configuration;

namespace SourceCode.Net.TransientFaultRecovery
{
	/// <summary>
	/// A "concrete" implementation of a <see cref="RetryPolicy"/>, which wraps a <see cref="RetryDecision"/> and a <see cref="RetryStrategy"/> into one constant <see cref="RetryPolicy"/>
	/// which can be reused by other systems that require the transient failure protection.
	/// </summary>
	[CLSCompliant(true)]
	public class SingleRetryPolicy : RetryPolicy
	{
		#region Members

		private string _decisionName;
		private string _strategyName;

		private RetryStrategy _strategy;
		private RetryDecision _retryDecision;

		#endregion

		#region Properties

		/// <summary>
		/// Can be used to retrieve the <see cref="RetryDecision"/> instance by its configured name.
		/// The string-based name is only used when the <see cref="SingleRetryPolicy.Decision"/> property is <c>null</c>;
		/// will also return <c>null</c> if the <see cref="DecisionName"/> could not be resolved.
		/// </summary>
		[ConfigurationProperty("decision", IsRequired = true)]
		string DecisionName
		{
			// The attribute is read once and cached.
			get { return _decisionName ?? (_decisionName = (string)this["decision"]); }
		}

		/// <summary>
		/// Can be used to retrieve the <see cref="RetryStrategy"/> instance by its configured name.
		/// The string-based name is only used when the <see cref="SingleRetryPolicy.Strategy"/> property is <c>null</c>.
		/// Will be <c>null</c> if the <see cref="StrategyName"/> could not be resolved.
		/// </summary>
		[ConfigurationProperty("strategy", IsRequired = true)]
		string StrategyName
		{
			get { return _strategyName ?? (_strategyName = (string)this["strategy"]); }
		}

		/// <summary>
		/// The <see cref="RetryStrategy"/> instance that should be used when a retry is triggered.
		/// </summary>
		public RetryStrategy Strategy
		{
			get
			{
				// Resolution by name is deferred to first use. An unknown name throws
				// ConfigurationErrorsException carrying this element's file and line.
				if ((_strategy == null) && !String.IsNullOrEmpty(StrategyName))
					_strategy = TransientFaultRecoveryConfigurationSection.Instance.RetryStrategies.GetStrategy(StrategyName, ElementInformation);

				return _strategy;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("Strategy");

				// The name is written back only when the element is editable and the strategy has
				// a name. Otherwise only the instance is kept.
				if (!IsReadOnly() && !String.IsNullOrEmpty(value.Name))
					this["strategy"] = value.Name;

				_strategy = value;
			}
		}

		/// <summary>
		/// The <see cref="RetryDecision"/> which will be used to determine whether a exception is a tansient failure or not.
		/// </summary>
		public RetryDecision Decision
		{
			get
			{
				if ((_retryDecision == null) && !String.IsNullOrEmpty(DecisionName))
					_retryDecision = TransientFaultRecoveryConfigurationSection.Instance.RetryDecisions.GetDecision(DecisionName, ElementInformation);

				return _retryDecision;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("DecisionName");

				// The name is written back only when the element is editable and the decision has
				// a name.
				if (!IsReadOnly() && !String.IsNullOrEmpty(value.Name))
					this["decision"] = value.Name;

				_retryDecision = value;
			}
		}

		#endregion

		#region Constructors

		/// <summary/>
		public SingleRetryPolicy()
		{ }

		/// <summary/>
		/// <param name="name">The name of this <see cref="RetryPolicy"/>.</param>
		public SingleRetryPolicy(string name)
			: base(name)
		{ }

		#endregion

		#region Overrides

		/// <summary/>
		public override Func<Exception, bool> GetShouldRetry()
		{
			// The strategy predicate is obtained once per call, while Decision is read again on
			// each exception.
			var sr = Strategy.GetShouldRetry();

			int retryCount = 0;

			return new Func<Exception, bool>(
				e =>
				{
					// This counts every exception, including ones that are not retried.
					retryCount++;

					// The strategy is only consulted for transient failures, so a non-transient
					// exception uses up no retries and causes no sleep.
					if (Decision.IsTransientFailure(e) && sr(e))
					{
						OnRetrying(new RetryingEventArgs(retryCount, e));

						return true;
					}

					return false;
				});
		}

		#endregion

	}
}
