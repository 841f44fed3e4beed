/*
 * Data holder pairing a settable Name string with an Svg32 string.
 */
namespace SourceCode.WebDesigner.Config.CustomSteps
{
    public class CustomStepCanvasIcon
    {
        public string Name { get; set; }
        public string Svg32 { get; set; }
    }
}
