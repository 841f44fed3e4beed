// Stand-in for ExpertPdf.HtmlToPdf: HTML shown in a page header or footer.
namespace ExpertPdf.HtmlToPdf
{
    public class HtmlToPdfArea
    {
        public HtmlToPdfArea(string htmlCode, string baseUrl)
        {
            HtmlCode = htmlCode;
            BaseUrl = baseUrl;
        }

        public string HtmlCode { get; }

        public string BaseUrl { get; }
    }
}
