/*
 * Recognizes and builds SQL-style names and literals with regular expressions, and pulls values
 * out of regex matches. The pattern properties return unanchored fragments that callers can embed
 * in larger patterns; the Is* methods wrap them in ^ and $ so that the whole string must match.
 * GetQuoteType classifies the enclosing quote style, and IsQuoted, RemoveQuotes and
 * GetMatchRHSValue build on it. The match helpers read the named group "value", so the caller's
 * pattern must define it.
 */
namespace SourceCode.Data.Common
{
  using System;
  using System.Text;
  using System.Text.RegularExpressions;

  internal class StrUtils
  {
    #region Private Constructor

    /// <summary>
    /// Private so that no instance can be created; every member is static.
    /// </summary>
    private StrUtils()
    {
    }

    #endregion

    #region Public Properties

    public static string Guid
    {
      get
      {
        // 32 hex digits grouped 8-4-4-4-12, with each hyphen optional and an optional opening
        // brace or parenthesis and closing brace or parenthesis, each matched on its own.
        return @"(?:\{|\()?[a-fA-F\d]{8}-?(?:[a-fA-F\d]{4}-?){3}[a-fA-F\d]{12}(?:\}|\))?";
      }
    }

    public static string Identifier
    {
      get
      {
        // Three forms are accepted. The first is a double-quoted name where a doubled quote is an
        // escape. The second is a bracketed name where "]]" is an escape, so "[a]]b]" matches. The
        // third is a bare name that starts with a letter, _, @ or # and goes on with letters,
        // decimal digits, @, $, # or _.
        return @"(?:" +
               // Identifier within double quotes.
               @"(?:\x22{1}(?:[^\x22]|\x22{2})+\x22{1}){1}" +
               @"|" +
               @"(?:\x5B{1}(?:[^\x5D]|\x5D{2})+\x5D{1}|[\p{Lo}\p{Lu}\p{Ll}_@#]{1}[\p{Lo}\p{Lu}\p{Ll}\p{Nd}@$#_]*){1}" +
               @")";
      }
    }

    public static string Keyword
    {
      get
      {
        // A run of ASCII letters inside double quotes, captured as the group "keyword".
        return @"(?<keyword>\x22[a-zA-Z]+\x22)";
      }
    }

    public static string Number
    {
      get
      {
        // An optional sign, then digits, then an optional dot with more digits. "-12.5" and "3."
        // match, but ".5" does not, because a digit must come before the dot.
        return @"(?<number>(?:\+|-)?\d+(?:\x2E?\d*)?)";
      }
    }

    public static string Parameter
    {
      get
      {
        // Either a single '?' or an Identifier that the lookahead requires to begin with '@', such
        // as "@id".
        return @"(?<parameter>\?{1}|(?=@{1})" + Identifier + "{1})";
      }
    }

