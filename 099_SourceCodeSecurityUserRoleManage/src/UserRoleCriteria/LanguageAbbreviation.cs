using System;

namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
  /// <summary>
  /// Represents language suffixes as seen in class file names and embedded resource files.
  /// </summary>
  public static class LanguageAbbreviation
  {
    public const string C_SHARP = "cs";
    public const string VB = "vb";

    /// <summary>
    /// Both checks compare against the suffix constants above through Utility.IsMatch, so its
    /// matching rules, such as case handling, apply.
    /// </summary>
    public static Boolean IsCSharp(string languageAbbreviation)
    {
      return Utility.IsMatch(languageAbbreviation, LanguageAbbreviation.C_SHARP);
    }

    public static Boolean IsVB(string languageAbbreviation)
    {
      return Utility.IsMatch(languageAbbreviation, LanguageAbbreviation.VB);
    }
  }
}
