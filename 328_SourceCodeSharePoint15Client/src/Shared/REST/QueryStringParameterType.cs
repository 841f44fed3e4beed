namespace SourceCode.SharePoint15.Client.Shared.REST
{
    /// <summary>
    /// What joins a query option to the URL before it: "?" for the first option, "&amp;" for a
    /// later one, nothing when the option continues one already written.
    /// </summary>
    public enum QueryStringParameterType
    {
        Ignore,
        StartingType,
        ANDType,
        Normal = StartingType,
        FirstQueryStringParameter = StartingType,
        ODataV3 = ANDType,
        AmpersandPrefix = ANDType
    }
}
