// Stand-in for ExpertPdf.HtmlToPdf: converts between points (1/72 inch) and screen pixels (1/96 inch).
namespace ExpertPdf.HtmlToPdf
{
    public static class UnitsConverter
    {
        public static float PointsToPixels(float points)
        {
            return points * 96f / 72f;
        }
    }
}
