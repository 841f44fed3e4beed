namespace SourceCode.Apps.Catalog
{
	using System;
	using SourceCode.Net.TransientFaultRecovery;

	/// <summary>
	/// Helper class providing default HTTP retry policies.
	/// </summary>
	public sealed class HttpRetryStrategy
	{
		/// <summary>
		/// This is a private constructor, so the class exposes its policies only through static
		/// members.
		/// </summary>
		private HttpRetryStrategy()
		{
		}

		/// <summary>
		/// The default progressive retry strategy.
		/// </summary>
		private static readonly Lazy<RetryPolicy> defaultProgressivePolicy = new Lazy<RetryPolicy>(() =>
		{
			// Each policy is built on first access and then shared. The name string selects the
			// policy's settings in MultipleRetryPolicy.
			return new MultipleRetryPolicy("DefaultProgressive");
		});

		/// <summary>
		/// The default fixed retry strategy.
		/// </summary>
		private static readonly Lazy<RetryPolicy> defaultFixed = new Lazy<RetryPolicy>(() =>
		{
			return new MultipleRetryPolicy("DefaultFixed");
		});

		/// <summary>
		/// The default exponential retry strategy.
		/// </summary>
		private static readonly Lazy<RetryPolicy> defaultExponential = new Lazy<RetryPolicy>(() =>
		{
			return new MultipleRetryPolicy("DefaultExponential");
		});

		/// <summary>
		/// Gets the default progressive policy.
		/// </summary>
		/// <value>The default progressive policy.</value>
		public static RetryPolicy DefaultProgressivePolicy
		{
			get
			{
				return defaultProgressivePolicy.Value;
			}
		}

		/// <summary>
		/// Gets the default fixed policy.
		/// </summary>
		/// <value>The default fixed policy.</value>
		public static RetryPolicy DefaultFixed
		{
			get
			{
				return defaultFixed.Value;
			}
		}

		/// <summary>
		/// Gets the default exponential policy.
		/// </summary>
		/// <value>The default exponential policy.</value>
		public static RetryPolicy DefaultExponential
		{
			get
			{
				return defaultExponential.Value;
			}
		}
	}
}
