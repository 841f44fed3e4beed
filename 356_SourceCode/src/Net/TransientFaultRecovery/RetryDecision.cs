using System;
using System.Configuration;

namespace SourceCode.Net.TransientFaultRecovery
{
  /// <summary>
  /// Represents a decision that controls when retries occurs over faults.
  /// </summary>
  [CLSCompliant(true)]
  public abstract class RetryDecision : ConfigurationElement
  {
    #region Variables

    private string _name;

    #endregion Variables

    #region Methods

    /// <summary>
    /// Indicates if a fault is transient or not.
    /// </summary>
    /// <param name="ex">A freefloatingException that represents a fault.</param>
    /// <returns><see langword="true" /> if the freefloatingException is a transient failure; otherwise <see langword="false" />.</returns>
    public abstract bool IsTransientFailure(Exception ex);

    #endregion Methods

    #region Properties

    /// <summary>
    /// Gets the name of the decision.
    /// </summary>
    /// <value>The name of the decision.</value>
    /// <exception cref="T:System.InvalidCastException">Name cannot be cast to its value representation type.</exception>
    [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
    public string Name
    {
      get
      {
        if (this._name == null)
          this._name = (string)this["name"];

        return this._name;
      }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Supports configuration system.
    /// </summary>
    public RetryDecision()
    {
    }

    /// <summary>
    /// Supports configuration system.
    /// </summary>
    /// <param name="name">The name of the decision.</param>
    /// <exception cref="T:System.InvalidCastException">Name cannot be cast to its value representation type.</exception>
    /// <exception cref="T:System.ArgumentNullException">Name cannot be null or empty.</exception>
    public RetryDecision(string name)
    {
      // A null or empty name is rejected because Name is the key of the configuration element.
      if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
      this._name = name;
    }

    #endregion Constructors
  }
}
