namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// INTERNAL ONLY, Defines the different types of operators that we may come
/// across when dealing with an expression once broken down into its composite
/// parts.
/// </summary>
public enum ExpressionOperators
{
  /// <summary>
  /// None has no operator meaning, and as the first member it is the default value of this enum.
  /// </summary>
  None,
  /// <summary>
  /// Provides the meaning &lt;
  /// </summary>
  LessThan,
  /// <summary>
  /// Provides the meaning &lt;=
  /// </summary>
  LessThanEqual,
  /// <summary>
  /// Provides the meaning =
  /// </summary>
  Equal,
  /// <summary>
  /// Provides the meaning &gt;
  /// </summary>
  GreaterThan,
  /// <summary>
  /// Provides the meaning &gt;=
  /// </summary>
  GreaterThanEqual,
  /// <summary>
  /// Provides the meaning &lt;&gt;
  /// </summary>
  NotEqual,
  /// <summary>
  /// Provides the meaning %
  /// </summary>
  Mod,
  /// <summary>
  /// Provides the meaning *
  /// </summary>
  Multiply,
  /// <summary>
  /// Provides the meaning /
  /// </summary>
  Divide,
  /// <summary>
  /// Provides the meaning +
  /// </summary>
  Add,
  /// <summary>
  /// Provides the meaning -
  /// </summary>
  Subtract,
  /// <summary>
  /// Provides the meaning && (Note: and not AND)
  /// </summary>
  And,
  /// <summary>
  /// Provides the meaning || (Note: and not OR)
  /// </summary>
  Or,
  /// <summary>
  /// Provides the meaning &
  /// </summary>
  Ampersand,
  /// <summary>
  /// Provides the meaning XOR
  /// </summary>
  Xor,
  /// <summary>
  /// Provides the meaning NOT
  /// </summary>
  Not,
  /// <summary>
  /// Provides the meaning (
  /// </summary>
  OpenBracket,
  /// <summary>
  /// Provides the meaning )
  /// </summary>
  CloseBracket
}
