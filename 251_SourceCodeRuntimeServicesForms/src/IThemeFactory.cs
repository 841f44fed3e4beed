namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ThemeFactory"/> exports: generates model items from a Theme and applies changes back.</summary>
    public interface IThemeFactory : IBaseFactory<SourceCode.Forms.Management.Theme>
    {
    }
}
