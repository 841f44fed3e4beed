namespace SourceCode.ServiceObjectModel.Core.Configuration
{
  #region using ...

  using System;
  using System.Reflection;

  using SourceCode.ServiceObjectModel.Client.Runtime;

  #endregion using ...

  /// <summary>
  /// Check if the configuration on ServiceObjectModel is OK.
  /// </summary>
  public class Check
  {
    #region public static methods
    /// <summary>
    /// Check if the assembly on AssemblyPath contains any object that inherits from ServiceObjectComponent.
    /// </summary>
    /// <param name="AssemblyPath">Server side (file://) or Client side (http://) location of the assembly with </param>
    /// <returns>true if at least one type is inherited from ServiceObjectComponent.</returns>
    public static bool IsClientInterface(string AssemblyPath)
    {
      return IsClientInterface(SourceCode.ServiceObjectModel.Core.Configuration.ProxyAssemblies.GetAssemblyFromPath(AssemblyPath));
    }
    /// <summary>
    /// Check if the assembly contains any object that inherits from ServiceObjectComponent.
    /// </summary>
    /// <param name="Assembly">System.Reflection.Assembly to verify.</param>
    /// <returns>true if at least one type is inherited from ServiceObjectComponent.</returns>
    public static bool IsClientInterface(System.Reflection.Assembly Assembly)
    {
      // Only direct subclasses count; a type deriving through another class does not. GetTypes
      // throws ReflectionTypeLoadException when some types cannot be loaded.
      foreach (Type type in Assembly.GetTypes())
      {
        if (type.BaseType == typeof(ServiceObjectModelComponent))
          return true;
      }
      return false;
    }

    public static bool EqualPaths(string Path1, string Path2)
    {
      try
      {
        // Ensures that a simple string comparison doesn't cause a problem.
        Uri P1 = new Uri(Path1);
        Uri P2 = new Uri(Path2);
        return P1.AbsolutePath.ToLower() == P2.AbsolutePath.ToLower();
      }
      catch
      {
        // Null, relative or otherwise unparsable paths give false.
        return false;
      }
    }
    #endregion public static methods
  }
}
