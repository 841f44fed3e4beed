// Stand-in for ExpertPdf.HtmlToPdf: the converter's HtmlExcludedRegionsOptions, which its callers only hand on.
namespace ExpertPdf.HtmlToPdf
{
    public class HtmlExcludedRegionsOptions
    {
    }
}
