namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="FontFactory"/> exports: generates model items from a Font and applies changes back.</summary>
    public interface IFontFactory : IBaseFactory<SourceCode.Forms.Management.Font>
    {
    }
}
