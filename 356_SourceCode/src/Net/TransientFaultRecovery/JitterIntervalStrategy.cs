using System;

using System.Threading;
using System.Globalization;
using System.Configuration;

namespace SourceCode.Net.TransientFaultRecovery
{
	/// <summary>
	/// A <see cref="RetryStrategy"/> which will sleep for an interval before retrying.
	/// </summary>
	[CLSCompliant(true)]
	public class JitterIntervalStrategy : RetryStrategy
	{
		#region Members

		/// <summary>
		/// These caches are null until the first read. Then each getter loads the configured value,
		/// or the default when none is set.
		/// </summary>
		private int? _retryCount;
		private TimeSpan? _interval;
		private TimeSpan? _jitter;

		/// <summary>
		/// The amount of times the action is retried.
		/// </summary>
		[ConfigurationProperty("retryCount", IsRequired = false, DefaultValue = DefaultRetryCount)]
		public int RetryCount
		{
			get
			{
				if (_retryCount == null)
					_retryCount = (int?)this["retryCount"] ?? DefaultRetryCount;

				return _retryCount.Value;
			}
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("RetryCount", value, String.Format(CultureInfo.CurrentCulture, Resources.ArgumentCannotBeNegative, "RetryCount"));

				_retryCount = value;
				this["retryCount"] = value;
			}
		}

		/// <summary>
		/// The amount of time to sleep between retries.
		/// </summary>
		[ConfigurationProperty("interval", IsRequired = false, DefaultValue = "0.00:00:00.150")]
		public TimeSpan Interval
		{
			get
			{
				if (_interval == null)
					_interval = (TimeSpan?)this["interval"] ?? DefaultInterval;

				return _interval.Value;
			}
			set
			{
				if (value.Ticks < 0)
					throw new ArgumentOutOfRangeException("Interval", value, String.Format(CultureInfo.CurrentCulture, Resources.ArgumentCannotBeNegative, "Interval"));

				// The cross-check against Jitter only runs once Jitter has been cached, so setting
				// Interval first does not force Jitter to load.
				if (_jitter != null)
				{
					if (value.TotalMilliseconds <= Jitter.TotalMilliseconds)
						throw new ArgumentOutOfRangeException("Interval", value, String.Format(CultureInfo.CurrentCulture, Resources.ArgumentCannotBeGreaterThanBaseline, "Jitter", "Interval"));
				}

				_interval = value;
				this["interval"] = value;
			}
		}

		/// <summary>
		/// The amount of maximum jitter to apply in milliseconds. This value will be added to or subtraced from the <see cref="Interval"/>.
		/// </summary>
		[ConfigurationProperty("jitter", IsRequired = false, DefaultValue = "0.00:00:00.100")]
		public TimeSpan Jitter
		{
			get
			{
				if (_jitter == null)
					_jitter = (TimeSpan?)this["jitter"] ?? DefaultJitter;

				return _jitter.Value;
			}
			set
			{
				if (value.Ticks < 0)
					throw new ArgumentOutOfRangeException("Jitter", value, String.Format(CultureInfo.CurrentCulture, Resources.ArgumentCannotBeNegative, "Jitter"));

				// The check against Interval only runs once Interval has been cached, so the order
				// of assignment decides which setter validates.
				if (_interval != null)
				{
					if (value.TotalMilliseconds > Interval.TotalMilliseconds)
						throw new ArgumentOutOfRangeException("Interval", value, String.Format(CultureInfo.CurrentCulture, Resources.ArgumentCannotBeGreaterThanBaseline, "Jitter", "Interval"));
				}

				_jitter = value;
				this["jitter"] = value;
			}
		}

		#endregion

		#region Statics

		/// <summary>
		/// The interval used when none is configured.
		/// </summary>
		public static TimeSpan DefaultInterval { get; } = TimeSpan.FromMilliseconds(150);

		/// <summary>
		/// The jitter used when none is configured.
		/// </summary>
		public static TimeSpan DefaultJitter { get; } = TimeSpan.FromMilliseconds(100);

		#endregion

		#region Constructors

		/// <summary/>
		public JitterIntervalStrategy()
		{ }

		/// <summary/>
		/// <param name="name">The name of this <see cref="JitterIntervalStrategy"/>.</param>
		public JitterIntervalStrategy(string name)
			: base(name)
		{ }

		#endregion

		#region Overrides

		/// <summary/>
		public override Func<Exception, bool> GetShouldRetry()
		{
			// A zero count gives a predicate that never retries and never sleeps.
			if (RetryCount == 0)
				return new Func<Exception, bool>(lastException => false);

			// The closure captures this counter, so each predicate returned here keeps its own
			// count. Get a fresh predicate for each operation.
			int currentRetryCount = 0;

			return new Func<Exception, bool>(
				lastException =>
				{
					// This is a post-increment. With RetryCount 3 the predicate returns true on
					// calls 1, 2 and 3, and false from the fourth call on.
					if (currentRetryCount++ < RetryCount)
					{
						// Let's not bother pre-calculating jitter and storing it in a member. Because the interval and jitter are TimeSpans, and that means
						//	it will have to box and unbox the TimeSpans, thus we end up with less performance. Rather let's let it stay as int's here, and only
						//	convert it to TimeSpan when we need it, as we'll only need it when we retry, which should be an exceptional case.
						Random random = new Random();

						int jitter = (int)Jitter.TotalMilliseconds;

						// The sleep is spread around the interval. With interval 150 ms and jitter
						// 100 ms, Random.Next(-100, 100) gives -100 to 99, so the sleep is 50 to
						// 249 ms.
						jitter = (int)Interval.TotalMilliseconds + random.Next(-jitter, jitter);

						// When FastFirstRetry is set, the first retry starts at once and only
						// later retries sleep.
						if (!FastFirstRetry || (currentRetryCount > 1))
							Thread.Sleep(jitter);

						return true;
					}

					return false;
				});
		}

		#endregion

	}

}
