namespace SourceCode.Configuration
{
  using System;
  using System.IO;
  using System.Reflection;
  using System.Configuration;

  /// <summary>
  /// Defines a configured service within the CALRELIO Workspace Designer.
  /// </summary>
  public sealed class RegisteredService : TypeElementBase
  {
    /// <summary>
    /// Cached on first successful lookup; it is never cleared, so later edits to the interface
    /// attributes are not seen once a type is found.
    /// </summary>
    private Type _interfaceType;

    /// <summary>
    /// Initializes a new instance of the RegisteredService class.
    /// </summary>
    public RegisteredService()
    {
    }

    /// <summary>
    /// Initializes a new instance of the RegisteredService class using the specified parameters.
    /// </summary>
    /// <param name="name">The name of the element.</param>
    /// <param name="type">The fully qualified name of the service type.</param>
    /// <param name="assembly">The location of the service assembly.</param>
    /// <param name="interfaceType">The fully qualified name of the service interface type.</param>
    /// <param name="interfaceAssembly">The location of the service interface assembly.</param>
    public RegisteredService(string name, string type, string assembly,
      string interfaceType, string interfaceAssembly) : base(name, type, assembly)
    {
      this.InterfaceAssembly = interfaceAssembly;
      this.InterfaceType = interfaceType;
    }

    /// <summary>
    /// Gets or sets the location of the assembly that defines the service interface.
    /// </summary>
    [ConfigurationProperty("interfaceAssembly", IsRequired = true)]
    public string InterfaceAssembly
    {
      get
      {
        return (string)this["interfaceAssembly"];
      }
      set
      {
        this["interfaceAssembly"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the type that defines the interface of the service.
    /// </summary>
    [ConfigurationProperty("interfaceType", IsRequired = true)]
    public string InterfaceType
    {
      get
      {
        return (string)this["interfaceType"];
      }
      set
      {
        this["interfaceType"] = value;
      }
    }

    /// <summary>
    /// Gets the Type defining the contract for the service.
    /// </summary>
    /// <returns>The interface type, or null if it cannot be found.</returns>
    public Type GetInterfaceType()
    {
      if (_interfaceType == null)
      {
        Assembly assemblyReference = null;
        // A rooted path is loaded from that file; anything else is treated as an assembly name and
        // resolved by the runtime binder.
        if (Path.IsPathRooted(this.InterfaceAssembly))
        {
          assemblyReference = System.Reflection.Assembly.LoadFrom(this.InterfaceAssembly);
        }
        else
        {
          assemblyReference = System.Reflection.Assembly.Load(this.InterfaceAssembly);
        }

        if (assemblyReference != null)
        {
          // Passing false makes a missing type return null instead of throwing, which lets the
          // method report null. A load failure still throws.
          _interfaceType = assemblyReference.GetType(this.InterfaceType, false);
        }
      }

      return _interfaceType;
    }
  }
}
