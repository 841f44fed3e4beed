namespace SourceCode.Configuration
{
  using System.Configuration;

  /// <summary>
  /// Defines a property wizards configuration section.
  /// </summary>
  public sealed class PropertyWizardsSection : ConfigurationSection
  {
    /// <summary>
    /// Initializes a new instance of the PropertyWizardsSection class.
    /// </summary>
    public PropertyWizardsSection() : base()
    {
    }

    /// <summary>
    /// Gets the collection of property wizards.
    /// </summary>
    [ConfigurationProperty("", IsDefaultCollection = true)]
    public PropertyWizardCollection PropertyWizards
    {
      // Property wizard elements sit directly under the section with no wrapping element.
      get
      {
        return (PropertyWizardCollection)this[string.Empty];
      }
    }
  }
}
