/*
 * Supplies string helpers for REST endpoints: case-insensitive cutting around a token, turning
 * names into identifier-safe forms, partial URL escaping, HTML decoding, capitalizing and byte
 * conversion. The two-argument ToSafeName is the one that relies on another helper, HtmlDecode,
 * before replacing characters.
 */
using System;
using System.Net;
using System.Text;
using System.Globalization;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
  public static class StringExtensions
  {
    /// <summary>
    /// Cuts at the first case-insensitive match, so "Name.Id" with "." gives "Name"; an absent or
    /// empty token returns the whole string.
    /// </summary>
    public static string LeftOf(this string str, string token)
    {
      if (str == null)
        throw new ArgumentNullException("str");

      if (string.IsNullOrEmpty(token))
        return str;

      var index = str.IndexOf(token, StringComparison.OrdinalIgnoreCase);

      return (index == -1) ? str
        : str.Substring(0, index);
    }

    public static string RightOf(this string str, string token)
    {
      if (str == null)
        throw new ArgumentNullException("str");

      if (string.IsNullOrEmpty(token))
        return str;

      // Uses the last match, so "a/b/c" with "/" gives "c"; a token at the very end yields an
      // empty string.
      int index = str.LastIndexOf(token, StringComparison.OrdinalIgnoreCase);

      if (index == -1)
        return str;
      if (index + token.Length < str.Length)
        return str.Substring(index + token.Length);
      return string.Empty;
    }

    public static string ToSafeName(this string name)
    {
      return name.ToSafeName("_");
    }

    public static string ToSafeName(this string name, string replacement)
    {
      if (string.IsNullOrWhiteSpace(name) || string.IsNullOrEmpty(name))
      {
        return string.Empty;
      }

      var sName = name;
      char firstChar = name[0];

      // A leading digit wraps the name in the replacement, so "1abc" with "_" becomes "_1abc_".
      if (firstChar >= 0x30 && firstChar <= 0x39)
        sName = replacement + name + replacement;

      if (!Constants.InternalIllegalCharacters.IsMatch(sName))
        return sName;

      // Entities are decoded first so the pattern sees the actual characters rather than their
      // encoded forms.
      sName = HtmlDecode(sName);
      return Constants.InternalIllegalCharacters.Replace(sName, replacement);
    }

    /// <summary>
    /// Escapes a REST URL but ignores special characters <c>{ } ? = &amp; ( )</c>.
    /// </summary>
    public static string ToSafeRestUrl(this string url)
    {
      if (url == null)
        return string.Empty;
      // Encodes everything, then restores braces, query and parenthesis characters so placeholders
      // like "{id}" and query strings survive.
      return System.Web.Security.AntiXss.AntiXssEncoder.UrlEncode(url)
        .Replace("%7B", "{")
        .Replace("%7D", "}")
        .Replace("%3F", "?")
        .Replace("%3D", "=")
        .Replace("%26", "&")
        .Replace("%28", "(")
        .Replace("%29", ")");
    }

    public static string HtmlDecode(this string text)
    {
      if (string.IsNullOrWhiteSpace(text))
        return string.Empty;

      // Skips decoding when no '&' is present, since every HTML entity starts with one.
      return !text.Contains("&") ? text : WebUtility.HtmlDecode(text);
    }

    public static string Capitalize(this string value)
    {
      if (string.IsNullOrWhiteSpace(value))
      {
        return string.Empty;
      }

      if (char.IsUpper(value[0]) == true)
      {
        return value;
      }

      // Only the first character changes, using the current culture: "abc" becomes "Abc".
      var corder = value.ToCharArray();
      corder[0] = char.ToUpper(corder[0], CultureInfo.CurrentCulture);
      return new string(corder);
    }

    public static byte[] ToBase64ByteArray(this string value)
    {
      var bytes = Encoding.UTF8.GetBytes(value);
      var base64String = Convert.ToBase64String(bytes);
      return Convert.FromBase64String(base64String);
    }
  }
}
