namespace SourceCode.Sync.Providers.SP.Entities
{
    /// <summary>
    /// A SharePoint principal the provider reads: a site user or a site group.
    /// </summary>
    public interface ISpIdentity
    {
    }
}
