namespace SourceCode.Configuration
{
  using System.Configuration;
  using SourceCode.Framework;

  /// <summary>
  /// Defines a configuration element for a view.
  /// </summary>
  public sealed class ViewElement : TypeElementBase
  {

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the ViewElement class.
    /// </summary>
    public ViewElement() : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the ViewElement class using the specified parameters.
    /// </summary>
    /// <param name="name">The name of the view.</param>
    /// <param name="type">The fully qualified name of the view type.</param>
    /// <param name="assembly">The name of fully qualifed path to the assembly.</param>
    public ViewElement(string name, string type, string assembly) : base(name, type, assembly)
    {
    }

    /// <summary>
    /// Initializes a new instance of the ViewElement class using the specified parameters.
    /// </summary>
    /// <param name="name">The name of the view.</param>
    /// <param name="type">The fully qualified name of the view type.</param>
    /// <param name="assembly">The name of fully qualifed path to the assembly.</param>
    /// <param name="designerAssembly">The name of a fully qualified path to the assembly for the designer of the view.</param>
    /// <param name="designerType">The name of the type for the designer of the view.</param>
    public ViewElement(string name, string type, string assembly, string designerAssembly, string designerType)
      : this(name, type, assembly)
    {
      this.DesignerAssembly = designerAssembly;
      this.DesignerType = designerType;
    }
    #endregion

    /// <summary>
    /// Creates a new instance of the type decribed by the view element.
    /// </summary>
    /// <returns>The new instance of the type.</returns>
    public new View CreateInstance()
    {
      // Throws InvalidCastException when the configured type is not a View. Returns null when the
      // type cannot be found.
      return (View)base.CreateInstance();
    }

    /// <summary>
    /// Gets or sets the fully qualified type name for for the designer of the view.
    /// </summary>
    [ConfigurationProperty("designerType")]
    public string DesignerType
    {
      get
      {
        return (string)this["designerType"];
      }
      set
      {
        this["designerType"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the assembly that is described as a fuly qualified path.
    /// </summary>
    [ConfigurationProperty("designerAssembly")]
    public string DesignerAssembly
    {
      get
      {
        return (string)this["designerAssembly"];
      }
      set
      {
        this["designerAssembly"] = value;
      }
    }
  }
}
