/*
 * Small enums for SmartObject method indicators, default methods, extended property kinds, service
 * joins and extension requests. MethodIndicatorType and ExtendPropertyType keep explicit numeric
 * values.
 */
using System.Xml.Serialization;

namespace SourceCode.Runtime.Services.SmartObjects
{
  public enum MethodIndicatorType
  {
    Requireds = 0,
    Inputs = 1,
    Returns = 2,
    Parameters = 3,

  }

  public enum DefaultMethodType
  {
    Read,
    List,
    Report,

  }

  public enum ExtendPropertyType
  {
    Defined = 0,
    UniqueIdAuto = 1,
    UniqueAuto = 2,
    UniqueID = 3,
    Default = 4,

  }
  public enum ServiceJoinType
  {
    inner,
    outer,
  }

  public enum ServiceJoinScope
  {
    none,
    left,
    right,
    full
  }

  public enum ServiceExtendRequest
  {
    Create,
    Update,
    Delete
  }
}
