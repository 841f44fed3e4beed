using System;
using System.Configuration;
using System.Globalization;
using System.Threading;

namespace SourceCode.Net.TransientFaultRecovery
{
  /// <summary>
  /// Provides operations for retrying several times at a fixed time interval.
  /// </summary>
  /// <remarks>Default values: 10 retries, 1 second intervals.</remarks>
  [CLSCompliant(true)]
  public class FixedIntervalStrategy : RetryStrategy
  {
    #region Variables

    private int? _retryCount = null;
    private TimeSpan? _interval = null;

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
        // Unlike the other strategies, this setter does not reject negative values.
        this._retryCount = value;
        this["retryCount"] = value;
      }
    }

    /// <summary>
    /// Receives the value of the fixed time interval.
    /// </summary>
    /// <value>The fixed time interval.</value>
    /// <exception cref="T:System.FormatException">Interval value was malformed.</exception>
    /// <exception cref="T:System.OverflowException">Interval value caused an overflow.</exception>
    /// <exception cref="T:System.ArgumentOutOfRangeException">Argument cannot be negative.</exception>
    /// <exception cref="T:System.TypeInitializationException">Type initialization freefloatingException caught.</exception>
    /// <exception cref="T:System.InvalidCastException">Interval value cannot be cast to its value representation type.</exception>
    [ConfigurationProperty("interval", DefaultValue = "0.00:00:01.00", IsRequired = false)]
    public TimeSpan Interval
    {
      get
      {
        if (this._interval == null)
          this._interval = (TimeSpan)(this["interval"] ?? DefaultInterval);

        return this._interval.GetValueOrDefault();
      }

      set
      {
        if (value.Ticks < 0)
          throw new ArgumentOutOfRangeException("Interval", value, string.Format(CultureInfo.CurrentCulture, Resources.ArgumentCannotBeNegative, "Interval"));

        this._interval = value;
        this["interval"] = value;
      }
    }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Creates a new instance of the <see cref="FixedIntervalStrategy" />.
    /// </summary>
    public FixedIntervalStrategy()
    {
    }

    /// <summary>
    /// Supports configuration system.
    /// </summary>
    /// <param name="name">The name of the strategy.</param>
    public FixedIntervalStrategy(string name)
      : base(name)
    {
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Returns a closure that runs the value for <see cref="FixedIntervalStrategy.RetryCount" /> times waiting a
    /// fixed amount of time, <see cref="FixedIntervalStrategy.Interval" />.
    /// </summary>
    /// <returns>A function that waits according to the configured interval.</returns>

    public override Func<Exception, bool> GetShouldRetry()
    {
      // RetryCount of zero indicates no retry attempts.
      if (this.RetryCount == 0)
      {
        return delegate (Exception lastException)
        {
          return false;
        };
      }

      var currentRetryCount = 0;
      return delegate (Exception lastException)
      {
        // The count rises before the check, so retry n is the nth call; the final false call does
        // not wait.
        if (currentRetryCount++ < this.RetryCount)
        {
          // We do not want to sleep if this is the first retry, and the FastFirstRetry is set.
          if (this.FastFirstRetry == false || currentRetryCount > 1)
            System.Threading.Thread.Sleep((int)this.Interval.TotalMilliseconds);

          return true;
        }

        // We've run out of retries, so return false.
        return false;
      };
    }

    #endregion Methods

    #region Static Members: Properties

    public static TimeSpan DefaultInterval { get; } = TimeSpan.FromSeconds(1.0);

    #endregion
  }
}
