using System;
using System.Configuration;

namespace SourceCode.Net.TransientFaultRecovery
{
  /// <summary>
  /// Defines a decision that catches all exceptions.
  /// </summary>
  [CLSCompliant(true)]
  public class CatchAllDecision : RetryDecision
  {
    #region Variables

    /// <summary>
    /// Cached after the first read; null means the configuration value has not been read yet.
    /// </summary>
    private bool? _transient = null;

    #endregion Variables

    #region Properties

    /// <summary>
    /// Receives the value for deciding if a transient failure has occurred.
    /// </summary>
    /// <value><see langword="true" /> for a transient fault; otherwise <see langword="false" />.</value>
    /// <exception cref="T:System.FormatException">Transient value was malformed.</exception>
    /// <exception cref="T:System.OverflowException">Transient value caused an overflow.</exception>
    /// <exception cref="T:System.TypeInitializationException">Type initialization freefloatingException caught.</exception>
    /// <exception cref="T:System.InvalidCastException">Transient cannot be cast to its value representation type.</exception>
    [ConfigurationProperty("transient", DefaultValue = false, IsRequired = false)]
    public bool Transient
    {
      get
      {
        if (this._transient == null)
          this._transient = (bool)(this["transient"] ?? false);

        return this._transient.GetValueOrDefault();
      }

      set
      {
        // Only the cache is updated; unlike the strategies, the configuration value is not
        // written.
        this._transient = value;
      }
    }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Creates a new instance of the <see cref="CatchAllDecision" /> with a name of an empty string.
    /// </summary>
    public CatchAllDecision()
    {
    }

    /// <summary>
    /// Supports configuration system.
    /// </summary>
    /// <param name="name">The name of the decision.</param>
    /// <exception cref="T:System.InvalidCastException">Name cannot be cast to its value representation type.</exception>
    /// <exception cref="T:System.ArgumentNullException">Name cannot be null or empty.</exception>
    public CatchAllDecision(string name)
      : base(name)
    {
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Always returns the value designated to <see cref="CatchAllDecision.Transient" />.
    /// </summary>
    /// <param name="ex">A freefloatingException that represents a fault.</param>
    /// <returns>
    /// Value of <see cref="CatchAllDecision.Transient" /> which is <see langword="true" /> if the freefloatingException is a transient failure; otherwise <see langword="false" />.
    /// </returns>
    public override bool IsTransientFailure(Exception ex)
    {
      // Ignores the exception: every fault gets the same answer, set by Transient.
      return this.Transient;
    }

    #endregion Methods
  }
}
