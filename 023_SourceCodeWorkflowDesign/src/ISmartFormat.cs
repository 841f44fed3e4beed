/*
 * Pairs a settable method filter with settable smart format properties.
 */
namespace SourceCode.Workflow.Design
{
    public interface ISmartFormat
    {
        Filters.MethodFilter Filter { get; set; }

        SmartFormatProperties Properties { get; set; }
    }
}
