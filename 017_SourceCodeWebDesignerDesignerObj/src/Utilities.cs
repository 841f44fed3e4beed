using System;

namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// A set of utility methods useful within a designer 
/// environment for determining common states.
/// </summary>
public class Utilities
{
  #region Methods

  #region Private

  /// <summary>
  /// A statically read-only list of all types acknowledged as being
  /// used to represent strings within the scope of a designer context.
  /// </summary>
  private static string[] AllStrings =
      new string[] { "system.string", "string", "text", "memo", "guid" };

  /// <summary>
  /// A statically read-only list of all types acknowledged as being
  /// used to represent boolean values within the scope of a designer 
  /// context.
  /// </summary>
  private static string[] AllBooleans =
      new string[] { "system.boolean", "boolean", "yesno" };

  /// <summary>
  /// A statically read-only list of all types acknowledged as being
  /// used to represent time values within the scope of a designer 
  /// context.
  /// </summary>
  private static string[] AllTimes =
      new string[] { "system.timespan", "time" };

  /// <summary>
  /// A statically read-only list of all types acknowledged as being
  /// used to represent date/time values within the scope of a designer 
  /// context.
  /// </summary>
  private static string[] AllDates =
      new string[] { "system.datetime", "datetime", "date", "time", "system.timespan" };

  /// <summary>
  /// A statically read-only list of all types acknowledged as repesenting
  /// numerical types within the scope of a designer environment.
  /// </summary>
  private static string[] AllNumbers =
      new string[] { "sbyte", "double", "int16", "int32", "int64", "uint16", "uint32", "uint64", "int", "byte", "decimal", "single", "currency", "long", 
             "system.sbyte", "system.double", "system.int16", "system.int32", "system.int64", "system.uint16", "system.uint32", "system.uint64", "system.int", "system.byte", "system.decimal", "system.single", 
                    "number", "autonumber" };

  /// <summary>
  /// Returns true if the given type is ambiguous to any of the 
  /// given types in the list provided.
  /// </summary>
  /// <param name="list"></param>
  /// <param name="type"></param>
  /// <returns></returns>
  private static bool IsOfType(string[] list, string type)
  {
    // Null and empty input never match any list, so every classifier except IsObject returns false
    // for them.
    if (!string.IsNullOrEmpty(type))
    {
      foreach (string t in list)
      {
        // The match ignores case and also accepts the name followed by "[]", so "Int32[]" counts
        // as numeric the same as "int32".
        if (type.Equals(t, StringComparison.CurrentCultureIgnoreCase) ||
            type.Equals(t + "[]", StringComparison.CurrentCultureIgnoreCase))
          return true;
      }
    }
    return false;
  }

  #endregion

  #region Public

  /// <summary>
  /// Returns true if the given type is ambiguous to any of the 
  /// types considered to be strings.
  /// </summary>
  /// <param name="type"></param>
  /// <returns></returns>
  public static bool IsString(string type)
  {
    return IsOfType(AllStrings, type);
  }

  /// <summary>
  /// Returns true if the given type is ambiguous to any of the 
  /// types considered to be boolean types.
  /// </summary>
  /// <param name="type"></param>
  /// <returns></returns>
  public static bool IsBoolean(string type)
  {
    return IsOfType(AllBooleans, type);
  }

  /// <summary>
  /// Returns true if the given type is ambiguous to any of the 
  /// types considered to be datetime types.
  /// </summary>
  /// <param name="type"></param>
  /// <returns></returns>
  public static bool IsDateTime(string type)
  {
    return IsOfType(AllDates, type);
  }

  /// <summary>
  /// Returns true if the given type is ambiguous to any of the 
  /// types considered to be time types.
  /// </summary>
  /// <param name="type"></param>
  /// <returns></returns>
  public static bool IsTime(string type)
  {
    return IsOfType(AllTimes, type);
  }

  /// <summary>
  /// Returns true if the given type is ambiguous to any of the 
  /// types considered to be numeric types.
  /// </summary>
  /// <param name="type"></param>
  /// <returns></returns>
  public static bool IsNumeric(string type)
  {
    return IsOfType(AllNumbers, type);
  }

  /// <summary>
  /// Returns true if the given type is either empty or object.
  /// </summary>
  /// <param name="type"></param>
  /// <returns></returns>
  public static bool IsObject(string type)
  {
    return string.IsNullOrEmpty(type) || IsOfType(AllObjects, type);
  }

  /// <summary>
  /// A statically read-only list of all types acknowledged as being either null
  /// or NIL, holding a value that is not currently in use.
  /// </summary>
  private static string[] AllObjects =
      new string[] { "system.object", "object", "sourcecode.framework.data.runtimedata`1[object]", "sourcecode.framework.data.runtimedata`1[system.object]" };

