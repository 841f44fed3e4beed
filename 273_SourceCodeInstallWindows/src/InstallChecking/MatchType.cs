namespace SourceCode.Install.Windows.InstallChecking
{
    /// <summary>
    /// How an installed value is compared with the value a dependency asks for.
    /// NamePart matches applications and components on the parts of their name.
    /// </summary>
    public enum MatchType
    {
        EqualTo,
        LessThan,
        LessThanOrEqualTo,
        GreaterThan,
        GreaterThanOrEqualTo,
        Regex,
        NamePart
    }
}