    public static string Text
    {
      get
      {
        // A single-quoted literal where '' inside is an escaped quote; the empty literal '' also
        // matches.
        return @"(?<text>'{1}(?:[^']|'{2})*'{1})";
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns an empty string when the match is null or index is past the last capture of "value".
    /// It strips quote layers repeatedly, so "'[x]'" becomes "x", but it does not unescape doubled
    /// quote characters.
    /// </summary>
    public static string GetMatchRHSValue(Match match, int index)
    {
      if (match == null)
      {
        return string.Empty;
      }

      if (match.Groups["value"].Captures.Count == 0)
      {
        return string.Empty;
      }

      if (match.Groups["value"].Captures.Count <= index)
      {
        return string.Empty;
      }

      string stringValue = match.Groups["value"].Captures[index].Value;

      // Remove quotes if any
      while (IsQuoted(stringValue))
      {
        stringValue = stringValue.Substring(1, stringValue.Length - 2);
      }

      return stringValue;
    }

    public static string GetObjectName(Match match)
    {
      if (match == null)
      {
        return string.Empty;
      }

      if (match.Groups["value"].Captures.Count == 0)
      {
        return string.Empty;
      }

      // Only the first capture is used, with one quote layer stripped and its escapes undone.
      return StrUtils.RemoveQuotes(match.Groups["value"].Captures[0].Value);
    }

    public static string GetValidIdentifier(string primaryPart)
    {
      // The expanded params form gets an empty quote array, so the default brackets apply.
      return GetValidIdentifier(primaryPart, null);
    }

    /// <summary>
    /// A null or empty primaryPart yields null. A single quote character is used on both sides, and
    /// a null entry leaves that side unquoted. With no secondaryPart, the name is quoted only when
    /// IsIdentifier rejects it: "my table" becomes "[my table]", while "orders" and "[x]" are
    /// returned as they are. With a secondaryPart, both parts are always quoted as one unit, so
    /// ("dbo", "t") gives "[dbo.t]".
    /// </summary>
    public static string GetValidIdentifier(string primaryPart, string secondaryPart, params char?[] quoteCharacters)
    {
      if (string.IsNullOrEmpty(primaryPart))
      {
        return null;
      }

      char? openQuote = '[';
      char? closeQuote = ']';

      if (quoteCharacters != null && quoteCharacters.Length > 0)
      {
        openQuote = quoteCharacters[0];

        if (quoteCharacters.Length > 1)
        {
          closeQuote = quoteCharacters[1];
        }
        else
        {
          closeQuote = quoteCharacters[0];
        }
      }

      StringBuilder stringBuilder;

      if (string.IsNullOrEmpty(secondaryPart))
      {
        if (!IsIdentifier(primaryPart))
        {
          stringBuilder = new StringBuilder(128);

          if (openQuote != null)
          {
            stringBuilder.Append(openQuote);
          }

          stringBuilder.Append(primaryPart);

          if (closeQuote != null)
          {
            stringBuilder.Append(closeQuote);
          }

          return stringBuilder.ToString();
        }

        return primaryPart;
      }

      stringBuilder = new StringBuilder(128);

      if (openQuote != null)
      {
        stringBuilder.Append(openQuote);
      }

      stringBuilder.Append(primaryPart);
      stringBuilder.Append('.');
      stringBuilder.Append(secondaryPart);

      if (closeQuote != null)
      {
        stringBuilder.Append(closeQuote);
      }

      return stringBuilder.ToString();
    }

    public static bool IsGuid(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        return false;
      }

      string pattern = @"^" + StrUtils.Guid + "$";

      if (Regex.Match(value, pattern).Success)
      {
        return true;
      }

      return false;
    }

    public static bool IsIdentifier(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        return false;
      }

      string pattern = @"^" + StrUtils.Identifier + "$";

      if (Regex.Match(value, pattern).Success)
      {
        return true;
      }

      return false;
    }

    public static bool IsNumber(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        return false;
      }

      string pattern = @"^" + StrUtils.Number + "$";

      if (Regex.Match(value, pattern).Success)
      {
        return true;
      }

      return false;
    }

    public static bool IsQuoted(string value)
    {
      QuoteType quoteType = GetQuoteType(value);

      if (quoteType == QuoteType.None)
      {
        return false;
      }

      return true;
    }

    public static QuoteType GetQuoteType(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        return QuoteType.None;
      }

      // The regex requires any inner ']' to be doubled, so "[a]b]" is not SquareBrackets.
      if (Regex.Match(value, @"^\x5B{1}(?:[^\x5D]|\x5D{2})+\x5D{1}$").Success)
      {
        return QuoteType.SquareBrackets;
      }

      // Only the first and last characters are checked here, and length above 1 stops a lone "'"
      // from counting.
      if (value.Length > 1 && value.StartsWith("'") && value.EndsWith("'"))
      {
        return QuoteType.SingleQuotes;
      }

      if (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\""))
      {
        return QuoteType.DoubleQuotes;
      }

      return QuoteType.None;
    }

    public static string RemoveQuotes(string value)
    {
      QuoteType quoteType = GetQuoteType(value);

      if (quoteType != QuoteType.None)
      {
        // Drops the outer pair, then undoes the doubled closers for that style, so "'it''s'"
        // becomes "it's".
        value = value.Substring(1, value.Length - 2);

        switch (quoteType)
        {
          case QuoteType.SquareBrackets:
            value = value.Replace("]]", "]");
            break;
          case QuoteType.SingleQuotes:
            value = value.Replace("''", "'");
            break;
          case QuoteType.DoubleQuotes:
            value = value.Replace("\"\"", "\"");
            break;
        }
      }

      return value;
    }

    #endregion

    #region Public Enumerations

    public enum QuoteType
    {
      /// <summary>
      /// Zero, so default(QuoteType) is None.
      /// </summary>
      None = 0x00,
      SquareBrackets = 0x01,
      SingleQuotes = 0x02,
      DoubleQuotes = 0x03
    }

    #endregion
  }
}
