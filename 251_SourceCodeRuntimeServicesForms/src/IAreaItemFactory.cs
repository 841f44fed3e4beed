namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="AreaItemFactory"/> exports: generates model items from a AreaItem and applies changes back.</summary>
    public interface IAreaItemFactory : IBaseFactory<SourceCode.Forms.Authoring.AreaItem>
    {
    }
}
