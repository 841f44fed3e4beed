namespace SourceCode.Configuration
{
  using System.Configuration;

  /// <summary>
  /// Defines a collection of registered services within a specified environment.
  /// </summary>
  public sealed class EnvironmentServiceCollection : NamedElementCollectionBase<RegisteredService>
  {
    /// <summary>
    /// Gets the name used to identify this collection of elements in the configuration file.
    /// </summary>
    protected override string ElementName
    {
      // Each child of the services element must use this tag, for example a service element inside
      // services.
      get { return "service"; }
    }
  }
}
