/*
 * Field kinds: DataField is 1 and ProcessContextField is 2.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform
{
    public enum FieldType { DataField = 1, ProcessContextField = 2 }
}
