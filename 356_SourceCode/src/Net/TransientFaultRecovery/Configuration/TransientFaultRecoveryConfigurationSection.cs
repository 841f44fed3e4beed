using System;
using System.Configuration;

namespace SourceCode.Net.TransientFaultRecovery.Configuration
{
	/// <summary>
	/// A strongly-typed reference to <c>SourceCode.TransientFaultRecovery</c> configuration section.
	/// </summary>
	[CLSCompliant(true)]
	public class TransientFaultRecoveryConfigurationSection : ConfigurationSection
	{
		#region Statics

		/// <summary>
		/// A singleton'ed instance of <see cref="TransientFaultRecoveryConfigurationSection"/>.
		/// </summary>
		public static TransientFaultRecoveryConfigurationSection Instance { get; }

		static TransientFaultRecoveryConfigurationSection()
		{
			// The section is read once per AppDomain. When it is absent, an empty section is used,
			// so any name lookup then throws a not-found error instead of a null reference error.
			Instance = (TransientFaultRecoveryConfigurationSection)ConfigurationManager.GetSection("sourcecode.transientFaultRecovery") ?? new TransientFaultRecoveryConfigurationSection();
		}

		#endregion

		#region Members

		RetryDecisionConfigurationElementCollection _retryDecisions;
		RetryStrategyConfigurationElementCollection _retryStrategies;
		RetryPolicyConfigurationElementCollection _retryPolicies;

		#endregion

		#region Properties

		/// <summary>
		/// A collection of <see cref="RetryDecision" /> registered in the configuration file.
		/// </summary>
		[ConfigurationProperty("decisions", IsRequired = false)]
		public RetryDecisionConfigurationElementCollection RetryDecisions
		{
			get
			{
				if (_retryDecisions == null)
				{
					_retryDecisions = (RetryDecisionConfigurationElementCollection)this["decisions"] ?? new RetryDecisionConfigurationElementCollection();

					// A collection created here is attached only when the section is writable, so
					// later edits get saved. A read-only section keeps the empty collection
					// detached.
					if ((this["decisions"] == null) && !IsReadOnly())
						this["decisions"] = _retryDecisions;
				}

				return _retryDecisions;
			}
		}

		/// <summary>
		/// A collection of <see cref="RetryStrategy" /> registered in the configuration file.
		/// </summary>
		[ConfigurationProperty("strategies", IsRequired = false)]
		public RetryStrategyConfigurationElementCollection RetryStrategies
		{
			get
			{
				if (_retryStrategies == null)
				{
					_retryStrategies = (RetryStrategyConfigurationElementCollection)this["strategies"] ?? new RetryStrategyConfigurationElementCollection();

					// As with decisions, the new collection is attached only when the section is
					// writable.
					if ((this["strategies"] == null) && !IsReadOnly())
						this["strategies"] = _retryStrategies;
				}

				return _retryStrategies;
			}
		}

		/// <summary>
		/// A collection of <see cref="RetryPolicy"/> registerd in the configuration file.
		/// </summary>
		[ConfigurationProperty("policies", IsRequired = false)]
		public RetryPolicyConfigurationElementCollection RetryPolicies
		{
			get
			{
				if (_retryPolicies == null)
				{
					_retryPolicies = (RetryPolicyConfigurationElementCollection)this["policies"] ?? new RetryPolicyConfigurationElementCollection();

					// As with decisions, the new collection is attached only when the section is
					// writable.
					if ((this["policies"] == null) && !IsReadOnly())
						this["policies"] = _retryPolicies;
				}

				return _retryPolicies;
			}
		}

		#endregion
	}
}
