namespace SourceCode.Configuration
{
  using System.Configuration;

  /// <summary>
  /// Defines an element within the environment configuration section.
  /// </summary>
  public sealed class EnvironmentElement : NamedElement
  {
    /// <summary>
    /// Initializes a new instance of the EnvironmentElement class.
    /// </summary>
    public EnvironmentElement() : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the EnvironmentElement class using the specified name.
    /// </summary>
    /// <param name="name">The name of the element.</param>
    public EnvironmentElement(string name) : base(name)
    {
    }

    /// <summary>
    /// Gets or sets the services collection within the environment.
    /// </summary>
    [ConfigurationProperty("services")]
    public EnvironmentServiceCollection Services
    {
      get
      {
        // The section runtime creates the nested collection, so this returns an empty collection
        // rather than null when the element has no services child.
        return (EnvironmentServiceCollection)base["services"];
      }
      set
      {
        base["services"] = value;
      }
    }

    /// <summary>
    /// Gets or set the views within the environment.
    /// </summary>
    [ConfigurationProperty("views")]
    public ViewCollection Views
    {
      get
      {
        // Returns an empty collection, not null, when no views child is present in the file.
        return (ViewCollection)base["views"];
      }
      set
      {
        base["views"] = value;
      }
    }
  }
}
