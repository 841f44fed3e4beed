namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// The names the expression builder gives the operators and validation modes, for the members
/// that stand under other names here (an extension, so the names the members serialize under
/// stay as they are).
/// </summary>
public static class ExpressionOperatorNames
{
  extension(ExpressionOperators)
  {
    public static ExpressionOperators LessThanOrEqual => ExpressionOperators.LessThanEqual;
    public static ExpressionOperators GreaterThanOrEqual => ExpressionOperators.GreaterThanEqual;
    public static ExpressionOperators Plus => ExpressionOperators.Add;
    public static ExpressionOperators Minus => ExpressionOperators.Subtract;
    public static ExpressionOperators Concat => ExpressionOperators.Ampersand;
    public static ExpressionOperators Modulo => ExpressionOperators.Mod;
    public static ExpressionOperators AND => ExpressionOperators.And;
    public static ExpressionOperators OR => ExpressionOperators.Or;
    public static ExpressionOperators XOR => ExpressionOperators.Xor;
    public static ExpressionOperators NOT => ExpressionOperators.Not;
    public static ExpressionOperators LeftBracket => ExpressionOperators.OpenBracket;
    public static ExpressionOperators RightBracket => ExpressionOperators.CloseBracket;
  }

  extension(ValidationTypes)
  {
    /// <summary>A function name: checked for the simple invalid characters its message names.</summary>
    public static ValidationTypes Name => ValidationTypes.SimpleInvalidCharacters;

    /// <summary>An inline function name: checked for the simple invalid characters its message names.</summary>
    public static ValidationTypes IllegalCharCheck => ValidationTypes.SimpleInvalidCharacters;
  }
}
