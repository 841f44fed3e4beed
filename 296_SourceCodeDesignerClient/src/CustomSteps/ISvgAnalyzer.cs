namespace SourceCode.Designer.Client.CustomSteps
{
    /// <summary>
    /// Checks a custom step's SVG icon and returns it cleaned for storing.
    /// </summary>
    public interface ISvgAnalyzer
    {
        ISvgAnalysisResult Analyze(byte[] byteArray);

        byte[] Sanitize(byte[] byteArray);
    }
}
