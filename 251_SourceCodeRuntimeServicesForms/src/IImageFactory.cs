namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ImageFactory"/> exports: generates model items from a Image and applies changes back.</summary>
    public interface IImageFactory : IBaseFactory<Image>
    {
    }
}
