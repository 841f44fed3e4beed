/*
 * Enumerations for building filter criteria: comparison operators, value types, logical joins and
 * sort direction.
 */
using System;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.Filter
{
  public enum CriteriaComparison
  {
    Equal,
    NotEqual,
    Less,
    LessOrEqual,
    Greater,
    GreaterOrEqual,
    Like,
    NotLike,
  }

  /// <summary>
  /// Numbering starts at 1, so the default value 0 matches no named member.
  /// </summary>
  public enum ValueType
  {
    Boolean = 1,
    Date = 2,
    Decimal = 3,
    Double = 4,
    Integer = 5,
    Long = 6,
    String = 7
  }

  /// <summary>
  /// And and Or are 0 and 1, while the bracket members use the separate powers 2, 4, 8 and 16.
  /// </summary>
  public enum CriteriaLogical
  {
    And = 0,
    Or = 1,
    AndBracket = 2,
    OrBracket = 4,
    StartBracket = 8,
    EndBracket = 16,
  }

  public enum CriteriaSortOrder
  {
    Ascending,
    Descending
  }
}
