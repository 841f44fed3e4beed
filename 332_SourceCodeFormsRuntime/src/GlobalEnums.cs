/*
 * Enumerations shared across the runtime: how an item was created, control categories and data
 * types, control flags, and API levels. Members without explicit values are numbered by position,
 * so inserting one renumbers every member after it wherever the int value is stored.
 */
namespace SourceCode.Forms.Runtime
{
  using System.Diagnostics.CodeAnalysis;

  public enum CreationMethod
  {
    Unknown,
    Generated,
    UserModified
  }

  internal enum ControlTypeCategory
  {
    Input,
    Listing,
    Display,
    Action,
    Layout,
    Renderer,
    Canvas
  }

  internal enum ControlDataType
  {
    AutoGuid,
    AutoNumber,
    DateTime,
    Decimal,
    File,
    Guid,
    Hyperlink,
    Image,
    Memo,
    MultiValue,
    Number,
    Text,
    Xml,
    YesNo,
    Association,
    Label,
    ListHeading,
    AssociatedListHeading,
    Method,
    ToolBarMethod,
    Date,
    Time
  }

  /// <summary>
  /// Flags combine bitwise; for example, UnavailableOnFormLevel | IsInternal equals 3.
  /// </summary>
  [System.Flags]
  public enum ControlTypeFlags
  {
    None = 0,
    UnavailableOnFormLevel = 1 << 0,
    IsInternal = 1 << 1,
  }

  internal enum ApiVersion
  {
    V2 = 2,
    V3 = 3,
    V4 = 4,
    V5 = 5,
    V6 = 6,
    V7 = 7,
    V9 = 9,
    V10 = 10,
    V11 = 11,
    V12 = 12,
    V13 = 13,
    V14 = 14,
    V15 = 15,
    V16 = 16,
    V17 = 17,
    V18 = 18,
    V19 = 19,
    V20 = 20,
    V21 = 21,
    V22 = 22,
    V23 = 23,
    V24 = 24,
    V25 = 25,
    V26 = 26,
    V27 = 27,
    V28 = 28
  }
}
