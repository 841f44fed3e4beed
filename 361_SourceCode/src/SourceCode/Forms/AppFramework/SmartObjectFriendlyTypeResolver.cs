/*
 * Translates a lower-case SmartObject property type key into a display label read from the
 * SmartObjectDesigner resources, falling back to the text label for anything unrecognised.
 */
namespace SourceCode.Forms.AppFramework
{
  /// <summary>
  /// Utility class to return a SmartObject Friendly Type for a given type string
  /// </summary>
  public class SmartObjectFriendlyTypeResolver
  {
    /// <summary>
    /// Gets friendly type for the input type.
    /// </summary>
    /// <param name="type">An input string for type</param>
    /// <returns>A friendly type string</returns>
    public string GetFriendlyType(string type)
    {
      // The text label is preset, but every branch of the switch below assigns again, so this
      // initial value is never the one returned.
      string friendlyType = Resources.SmartObjectDesigner.TypeText;
      // String matching is exact and case-sensitive: "Date", " date" or a null input matches no
      // case and goes to default, yielding the text label.
      switch (type)
      {
        case "autoguid":
          friendlyType = Resources.SmartObjectDesigner.TypeAutoGuid;
          break;
        case "autonumber":
          friendlyType = Resources.SmartObjectDesigner.TypeAutoNumber;
          break;
        case "date":
          friendlyType = Resources.SmartObjectDesigner.TypeDate;
          break;
        case "datetime":
          friendlyType = Resources.SmartObjectDesigner.TypeDateTime;
          break;
        case "decimal":
          friendlyType = Resources.SmartObjectDesigner.TypeDecimal;
          break;
        case "file":
          friendlyType = Resources.SmartObjectDesigner.TypeFile;
          break;
        case "guid":
          friendlyType = Resources.SmartObjectDesigner.TypeGuid;
          break;
        case "hyperlink":
          friendlyType = Resources.SmartObjectDesigner.TypeHyperLink;
          break;
        case "image":
          friendlyType = Resources.SmartObjectDesigner.TypeImage;
          break;
        case "multivalue":
          friendlyType = Resources.SmartObjectDesigner.TypeMultiValue;
          break;
        case "number":
          friendlyType = Resources.SmartObjectDesigner.TypeNumber;
          break;
        case "memo":
          friendlyType = Resources.SmartObjectDesigner.TypeMemo;
          break;
        // Because the default branch returns the same label as "text", a caller cannot tell an
        // unknown key from a real text type by the result alone.
        case "text":
          friendlyType = Resources.SmartObjectDesigner.TypeText;
          break;
        case "time":
          friendlyType = Resources.SmartObjectDesigner.TypeTime;
          break;
        case "yesno":
          friendlyType = Resources.SmartObjectDesigner.TypeYesno;
          break;
        default:
          friendlyType = Resources.SmartObjectDesigner.TypeText;
          break;
      }

      return friendlyType;
    }
  }
}
