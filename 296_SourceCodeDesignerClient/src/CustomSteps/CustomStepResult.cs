/*
 * Serializable result of saving a custom step, pairing the step with its SVG analysis warnings and
 * errors. The parameterless constructor leaves both properties null, and both stay settable
 * afterwards.
 */
using System;

namespace SourceCode.Designer.Client.CustomSteps
{
    [Serializable]
    public class CustomStepResult : ICustomStepResult
    {
        private ICustomStep customStep;
        private ISvgAnalysisResult svgAnalysisResult;

        public CustomStepResult()
        {
        }

        public CustomStepResult(ICustomStep customStep, ISvgAnalysisResult svgAnalysisResult)
        {
            CustomStep = customStep;
            SvgAnalysisResult = svgAnalysisResult;
        }

        public ICustomStep CustomStep
        {
            get { return customStep; }
            set { customStep = value; }
        }

        public ISvgAnalysisResult SvgAnalysisResult
        {
            get { return svgAnalysisResult; }
            set { svgAnalysisResult = value; }
        }
    }
}
