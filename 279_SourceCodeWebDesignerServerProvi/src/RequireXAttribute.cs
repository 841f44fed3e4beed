namespace SourceCode.WebDesigner.ServerProvider
{
  using System;

  /// <summary>
  /// Indicates that a class is a plugin, and defines which services it requires.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class RequireServicesAttribute : Attribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RequireServicesAttribute"/> class.
    /// </summary>
    /// <param name="serviceTypes">
    /// The service types.
    /// </param>
    public RequireServicesAttribute(params Type[] serviceTypes)
    {
      // A call with no arguments gives an empty array, not null.
      this.ServiceTypes = serviceTypes;
    }

    /// <summary>
    /// Gets or sets the service types.
    /// </summary>
    public Type[] ServiceTypes { get; set; }
  }

  /// <summary>
  /// Indicates that a class is a plugin, and defines that it requires the load balanced server manager.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class RequireLoadBalancedServerManagerAttribute : Attribute
  {
  }

  /// <summary>
  /// Marker only; the attribute carries no data.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class RequireConfigurationManagerAttribute : Attribute
  {
  }
}
