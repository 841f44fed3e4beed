using System;
using System.Configuration;
using System.Globalization;
using System.Threading;

namespace SourceCode.Net.TransientFaultRecovery
{
  /// <summary>
  /// Provides operations for retrying several times at a delayed increment.
  /// </summary>
  /// <remarks>Default values: 10 retries, delay at increment between 1 second and a max of 30 seconds.</remarks>
  [CLSCompliant(true)]
  public class ExponentialIntervalStrategy : RetryStrategy
  {
    #region Variables

    private int? _retryCount = null;
    private TimeSpan? _minimum = null;
    private TimeSpan? _maximum = null;
    private TimeSpan? _delta = null;

    #endregion Variables

    #region Properties

    /// <summary>
    /// Receives the value to perform retry attempts.
    /// </summary>
    /// <value>A <see cref="System.Int32" /> representing the number of retry attempts.</value>
    /// <exception cref="T:System.FormatException">Retry count value was malformed.</exception>
    /// <exception cref="T:System.OverflowException">Retry count value caused an overflow.</exception>
    /// <exception cref="T:System.TypeInitializationException">Type initialization freefloatingException caught.</exception>
    /// <exception cref="T:System.InvalidCastException">Retry count value cannot be cast to its value representation type.</exception>
    [ConfigurationProperty("retryCount", DefaultValue = 10, IsRequired = false)]
    public int RetryCount
    {
      get
      {
        if (this._retryCount == null)
          this._retryCount = (int)(this["retryCount"] ?? 10);

        return this._retryCount.GetValueOrDefault();
      }

      set
      {
        if (value < 0)
          throw new ArgumentOutOfRangeException("RetryCount", value, string.Format(CultureInfo.CurrentCulture, Resources.ArgumentCannotBeNegative, "RetryCount"));

        this._retryCount = value;
        this["retryCount"] = value;
      }
    }

    /// <summary>
    /// Receives the value of the minimum time which represents the first retry.
    /// </summary>
    /// <value>The first retry time.</value>
    /// <exception cref="T:System.FormatException">Minimum value was malformed.</exception>
    /// <exception cref="T:System.OverflowException">Minimum value caused an overflow.</exception>
    /// <exception cref="T:System.ArgumentOutOfRangeException">Argument cannot be less than zero.-or- Argument cannot be greater than <see cref="ExponentialIntervalStrategy.Maximum"/>.</exception>
    /// <exception cref="T:System.TypeInitializationException">Type initialization freefloatingException caught.</exception>
    /// <exception cref="T:System.InvalidCastException">Minimum value cannot be cast to its value representation type.</exception>
    [ConfigurationProperty("min", DefaultValue = "0.00:00:01.00", IsRequired = false)]
    public TimeSpan Minimum
    {
      get
      {
        if (this._minimum == null)
          this._minimum = (TimeSpan)(this["min"] ?? DefaultMinimum);

        return this._minimum.GetValueOrDefault();
      }

      set
      {
        if (value.Ticks < 0)
          throw new ArgumentOutOfRangeException("Minimum", value, string.Format(CultureInfo.CurrentCulture, Resources.ArgumentCannotBeNegative, "Minimum"));
        // Checked only when Maximum has been set or read already; otherwise a minimum larger than
        // the default maximum is accepted.
        if (this._maximum != null && value.TotalMilliseconds > this.Maximum.TotalMilliseconds)
          throw new ArgumentOutOfRangeException("Minimum", value, string.Format(CultureInfo.CurrentCulture, Resources.ArgumentCannotBeGreaterThanBaseline, "Minimum", "Maximum"));

        this._minimum = value;
        this["min"] = value;
      }
    }

    /// <summary>
    /// Receives the value of the maximum time permitted between retries.
    /// </summary>
    /// <value>The maximum time permitted between retries.</value>
    /// <exception cref="T:System.FormatException">Maximum value was malformed.</exception>
    /// <exception cref="T:System.OverflowException">Maximum value caused an overflow.</exception>
    /// <exception cref="T:System.ArgumentOutOfRangeException">Argument cannot be negative. -or- Argument cannot be less than <see cref="ExponentialIntervalStrategy.Minimum"/>.</exception>
    /// <exception cref="T:System.TypeInitializationException">Type initialization freefloatingException caught.</exception>
    /// <exception cref="T:System.InvalidCastException">Maximum value cannot be cast to its value representation type.</exception>
    [ConfigurationProperty("max", DefaultValue = "0.00:00:30.00", IsRequired = false)]
    public TimeSpan Maximum
    {
      get
      {
        if (this._maximum == null)
          this._maximum = (TimeSpan)(this["max"] ?? DefaultMaximum);

        return this._maximum.GetValueOrDefault();
      }

      set
      {
        if (value.Ticks < 0)
          throw new ArgumentOutOfRangeException("Maximum", value, string.Format(CultureInfo.CurrentCulture, Resources.ArgumentCannotBeNegative, "Maximum"));
        // Maximum must be strictly greater than Minimum; an equal value is rejected.
        if (this._minimum != null && value.TotalMilliseconds <= this.Minimum.TotalMilliseconds)
          throw new ArgumentOutOfRangeException("Maximum", value, string.Format(CultureInfo.CurrentCulture, Resources.ArgumentCannotBeGreaterThanBaseline, "Minimum", "Maximum"));

        this._maximum = value;
        this["max"] = value;
      }
    }

