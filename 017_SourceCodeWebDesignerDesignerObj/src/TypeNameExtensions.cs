namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// The type tests of Utilities on a type name, as the expression builder calls them.
/// </summary>
public static class TypeNameExtensions
{
  public static bool IsString(this string type) => Utilities.IsString(type);

  public static bool IsBoolean(this string type) => Utilities.IsBoolean(type);

  public static bool IsDateTime(this string type) => Utilities.IsDateTime(type);

  public static bool IsTime(this string type) => Utilities.IsTime(type);

  public static bool IsNumeric(this string type) => Utilities.IsNumeric(type);

  public static bool IsObject(this string type) => Utilities.IsObject(type);

  public static string GetFriendlyTypeName(this string type) => Utilities.GetFriendlyTypeName(type);
}
