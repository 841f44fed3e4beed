// Stand-in for ExpertPdf.HtmlToPdf: the engine a converter lays the HTML out with.
namespace ExpertPdf.HtmlToPdf
{
    public enum RenderingEngine
    {
        WebKit,
        InternetExplorer
    }
}
