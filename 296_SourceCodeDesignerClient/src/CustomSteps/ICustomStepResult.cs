/*
 * Pairs a saved custom step with its SVG analysis result.
 */
namespace SourceCode.Designer.Client.CustomSteps
{
    public interface ICustomStepResult 
    {
        ICustomStep CustomStep { get; set; }
        ISvgAnalysisResult SvgAnalysisResult { get;set; }
    }
}
