/*
 * Data field types with gaps: values 3 and 5 are unassigned, and string is 6.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    public enum DataFieldTypes { yesNo = 0, dateTime = 1, @decimal = 2, number = 4, @string = 6 }
}