  /// <summary>
  /// Returns a friendly type name based on the type name given.
  /// </summary>
  /// <param name="type"></param>
  /// <returns></returns>
  public static string GetFriendlyTypeName(string type)
  {
    // The order of these checks decides overlaps. "time" and "system.timespan" appear in both the
    // date list and the time list, so they always come back as the date name and the time branch
    // is never reached by them.
    if (Utilities.IsNumeric(type))
      return Resource.UtilitiesTypeFriendly_Number;
    else if (Utilities.IsDateTime(type))
      return Resource.UtilitiesTypeFriendly_Date;
    else if (Utilities.IsTime(type))
      return Resource.UtilitiesTypeFriendly_Time;
    else if (Utilities.IsBoolean(type))
      return Resource.UtilitiesTypeFriendly_Boolean;
    else if (Utilities.IsString(type))
      return Resource.UtilitiesTypeFriendly_Text;
    else if (Utilities.IsObject(type))
      return Resource.TypeObject;
    else
      return type;
  }

  /// <summary>
  /// Returns a friendly type name based on the type name given.
  /// </summary>
  /// <param name="type"></param>
  /// <param name="returnSpecificNumber"></param>
  /// <returns></returns>
  public static string GetFriendlyTypeName(string type, bool returnSpecificNumber)
  {
    if (returnSpecificNumber == false)
      return GetFriendlyTypeName(type);

    else
    {
      // Only numeric types get the specific name; everything else, including null, takes the
      // general path.
      if (Utilities.IsNumeric(type))
        return GetSpecificNumericFriendlyTypeName(type);

      else

        return GetFriendlyTypeName(type);
    }
  }

  /// <summary>
  /// Returns a string value specifying the specific numeric friendly type 
  /// if the type is a numeric type
  /// </summary>
  /// <param name="type"></param>
  /// <returns></returns>
  public static string GetSpecificNumericFriendlyTypeName(string type)
  {
    if (!string.IsNullOrEmpty(type))
    {
      // Array names such as "int32[]" pass IsNumeric but match no case here, so they come back as
      // an empty string.
      switch (type.ToLower())
      {
        // Single is grouped with double under the same friendly name.
        case "system.double":
        case "double":
        case "single":
        case "system.single":
          return Resource.UtilitiesTypeFriendly_Double;
        // The generic "number" name is reported as an integer.
        case "number":
        case "byte":
        case "system.byte":
        case "sbyte":
        case "system.sbyte":
        case "int16":
        case "system.int16":
        case "int32":
        case "system.int32":
        case "uint16":
        case "system.uint16":
        case "uint32":
        case "system.uint32":
        case "int":
        case "system.int":
          return Resource.UtilitiesTypeFriendly_Integer;
        case "currency":
        case "decimal":
        case "system.decimal":
          return Resource.UtilitiesTypeFriendly_Decimal;
        case "int64":
        case "system.int64":
        case "uint64":
        case "system.uint64":
        case "long":
          return Resource.UtilitiesTypeFriendly_Long;
        // Numeric names with no case here, such as "autonumber" or "system.int", return an empty
        // string even though IsNumeric accepts them.
        default:
          return string.Empty;
      }
    }
    return string.Empty;
  }

  /// <summary>
  /// Returns a string value specifying a specialized output string to be associated to a
  /// particular data type.
  /// </summary>
  /// <param name="DataType">The associated .NET data type.</param>
  /// <returns></returns>
  public static string GetComplexFriendlyTypeName(string DataType)
  {
    // DataType must not be null, because IndexOf is called on it without a check.
    string sResult = "";
    bool isList = false;

    // Check to see if this is an array type
    // if so... it gets assigned this meta
    if (DataType.IndexOf("[]") != -1)
    {
      isList = true;
      // Every "[]" is removed, so "System.Int32[][]" is treated the same as a single list of
      // "System.Int32".
      DataType = DataType.Replace("[]", "");
    }

    // block the type to assign it with a nice name
    switch (DataType.ToLower())
    {
      case "system.boolean":
        sResult = Resource.TypeBoolean;
        break;
      case "system.datetime":
        sResult = Resource.TypeDateTime;
        break;
      case "system.decimal":
        sResult = Resource.TypeDecimal;
        break;
      case "system.double":
        sResult = Resource.TypeDouble;
        break;
      case "system.int32":
        sResult = Resource.TypeInteger;
        break;
      case "system.int64":
        sResult = Resource.TypeLong;
        break;
      case "system.int16":
        sResult = Resource.TypeShort;
        break;
      case "system.string":
        sResult = Resource.TypeString;
        break;
      case "system.single":
        sResult = Resource.TypeSingle;
        break;
      case "system.float":
        sResult = Resource.TypeFloat;
        break;
      case "system.object":
      case "sourcecode.framework.data.runtimedata`1[system.object]":
      case "sourcecode.framework.data.runtimedata`1[object]":
        sResult = Resource.TypeObject;
        break;
      case "system.binary":
        sResult = Resource.TypeBinary;
        break;
      // Byte is shown as binary here, unlike the numeric grouping in
      // GetSpecificNumericFriendlyTypeName.
      case "system.byte":
        sResult = Resource.TypeBinary;
        break;
      default:
        // This replace is case-sensitive and runs on the original casing. For example,
        // "System.Guid" becomes "Guid", but "system.guid" is left unchanged.
        sResult = DataType.Replace("System.", "");
        break;
    }

    // Check if this is a list
    // if so... let's reflect it in the final result
    if (isList == true)
      sResult += " " + Resource.TypeList;

    // return the final result
    return sResult;
  }

  #endregion

  #endregion Methods
}
