namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// What a hold request does: place new holds, release holds, or read the released ones.
    /// </summary>
    public enum K2SPHoldType
    {
        New,
        Release,
        Released
    }
}
