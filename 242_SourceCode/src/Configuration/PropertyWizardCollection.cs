namespace SourceCode.Configuration
{
  using System.Configuration;

  /// <summary>
  /// Defines a collection of wizards within a wizards configuration section.
  /// </summary>
  public sealed class PropertyWizardCollection : NamedElementCollectionBase<PropertyWizardElement>
  {
    /// <summary>
    /// Gets the name used to identify this collection of elements in the configuration file.
    /// </summary>
    protected override string ElementName
    {
      // Child elements of the property wizards section must be named propertyWizard.
      get { return "propertyWizard"; }
    }
  }
}
