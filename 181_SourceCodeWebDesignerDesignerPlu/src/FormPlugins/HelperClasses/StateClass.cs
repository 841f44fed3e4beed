/*
 * Data holder for a form state. FormSettingsClass fills Id, Name, CreateNew and MakeDefault from a
 * State XML element and leaves absent flags null.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    public class StateClass
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool? MakeDefault { get; set; }
        public bool? IsSelected { get; set; }
        public bool? CreateNew { get; set; }
        public bool? IsBase { get; set; } // Is this the BASE state?
    }
}
