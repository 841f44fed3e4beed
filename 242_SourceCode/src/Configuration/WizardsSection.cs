namespace SourceCode.Configuration
{
  using System.Configuration;

  /// <summary>
  /// Defines a wizards configuration section.
  /// </summary>
  public sealed class WizardsSection : ConfigurationSection
  {
    /// <summary>
    /// Initializes a new instance of the WizardsSection class.
    /// </summary>
    public WizardsSection() : base()
    {
    }

    /// <summary>
    /// Gets the collection of wizards.
    /// </summary>
    [ConfigurationProperty("", IsDefaultCollection = true)]
    public WizardCollection Wizards
    {
      // wizard elements sit directly under the section element.
      get
      {
        return (WizardCollection)this[string.Empty];
      }
    }
  }
}
