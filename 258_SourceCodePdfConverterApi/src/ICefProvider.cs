namespace SourceCode.PdfConverter.Api
{
    /// <summary>
    /// Cef provider interface
    /// </summary>
    public interface ICefProvider
    {
        void Initialize();
    }
}
