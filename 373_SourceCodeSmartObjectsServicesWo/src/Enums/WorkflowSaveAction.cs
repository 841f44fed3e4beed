/*
 * Three named choices, Skip, Overwrite and Duplicate, with values 0, 1 and 2.
 */
namespace SourceCode.SmartObjects.Services.WorkflowImporter.Enums
{
    public enum WorkflowSaveAction
    {
        Skip,
        Overwrite,
        Duplicate
    }
}
