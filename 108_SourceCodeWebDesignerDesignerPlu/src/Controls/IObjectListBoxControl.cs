/*
 * Entry in an object list box exposing ID, display name, required flag and checked state.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public interface IObjectListBoxControl
    {
        bool IsChecked();
        bool IsRequired { get; }
        string ID { get; }
        string DisplayName { get; }
        ValueAndChecked Value { get; }
    }
}
