using System;
using System.Configuration;
using System.Globalization;
using System.Threading;

namespace SourceCode.Net.TransientFaultRecovery
{
  /// <summary>
  /// Provides operations for retrying several times at increments.
  /// </summary>
  /// <remarks>Default values: 10 retries, minimum delay of 1 second and delta of 10 seconds.</remarks>
  [CLSCompliant(true)]
  public class IncrementalIntervalStrategy : RetryStrategy
  {
    #region Variables

    private int? _retryCount = null;
    private TimeSpan? _minimum = null;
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
    /// <exception cref="T:System.ArgumentOutOfRangeException">Argument cannot be negative.</exception>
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

        this._minimum = value;
        this["min"] = value;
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
    /// Creates a new instance of the <see cref="IncrementalIntervalStrategy" />.
    /// </summary>
    public IncrementalIntervalStrategy()
    {
    }

    /// <summary>
    /// Supports configuration system.
    /// </summary>
    /// <param name="name">The name of the strategy.</param>
    public IncrementalIntervalStrategy(string name)
      : base(name)
    {
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Returns a closure that runs the value for <see cref="IncrementalIntervalStrategy.RetryCount" /> times waiting a
    /// bounded interval.
    /// </summary>
    /// <returns>A function returning a value that is <see langword="true" /> if it can retry after waiting; otherwise <see langword="false" />, and whether or not the last failure was a transient failure</returns>
    public override Func<Exception, bool> GetShouldRetry()
    {
      var currentRetryCount = 0;
      return delegate (Exception lastException)
      {
        // RetryCount is read on every call, so changing it mid-sequence changes the number of
        // retries left.
        if (currentRetryCount++ < this.RetryCount)
        {
          // We do not want to sleep if this is the first retry, and the FastFirstRetry is set.
          if (this.FastFirstRetry == false || currentRetryCount > 1)
            System.Threading.Thread.Sleep((int)(this.Minimum.TotalMilliseconds + (this.Delta.TotalMilliseconds * currentRetryCount)));

          return true;
        }

        // We've run out of retries, so return false.
        return false;
      };
    }

    #endregion Methods

    #region Static Members: Properties

    public static TimeSpan DefaultDelta { get; } = TimeSpan.FromSeconds(10.0);

    public static TimeSpan DefaultMinimum { get; } = TimeSpan.FromSeconds(1.0);

    #endregion
  }
}
