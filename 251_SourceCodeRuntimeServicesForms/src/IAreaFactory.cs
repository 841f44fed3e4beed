namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="AreaFactory"/> exports: generates model items from a Area and applies changes back.</summary>
    public interface IAreaFactory : IBaseFactory<SourceCode.Forms.Authoring.Area>
    {
    }
}