    /// <summary>
    /// Receives the value of the delta for determing a delayed-back time.
    /// </summary>
    /// <value>The delta multiplicand.</value>
    /// <exception cref="T:System.FormatException">Delta value was malformed.</exception>
    /// <exception cref="T:System.OverflowException">Maximum value caused an overflow.</exception>
    /// <exception cref="T:System.ArgumentOutOfRangeException">Argument cannot be negative.</exception>
    /// <exception cref="T:System.TypeInitializationException">Type initialization freefloatingException caught.</exception>
    /// <exception cref="T:System.InvalidCastException">Delta value cannot be cast to its value representation type.</exception>
    [ConfigurationProperty("delta", DefaultValue = "0.00:00:10.00", IsRequired = false)]
    public TimeSpan Delta
    {
      get
      {
        if (this._delta == null)
          this._delta = (TimeSpan)(this["delta"] ?? DefaultDelta);

        return this._delta.GetValueOrDefault();
      }

      set
      {
        if (value.Ticks < 0)
          throw new ArgumentOutOfRangeException("Delta", value, string.Format(CultureInfo.CurrentCulture, Resources.ArgumentCannotBeNegative, "Delta"));

        this._delta = value;
        this["delta"] = value;
      }
    }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Creates a new instance of the <see cref="ExponentialIntervalStrategy" />.
    /// </summary>
    public ExponentialIntervalStrategy()
    {
    }

    /// <summary>
    /// Supports configuration system.
    /// </summary>
    /// <param name="name">The name of the strategy.</param>
    public ExponentialIntervalStrategy(string name)
      : base(name)
    {
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Returns a closure that runs the value for <see cref="ExponentialIntervalStrategy.RetryCount" /> times waiting a
    /// bounded interval.
    /// </summary>
    /// <returns>A function returning a value that is <see langword="true" /> if it can retry after waiting; otherwise <see langword="false" />, and whether or not the last failure was a transient failure</returns>
    public override Func<Exception, bool> GetShouldRetry()
    {
      // The count is held by the returned delegate, so each call to GetShouldRetry starts a new
      // sequence of retries.
      var currentRetryCount = 0;
      return delegate (Exception lastException)
      {
        // The count rises on every call, including the last false one; RetryCount 0 returns false
        // on the first call.
        if (currentRetryCount++ < this.RetryCount)
        {
          var random = new Random();
          // Grows as 2^n - 1 times a random value between 80% and 120% of Delta; for Delta 10 s,
          // retry 1 waits 8-12 s and retry 2 waits 24-36 s.
          var interval = (Math.Pow(2, currentRetryCount) - 1) * random.Next((int)(this.Delta.TotalMilliseconds * 0.8), (int)(this.Delta.TotalMilliseconds * 1.2));
          // Minimum is added to the interval and the total is capped at Maximum; with defaults, 1
          // s + 10 s = 11 s, and from retry 2 the wait is 30 s.
          var timeToWait = (int)Math.Min((this.Minimum.TotalMilliseconds + interval), this.Maximum.TotalMilliseconds);

          // We do not want to sleep if this is the first retry, and the FastFirstRetry is set.
          if (this.FastFirstRetry == false || currentRetryCount > 1)
            System.Threading.Thread.Sleep(timeToWait);

          return true;
        }

        // We've run out of retries, so return false.
        return false;
      };
    }

    #endregion Methods

    #region Static Members: Properties

    public static TimeSpan DefaultDelta { get; } = TimeSpan.FromSeconds(10.0);

    public static TimeSpan DefaultMaximum { get; } = TimeSpan.FromSeconds(30.0);

    public static TimeSpan DefaultMinimum { get; } = TimeSpan.FromSeconds(1.0);

    #endregion
  }
}
